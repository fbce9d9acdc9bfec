using UnityEngine;

/// <summary>
/// Lifts the object it sits on ShadowHeight above the local y it woke at, so a body or a projectile
/// looks airborne while its shadow stays on the ground.
/// </summary>
public class ShadowController : MonoBehaviour
{
    public Shadow shadow;

    private float shadowHeight;
    private float groundY;

    public float ShadowHeight
    {
        get { return shadowHeight; }
        set
        {
            shadowHeight = value;
            Vector3 position = transform.localPosition;
            position.y = groundY + value;
            transform.localPosition = position;
        }
    }

    void Awake()
    {
        groundY = transform.localPosition.y;
    }
}
