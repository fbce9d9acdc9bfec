using UnityEngine;

/// <summary>
/// Melee data for a hero move: its attack type and order, the auto-target range, the effects
/// added in super mode and the super tanks a super move costs.
/// </summary>
[System.Serializable]
public class HeroMeleeAttackData : MeleeAttackData, IHeroAttackData {
    public Hero.AttackType HeroAttackType;
    public int Order;
    public float AutoTargetRangeX;
    public float AutoTargetRangeY;
    public GameObject[] SuperEffects;
    public bool PlaySuperEffectOnEnter;
    public int SuperTankCost;

    Hero.AttackType IHeroAttackData.HeroAttackType { get { return HeroAttackType; } }
}
