/*
 * Drives a projectile-shooting enemy that, when given a TargetSlot, steps toward that slot one
 * move at a time while it is in the grid and able to move. Awake builds a property block holding
 * three recolour values copied from RecolourMaterial. OnSpawned reapplies that block and clears
 * the target, so a reused truck starts with its colours and no destination.
 */
using UnityEngine;

namespace BELTENIX.Driving
{
	public class Truck : DrivingEnemy
	{
		public const string ATTACK_KEY_SHOOT = "Shoot";
        public ProjectileAttackData ShootAttackData;
		public Material RecolourMaterial;
		public MeshRenderer GafRenderer;

        protected ProjectileAttackState State_Shoot;
		protected MaterialPropertyBlock materialProperties;

		/// <summary>
		/// Slot the truck drives to, one slot at a time; -1 for none.
		/// </summary>
		public int TargetSlot { get; set; } = -1;

		protected override void Awake()
		{
			base.Awake();

			if (GafRenderer != null)
			{
				materialProperties = new MaterialPropertyBlock();

				if (RecolourMaterial != null)
				{
					materialProperties.SetColor("_RedColor", RecolourMaterial.GetColor("_RedColor"));
					materialProperties.SetColor("_GreenColor", RecolourMaterial.GetColor("_GreenColor"));
					materialProperties.SetColor("_BlueColor", RecolourMaterial.GetColor("_BlueColor"));
				}

				GafRenderer.SetPropertyBlock(materialProperties);
			}
		}

		protected override void OnSpawned()
		{
			base.OnSpawned();

			PostSoundEventWithPrefix("Motor");
			TargetSlot = -1;

			if (materialProperties != null)
			{
				GafRenderer.SetPropertyBlock(materialProperties);
			}
		}

        protected override void SetupStates()
        {
            base.SetupStates();

            State_Shoot = new ProjectileAttackState(this, ShootAttackData);
            State_Shoot.Transition = GoTo_State_Idle;
            StatesByKey.Add(ATTACK_KEY_SHOOT, State_Shoot);
        }

		protected override void Update()
		{
			base.Update();

			int slot = drivingGridNavigator.Slot;
			// Example: at slot 5 with TargetSlot 2, the truck requests Left each frame until it
			// reaches slot 2. A TargetSlot of -1 skips this.
			if (TargetSlot >= 0 && TargetSlot != slot && drivingGridNavigator.IsInDrivingGrid && CanMove())
				drivingGridNavigator.TryMove(TargetSlot < slot ? DirectionType.Left : DirectionType.Right);
		}

		public override bool CanAttack()
		{
			// The truck holds its attack until any vertical move has finished.
			return base.CanAttack() && !drivingGridNavigator.IsMovingY;
		}
    }
}
