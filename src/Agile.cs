/*
 * An enemy with a single melee punch that returns to idle when it finishes. A hero kill adds to a
 * hero statistic.
 */
using UnityEngine;

public class Agile : Enemy
{
	public const string ATTACK_KEY_PUNCH = "Punch";
	
	public MeleeAttackData PunchAttackData;
	
	protected MeleeAttackState State_Punch;
	
	protected override void SetupStates()
	{
		base.SetupStates();
		
		State_Punch = new MeleeAttackState(this, PunchAttackData);
		State_Punch.Transition = GoTo_State_Idle;
		
		StatesByKey.Add(ATTACK_KEY_PUNCH, State_Punch);
	}
	
	public override int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool forceHurt = false, bool spawnDeathSpawns = true)
	{
		int result = base.Hurt(attacker, damage, damageType, impactSound, heroAttackType, knockbackForce, forceHurt, spawnDeathSpawns);
		
		// The kill is counted only when base.Hurt returned a positive result, the enemy is dead
		// afterwards, and the blow came from a hero attack rather than AttackType.None.
		if (result > 0 && IsDead() && heroAttackType != Hero.AttackType.None)
		{
			BELTENIX.Gameplay.Instance.Hero.HeroProfile.Statistics[BELTENIX.Saves.Statistic.AgilesDefeated]++;
		}
		
		return result;
	}
}
