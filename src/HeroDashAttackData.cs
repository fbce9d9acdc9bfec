using UnityEngine;

/// <summary>
/// Dash data for a hero move. A non-zero DirectionOverride.x sets the facing before the dash.
/// </summary>
[System.Serializable]
public class HeroDashAttackData : DashAttackData, IHeroAttackData {
    public Hero.AttackType HeroAttackType;
    public int Order;
    public Vector2 DirectionOverride;
    public GameObject SuperEffect;
    public bool PlaySuperEffectOnEnter;

    Hero.AttackType IHeroAttackData.HeroAttackType { get { return HeroAttackType; } }
}
