// Stand-in for the 2D Toolkit (tk2d) sprites: components holding a colour and a scale, as data only.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
    [SerializeField] private Color spriteColor = Color.white;
    [SerializeField] private Vector3 spriteScale = Vector3.one;

    public Color color
    {
        get => spriteColor;
        set => spriteColor = value;
    }

    public Vector3 scale
    {
        get => spriteScale;
        set => spriteScale = value;
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}
