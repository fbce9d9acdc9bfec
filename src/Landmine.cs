/*
 * A landmine enemy that stays buried and hard to target until its aggro state finishes. It then
 * turns on steering and explodes through a melee attack state that kills the mine when done.
 * Animation triggers add screen shake and spawn a hole prefab.
 */
using UnityEngine;

public class Landmine : Enemy
{
    public const string ATTACK_KEY_EXPLODE = "Explode";

    public MeleeAttackData ExplodeAttackData;
    public GameObject HolePrefab;
	
    protected MeleeAttackState State_Explode;
    private bool isAboveGround = false;

    public override bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType)
    {
        // While calm, only damage carrying the Ground flag can hurt the mine.
        return base.CanBeHurt(damageType, heroAttackType) && !(State == State_Calm && (damageType & DamageType.Ground) == 0);
    }

    protected override void SetupSteering()
    {
        base.SetupSteering();
        // Mines set to start aggressive begin above ground with steering on; the others wait for
        // State_Aggro to finish.
        isAboveGround = StartAggressive;
        Steering.enabled = StartAggressive;
    }

    protected override void SetupComponents()
    {
        base.SetupComponents();
        AnimationTriggerHandler triggerHandler = this.GetComponentInChildren<AnimationTriggerHandler>();
        triggerHandler.OnTrigger += OnTrigger;
    }

    protected override void SetupStates()
    {
        base.SetupStates();
        State_Explode = new MeleeAttackState(this, ExplodeAttackData);
        State_Explode.OnEntering += State_Explode_OnEntering;
        // The explosion ends with the mine killing itself instead of returning to another state.
        State_Explode.Transition = State_Explode_OnDone;
        State_Aggro.OnDone += State_Aggro_OnDone;

        StatesByKey.Add(ATTACK_KEY_EXPLODE, State_Explode);
    }

    private void State_Aggro_OnDone()
    {
        isAboveGround = true;
        Steering.enabled = true;
    }
    
    private void State_Explode_OnEntering()
    {
        PostSoundEventWithPrefix("Charge");
    }

    public override bool IsValidTarget(DamageType damageType)
    {
        // While buried, the mine is a valid target only for thrown damage.
        return base.IsValidTarget(damageType) && (isAboveGround || (damageType & DamageType.Throw) != 0);
    }

    public override int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool forceHurt = false, bool spawnDeathSpawns = true)
    {
        int hurt = base.Hurt(attacker, damage, damageType, impactSound, heroAttackType, knockbackForce, forceHurt, spawnDeathSpawns);
		// Counted as a destroyed tile when the mine is dead after this hit and the hit came from a
		// hero attack.
		if (IsDead() && heroAttackType != Hero.AttackType.None)
		{
			BELTENIX.Gameplay.Instance.Hero.HeroProfile.Statistics[BELTENIX.Saves.Statistic.TilesDestroyedCar]++;
		}
		return hurt;
    }

    private void State_Explode_OnDone()
    {
        OnKilled(DamageType.None);
    }

    private void OnTrigger(string key)
    {
        // Entity already hands every trigger to the current state; Shake and Hole add their own
        // effects on top.
        if (key == "Shake")
            BELTENIX.Gameplay.Instance.CameraController.Shake(BELTENIX.CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f);
        else if (key == "Hole" && HolePrefab != null)
        {
            // The hole is placed 0.75 units above the mine's position.
            Instantiate(HolePrefab, transform.position + new Vector3(0, 0.75f), Quaternion.identity);
        }
    }
}
