/*
 * Turns Target about the Y axis to follow the line from TopLeft to BottomRight in the XZ plane,
 * and stretches its X scale by 1/cos of that angle. It also moves Target's Z onto that line at
 * this object's X position. The work runs every frame, in edit mode as well.
 */
using BELTENIX.Depth;
using UnityEngine;

[ExecuteInEditMode]
public class DepthSkewer : MonoBehaviour
{
    public Transform Target;
    public DepthInfo TopLeft;
    public DepthInfo BottomRight;

    void Update()
    {
        if (Target != null && TopLeft != null && BottomRight != null)
        {
            var offset = BottomRight.transform.position - TopLeft.transform.position;
            var angle = Vector2.Angle(Vector2.right, new Vector2(offset.x, offset.z));
            // Vector2.Angle is unsigned (0 to 180), so the Z sign picks the other side of the full
            // circle.
            if (offset.z > 0)
                angle = 360 - angle;
            Target.transform.rotation = Quaternion.Euler(0, angle, 0);

            var rad = angle / 180 * Mathf.PI;
            var factor = 1 / Mathf.Cos(rad);
            if (float.IsNaN(factor))
                factor = 1;

            var a = TopLeft.transform.position;
            var b = BottomRight.transform.position;
            // For example, with a=(0,0,0) and b=(4,0,2) the slope is 0.5 and the intercept is 0,
            // so this object at x=2 puts Target at z=1. That same offset gives a rotation of about
            // 333.4° and a factor of about 1.118.
            var slope = (b.z - a.z) / (b.x - a.x);
            var intercept = b.z - slope * b.x;
            var pos = Target.transform.position;
            pos.z = slope * transform.position.x + intercept;
            // The transform is only written when the value differs.
            if (Target.transform.position != pos)
                Target.transform.position = pos;

            var scale = Target.transform.localScale;
            scale.x = factor;
            if (Target.transform.localScale != scale)
                Target.transform.localScale = scale;
        }
    }
}
