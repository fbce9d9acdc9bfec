/*
 * Drives the player's car in the driving sequence. Each Update reads keyboard requests first, then
 * handles rockets, the machine gun and the booster in that order, while gesture callbacks set the
 * shot-request flags and trigger lane changes and boosts. Machine-gun fire and boosting both raise
 * a shared Overheat value, and while IsOverheated is set neither can start. Each boost runs a
 * paused DOTween sequence that Awake builds once. The car's health is mirrored into the hero's
 * inventory and drives the low-health audio. On removal, the hero's saved health is restored, the
 * quest fails and a coroutine sends the hero back through a respawn door.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GAF.Core;
using UnityEngine;
using Random = UnityEngine.Random;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Saves;
using BELTENIX.UI;
using BELTENIX.UI.Hud;

namespace BELTENIX.Driving
{
	[RequireComponent(typeof(DrivingGridNavigator))]
	public class HeroCar : Entity
	{
		public const string STATE_KEY_LANE_CHANGE = "LaneChange";
		public const string STATE_KEY_BOOST = "Boost";
		public const string STATE_KEY_MACHINE_GUN = "MachineGun";
		public const string STATE_KEY_ROCKET = "Rocket";
		/// <summary>
		/// Health fraction at or below which the low-health audio loop starts: 2 of 8 points gives
		/// 0.25, which is enough.
		/// </summary>
		private const float HEALTH_CRITICAL_AUDIO_THRESHOLD = 0.25f;

		private static HeroCar _instance;
		/// <summary>
		/// Heat from 0 to 1, shared by the machine gun and the boost; it is written only through
		/// Overheat, so it stays clamped.
		/// </summary>
		private float overheat;
		private bool isOverheated;
		private int rocketAmmo;
		private AnimationState State_LaneChange;
		private AnimationState State_Boost;
		private HeroCarProjectileAttackState State_MachineGun;
		private HeroCarProjectileAttackState State_Rocket;
		/// <summary>
		/// Time.time after which the machine-gun state may start again; a shot needs Time.time to
		/// be strictly greater.
		/// </summary>
		private float nextMachineGunShotTime = 0;
		private float nextRocketShotTime = 0;
		/// <summary>
		/// Set by gestures or the A key and read in Update. The rocket flag is cleared every frame
		/// whether a rocket fires or not, but the machine-gun flag stays set until a release or a
		/// swipe.
		/// </summary>
		private bool machinegunShotRequested = false;
		private bool rocketShotRequested = false;
		private GestureListener gestureListener;
		private RocketPanel rocketPanel;
		private bool healthCriticalAudioOn = false;
		/// <summary>
		/// The hero's health, captured in SetupComponents before it is reset to full and written
		/// back in Remove.
		/// </summary>
		private int heroHealth;
		private DrivingTarget drivingTarget;
		/// <summary>
		/// ScrollSpeed as it was at Awake; every boost eases back down to this speed.
		/// </summary>
		private float scrollSpeedInitial;
		private Sequence boostSequence;
		/// <summary>
		/// True from the start of a boost until its ramp-down ends, so no new boost can begin while
		/// the speed is still easing back.
		/// </summary>
		private bool boostCooldown;
		private FollowRoad followRoad;

		public float ExtraInvincibilityDuration = 0.5f;
		public float MGShotDelay = 0.075f;
		public float MGHeatFillRate = 0.4f;
		public float HeatCooldownRate = 0.3f;
		public float RocketShotDelay = 2f;
		public int MaxRocketAmmo = 3;
		public float BoostDuration = 3f;
		public float BoostScrollSpeedIncrease = 10f;
		public float BoostHeatFillRate = 0.5f;

		public MeshRenderer GafRenderer;
		public HeroProjectileAttackData MachinegunAttackData;
		public HeroProjectileAttackData RocketAttackData;
		public Vector2 LeftBulletOffset;
		public Vector2 RightBulletOffset;
		public GameObject Booster;
		
		// State animations
		[ItemID(typeof(Item))] public UnityGuid LaneChangeItemID;
		[ItemID(typeof(Item))] public UnityGuid BoostItemID;
		[ItemID(typeof(Item))] public UnityGuid MGItemID;
		[ItemID(typeof(Item))] public UnityGuid RocketItemID;
		public AnimationClip LaneChangeAnimation;
		public AnimationClip BoostAnimation;
		public AnimationClip MachineGunAnimation;
		public AnimationClip RocketAnimation;
		
		// Death animation
		public Animator ExplosionGafAnimator;
		public AnimationClip ExplosionAnimation;
		
		// Particles
		public ParticleSystem MachineGunParticlesOver;
		public ParticleSystem MachineGunParticlesUnder;
		
		// Slow motion
		public float SlowMotionTimeScale = 0.25f;
		private MaterialPropertyBlock materialProperties;
		
		// Health Item
		[ItemID(typeof(SimpleItem))] public UnityGuid HealthItemID;

		// Overheat
		public Animator MGOverheat;
		public AnimationClip MGOverheatIdle;
		public AnimationClip MGOverheatFlinch;
		private SpriteRenderer mgOverheatSprite;

		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so it is null before the car wakes and after it
		/// is destroyed.
		/// </summary>
		public static HeroCar Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Assignments pass through Clamp01, so heating past 1 or cooling below 0 stops at the
		/// bound. CheckOverheat depends on the value reaching exactly 0 or 1.
		/// </summary>
		public float Overheat
		{
			get { return overheat; }
			private set { overheat = value.Clamp01(); }
		}

		public bool IsOverheated
		{
			get { return isOverheated; }
			// Reacts only when the value flips. Clearing it hides the overheat sprite. Setting it
			// shows the sprite unless the car is boosting or firing; in that case
			// TryShowMachineGunOverheat shows it when that state exits.
			private set
			{
				bool wasOverheated = isOverheated;
				isOverheated = value;
				if (isOverheated != wasOverheated)
				{
					if (wasOverheated)
					{
						PostSoundEventWithPrefix("Overheat_Stop");
						mgOverheatSprite.enabled = false;
					}
					else
					{
						PostSoundEventWithPrefix("Overheat_Start");
						if (State != State_Boost && State != State_MachineGun)
							mgOverheatSprite.enabled = true;
					}
				}
			}
		}

		public int RocketAmmo
		{
			get
			{
				return rocketAmmo;
			}
			// Clamped to 0..MaxRocketAmmo, and the HUD panel is told only on a real change. With
			// MaxRocketAmmo 3, assigning 5 stores 3, and assigning 3 again notifies nothing.
			set
			{
				value = value.Clamp(0, MaxRocketAmmo);
				if (value != rocketAmmo)
				{
					rocketAmmo = value;
					if (rocketPanel != null)
						rocketPanel.OnRocketAmmoChanged(rocketAmmo);
				}
			}
		}

		public DrivingGridNavigator DrivingGridNavigator { get; private set; }

		/// <summary>
		/// True exactly while the Booster object is active. The boost sequence turns it on at the
		/// start and off after the hold, not at the end of the ramp-down.
		/// </summary>
		public bool IsBoosting
		{
			get
			{
				return Booster.activeInHierarchy;
			}
		}

		protected override void Awake()
		{
			_instance = this;
			base.Awake();
			followRoad = GetComponent<FollowRoad>();
			DrivingGridNavigator = GetComponent<DrivingGridNavigator>();
			DrivingGridNavigator.ChangedLane += OnChangedLane;

			mgOverheatSprite = MGOverheat.GetComponent<SpriteRenderer>();
			mgOverheatSprite.enabled = false;
			
			// Both setters see their current values here, so no overheat sound is posted.
			Overheat = 0;
			IsOverheated = false;
			nextMachineGunShotTime = 0;
			nextRocketShotTime = 0;
			
			// These four subscriptions and ChangedLane are removed again in OnDestroy.
			Health.OnHurt += ShakeScreenOnHurt;
			Health.OnChanged += Health_OnChanged;
			Health.OnChanged += Gameplay.Instance.Hud.OnHeroHealthChanged;
			Gameplay.Instance.Hero.HeroProfile.Inventory.Changed += OnHeroProfileInventoryChanged;
			Gameplay.Instance.Hud.CarHealthBar.SetHealth(Health);
			Gameplay.Instance.Hud.CarHeatBar.Hookup(this);
			Booster.SetActive(false);
			rocketPanel = Gameplay.Instance.Hud.CarRocketPanel;
			RocketAmmo = 0;
			drivingTarget = DrivingTarget.Instance;
			scrollSpeedInitial = drivingTarget.ScrollSpeed;
			
			AnimationTriggerHandler triggerHandler = this.GetComponentInChildren<AnimationTriggerHandler>();
			triggerHandler.OnTrigger += OnTrigger;
			
			// Built once and replayed with Restart: auto-kill is off so it survives completion,
			// and it is paused so building it does not start a boost. With BoostDuration 3, the
			// boost starts at 0s and speed rises over 1.5s, then holds for 1.5s. At 3s the booster
			// turns off, the speed eases back over 1.5s, and boostCooldown clears at 4.5s.
			boostSequence = DOTween.Sequence().SetAutoKill(false);
			boostSequence.PrependCallback(() => {
				Booster.SetActive(true);
				boostCooldown = true;
				FlinchOnlyInIdle = true;
				PostSoundEventWithPrefix("Boost_On");
				Gameplay.Instance.CameraController.Shake(CameraController.SHAKE_STRENGTH_DEFAULT, BoostDuration);
			});
			// The target speed is evaluated once, here, from the ScrollSpeed at Awake. For
			// example, 20 plus a BoostScrollSpeedIncrease of 10 gives 30 for every later boost.
			boostSequence.Append(DOTween.To(() => DrivingTarget.Instance.ScrollSpeed, (s) => DrivingTarget.Instance.ScrollSpeed = s, drivingTarget.ScrollSpeed+BoostScrollSpeedIncrease, BoostDuration / 2));
			boostSequence.AppendInterval(BoostDuration / 2);
			boostSequence.AppendCallback(() => {
				PostSoundEventWithPrefix("Boost_Off");
				FlinchOnlyInIdle = false;
				Booster.SetActive(false);
			});
			boostSequence.Append(DOTween.To(() => DrivingTarget.Instance.ScrollSpeed, (s) => DrivingTarget.Instance.ScrollSpeed = s, scrollSpeedInitial, BoostDuration / 2));
			boostSequence.AppendCallback(() => {
				boostCooldown = false;
			});
			boostSequence.Pause();

			// Created before UpdateDamageItemColours, which writes into it.
			materialProperties = new MaterialPropertyBlock();
			UpdateDamageItemColours();

			PostSoundEventWithPrefix("Motor");
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (healthCriticalAudioOn)
				Audio.PostEvent("KO_Health_Low_Stop");
			// Restores normal time only when destruction cut off the slow-motion coroutine while
			// it still held its scale.
			if (Time.timeScale == SlowMotionTimeScale)
				Time.timeScale = 1;
			boostSequence.Kill();
			DrivingGridNavigator.ChangedLane -= OnChangedLane;
			Health.OnHurt -= ShakeScreenOnHurt;
			Health.OnChanged -= Health_OnChanged;
			Health.OnChanged -= Gameplay.Instance.Hud.OnHeroHealthChanged;
			Gameplay.Instance.Hero.HeroProfile.Inventory.Changed -= OnHeroProfileInventoryChanged;
			// Clearing the target here, not Gameplay.HeroCar because of the timing of destruction (done after HeroCar)
			Gameplay.Instance.EnemyTarget = null;
			Gameplay.Instance.Hud.CarHealthBar.SetHealth(null);
			Gameplay.Instance.Hud.CarHeatBar.Unhook();
			_instance = null;
			Gameplay.Instance.Hud.OnHeroHealthChanged(0);
		}

		protected override void Start()
		{
			base.Start();
			Gameplay.Instance.EnemyTarget = this;
			// Occupants are cleared before Setup places the car on the grid.
			DrivingTarget.Instance.ClearAllOccupants();
			DrivingGridNavigator.Setup(true);
		}
		
		protected override void SetupComponents()
		{
			base.SetupComponents();
			// Remembers the hero's health before refilling it, so Remove can write it back when
			// the car is lost.
			heroHealth = Gameplay.Instance.Hero.Health.Value;
			Gameplay.Instance.Hero.Health.ResetToFull();
			Health.ResetToFull();
			Health_OnChanged(0); // Called to make sure the HealthItem gets updated

			// One splitter feeds two handlers: its left handler drives lane changes and boosts,
			// and its right handler drives shooting. The listener is kept so OnPause and OnResume
			// can switch input off and on.
			EventGestureHandler moveGestureHandler = gameObject.AddComponent<EventGestureHandler>();
			moveGestureHandler.GestureChanged += OnMoveGestureChanged;
			EventGestureHandler actionGestureHandler = gameObject.AddComponent<EventGestureHandler>();
			actionGestureHandler.GestureChanged += OnActionGestureChanged;
			GestureSectionSplitter gestureSectionSplitter = gameObject.AddComponent<GestureSectionSplitter>();
			gestureSectionSplitter.LeftGestureHandler = moveGestureHandler;
			gestureSectionSplitter.RightGestureHandler = actionGestureHandler;
			gestureListener = gameObject.AddComponent<GestureListener>();
			gestureListener.GestureHandler = gestureSectionSplitter;
		}

		private void OnMoveGestureChanged(EventGestureHandler.GestureType oldType, EventGestureHandler.GestureType newType, EventGestureHandler.GestureState state, TouchInfo touchInfo)
		{
			// Acts once per swipe, when the swipe is detected; the direction is the displacement
			// in inches from the start of the touch. The lane-change item gates both lane moves
			// and boosting. A right swipe boosts only from PlayerSlot and only with the boost
			// item.
			if (state == EventGestureHandler.GestureState.Detected && newType == EventGestureHandler.GestureType.Swipe)
			{
				if (Gameplay.Instance.MergedInventory[LaneChangeItemID] > 0)
				{
					Vector2 swipeDirection = touchInfo.PositionInches - touchInfo.InitialPositionInches;
					DirectionType directionType = swipeDirection.ToDirectionType();
					if (directionType == DirectionType.Up || directionType == DirectionType.Down)
					{
						bool moved = DrivingGridNavigator.TryMove(directionType);
						if (moved) TrySetState(State_LaneChange);
					}
					else if (directionType == DirectionType.Right && DrivingGridNavigator.Slot == DrivingTarget.PlayerSlot)
					{
						if (Gameplay.Instance.MergedInventory[BoostItemID] > 0)
						{
							bool boosted = TryStartBoost();
							if (boosted)
								TrySetState(State_Boost);
						}
					}
				}
			}
		}

		private void OnActionGestureChanged(EventGestureHandler.GestureType oldType, EventGestureHandler.GestureType newType, EventGestureHandler.GestureState state, TouchInfo touchInfo)
		{
			// Branch order matters. A release that ends a swipe fires a rocket and leaves the
			// machine-gun flag alone. Any other release, or the start of a swipe, stops the
			// machine gun. A detected tap or double tap starts fire that lasts until one of those
			// happens.
			if (oldType == EventGestureHandler.GestureType.Swipe && state == EventGestureHandler.GestureState.Released)
			{
				// Rocket shooting when sliding
				rocketShotRequested = true;
			}
			else if (state == EventGestureHandler.GestureState.Released || newType == EventGestureHandler.GestureType.Swipe)
			{
				machinegunShotRequested = false;
			}
			else if (state == EventGestureHandler.GestureState.Detected)
			{
				// Machine-gun shooting when pressing screen
				if (newType == EventGestureHandler.GestureType.Tap || newType == EventGestureHandler.GestureType.DoubleTap)
				{
					machinegunShotRequested = true;
				}
			}
		}

		protected override void SetupStates()
		{
			base.SetupStates();
			// Each state created here transitions back to idle when it is done.
			State_LaneChange = new AnimationState(this, LaneChangeAnimation, 0, false, true);
			State_LaneChange.Transition = GoTo_State_Idle;
			State_Boost = new AnimationState(this, BoostAnimation, BoostDuration, false);
			State_Boost.Transition = GoTo_State_Idle;
			State_Rocket = new HeroCarProjectileAttackState(this, RocketAttackData, RocketAttackData.ProjectileSource, false);
			State_Rocket.Transition = GoTo_State_Idle;
			// The left offset becomes the attack data's ProjectileSource and the right offset is
			// passed separately. OnMachinegunFired uses the Fired flag to pick a particle system.
			MachinegunAttackData.ProjectileSource = LeftBulletOffset;
			State_MachineGun = new HeroCarProjectileAttackState(this, MachinegunAttackData, RightBulletOffset, true, lastShotTopSpawn: true);
			State_MachineGun.OnExited += delegate {
				MachineGunParticlesOver.Stop();
				MachineGunParticlesUnder.Stop();
			};
			State_MachineGun.Transition = GoTo_State_Idle;
			State_MachineGun.Fired += OnMachinegunFired;
			
			// The overheat overlay restarts its idle clip when idle, lane change, boost or rocket
			// is entered, and its flinch clip on flinch. Boost and machine-gun fire are the states
			// in which overheating does not show the sprite, so their exits show it if the gun is
			// still overheated.
			State_Idle.OnEntered += PlayMachineGunOverheatIdle;
			State_LaneChange.OnEntered += PlayMachineGunOverheatIdle;
			State_Boost.OnEntered += PlayMachineGunOverheatIdle;
			State_Boost.OnExited += TryShowMachineGunOverheat;
			State_MachineGun.OnExited += TryShowMachineGunOverheat;
			State_Rocket.OnEntered += PlayMachineGunOverheatIdle;
			State_Flinch.OnEntered += PlayMachineGunOverheatFlinch;

			StatesByKey.Add(STATE_KEY_LANE_CHANGE, State_LaneChange);
			StatesByKey.Add(STATE_KEY_BOOST, State_Boost);
			StatesByKey.Add(STATE_KEY_MACHINE_GUN, State_MachineGun);
			StatesByKey.Add(STATE_KEY_ROCKET, State_Rocket);
		}

		protected override void Update()
		{
			base.Update();
			
			// Order matters: input sets the requests first, then the rocket, machine gun and
			// booster act on them in the same frame.
			UpdateInput();
			UpdateRocketLauncher();
			UpdateMachineGun();
			UpdateBooster();
		}
		
		private void UpdateInput()
		{
			// Keyboard controls skip the item checks of the gesture path. W and S move lanes
			// without entering the lane-change state. A is read with GetKey, so holding it
			// requests a rocket every frame, limited by RocketShotDelay and ammo.
			if (Input.GetKeyDown(KeyCode.W))
				DrivingGridNavigator.TryMove(DirectionType.Up);
			if (Input.GetKeyDown(KeyCode.S))
				DrivingGridNavigator.TryMove(DirectionType.Down);
			if (Input.GetKeyDown(KeyCode.D))
			{
				bool boosted = TryStartBoost();
				if (boosted)
					TrySetState(State_Boost);
			}
			if (Input.GetKey(KeyCode.A))
				rocketShotRequested = true;
		}

		private void UpdateRocketLauncher()
		{
			if (rocketShotRequested)
			{
				// Cleared before the checks, so a request that cannot fire now is dropped rather
				// than queued.
				rocketShotRequested = false;
				// Needs ammo, an elapsed cooldown and the rocket item. Ammo is spent only when the
				// state switch succeeds, and never while the car is invincible. With
				// RocketShotDelay 2, a rocket at 10s allows the next one after 12s.
				if (RocketAmmo > 0 && Time.time > nextRocketShotTime && Gameplay.Instance.MergedInventory[RocketItemID] > 0)
				{
					if (TrySetState(State_Rocket))
					{
						PostSoundEventWithPrefix(STATE_KEY_ROCKET);
						if (!Health.Invincible) RocketAmmo--;
						Gameplay.Instance.Hero.HeroProfile.Statistics[Statistic.ShotsFiredCar]++;
						nextRocketShotTime = Time.time + RocketShotDelay;
					}
				}
			}
		}
		
		private void UpdateMachineGun()
		{
			// Heat grows on every frame that fire is held, even when the state cannot attack yet.
			// With MGHeatFillRate 0.4, continuous fire overheats after about 2.5s.
			if (machinegunShotRequested && !IsOverheated && Gameplay.Instance.MergedInventory[MGItemID] > 0)
			{
				Overheat += Time.deltaTime * MGHeatFillRate;
				if (State.CanAttack() && Time.time > nextMachineGunShotTime)
				{
					if (TrySetState(State_MachineGun))
						nextMachineGunShotTime = Time.time + MGShotDelay;
				}
			}
			// Cooldown
			if (IsOverheated)
				Overheat -= HeatCooldownRate * Time.deltaTime;
			else if (!machinegunShotRequested && !IsOverheated)
				Overheat -= HeatCooldownRate * Time.deltaTime;
			// Cooling runs while overheated or while fire is not held. Once the gun locks at 1, a
			// HeatCooldownRate of 0.3 needs about 3.3s to reach 0 and unlock it.
			CheckOverheat();
		}

		private void UpdateBooster()
		{
			if (IsBoosting)
			{
				// UpdateMachineGun has already cooled the heat this frame when fire is not held.
				// With the default rates, boosting alone therefore nets 0.5 - 0.3 = 0.2 per
				// second, and firing during a boost adds 0.4 + 0.5 = 0.9 per second.
				Overheat += BoostHeatFillRate * Time.deltaTime;
			}
			// One TryMove per frame steps the car right toward BoostSlot while boosting, and back
			// left to PlayerSlot once the booster is off.
			if (IsBoosting && DrivingGridNavigator.Slot < DrivingTarget.BoostSlot)
				DrivingGridNavigator.TryMove(DirectionType.Right);
			else if (!IsBoosting && DrivingGridNavigator.Slot > DrivingTarget.PlayerSlot)
				DrivingGridNavigator.TryMove(DirectionType.Left);
			CheckOverheat();
		}

		/// <summary>
		/// Hysteresis: between 0 and 1 the flag keeps its value, so an overheated gun stays locked
		/// until heat falls all the way to 0.
		/// </summary>
		private void CheckOverheat()
		{
			// Trigger
			if (Overheat <= 0)
				IsOverheated = false;
			else if (Overheat >= 1)
				IsOverheated = true;
		}

		public override int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool forceHurt = false, bool spawnDeathSpawns = true)
		{
			int hurt = 0;
			// An invincible or dead car takes nothing and starts no invincibility window.
			// Otherwise the window starts even when the base call dealt 0 damage.
			if (!IsInvincible && !IsDead())
			{
				// forceHurt is always passed as true here, because this override has already done
				// its own invincibility and death checks.
				hurt = base.Hurt(attacker, damage, damageType, impactSound, heroAttackType, knockbackForce, true, spawnDeathSpawns);
				if (hurt > 0)
				{
					if (!Health.IsDead())
					{
						PostSoundEventWithPrefix("Damaged");
					}
					// The damage flash plays only when a non-negative shader layer index is set.
					if (shaderLayerIndex >= 0)
					{
						Animator.Play("Damage", shaderLayerIndex, 0f);
					}
				}
				StartHurtInvincibilityPeriod();
			}
			return hurt;
		}

		protected override void Remove()
		{
			// The car is gone: the hero's health returns to the value saved in SetupComponents,
			// the loss is counted, the quest is failed and ended, and the hero is sent back.
			Gameplay.Instance.Hero.Health.Set(heroHealth);
			Gameplay.Instance.Hero.HeroProfile.Statistics[Statistic.TimesKilledByCar]++;
			Gameplay.Instance.Quests.SetFailureStatus("Failure_Reason_MCDeath");
			QuestController.ActiveQuestRuntime?.End(false);
			ReturnToStart(true);
		}
		
		public YieldInstruction ReturnToStart(bool resetHealth)
		{
			return StartCoroutine(ReturnToStartProcess(resetHealth));
		}
		
		private IEnumerator ReturnToStartProcess(bool resetHealth)
		{
			Quest activeQuest = QuestController.ActiveQuest;
			// The door is chosen before waiting, while the quest that names it is still active.
			// With no quest, or a quest without a respawn door, the graph's start node is used.
			DoorNode respawnDoor =
				activeQuest != null && activeQuest.RespawnDoor != null ?
					activeQuest.RespawnDoor : DoorGraph.Instance.StartNode;
					
			// Checks every frame until no quest is active, then waits for the hero's exit through
			// the door to finish.
			while (QuestController.ActiveQuest != null)
				yield return null;
			yield return Gameplay.Instance.Navigator.ExitDoor(Gameplay.Instance.Hero, respawnDoor);
		}

		protected override void OnKilled(DamageType damageType, bool spawnDeathSpawns = true)
		{
			// WaitForSeconds runs on scaled time, so at a SlowMotionTimeScale of 0.25 a 1s death
			// clip holds slow motion for about 4s of real time.
			StartCoroutine(SlowMotion(DeathAnimation.length));
			base.OnKilled(damageType, spawnDeathSpawns);
		}

		private IEnumerator SlowMotion(float duration)
		{
			Time.timeScale = SlowMotionTimeScale;
			yield return new WaitForSeconds(duration);
			Time.timeScale = 1;
		}

		private void Health_OnChanged(int delta)
		{
			// Mirrors the car's health into the hero's health item; OnHeroProfileInventoryChanged
			// reads that item back into Health.
			Gameplay.Instance.Hero.HeroProfile.Inventory[HealthItemID] = Health.Value;
			
			float healthRatio = Mathf.Clamp(((float)Health.Value / Health.MaxValue), 0, Health.MaxValue);
			Audio.SetRTPC("Player_Health", healthRatio);
			// The flag keeps the start and stop events from being posted again and again. With
			// MaxValue 8, dropping to 2 gives 0.25 and starts the loop; rising to 3 gives 0.375
			// and stops it.
			if (healthRatio <= HEALTH_CRITICAL_AUDIO_THRESHOLD && !healthCriticalAudioOn)
			{
				Audio.PostEvent("KO_Health_Low_Start");
				healthCriticalAudioOn = true;
			}
			else if (healthRatio > HEALTH_CRITICAL_AUDIO_THRESHOLD && healthCriticalAudioOn)
			{
				Audio.PostEvent("KO_Health_Low_Stop");
				healthCriticalAudioOn = false;
			}
		}
        
		public override bool CanMove()
		{
			return !IsDead();
		}

		public override void OnPause()
		{
			base.OnPause();
			gestureListener.enabled = false;
			// Pending shots are cleared, so fire does not start again by itself after OnResume
			// re-enables gestures.
			machinegunShotRequested = false;
			rocketShotRequested = false;
			GoTo_State_Idle();
		}

		public override void OnResume()
		{
			base.OnResume();
			gestureListener.enabled = true;
		}
		
		private void StartHurtInvincibilityPeriod()
		{
			// A counter rather than a flag, so overlapping hurt windows nest: each window adds 1
			// now and removes 1 after ExtraInvincibilityDuration.
			InvincibleCounter++;
			StartCoroutine(EndExtraInvincibilityPeriod());
		}

		private IEnumerator EndExtraInvincibilityPeriod()
		{
			yield return new WaitForSeconds(ExtraInvincibilityDuration);
			InvincibleCounter--;
		}

		private bool TryStartBoost()
		{
			// Refused while the booster is active, while overheated, or during the ramp-down
			// cooldown. Restart replays the prebuilt sequence from its first callback.
			if (IsBoosting || IsOverheated || boostCooldown)
				return false;
			boostSequence.Restart();
			return true;
		}

		private void ShakeScreenOnHurt(int damage)
		{
			if (damage > 0)
				Gameplay.Instance.CameraController.Shake(CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f);
		}

		private void OnTrigger(string key)
		{
			// The Explode key comes from an animation trigger; it starts the visual explosion and
			// the fall back along the road.
			if (key == "Explode")
				PlayExplosion();
		}

		private void PlayExplosion()
		{
			PostSoundEventWithPrefix("Exploded");
			ExplosionGafAnimator.gameObject.SetActive(true);
			ExplosionGafAnimator.Play(ExplosionAnimation.name);
			followRoad.FallBack(true);
		}
		
		private void UpdateDamageItemColours()
		{
			// Sets the material's _RedColor and _BlueColor to match the hero's equipped items, as
			// read through the merged inventory.
			if (Gameplay.Instance.MergedInventory[Gameplay.Instance.Hero.PowerBandsItemID] > 0)
				SetMaterialColor("_RedColor", Hero.PowerBandsColour);
			else
				SetMaterialColor("_RedColor", Hero.NormalBandsColour);
			if (Gameplay.Instance.MergedInventory[Gameplay.Instance.Hero.CarbonFiberLegwarmersItemID] > 0)
				SetMaterialColor("_BlueColor", Hero.CarbonFiberLegwarmersColour);
			else
				SetMaterialColor("_BlueColor", Hero.NormalLegwarmersColour);
		}

		private void SetMaterialColor(string key, Color color) {
			// The same property block is reused, so each call also reapplies the colours set
			// before it.
			materialProperties.SetColor(key, color);
			GafRenderer.SetPropertyBlock(materialProperties);
		}

		private void OnMachinegunFired(bool firedMainLast)
		{
			PostSoundEventWithPrefix("Shoot");
			// Emits one particle into the over or the under system, depending on which source
			// fired last.
			if (firedMainLast)
				MachineGunParticlesOver.Emit(1);
			else
				MachineGunParticlesUnder.Emit(1);
		}

		private void OnHeroProfileInventoryChanged(Inventory inventory, ItemData key, int amount, InventoryChangedType type)
		{
			// Only the health item is applied; all other inventory changes are ignored.
			if (key.ItemID == HealthItemID)
				Health.Set(amount);
		}

		private void OnChangedLane(bool shoved)
		{
			PostSoundEventWithPrefix("Change_Line");
			if (shoved)
				PostSoundEventWithPrefix("Change_Line_Shoved");
		}

		private void PlayMachineGunOverheatIdle()
		{
			MGOverheat.Play(MGOverheatIdle.name, 0, 0f);
		}

		private void PlayMachineGunOverheatFlinch()
		{
			MGOverheat.Play(MGOverheatFlinch.name, 0, 0f);
		}

		private void TryShowMachineGunOverheat()
		{
			// Shows the overlay after boost or machine-gun fire if the gun is still overheated;
			// the IsOverheated setter handles hiding it.
			if (IsOverheated)
				mgOverheatSprite.enabled = true;
		}
	}
}
