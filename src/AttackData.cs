/// <summary>
/// What every attack has: its damage and how it lands, the least time its anticipation takes and
/// the animation phases it cycles through, one entry per use.
/// </summary>
[System.Serializable]
public class AttackData {
    public int Damage;
    [BitMask(typeof(DamageType))]
    public DamageType DamageType;
    public ImpactSound ImpactSound;
    public float KnockbackForce;
    public float AnticipationTime;
    public AttackAnimationData[] AnimationDataList;
}
