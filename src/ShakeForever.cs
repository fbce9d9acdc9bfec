/*
 * Shakes this object's position by ShakeStrength in one-second cycles that loop forever.
 */
using UnityEngine;
using DG.Tweening;

public class ShakeForever : MonoBehaviour
{
    public Vector3 ShakeStrength = new Vector3(1f, 1f, 1f);

    void Start ()
    {
        this.transform.DOShakePosition(1f, ShakeStrength).SetLoops(-1);
	}
}
