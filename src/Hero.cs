/*
 * Drives the player character on top of Entity: it ties health to the saved hero profile and the
 * HUD, installs gamepad, keyboard and touch input, and builds its attack states from the move
 * items in the merged inventory. Attack damage is scaled by damage-boost items and by Super mode,
 * and auto-targeting tweens the hero up against a target. Inventory change events keep health,
 * maximum health, damage boosts, item colours and attack states up to date. HUD completion
 * animations trigger the transactions that turn collected pieces into containers. Death either
 * uses a revive item or counts the death, fails the active quest and sends the hero back to a
 * respawn door.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using BELTENIX;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Sound;
using BELTENIX.Saves;

/// <summary>
/// Signature of OnDamageDealt; the argument is the amount passed to NotifyDamageDealt.
/// </summary>
public delegate void DamageEventHandler(int damageDealt);

public class Hero : Entity
{
    #region Animations

    private const string HERO_ANIM_IDLE = "Idle";
    private const string HERO_ANIM_RUN = "Run";
    private const string HERO_ANIM_VACUUM_PULL = "VacuumPull";

    #endregion

    /// <summary>
    /// Each move owns one bit, so a damage boost can cover several moves and GetAttackDamage tests
    /// them with a bitwise AND. All sets bits 0 to 15, which covers every move defined here (bits 0
    /// to 13).
    /// </summary>
    [System.Flags]
    public enum AttackType
    {
        None = 0,
        Punch = 1 << 0,
        Kick = 1 << 1,
        KickLeft = 1 << 2,
        KickRight = 1 << 3,
        Slam = 1 << 4,
        Throw = 1 << 5,
        BattleCry = 1 << 6,
        PowerFist = 1 << 7,
        SpiritStrike = 1 << 8,
        Super = 1 << 9,
        Thrown = 1 << 10,
        MachineGun = 1 << 11,
        Rocket = 1 << 12,
        BoostFlame = 1 << 13,

        All = 0xFFFF
    }

    /// <summary>
    /// Whether the hero is walking through a door. Any value other than None disables the world
    /// collider and makes IsExecutingScriptedMove true.
    /// </summary>
    public enum TransitionType
    {
        None,
        Entering,
        Exiting
    }

    /// <summary>
    /// Vertical offset below the target's pivot used by exact snaps in SnapToTarget.
    /// </summary>
    private const float AUTO_TARGET_OFFSET_Y = 0.01f; //Offset of the auto targeted moves.
    private const float AUTO_TARGET_EASE_DURATION = 0.04f;  //Ease duration for auto targeted moves.
    /// <summary>
    /// Default value of the renderer's "_GreenColor" property. Super_OnEnded restores it.
    /// </summary>
    public static readonly Color NormalHairColor = new Color(0.34901960784313725f, 0.22745098039215686f, 0.19607843137254902f);
    /// <summary>
    /// Super mode cycles through these colours in order, one step every superHairColorSwapDelay
    /// seconds.
    /// </summary>
    public static readonly Color[] SuperHairColors = new Color[]
    {
        new Color(1.0f, 1.0f, 1.0f),
        new Color(176f/255, 239f/255, 1f, 1),
        new Color(26f/255, 209f/255, 1, 1),
        new Color(176f/255, 239f/255, 1f, 1)
    };
    public static readonly Color NormalBandsColour = new Color(0.8666667f, 0.20392157f, 0.13725491f);
    public static readonly Color PowerBandsColour = new Color(1, 0.9882353f, 0.3372549f);
    public static readonly Color NormalLegwarmersColour = new Color(0.972549f, 0.7882353f, 0.96862745f);
    public static readonly Color CarbonFiberLegwarmersColour = new Color(1, 0.6666667f, 0.27450982f);
    /// <summary>
    /// Health ratio at or below which the low-health audio loop is started.
    /// </summary>
    private const float HEALTH_CRITICAL_AUDIO_THRESHOLD = 0.15f;

    /// <summary>
    /// Added after SuperModeDamageMultiplier has been applied, and only while Super mode is active.
    /// </summary>
    public int SuperModeDamageAdder;
    public Bounds AutoTargetRangeNpc;
    /// <summary>
    /// Largest change in steering direction, in degrees, allowed between frames before the attack
    /// queue is cleared.
    /// </summary>
    public float AttackCancelDegrees = 30;
    public float SuperModeDamageMultiplier = 2;
    /// <summary>
    /// Seconds between hair colour steps in Super mode. With 0.1 and four colours, one full cycle
    /// takes 0.4 s.
    /// </summary>
    public float superHairColorSwapDelay = 0.1f;

    /// <summary>
    /// Invincibility that lasts past the end of flinch, knock-down or revive: the counter is
    /// lowered only after this many seconds.
    /// </summary>
    public float ExtraInvincibilityDuration = 0.5f;
    /// <summary>
    /// Time.timeScale used while the knocked-down animation plays after a killing blow.
    /// </summary>
    public float SlowMotionTimeScale = 0.25f;

    public event DamageEventHandler OnDamageDealt;

    private HeroProfile profile;
    public HeroProfile HeroProfile { get { return profile; } }
    /// <summary>
    /// Rebuilt from scratch by UpdateDamageBoosts from the boost items in the hero profile
    /// inventory.
    /// </summary>
    private List<HeroDamageBoost> damageBoosts = new List<HeroDamageBoost>();

    /// <summary>
    /// Floor surfaces the hero is currently standing on, keyed by type and z position. The entry
    /// with the lowest z picks the footstep sound.
    /// </summary>
    private HashSet<KeyValuePair<FloorSurface.FloorType, float>> floorSurfaceList = new HashSet<KeyValuePair<FloorSurface.FloorType, float>>();

    public AttackQueue AttackQueue { get; private set; }

    public Super Super { get; private set; }

    public MeshRenderer GafRenderer;

    public Animator SuperModeEffect;

    public AnimationClip ReviveAnimation;

    private Hero.TransitionType transitionState;

    /// <summary>
    /// The setter also switches the world collider, so the hero passes through colliders while a
    /// door transition is running.
    /// </summary>
    public Hero.TransitionType TransitionState 
    {
        get
        {
            return transitionState;
        }

        set
        {
            transitionState = value;

            this.WorldCollider.enabled = transitionState == Hero.TransitionType.None;
        }
    }

    /// <summary>
    /// Seconds built up toward the next hair colour step. After each step it keeps the leftover
    /// instead of returning to zero.
    /// </summary>
    private float nextSuperHairColor;
    private int superHairColorIndex;

    [ItemID(typeof(Item))]
    public UnityGuid HeartContainerPieceID;
    [ItemID(typeof(Item))]
    public UnityGuid HeartContainerID;
    [ItemID(typeof(Item))]
    public UnityGuid HeroHeartContainerID;
    [ItemID(typeof(Item))]
    public UnityGuid SuperTankPieceID;
    [ItemID(typeof(Item))]
    public UnityGuid SuperTankID;
    [ItemID(typeof(Item))]
    public UnityGuid HeroSuperTankID;
    [ItemID(typeof(ContainerItem))]
    public UnityGuid HealthItemID;
    [ItemID(typeof(Item))]
    public UnityGuid PowerBandsItemID;
    [ItemID(typeof(Item))]
    public UnityGuid CarbonFiberLegwarmersItemID;

    [ItemID(typeof(Item))]
    public UnityGuid HealthConsumableItemID;
    [ItemID(typeof(Item))]
    public UnityGuid SuperConsumableItemID;
    [ItemID(typeof(Item))]
    public UnityGuid ReviveConsumableItemID;
    public Consumable ReviveConsumable;

    protected ScriptedMoveState State_ScriptedMove;
    protected AnimationState State_Revive;

    public AnimationClip VacuumPullAnimation, VacuumIdleAnimation;
    protected AnimationState State_VacuumPull, State_VacuumIdle;

    /// <summary>
    /// When set, GetAttackDamage skips every modifier and returns int.MaxValue.
    /// </summary>
    [System.NonSerialized]
    public bool HasMaxDamage;

    public ParticleSystem DustFX;

    /// <summary>
    /// Layers that stop an auto-target snap. Built once in Awake.
    /// </summary>
    private int AUTO_TARGET_MASK;

    /// <summary>
    /// Steering from the previous frame. TryAbortQueuedAttack compares it with the current
    /// steering.
    /// </summary>
    private BELTENIX.Steering.Steering oldSteering;

    private GestureListener gestureListener;

    /// <summary>
    /// Callbacks from MoveTo gather here and run once, together, the next time the scripted move
    /// state exits.
    /// </summary>
    private System.Action scriptedMoveDone;

    /// <summary>
    /// Transaction components added in Awake. TryDoCompletionTransaction runs them on the hero
    /// profile inventory.
    /// </summary>
    private Transaction heartContainerFromPiecesTransaction;
    private Transaction heartContainerFromFullTransaction;

    private Transaction superTankFromPiecesTransaction;
    private Transaction superTankFromFullTransaction;

    public NodeCanvas.BehaviourTrees.BehaviourTree DollyMissingDialogueTree;
    public float DollyMissingDialogueCooldown = 10f;

    private NodeCanvas.BehaviourTrees.BehaviourTreeOwner behaviourTreeOwner;
    /// <summary>
    /// Cooldown left before the DollyMissing dialogue may start again. Update counts it down.
    /// </summary>
    private float dollyMissingTimer = 0f;

    /// <summary>
    /// Tracks whether the low-health start event has been sent, so each start or stop event is
    /// posted only once per crossing of the threshold.
    /// </summary>
    private bool healthCriticalAudioOn;

    /// <summary>
    /// One block shared by all colour keys. Each SetMaterialColor call adds to it and re-applies
    /// the whole block, so colours set earlier are kept.
    /// </summary>
    private MaterialPropertyBlock materialProperties;

    public Animator PowerFistMk2;
    public AnimationClip PowerFistMk2Animation;

    [ItemID(typeof(Item))]
    public UnityGuid PowerFist1ItemID;
    [ItemID(typeof(Item))]
    public UnityGuid PowerFist2ItemID;

    public Animator BattleCryMk2Back;
    public AnimationClip BattleCryMk2BackAnimation;
    public Animator BattleCryMk2Front;
    public AnimationClip BattleCryMk2FrontAnimation;

    [ItemID(typeof(Item))]
    public UnityGuid BattleCry1ItemID;
    [ItemID(typeof(Item))]
    public UnityGuid BattleCry2ItemID;
    
    public Animator SpiritStrikeMk2Back;
    public AnimationClip SpiritStrikeMk2BackAnimation;
    public Animator SpiritStrikeMk2Front;
    public AnimationClip SpiritStrikeMk2FrontAnimation;

    [ItemID(typeof(Item))]
    public UnityGuid SpiritStrike1ItemID;
    [ItemID(typeof(Item))]
    public UnityGuid SpiritStrike2ItemID;

    protected override void Awake()
    {
        // Profile assigned before base.Awake so that HeroProfile is already set when the rest of
        // startup reads it.
        profile = SaveSystem.Instance.CurrentSaveProfile.HeroProfile;

        base.Awake();

        AUTO_TARGET_MASK = LayerMask.GetMask("Default", "EnemiesSolid", "Props", "HeroObstacles", "Obstacles") | 1;

        AttackQueue = new AttackQueue(this, true);

        Health.OnHurt += ShakeScreenOnHurt;
        Health.OnChanged += Health_OnChanged;

        BELTENIX.Gameplay.Instance.Hud.HealthBar.SetHealth(Health);

        HeroProfile.Inventory.Changed += OnHeroProfileInventoryChanged;
        BELTENIX.Gameplay.Instance.MergedInventory.Changed += OnInventoryChanged;

        BELTENIX.Gameplay.Instance.Hud.CompletionAnimationDone = TryDoCompletionTransaction;

        materialProperties = new MaterialPropertyBlock();
        SetMaterialColor("_GreenColor", NormalHairColor);

        // Four heart pieces become four units of the hero heart container, and one whole heart
        // container (below) also gives four. Each container therefore raises maximum health by
        // four.
        heartContainerFromPiecesTransaction = gameObject.AddComponent<Transaction>();
        heartContainerFromPiecesTransaction.Costs = new Inventory();
        heartContainerFromPiecesTransaction.Costs[HeartContainerPieceID] = 4;
        heartContainerFromPiecesTransaction.Rewards = new Inventory();
        heartContainerFromPiecesTransaction.Rewards[HeroHeartContainerID] = 4;

        heartContainerFromFullTransaction = gameObject.AddComponent<Transaction>();
        heartContainerFromFullTransaction.Costs = new Inventory();
        heartContainerFromFullTransaction.Costs[HeartContainerID] = 1;
        heartContainerFromFullTransaction.Rewards = new Inventory();
        heartContainerFromFullTransaction.Rewards[HeroHeartContainerID] = 4;

        // Super tanks go the same way, but one tank is made from four pieces or from one whole
        // tank.
        superTankFromPiecesTransaction = gameObject.AddComponent<Transaction>();
        superTankFromPiecesTransaction.Costs = new Inventory();
        superTankFromPiecesTransaction.Costs[SuperTankPieceID] = 4;
        superTankFromPiecesTransaction.Rewards = new Inventory();
        superTankFromPiecesTransaction.Rewards[HeroSuperTankID] = 1;

        superTankFromFullTransaction = gameObject.AddComponent<Transaction>();
        superTankFromFullTransaction.Costs = new Inventory();
        superTankFromFullTransaction.Costs[SuperTankID] = 1;
        superTankFromFullTransaction.Rewards = new Inventory();
        superTankFromFullTransaction.Rewards[HeroSuperTankID] = 1;

        // The dialogue owner is created only when a tree is assigned. It does nothing when enabled
        // and stops when disabled, so it runs only when TryPlayDollyMissingDialogue starts it.
        if (DollyMissingDialogueTree != null)
        {
            behaviourTreeOwner = gameObject.AddComponent<NodeCanvas.BehaviourTrees.BehaviourTreeOwner>();
            behaviourTreeOwner.blackboard = gameObject.AddComponent<NodeCanvas.Blackboard>();
            behaviourTreeOwner.BT = DollyMissingDialogueTree;
            behaviourTreeOwner.runForever = false;
            behaviourTreeOwner.onEnable = NodeCanvas.GraphOwner.EnableAction.DoNothing;
            behaviourTreeOwner.onDisable = NodeCanvas.GraphOwner.DisableAction.StopBehaviour;
        }

        UpdateDamageItemColours();
    }

    /// <summary>
    /// Removes the handlers and HUD hooks set in Awake, so the HUD and the shared inventories keep
    /// no references to a destroyed hero.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        Health.OnHurt -= ShakeScreenOnHurt;
        Health.OnChanged -= Health_OnChanged;

        BELTENIX.Gameplay.Instance.Hud.HealthBar.SetHealth(null);

        HeroProfile.Inventory.Changed -= OnHeroProfileInventoryChanged;
        BELTENIX.Gameplay.Instance.MergedInventory.Changed -= OnInventoryChanged;

        BELTENIX.Gameplay.Instance.Hud.CompletionAnimationDone = null;
    }

    /// <summary>
    /// Writes one colour into the shared property block and re-applies it to GafRenderer. Other
    /// colour keys already in the block stay as they are.
    /// </summary>
    private void SetMaterialColor(string key, Color color)
    {
        materialProperties.SetColor(key, color);
        GafRenderer.SetPropertyBlock(materialProperties);
    }

    public void ResetFloorSurface()
    {
        floorSurfaceList.Clear();

        OnFloorSurfaceChanged();
    }

    public void AddFloorSurface(FloorSurface floorSurface)
    {
        floorSurfaceList.Add(new KeyValuePair<FloorSurface.FloorType, float>(floorSurface.Type, floorSurface.transform.position.z));

        OnFloorSurfaceChanged();
    }

    /// <summary>
    /// Removal builds the key again from the surface's current z, so it only matches if the surface
    /// is at the same z as when it was added.
    /// </summary>
    public void RemoveFloorSurface(FloorSurface floorSurface)
    {
        floorSurfaceList.Remove(new KeyValuePair<FloorSurface.FloorType, float>(floorSurface.Type, floorSurface.transform.position.z));

        OnFloorSurfaceChanged();
    }

    /// <summary>
    /// With surfaces present, the one with the lowest z sets the footstep switch. With none, the
    /// current room's zone floor is used. If there is no zone, the switch is left unchanged.
    /// </summary>
    private void OnFloorSurfaceChanged()
    {
        if (floorSurfaceList.Count > 0)
        {
            var floorSurface = floorSurfaceList.MinBy(f => f.Value);

            Audio.SetSwitch("SW_Footsteps", floorSurface.Key.ToString(), gameObject);
        }
        else
        {
            var zone = BELTENIX.Gameplay.Instance.Navigator.CurrentRoom.Zone;

            if (zone != null)
            {
                Audio.SetSwitch("SW_Footsteps", zone.FloorSurface.ToString(), gameObject);
            }
        }
    }

    /// <summary>
    /// Multipliers from every matching boost are applied first and the product is rounded up, then
    /// the flat adders are added, then Super mode multiplies, rounds up and adds its own adder.
    /// Example: base 5, one matching boost of ×1.5 and +1, Super ×2 and adder 0: 7.5 rounds up to
    /// 8, plus 1 gives 9, doubled gives 18.
    /// </summary>
    public override int GetAttackDamage(AttackData attackData)
    {
        if (HasMaxDamage)
            return int.MaxValue;

        var damage = base.GetAttackDamage(attackData);
        // The cast requires the hero's attack data to implement IHeroAttackData.
        var heroAttackData = (IHeroAttackData)attackData;

        float finalDamage = damage;

        foreach (var db in damageBoosts)
        {
            if ((heroAttackData.HeroAttackType & db.AttackType) != AttackType.None)
            {
                finalDamage *= db.DamageMultiplier;
            }
        }

        damage = Mathf.CeilToInt(finalDamage);

        foreach (var db in damageBoosts)
        {
            if ((heroAttackData.HeroAttackType & db.AttackType) != AttackType.None)
            {
                damage += db.DamageAdder;
            }
        }

        if (Super.IsSuperModeActive)
        {
            damage = Mathf.CeilToInt(damage * SuperModeDamageMultiplier);
            damage += SuperModeDamageAdder;
        }

        return damage;
    }

    /// <summary>
    /// Tweens the hero so that its contact point, an offset from the hero's position, rests against
    /// the target's damage bounds. It returns true when the path was clear or the contact point
    /// already touched the target. It returns false when a box cast along the path hit something,
    /// in which case the hero moves to the hit point instead.
    /// </summary>
    public bool SnapToTarget(Entity target, Vector2 contactPoint, bool exact = false)
    {
        var targetPosition = (Vector2)target.transform.position;
        var targetBounds = target.DamageCollider.bounds;

        var currentPosition = (Vector2)transform.position;
        var destination = default(Vector2);

        // Exact mode picks the side from the hero's facing, since a negative x scale means the
        // hero faces left and stands at the target's right edge. It also lines the hero up
        // vertically with the target, just below its pivot.
        if (exact)
        {
            var left = transform.lossyScale.x < 0;

            destination.x = left ?
                            targetBounds.max.x + contactPoint.x :
                            targetBounds.min.x - contactPoint.x;

            destination.y = targetPosition.y - AUTO_TARGET_OFFSET_Y;
        }
        else
        {
            // Already touching: no move is needed.
            if (targetBounds.ContainsXY(contactPoint + currentPosition))
                return true;

            // Non-exact mode picks the nearer side on each axis, from where the target is relative
            // to the hero.
            var snapLeft = (targetPosition.x - currentPosition.x) < 0;
            var snapDown = (targetPosition.y - currentPosition.y) < 0;

            destination.x = snapLeft ?
                            targetBounds.max.x + contactPoint.x :
                            targetBounds.min.x - contactPoint.x;

            destination.y = snapDown ?
                            targetBounds.max.y + contactPoint.y :
                            targetBounds.min.y - contactPoint.y;
        }

        var direction = destination - currentPosition;

        // Casts the hero's world collider box along the whole path, against AUTO_TARGET_MASK, so
        // the snap never tweens through an obstacle.
        var hit = Physics2D.BoxCast(currentPosition, WorldCollider.bounds.size, 0, direction, direction.magnitude, AUTO_TARGET_MASK);

        if (hit.collider != null)
        {
            destination = hit.point;
        }

        transform
            .DOMove(new Vector3(destination.x, destination.y, transform.position.z), AUTO_TARGET_EASE_DURATION)
            .SetEase(Ease.OutSine);

        return hit.collider == null;
    }

    /// <summary>
    /// Attacks are also blocked during door transitions, scripted moves and non-gameplay camera
    /// modes.
    /// </summary>
    public override bool CanAttack()
    {
        return base.CanAttack() && !IsExecutingScriptedMove();
    }

    /// <summary>
    /// Super mode and the flinch state both make the hero immune, on top of the base rules.
    /// </summary>
    public override bool CanBeHurt(DamageType damageType, AttackType heroAttackType)
    {
        return base.CanBeHurt(damageType, heroAttackType) && !Super.IsSuperModeActive && State != State_Flinch;
    }

    /// <summary>
    /// The target is handed to the state before entering it. If TrySetState does not enter the
    /// state, the callback stays queued until the scripted move state next exits.
    /// </summary>
    public void MoveTo(Vector2 target, System.Action onDoneCallback = null)
    {
        State_ScriptedMove.PreEnter(target);

        if (onDoneCallback != null)
        {
            scriptedMoveDone += onDoneCallback;
        }

        TrySetState(State_ScriptedMove);
    }

    private void ScriptedMove_Exited()
    {
        if (scriptedMoveDone != null)
        {
            scriptedMoveDone();
        }

        scriptedMoveDone = null;
    }

    /// <summary>
    /// True during a door transition, while in the scripted move state, or whenever the camera is
    /// not in gameplay mode.
    /// </summary>
    public bool IsExecutingScriptedMove()
    {
        return TransitionState != TransitionType.None || State == State_ScriptedMove || BELTENIX.Gameplay.Instance.CameraController.Mode != CameraMode.Gameplay;
    }

    /// <summary>
    /// The scripted move state must be checked first, because IsExecutingScriptedMove is true in
    /// that state and would otherwise stop the move it is driving.
    /// </summary>
    public override bool CanMove()
    {
        if (State == State_ScriptedMove)
            return true;

        if (IsExecutingScriptedMove())
            return false;

        return base.CanMove();
    }

    public bool TryInteractingWithNPC()
    {
        var npc = FindClosestFacingNPC();

        if (npc != null)
        {
            npc.OnHeroInteraction(this);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Among all NPCs that accept interaction from this hero, returns the one nearest in the XY
    /// plane by squared distance, or null when there are none.
    /// </summary>
    private Npc FindClosestFacingNPC()
    {
        var interactableNpcs = FindObjectsOfType<Npc>().Where(npc => npc.CanHeroInteract(this));
        return interactableNpcs.MinByOrDefault(npc => Vector2.SqrMagnitude(transform.position.XY() - npc.transform.position.XY()));
    }

    public void NotifyDamageDealt(int damageDealt)
    {
        if (OnDamageDealt != null)
            OnDamageDealt(damageDealt);
    }

    /// <summary>
    /// Clears the current move direction and stops gesture input, so no movement continues while
    /// paused.
    /// </summary>
    public override void OnPause()
    {
        base.OnPause();

        GetComponent<HeroMoveGestureHandler>().ResetDirection();
        gestureListener.enabled = false;
    }

    public override void OnResume()
    {
        base.OnResume();

        gestureListener.enabled = true;
    }

    /// <summary>
    /// Health starts with its maximum taken from the merged inventory, at the health item's
    /// container ID, and its value taken from the profile. A saved value that counts as dead is
    /// refilled. Health_OnChanged(0) then pushes the starting value to audio and back to the
    /// profile.
    /// </summary>
    protected override void SetupComponents()
    {
        base.SetupComponents();

        Health.MaxValue = BELTENIX.Gameplay.Instance.MergedInventory[ItemDatabase.Instance.GetItem<ContainerItemData>(HealthItemID).ContainerID];
        Health.Set(HeroProfile.Inventory[HealthItemID]);

        if (Health.IsDead())
            Health.ResetToFull();

        Health_OnChanged(0);

        HeroGamepadHandler gamepadHandler = gameObject.AddComponent<HeroGamepadHandler>();

        gamepadHandler.AttackY = AttackType.Throw;
        gamepadHandler.AttackX = AttackType.Punch;
        gamepadHandler.AttackA = AttackType.Slam;
        gamepadHandler.AttackB = AttackType.Kick;
        gamepadHandler.AttackLeftShoulder = AttackType.BattleCry;
        gamepadHandler.AttackRightShoulder = AttackType.BattleCry;

        HeroKeyboardHandler keyboardHandler = gameObject.AddComponent<HeroKeyboardHandler>();

        keyboardHandler.AttackI = AttackType.Throw;
        keyboardHandler.AttackJ = AttackType.Punch;
        keyboardHandler.AttackK = AttackType.Slam;
        keyboardHandler.AttackL = AttackType.Kick;

        keyboardHandler.Attack1 = AttackType.PowerFist;
        keyboardHandler.Attack2 = AttackType.BattleCry;
        keyboardHandler.Attack3 = AttackType.SpiritStrike;

        var moveGestureHandler = gameObject.AddComponent<HeroMoveGestureHandler>();

        moveGestureHandler.TouchCenterPullRadius = 0.2f;
        moveGestureHandler.ZeroThreshold = 0.05f;

        var actionGestureHandler = gameObject.AddComponent<HeroActionGestureHandler>();

        actionGestureHandler.DoubleTapMaximumDelay = 0.4f;
        actionGestureHandler.DoubleTapMaximumHoldtime = 0.5f;
        actionGestureHandler.DoubleTapThresholdDistance = 0.5f;
        actionGestureHandler.DragDistanceThreshold = 0.4f;
        actionGestureHandler.HoldThreshold = 0.15f;
        actionGestureHandler.SwipeThresholdLength = 0.2f;
        actionGestureHandler.SwipeTimeout = 0.32f;

        actionGestureHandler.AttackTap = AttackType.Punch;
        actionGestureHandler.AttackSwipeUp = AttackType.Throw;
        actionGestureHandler.AttackSwipeDown = AttackType.Slam;
        actionGestureHandler.AttackSwipeLeft = AttackType.KickLeft;
        actionGestureHandler.AttackSwipeRight = AttackType.KickRight;

        // The touch screen is split: the left handler steers movement and the right handler reads
        // attack gestures. The listener feeds gestures to the splitter.
        GestureSectionSplitter gestureSplitter = gameObject.AddComponent<GestureSectionSplitter>();
        gestureSplitter.LeftGestureHandler = moveGestureHandler;
        gestureSplitter.RightGestureHandler = actionGestureHandler;

        gestureListener = gameObject.AddComponent<GestureListener>();
        gestureListener.GestureHandler = gestureSplitter;

        // Super must be attached to the same GameObject. Update, GetAttackDamage and CanBeHurt all
        // read it.
        Super = GetComponent<Super>();
        Super.OnStarted += Super_OnStarted;
        Super.OnEnded += Super_OnEnded;

        var trigger = GetComponentInChildren<AnimationTriggerHandler>();

        trigger.OnTrigger += OnTrigger;
    }

    /// <summary>
    /// Restarts the hair cycle at the first colour with no time built up, so every Super activation
    /// shows the same sequence.
    /// </summary>
    private void Super_OnStarted()
    {
        SuperModeEffect.SetTrigger("Activate");

        superHairColorIndex = 0;
        nextSuperHairColor = 0;
        SetMaterialColor("_GreenColor", SuperHairColors[superHairColorIndex]);
    }

    private void Super_OnEnded()
    {
        SetMaterialColor("_GreenColor", NormalHairColor);
    }

    /// <summary>
    /// Starts the dialogue tree when one exists and the cooldown has run out, or at once when
    /// ignoreTimer is set. Each start resets the cooldown to DollyMissingDialogueCooldown.
    /// </summary>
    public void TryPlayDollyMissingDialogue(bool ignoreTimer = false)
    {
        if (behaviourTreeOwner != null && behaviourTreeOwner.BT != null)
        {
            if (ignoreTimer || dollyMissingTimer <= 0)
            {
                behaviourTreeOwner.StartBehaviour();
                dollyMissingTimer = DollyMissingDialogueCooldown;
            }
        }
    }

    /// <summary>
    /// UpdateDamageBoosts runs before any attack, and RebuildAttackMoves runs last because it
    /// registers State_VacuumPull, which must be created first.
    /// </summary>
    protected override void SetupStates()
    {
        base.SetupStates();

        UpdateDamageBoosts();

        State_ScriptedMove = new ScriptedMoveState(this);
        State_Revive = new AnimationState(this, ReviveAnimation, 0, false, false);

        State_VacuumPull = new AnimationState(this, VacuumPullAnimation, 0, false, false);
        State_VacuumIdle = new AnimationState(this, VacuumIdleAnimation, 0, false, false);

        // Flinch and knock-down raise InvincibleCounter on entry. On exit, EndExtraInvincibility
        // lowers it only after ExtraInvincibilityDuration.
        State_Flinch.OnEntered += () => InvincibleCounter++;
        State_Flinch.OnExited += EndExtraInvincibility;

        State_KnockedDown.OnEntered += () => InvincibleCounter++;
        State_KnockedDown.OnExited += EndExtraInvincibility;

        State_ScriptedMove.OnExited += ScriptedMove_Exited;
        State_ScriptedMove.Transition = State_ScriptedMove_OnDone;

        // The increase on entering the revive state is matched by the delayed decrease that Revive
        // schedules when the state exits.
        State_Revive.OnEntered += () => InvincibleCounter++;
        State_Revive.OnExited += Revive;
        State_Revive.Transition = GoTo_State_Idle;

        // The vacuum pull plays once and then stays in the vacuum idle state.
        State_VacuumPull.Transition = () => TrySetState(State_VacuumIdle);

        RebuildAttackMoves();
    }

    protected override void SetupSteering()
    {
        base.SetupSteering();

        // Steering sources are added in this order: scripted move, then the touch move handler,
        // then device input.
        BELTENIX.Steering.PrioritySteering prioritySteering = new BELTENIX.Steering.PrioritySteering();
        prioritySteering.AddBehaviour(State_ScriptedMove);
        prioritySteering.AddBehaviour(GetComponent<HeroMoveGestureHandler>());
        prioritySteering.AddBehaviour(new BELTENIX.Steering.InputSteering());

        Steering.Behaviour = prioritySteering;
    }

    protected override void Update()
    {
        base.Update();

        // Queued attacks only start when the current state allows attacking.
        if (State.CanAttack())
        {
            AttackQueue.ExecuteNextAttack();
        }

        UpdateSuperHairColor();
        TryAbortQueuedAttack();

        if (dollyMissingTimer > 0)
        {
            dollyMissingTimer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Clears queued attacks when movement input starts from rest, or when its direction turns by
    /// more than AttackCancelDegrees. Example: last frame (1,0) and this frame (1,1) make 45°,
    /// which is more than 30°, so the queue is cleared.
    /// </summary>
    private void TryAbortQueuedAttack()
    {
        var newSteering = Steering.Behaviour.GetSteering(Steering);

        bool oldHasInput = oldSteering.Velocity != null && oldSteering.Velocity.Value != Vector2.zero;
        bool newHasInput = newSteering.Velocity != null && newSteering.Velocity.Value != Vector2.zero;

        if (!oldHasInput && newHasInput || oldHasInput && newHasInput && Vector2.Angle(oldSteering.Velocity.Value, newSteering.Velocity.Value) > AttackCancelDegrees)
        {
            AttackQueue.Clear();
        }

        oldSteering = newSteering;
    }

    /// <summary>
    /// Advances the colour index once for each built-up delay. The leftover time is kept, so the
    /// step rate does not drift with frame time.
    /// </summary>
    private void UpdateSuperHairColor()
    {
        if (Super.IsSuperModeActive)
        {
            nextSuperHairColor += Time.deltaTime;

            if (nextSuperHairColor > superHairColorSwapDelay)
            {
                nextSuperHairColor -= superHairColorSwapDelay;
                // The index is incremented and then wrapped, so after the last colour it goes back
                // to 0.
                superHairColorIndex = ++superHairColorIndex % SuperHairColors.Length;

                SetMaterialColor("_GreenColor", SuperHairColors[superHairColorIndex]);
            }
        }
    }

    /// <summary>
    /// Owning at least one of an item in the merged inventory recolours the matching material
    /// channel: power bands change the red channel and carbon fiber legwarmers change the blue
    /// channel.
    /// </summary>
    private void UpdateDamageItemColours()
    {
        if (BELTENIX.Gameplay.Instance.MergedInventory[PowerBandsItemID] > 0)
            SetMaterialColor("_RedColor", PowerBandsColour);
        else
            SetMaterialColor("_RedColor", NormalBandsColour);


        if (BELTENIX.Gameplay.Instance.MergedInventory[CarbonFiberLegwarmersItemID] > 0)
            SetMaterialColor("_BlueColor", CarbonFiberLegwarmersColour);
        else
            SetMaterialColor("_BlueColor", NormalLegwarmersColour);
    }

    /// <summary>
    /// Runs when the hero is removed after a death: it counts the death, marks the active quest as
    /// failed, ends it, and respawns the hero with full health.
    /// </summary>
    protected override void Remove()
    {
        HeroProfile.Statistics[Statistic.HeroDeaths]++;

        BELTENIX.Gameplay.Instance.Quests.SetFailureStatus("Failure_Reason_MCDeath");
        QuestController.ActiveQuestRuntime?.End(false);

        ReturnToStart(true);
    }

    public YieldInstruction ReturnToStart(bool resetHealth)
    {
        return StartCoroutine(ReturnToStartProcess(resetHealth));
    }

    /// <summary>
    /// The respawn door is read before waiting, because the quest is cleared during the wait. With
    /// no active quest, or no door set on it, the start node of the door graph is used. Health is
    /// restored only after the quest has fully ended.
    /// </summary>
    private IEnumerator ReturnToStartProcess(bool resetHealth)
    {
        Gameplay.Instance.Hud.PauseButton.enabled = false;

        var activeQuest = QuestController.ActiveQuest;

        var respawnDoor = activeQuest != null && activeQuest.RespawnDoor != null ? activeQuest.RespawnDoor : DoorGraph.Instance.StartNode;

        while (QuestController.ActiveQuest != null) // Wait until quest has ended
        {
            yield return null;
        }

        if (resetHealth)
        {
            Revive();
        }

        yield return Gameplay.Instance.Navigator.ExitDoor(this, respawnDoor);
    }

    /// <summary>
    /// Each revive adds to the resurrection count and schedules one delayed decrease of
    /// InvincibleCounter.
    /// </summary>
    protected override void Revive()
    {
        base.Revive();

        HeroProfile.Statistics[Statistic.HeroResurrections]++;
        StartCoroutine(EndExtraInvincibilityPeriod());
    }

    /// <summary>
    /// Slow motion starts on every killing blow. A revive consumable that is used successfully
    /// sends the hero to the revive state instead of the base death handling.
    /// </summary>
    protected override void OnKilled(DamageType damageType, bool spawnDeathSpawns = true)
    {
        StartCoroutine(SlowMotion(KnockedDownAnimation.length));

        if (ReviveConsumable != null && ReviveConsumable.Use(this))
        {
            TrySetState(State_Revive);
        }
        else
        {
            base.OnKilled(damageType, spawnDeathSpawns);
        }
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so at a time scale of 0.25 an animation 1 s long holds
    /// slow motion for 4 real seconds.
    /// </summary>
    private IEnumerator SlowMotion(float duration)
    {
        Time.timeScale = SlowMotionTimeScale;

        yield return new WaitForSeconds(duration);

        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Mirrors health into the profile inventory and the audio parameter. Example with a maximum of
    /// 20: a value of 3 gives 0.15, which starts the low-health sound, and a later value of 4 gives
    /// 0.2, which stops it.
    /// </summary>
    private void Health_OnChanged(int delta)
    {
        HeroProfile.Inventory[HealthItemID] = Health.Value;

        float processedHealthRatio = Mathf.Clamp(((float)Health.Value / (float)Health.MaxValue), 0, Health.MaxValue);
        Audio.SetRTPC("Player_Health", processedHealthRatio);

        if (processedHealthRatio <= HEALTH_CRITICAL_AUDIO_THRESHOLD && !healthCriticalAudioOn)
        {
            Audio.PostEvent("KO_Health_Low_Start");
            healthCriticalAudioOn = true;
        }
        else if (processedHealthRatio > HEALTH_CRITICAL_AUDIO_THRESHOLD && healthCriticalAudioOn)
        {
            Audio.PostEvent("KO_Health_Low_Stop");
            healthCriticalAudioOn = false;
        }
    }

    /// <summary>
    /// Setting the hero heart container count changes maximum health, and any change to the health
    /// item sets the health value. Adding heart pieces or containers refills health and queues a
    /// HUD animation. Adding super tank pieces or tanks only queues a HUD animation.
    /// </summary>
    private void OnHeroProfileInventoryChanged(Inventory inventory, ItemData key, int amount, InventoryChangedType type)
    {
        if (type == InventoryChangedType.Set && key.ItemID == HeroHeartContainerID)
        {
            Health.MaxValue = amount;
        }

        if (key.ItemID == HealthItemID)
        {
            Health.Set(amount);
        }

        if (type == InventoryChangedType.Add)
        {
            if (key.ItemID == HeartContainerPieceID && amount > 0)
            {
                Health.ResetToFull();

                Gameplay.Instance.Hud.EnqueueCompletionAnimation(BELTENIX.UI.Hud.Hud.CompletionAnimationInfo.AnimationType.Heart, amount);
            }

            if (key.ItemID == HeartContainerID && amount > 0)
            {
                Health.ResetToFull();

                Gameplay.Instance.Hud.EnqueueCompletionAnimation(BELTENIX.UI.Hud.Hud.CompletionAnimationInfo.AnimationType.Heart);
            }

            if (key.ItemID == SuperTankPieceID && amount > 0)
            {
                Gameplay.Instance.Hud.EnqueueCompletionAnimation(BELTENIX.UI.Hud.Hud.CompletionAnimationInfo.AnimationType.SuperBar, amount);
            }

            if (key.ItemID == SuperTankID && amount > 0)
            {
                Gameplay.Instance.Hud.EnqueueCompletionAnimation(BELTENIX.UI.Hud.Hud.CompletionAnimationInfo.AnimationType.SuperBar);
            }
        }
    }

    /// <summary>
    /// Maximum health follows the hero heart container count, and health is refilled after each
    /// conversion.
    /// </summary>
    private void UpdateHealth()
    {
        Health.MaxValue = HeroProfile.Inventory[HeroHeartContainerID];
        Health.ResetToFull();
    }

    /// <summary>
    /// Only runs for a piece count of 0 or 4. The pieces transaction is tried before the whole-item
    /// one, and at most one purchase happens per call.
    /// </summary>
    private void TryDoCompletionTransaction(BELTENIX.UI.Hud.Hud.CompletionAnimationInfo info)
    {
        if (info.Pieces != 0 && info.Pieces != 4)
            return;

        if (info.Type == BELTENIX.UI.Hud.Hud.CompletionAnimationInfo.AnimationType.Heart)
        {
            if (heartContainerFromPiecesTransaction.CanBuy(HeroProfile.Inventory))
            {
                heartContainerFromPiecesTransaction.Buy(HeroProfile.Inventory);
                UpdateHealth();
            }
            else if (heartContainerFromFullTransaction.CanBuy(HeroProfile.Inventory))
            {
                heartContainerFromFullTransaction.Buy(HeroProfile.Inventory);
                UpdateHealth();
            }
        }
        else if (info.Type == BELTENIX.UI.Hud.Hud.CompletionAnimationInfo.AnimationType.SuperBar)
        {
            if (superTankFromPiecesTransaction.CanBuy(HeroProfile.Inventory))
            {
                superTankFromPiecesTransaction.Buy(HeroProfile.Inventory);
            }
            else if (superTankFromFullTransaction.CanBuy(HeroProfile.Inventory))
            {
                superTankFromFullTransaction.Buy(HeroProfile.Inventory);
            }
        }
    }

    /// <summary>
    /// Called for every change to the merged inventory. Boosts and colours are always refreshed,
    /// but attack states are rebuilt only when the changed item is a move item.
    /// </summary>
    private void OnInventoryChanged(Inventory inventory, ItemData key, int amount, InventoryChangedType type)
    {
        UpdateDamageBoosts();
        UpdateDamageItemColours();

        var moveItem = key as HeroMoveItemData;

        if (moveItem != null)
            RebuildAttackMoves();
    }

    private void UpdateDamageBoosts()
    {
        damageBoosts.Clear();

        if (BELTENIX.Gameplay.Instance != null)
            damageBoosts.AddRange(HeroProfile.Inventory.Items.Select(pair => pair.Key).OfType<HeroDamageBoostItemData>().Select(db => db.GetDamageBoost()));
    }

    /// <summary>
    /// Builds a new key-to-state map. For each move key, only moves whose Order equals the highest
    /// Order among moves with that key get a state. Example: two moves sharing a key with Order 1
    /// and 2 produce a state only for the Order 2 move. Each state returns to idle when it
    /// finishes.
    /// </summary>
    private void RebuildAttackMoves()
    {
        Dictionary<string, IEntityState> statesByKey = new Dictionary<string, IEntityState>();

        var allAttackMoves = BELTENIX.Gameplay.Instance.MergedInventory.Items
            .Select(kv => kv.Key)
            .OfType<HeroMoveItemData>()
            .Select(moveItem => moveItem.GetAttackMove()).ToList();

        foreach (var heroMove in allAttackMoves)
        {
            var moves = allAttackMoves.Where(move => move.Key == heroMove.Key).ToList();

            IHeroAttackMove greatestOrder = null;

            foreach (var move in moves)
            {
                if (greatestOrder == null || greatestOrder.Order < move.Order)
                {
                    greatestOrder = move;
                }
            }

            if (heroMove.Order >= greatestOrder.Order)
            {
                var state = heroMove.CreateState(this);

                state.Transition = GoTo_State_Idle;
                statesByKey.Add(heroMove.Key, state);
            }
        }

        StatesByKey = statesByKey;
        // The vacuum pull and Entity's keys are added after the rebuild because they are not
        // inventory moves.
        StatesByKey.Add(HERO_ANIM_VACUUM_PULL, State_VacuumPull);
        StatesByKey.Add(STATE_KEY_KNOCKED_DOWN, State_KnockedDown);
        StatesByKey.Add(STATE_KEY_TAUNT, State_Taunt);
        StatesByKey.Add(STATE_KEY_IDLE, State_Idle);
    }

    private void EndExtraInvincibility()
    {
        StartCoroutine(EndExtraInvincibilityPeriod());
    }

    /// <summary>
    /// Ends one unit of invincibility after the extra delay, so the hero stays immune for that long
    /// after the state ends.
    /// </summary>
    private IEnumerator EndExtraInvincibilityPeriod()
    {
        yield return new WaitForSeconds(ExtraInvincibilityDuration);
        InvincibleCounter--;
    }

    /// <summary>
    /// When the scripted move ends an entering transition, the transition is cleared, which turns
    /// the world collider back on. An exiting transition is left as it is. The hero then returns to
    /// idle.
    /// </summary>
    void State_ScriptedMove_OnDone()
    {
        if (TransitionState == TransitionType.Entering)
        {
            TransitionState = TransitionType.None;
        }

        GoTo_State_Idle();
    }

    /// <summary>
    /// Hits that deal no damage do not shake the camera.
    /// </summary>
    private void ShakeScreenOnHurt(int damage)
    {
        if (damage > 0)
            BELTENIX.Gameplay.Instance.CameraController.Shake(CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f);
    }

    /// <summary>
    /// Handles animation event keys: "Shake" shakes the camera, and each Mk2 key plays its effect
    /// animators by clip name.
    /// </summary>
    private void OnTrigger(string key)
    {
        if (key == "Shake")
        {
            BELTENIX.Gameplay.Instance.CameraController.Shake(CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f);
        }

        if (key == "PowerFistMk2")
        {
            PowerFistMk2.Play(PowerFistMk2Animation.name);
        }

        if (key == "BattleCryMk2")
        {
            BattleCryMk2Back.Play(BattleCryMk2BackAnimation.name);
            BattleCryMk2Front.Play(BattleCryMk2FrontAnimation.name);
        }

        if (key == "SpiritStrikeMk2")
        {
            SpiritStrikeMk2Back.Play(SpiritStrikeMk2BackAnimation.name);
            SpiritStrikeMk2Front.Play(SpiritStrikeMk2FrontAnimation.name);
        }
    }
}
