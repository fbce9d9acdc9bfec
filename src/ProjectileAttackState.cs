/*
 * Non-generic projectile attack over Entity and ProjectileAttackData.
 */
using BELTENIX;
using PathologicalGames;
using UnityEngine;

public class ProjectileAttackState : ProjectileAttackState<Entity, ProjectileAttackData> {
	public ProjectileAttackState(Entity owner, ProjectileAttackData attackData)
		: base(owner, attackData) {
	}
}
