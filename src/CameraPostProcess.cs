using UnityEngine;

/// <summary>
/// Full-screen blur on the main camera, drawn while enabled (comic scenes switch it on). This
/// class renders nothing itself, so only its enabled state matters.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraPostProcess : MonoBehaviour
{
}
