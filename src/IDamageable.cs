using BELTENIX.Items.Drops;
using UnityEngine;

/// <summary>
/// Something the hero's auto-targeting and the damage casts can pick.
/// </summary>
public interface IAttackable
{
    Transform transform { get; }
    GameObject gameObject { get; }
    AutoTargetDamageKey AutoTargetDamageKey { get; }
    bool IsValidTarget(DamageType damageType);
    bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType);
}

public interface IDamageable : IAttackable
{
    /// <summary>
    /// Returns the damage actually removed.
    /// </summary>
    int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool forceHurt = false, bool spawnDeathSpawns = true);
}

public interface IThrowable
{
    GameObject gameObject { get; }
    AutoTargetThrowKey AutoTargetThrowKey { get; }
    bool CheckCanBeThrown();
    void PreGrab();
    bool Grab(GameObject attacker);
    void Throw(GameObject attacker, float direction, int damage, DamageType damageType, DamageType airDamageType, Hero.AttackType heroAttackType, float knockbackForce, float distance, float speed, float height);
    void ThrowAbort();
}

public interface IMeleeAttackState
{
    DamageType DamageType { get; }
    Bounds GetFacingHitBounds();
    Vector2 GetAttackTargetLocation();
}

public delegate void SpawnableEvent();

/// <summary>
/// Battles hand out attack tokens, so only so many enemies of a group attack at once.
/// </summary>
public interface ITokenHolder
{
    bool RequestTokens(int count);
    void ReleaseTokens(int count);
}

public interface ISpawnable
{
    event SpawnableEvent OnDeath;
    DropMask DropMask { get; set; }
    ITokenHolder TokenHolder { get; set; }
}
