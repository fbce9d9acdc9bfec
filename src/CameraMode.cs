/// <summary>
/// Gameplay keeps the hero inside the camera's deadzone; FollowTarget sticks to the camera target.
/// </summary>
public enum CameraMode
{
	Gameplay,
	FollowTarget,
}
