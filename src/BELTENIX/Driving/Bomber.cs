/*
 * Defines an Enemy that can only attack once its spawning state has finished. SetupStates marks it
 * Spawned before the base setup, adds a projectile "Shoot" state that returns to idle, and chains
 * StartBombing onto the spawning transition. StartBombing turns on the flag that CanAttack
 * requires and disables the baked GAF animator. Motor and Gone sound events are posted on Awake
 * and OnDestroy.
 */
namespace BELTENIX.Driving
{
    public class Bomber : Enemy
    {
        public const string ATTACK_KEY_SHOOT = "Shoot";

        public ProjectileAttackData BombAttackData;
        public float BombFallDuration;

        protected BomberProjectileAttackState State_Shoot;

        bool bombing;

        protected override void Awake()
        {
            base.Awake();
            
            PostSoundEventWithPrefix("Motor");
        }

        protected override void SetupStates()
        {
            Spawned = true;
            base.SetupStates();

            State_Shoot = new BomberProjectileAttackState(this, BombAttackData);
            State_Shoot.Transition = GoTo_State_Idle;
            StatesByKey.Add(ATTACK_KEY_SHOOT, State_Shoot);

            State_Spawning.Transition += StartBombing;
        }

        public override bool CanAttack()
        {
            return base.CanAttack() && bombing;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            PostSoundEventWithPrefix("Gone");
        }

        private void StartBombing()
        {
            bombing = true;
            GetComponentInChildren<GAF.Core.GAFBakedAnimator>().enabled = false;
        }
    }
}
