/*
 * Every LateUpdate, even in edit mode, sets local rotation from Rotation's raw xyzw values.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RotationOverride : MonoBehaviour
{
    public Vector4 Rotation;

    void LateUpdate()
    {
        transform.localRotation = new Quaternion(Rotation.x, Rotation.y, Rotation.z, Rotation.w);
    }
}
