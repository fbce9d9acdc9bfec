/*
 * Drives a driving-grid enemy with up and down melee attacks and up and down flinches, all of
 * which return to idle when they finish. Only the two attacks are registered under string keys.
 * The flinches start from the navigator's Shoved event, which is subscribed in Start and removed
 * in OnDestroy. Each frame, when the enemy shares the hero car's lane at a higher slot, it tries a
 * random step up or down. CanMove blocks movement during any of the four states or a vertical
 * tween. Hurt adds kills by boost flame or driving obstacle to the profile statistics.
 */
using UnityEngine;
using BELTENIX.Saves;

namespace BELTENIX.Driving
{
	public class Masher : DrivingEnemy
	{
		public const string ATTACK_KEY_UP = "AttackUp";
		public const string ATTACK_KEY_DOWN = "AttackDown";
        public MeleeAttackData AttackUpData;
        public MeleeAttackData AttackDownData;
		public AnimationClip FlinchUpAnimation;
		public AnimationClip FlinchDownAnimation;

		protected MeleeAttackState State_AttackUp;
		protected MeleeAttackState State_AttackDown;
		protected AnimationState State_FlinchUp;
		protected AnimationState State_FlinchDown;

		private ExplosionsOverlay flameDamageOverlay;

		protected override void Awake()
		{
			base.Awake();

			// Hurt calls Begin on this child whenever a boost flame hits, so the prefab needs an
			// ExplosionsOverlay below it.
			flameDamageOverlay = GetComponentInChildren<ExplosionsOverlay>();
		}

		protected override void SetupStates()
		{
			base.SetupStates();

			State_AttackUp = new MeleeAttackState(this, AttackUpData);
			State_AttackUp.Transition = GoTo_State_Idle;
			StatesByKey.Add(ATTACK_KEY_UP, State_AttackUp);

			State_AttackDown = new MeleeAttackState(this, AttackDownData);
			State_AttackDown.Transition = GoTo_State_Idle;
			StatesByKey.Add(ATTACK_KEY_DOWN, State_AttackDown);

			State_FlinchUp = new AnimationState(this, FlinchUpAnimation);
			State_FlinchUp.Transition = GoTo_State_Idle;

			State_FlinchDown = new AnimationState(this, FlinchDownAnimation);
			State_FlinchDown.Transition = GoTo_State_Idle;
		}

		protected override void Start()
		{
			base.Start();

			drivingGridNavigator.Shoved += OnShoved;
		}

		protected override void OnDestroy()
		{
			drivingGridNavigator.Shoved -= OnShoved;

			base.OnDestroy();
		}

		protected override void Update()
		{
			base.Update();

			// Example: the hero car is at lane 1 slot 2 and this enemy at lane 1 slot 4, so every
			// frame it flips a coin for Up or Down. TryMove decides whether the step actually
			// happens.
			if (drivingGridNavigator.Lane == HeroCar.Instance.DrivingGridNavigator.Lane
				&& drivingGridNavigator.Slot > HeroCar.Instance.DrivingGridNavigator.Slot)
			{
				drivingGridNavigator.TryMove(MathExtensions.RandomChance(0.5f) ? DirectionType.Up : DirectionType.Down);
			}
		}

		public override int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool forceHurt = false, bool spawnDeathSpawns = true)
		{
			int damageHurt = base.Hurt(attacker, damage, damageType, impactSound, heroAttackType, knockbackForce, forceHurt, spawnDeathSpawns);

			// The overlay test uses equality, while the kill count below uses HasFlag, so an
			// attack type that combines BoostFlame with other flags counts the kill but starts no
			// overlay.
			if (heroAttackType == Hero.AttackType.BoostFlame)
				flameDamageOverlay.Begin();

			if (IsDead())
			{
				if (heroAttackType.HasFlag(Hero.AttackType.BoostFlame))
				{
					++Gameplay.Instance.Hero.HeroProfile.Statistics[Statistic.MoruvianShotKills];
				}
				else if (damageType.HasFlag(DamageType.DrivingObstacle))
				{
					++Gameplay.Instance.Hero.HeroProfile.Statistics[Statistic.MasherKills];
				}
			}

			return damageHurt;
		}

		public override bool CanMove()
		{
			return State != State_AttackUp
				&& State != State_AttackDown
				&& State != State_FlinchUp
				&& State != State_FlinchDown
				&& !drivingGridNavigator.IsTweeningY;
		}

		private void OnShoved(int direction)
		{
			// A direction of zero starts no flinch.
			if (direction > 0)
			{
				TrySetState(State_FlinchUp);
			}
			else if (direction < 0)
			{
				TrySetState(State_FlinchDown);
			}
		}
	}
}
