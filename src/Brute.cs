/*
 * An enemy whose jump slam spawns the SlamSpawn prefab at its position when the slam finishes,
 * then returns to idle. A hero kill counts toward a statistic, and a Shake animation trigger
 * shakes the camera.
 */
using UnityEngine;
using BELTENIX;

public class Brute : Enemy
{
	public const string ATTACK_KEY_SLAM = "Slam";
	
	public GameObject SlamSpawn;
	public JumpAttackData SlamAttackData;
	
	protected JumpAttackState State_Slam;
	
	protected override void SetupComponents()
	{
		base.SetupComponents();

        AnimationTriggerHandler animationTriggerHandler = GetComponentInChildren<AnimationTriggerHandler>();
        animationTriggerHandler.OnTrigger += OnTrigger;
    }

	protected override void SetupStates()
	{
		base.SetupStates();
		
		State_Slam = new JumpAttackState(this, SlamAttackData);
		State_Slam.Transition = State_Slam_OnDone;

		StatesByKey.Add(ATTACK_KEY_SLAM, State_Slam);
	}

	public override int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce=0, bool forceHurt = false, bool spawnDeathSpawns = true)
	{
		int result = base.Hurt(attacker, damage, damageType, impactSound, heroAttackType, knockbackForce, forceHurt, spawnDeathSpawns);
		
		// Counted only when base.Hurt gives a positive result, the brute is left dead, and the hit
		// came from a hero attack type.
		if (result > 0 && IsDead() && heroAttackType != Hero.AttackType.None)
		{
			BELTENIX.Gameplay.Instance.Hero.HeroProfile.Statistics[BELTENIX.Saves.Statistic.BruteSlammersDefeated]++;
		}
		
		return result;
	}

	void State_Slam_OnDone()
	{
		// With no prefab assigned the spawn is skipped, and the return to idle happens either way.
		if (SlamSpawn != null)
		{
			Instantiate(SlamSpawn, transform.position, Quaternion.identity);
		}
		
		GoTo_State_Idle();
	}

    private void OnTrigger(string key)
    {
        if (key == "Shake")
        {
            Gameplay.Instance.CameraController.Shake();
        }
    }
}
