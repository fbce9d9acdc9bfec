namespace BELTENIX
{
	/// <summary>
	/// How the hero plays in a room: on foot, or in the hero car.
	/// </summary>
	public enum GameMode
	{
		Free,
		Driving,
	}
}
