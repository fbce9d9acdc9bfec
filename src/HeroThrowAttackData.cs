/*
 * Serializable hero throw settings: melee data plus air damage type, three clips and a contact
 * point.
 */
using UnityEngine;

[System.Serializable]
public class HeroThrowAttackData : HeroMeleeAttackData {
    [BitMask(typeof(DamageType))]
    public DamageType AirDamageType;
    public AnimationClip ThrowAnimation;
    public AnimationClip ThrowFailAnimation;
    public AnimationClip ThrowMissAnimation;
    public Vector2 ContactPoint;
}
