// Stand-in placeholders for the rendering types the UI stand-in names (Sprite, Material, Camera, Font, FontStyle), only so the ui branch builds alone.
// MERGE NOTE: delete each type here that the render stand-in defines. The UI stand-in needs: Sprite.rect (Rect),
// Material with a constructor taking no arguments (any access), Camera, Font (an Object; name), FontStyle.Normal/Bold.

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Rect rect { get; set; }
    }

    public class Material : Object
    {
    }

    public class Camera : Behaviour
    {
    }

    public class Font : Object
    {
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3,
    }
}
