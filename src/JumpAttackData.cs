/// <summary>
/// A melee attack that leaps at the target, at most MaxJumpDistance on the ground plane.
/// </summary>
[System.Serializable]
public class JumpAttackData : MeleeAttackData {
    public float MaxJumpDistance;
}
