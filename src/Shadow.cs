using UnityEngine;

/// <summary>
/// Marks the shadow sprite under a body, so its owner can find it to show or hide it.
/// </summary>
public class Shadow : MonoBehaviour
{
}
