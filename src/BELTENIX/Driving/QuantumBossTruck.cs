/*
 * Runs a boss truck that takes damage only from rockets, under the base rules. Machine-gun hits
 * play a block sound and raise a shield animation, and every other attack is ignored. The shield
 * clip starts at the body animator's progress within its current loop, so the two stay in phase. A
 * timer set to ShieldDuration later switches the shield to the off clip. Entering the shoot,
 * knocked-down or dying states restarts whichever shield clip the timer selects.
 */
using UnityEngine;

namespace BELTENIX.Driving
{
	public class QuantumBossTruck : BossTruck
	{
		public float ShieldDuration = 1f;
        public AnimationClip DeathIdleAnimation;
        public Animator Shield;
        public AnimationClip ShieldOnAnimation;
        public AnimationClip ShieldOffAnimation;

        private Animator animator;
        private float shieldTimer;

        protected override void Awake()
        {
            base.Awake();

			animator = GetComponent<Animator>();
		}

        protected override void SetupStates()
        {
            base.SetupStates();

            State_Shoot.OnEntered += RestartShieldAnimation;
            State_KnockedDown.OnEntered += RestartShieldAnimation;
            State_Dying.OnEntered += RestartShieldAnimation;
        }

        public override bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType)
        {
            if (heroAttackType == Hero.AttackType.MachineGun)
            {
                PostSoundEventWithPrefix("Block");

                // Only a hit that finds the shield off starts it and sets the timer. Further
                // machine-gun hits while the on clip plays leave the countdown running.
                if (Shield.GetCurrentAnimatorClipInfo(0)[0].clip != ShieldOnAnimation)
                {
                    // Example: a normalizedTime of 3.25 means the body is a quarter into its
                    // fourth loop, so the shield starts at 0.25.
                    float timeProgress = animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f;
                    Shield.Play(ShieldOnAnimation.name, 0, timeProgress);
                    shieldTimer = ShieldDuration;
                }

                return false;
            }

            if (heroAttackType == Hero.AttackType.Rocket)
                return base.CanBeHurt(damageType, heroAttackType);

            return false;
        }

        protected override void Update()
        {
            base.Update();

            // While calm and standing still, the truck drops to idle and starts the delayed attack
            // coroutine.
            if (State == State_Calm && !drivingGridNavigator.IsMoving)
            {
                TrySetState(State_Idle);
                StartCoroutine(DelaySpawnAttack());
            }

            if (shieldTimer > 0f)
            {
                shieldTimer -= Time.deltaTime;

                if (shieldTimer <= 0f)
                {
					float timeProgress = animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f;
					Shield.Play(ShieldOffAnimation.name, 0, timeProgress);
                }
            }
        }

        protected override void OnEnteredDrivingGrid()
        {
        }

        protected override void State_Dying_OnDone()
        {
            base.State_Dying_OnDone();

            Audio.PostEvent("Music_Boss_Victory");
            GetComponent<Animator>().Play(DeathIdleAnimation.name);
            RestartShieldAnimation();
        }

        private void RestartShieldAnimation()
        {
            AnimationClip activeShieldClip = shieldTimer > 0f ? ShieldOnAnimation : ShieldOffAnimation;
            Shield.Play(activeShieldClip.name, 0, 0f);
        }
	}
}
