/// <summary>
/// Non-generic melee attack over Entity and MeleeAttackData.
/// </summary>
public class MeleeAttackState : MeleeAttackState<Entity, MeleeAttackData> {
	public MeleeAttackState( Entity owner, MeleeAttackData attackData) : base(owner, attackData) {
	}
}
