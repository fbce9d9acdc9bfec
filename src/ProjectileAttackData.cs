using UnityEngine;

/// <summary>
/// Projectiles shot from ProjectileSource (a local offset): aimed at the target unless
/// DirectionOverride is set, within AngleLimit degrees of straight ahead, SpreadCount at a time over
/// SpreadAngleDegrees, BurstCount times BurstShotDelay apart.
/// </summary>
[System.Serializable]
public class ProjectileAttackData : AttackData {
    public BaseProjectile Projectile;
    public Vector2 ProjectileSource;
    public Vector2 DirectionOverride;
    public float AngleLimit = 180f;
    public bool FixedBurstDirection;
    public int SpreadCount = 1;
    public float SpreadAngleDegrees;
    public int BurstCount = 1;
    public float BurstShotDelay;
    public string ShootSoundKey;
}
