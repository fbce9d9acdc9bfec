/*
 * Spawns enemies from the Combatants list into a shared "Enemies" pool and ends the encounter once
 * enough of them are defeated. A battle moves from NotActivated to Activated through any 2D
 * trigger contact, the first hero door exit, or TurnOn. BeginBattle resets the combatants, hooks
 * enemy-count audio to the group counts, locks doors and turns on child ICustomizable components.
 * While the battle is Activated, each Update spawns combatants whose delay has passed and whose
 * BattleGroup has room, sums the weight still standing, and then either restarts (Infinite) or
 * calls EndBattle(true). EndBattle turns the children off, unlocks doors and, on success, persists
 * the battle and shows the go arrow.
 */
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Items.Drops;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BELTENIX.Battles
{
    /// <summary>
    /// Automatically spawns and keeps track of enemies
    /// </summary>
    [RequireComponent(typeof(World.Persistable))]
    public class Battle : MonoBehaviour, IDefeatable, IPausable, Quests.ICustomizable
    {
        /// <summary>
        /// Every Battle uses this one pool: Preload reuses it when another battle has already
        /// created it, and Spawn passes the name to each entity.
        /// </summary>
        private const string SPAWN_POOL_NAME = "Enemies";

        public Color Color;
        /// <summary>
        /// The battle completes when the summed weight of undefeated combatants is at or below
        /// this. For example, undefeated weights 3, 2 and 1 with CompletionWeight 1 give 6, so the
        /// battle goes on; once the 3 and the 2 die the sum is 1, so it completes with one enemy
        /// still alive.
        /// </summary>
        public int CompletionWeight;
        /// <summary>
        /// When set, completion calls BeginBattle again instead of EndBattle, so Update never moves
        /// the battle to Defeated.
        /// </summary>
        public bool Infinite;
        public bool LockDoors;
        /// <summary>
        /// When set, every Landmine in the scene gets infinite aggro radius once no non-landmine
        /// combatant is alive.
        /// </summary>
        public bool AggroFinalMines;
        public UI.Hud.GoArrow.Direction ArrowOnComplete;

        [HideInInspector]
        public List<Combatant> Combatants = new List<Combatant>();
        [HideInInspector]
        public List<BattleGroup> BattleGroups = new List<BattleGroup>();

        /// <summary>
        /// Seconds since the last BeginBattle, compared against Combatant.Delay. It only grows in
        /// frames where Update runs and the battle is not complete, so pausing also stops it.
        /// </summary>
        private float battleTimer;
        private DefeatableState state;
        private SpawnPool spawnPool;
        /// <summary>
        /// Gates only TurnOn and the door-exit start; trigger contact starts the battle regardless.
        /// </summary>
        public bool AutoStart = true;

        /// <summary>
        /// The empty delegate lets State invoke the event without a null check.
        /// </summary>
        public event DefeatableEvent OnStateChanged = delegate { };

        public PauseFlags PauseFlags
        {
            get
            {
                return PauseFlags.World;
            }
        }

        public DefeatableState State
        {
            get
            {
                return state;
            }
            private set
            {
                // Assigning the current value raises nothing, so an Infinite restart (Activated to
                // Activated) fires no OnStateChanged.
                if (state != value)
                {
                    var old = state;
                    state = value;
                    OnStateChanged(old, state);
                }
            }
        }

        /// <summary>
        /// Enemies created by the DeathSpawned events of spawned enemies. While alive they keep
        /// allDead false.
        /// </summary>
        private List<Enemy> deathSpawns = new List<Enemy>();

        void Reset()
        {
            // Runs when the component is added or reset in the editor. The layer choice decides
            // which colliders produce the trigger callbacks below, and the Persistable is stored
            // in the zone inventory.
            gameObject.layer = LayerMask.NameToLayer("HeroTrigger");

            var persistable = gameObject.GetAddComponent<World.Persistable>();
            persistable.InventoryType = InventoryType.Zone;
        }

        void Awake()
        {
            PauseStack.Instance.AddPausable(this);
            Preload();

            Gameplay.Instance.Navigator.DoorExitFinished += OnHeroDoorExitFinished;
        }

        void OnHeroDoorExitFinished()
        {
            // This is a one-shot handler: it unsubscribes after the first door exit, whether or
            // not that exit started the battle.
            if(AutoStart && gameObject.activeInHierarchy)
            {
                TryBeginBattle();
            }

            Gameplay.Instance.Navigator.DoorExitFinished -= OnHeroDoorExitFinished;
        }

        public void TurnOn(bool initial)
        {
            gameObject.SetActive(true);
            // The battle only starts here when the hero is not in a transition.
            if (AutoStart && Gameplay.Instance != null && Gameplay.Instance.Hero.TransitionState == Hero.TransitionType.None)
            {
                TryBeginBattle();
            }
        }

        public void TurnOff(bool initial)
        {
            // A battle that has started ends as a failure, with no persistence and no go arrow,
            // and keeps its GameObject active. An untouched battle is simply deactivated.
            if (State != DefeatableState.NotActivated)
            {
                EndBattle(false);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        void OnDestroy()
        {
            PauseStack.Instance.RemovePausable(this);
            Gameplay.Instance.Navigator.DoorExitFinished -= OnHeroDoorExitFinished;

            // If the object is destroyed mid-battle, EndBattle never ran, so the enemy-count audio
            // parameter is reset here.
            if (state == DefeatableState.Activated && BeltenixGame.Instance != null)    //Fix sound bug
                Audio.SetRTPC("Enemy", 0, BeltenixGame.Instance.gameObject);
        }

        void Preload()
        {
            // Preload is idempotent: Awake calls it, and later calls return here.
            if (spawnPool != null)
                return;

            if (!PoolManager.Pools.TryGetValue(SPAWN_POOL_NAME, out spawnPool))
                spawnPool = PoolManager.Pools.Create(SPAWN_POOL_NAME);

            foreach (var c in Combatants)
            {
                var prefabPool = new PrefabPool(c.Prefab.transform);
                prefabPool.preloadAmount = 1;
                spawnPool.CreatePrefabPool(prefabPool);
                c.SpawnPool = spawnPool;
            }
        }

        void OnEnable()
        {
            // This brings the children in line with the current state and passes initial=true, so
            // barriers, for example, snap to their end pose without sound.
            var customizables = GetComponentsInChildren<MonoBehaviour>().OfType<Quests.ICustomizable>();
            var activated = State == DefeatableState.Activated;
            foreach (var c in customizables)
            {
                // GetComponentsInChildren includes this object's own components, so the battle
                // skips itself.
                if (c == this)
                    continue;

                if (activated)
                    c.TurnOn(true);
                else
                    c.TurnOff(true);
            }
        }

        public void TryBeginBattle()
        {
            // The battle can only start from NotActivated. Trigger contact every frame therefore
            // does nothing once it has started, and a Defeated battle never restarts this way.
            if (State == DefeatableState.NotActivated)
                BeginBattle();
        }

        public void BeginBattle()
        {
            // No state check here, because the Infinite restart calls this while already
            // Activated.
            State = DefeatableState.Activated;

            // Infinite restarts come here again, so any earlier subscription is dropped first and
            // EndBattle removes the only one.
            foreach (var bg in BattleGroups)
            {
                bg.CountChanged -= UpdateAudio;
                bg.CountChanged += UpdateAudio;
            }

            // Clearing the timer and every combatant's state makes all entries spawn again, each
            // after its Delay.
            battleTimer = 0f;
            foreach (var c in Combatants)
                c.Reset();

            if (LockDoors)
                Door.SetAllBattleLocked(true);

            var customizables = GetComponentsInChildren<MonoBehaviour>().OfType<Quests.ICustomizable>();
            foreach (var c in customizables)
            {
                if (c as Battle == this)
                    continue;

                // TurnOn(false) marks this as a live change, so barriers play their sounds and
                // animate instead of snapping.
                c.TurnOn(false);
            }
        }

        public void EndBattle(bool success)
        {
            // This guard makes EndBattle run its effects at most once.
            if (State == DefeatableState.Defeated)
                return;

            State = DefeatableState.Defeated;

            foreach (var bg in BattleGroups)
                bg.CountChanged -= UpdateAudio;
            Audio.SetRTPC("Enemy", 0, BeltenixGame.Instance.gameObject);

            // Disabling stops Update. OnResume re-enables the component, but Update then does
            // nothing because the state is Defeated.
            enabled = false;

            if (LockDoors)
                Door.SetAllBattleLocked(false);

            var customizables = GetComponentsInChildren<MonoBehaviour>().OfType<Quests.ICustomizable>();
            foreach (var c in customizables)
            {
                if (c as Battle == this)
                    continue;

                c.TurnOff(false);
            }

            if (success)
            {
                var persistable = GetComponent<World.Persistable>();
                if (persistable != null)
                {
                    persistable.PersistToInventory();
                }

                Gameplay.Instance.Hud.PlayGoArrow(ArrowOnComplete);
            }
        }

        void Update()
        {
            if (State == DefeatableState.Activated)
            {
                var weight = 0;
                var allDead = true;
                var noneAlive = true;
                foreach (var combatant in Combatants)
                {
                    // A combatant spawns once per BeginBattle, because Spawn moves it out of
                    // NotActivated. If its group is full, it tries again on a later frame.
                    if (combatant.CanSpawn() && combatant.Delay <= battleTimer)
                    {
                        var bg = BattleGroups.ElementAtOrDefault(combatant.BattleGroupId);
                        // ElementAtOrDefault gives null for an out-of-range id, and a null group
                        // means no limit.
                        if (bg == null || bg.CanSpawn())
                        {
                            var runtimeObject = combatant.Spawn();
                            var spawnable = runtimeObject.GetInterface<ISpawnable>();
                            spawnable.TokenHolder = bg;
                            if (bg != null)
                            {
                                bg.OnSpawned(spawnable);
                            }
                            var enemy = runtimeObject.GetComponent<Enemy>();
                            // The battle only listens on enemies that will produce death spawns.
                            if (enemy != null && enemy.DeathSpawnCount > 0)
                            {
                                enemy.DeathSpawned += OnDeathSpawned;
                            }
                        }
                    }

                    // Landmine prefabs are left out here, so noneAlive can be true while mines
                    // remain.
                    if (combatant.State == DefeatableState.Activated && combatant.Prefab.GetComponent<Landmine>() == null)
                    {
                        noneAlive = false;
                    }

                    // Combatants that have not spawned yet are also not Defeated, so they add
                    // weight and keep the battle running until they spawn and die.
                    if (combatant.State != DefeatableState.Defeated)
                    {
                        weight += Mathf.Max(0, combatant.Weight);
                        allDead = false;
                    }
                }

                // Dead ones are dropped, as their pooled objects may come back as other enemies.
                deathSpawns.RemoveAll(spawn => spawn == null || spawn.IsDead());
                // A surviving death spawn blocks allDead, but it adds no weight, so a battle can
                // still complete through CompletionWeight while death spawns live.
                foreach (var spawn in deathSpawns)
                {
                    if (spawn != null && !spawn.IsDead())
                        allDead = false;
                }

                // This runs every frame while the condition holds. With an empty Combatants list
                // noneAlive stays true.
                if(noneAlive && AggroFinalMines)
                {
                    //When only landmines remain, aggro them all
                    var landmines = FindObjectsOfType<Landmine>();
                    foreach (var mine in landmines)
                        mine.AggroRadius = float.PositiveInfinity;
                }

                // With no combatants, allDead stays true and the weight is 0, so such a battle
                // completes on its first Update.
                if (allDead || weight <= CompletionWeight)
                {
                    if (Infinite)
                        BeginBattle();
                    else
                        EndBattle(true);
                }
                else
                {
                    battleTimer += Time.deltaTime;
                }
            }
        }

        private void OnDeathSpawned(GameObject deathSpawnedObject)
        {
            var deathSpawnEnemy = deathSpawnedObject.GetComponent<Enemy>();
            if (deathSpawnEnemy != null)
            {
                deathSpawns.Add(deathSpawnEnemy);
            }
        }

        private void UpdateAudio()
        {
            // Sums CurrentAlive over all groups and clamps the result to 0..12; for example, 15
            // alive sends 12. Combatants without a group are not counted.
            var count = 0;
            foreach (var bg in BattleGroups)
            {
                count += bg.CurrentAlive;
            }

            Audio.SetRTPC("Enemy", Mathf.Clamp(count, 0, 12), BeltenixGame.Instance.gameObject);
        }

        public void OnPause()
        {
            enabled = false;
        }

        public void OnResume()
        {
            enabled = true;
        }

        void OnTriggerStay2D(Collider2D other)
        {
            TryBeginBattle();
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            TryBeginBattle();
        }

        void OnDrawGizmos()
        {
            var origColor = Gizmos.color;
            Gizmos.color = Color;
            Gizmos.DrawCube(transform.position, Vector3.one);
            Gizmos.DrawIcon(transform.position, "BattleIcon.png");
            Gizmos.color = origColor;
        }

        [Serializable]
        public class BattleGroup : ITokenHolder
        {
            public string Name = "New Battle Group";
            public int TokenCount = 1;
            public int MaxAlive = 1;

            private int currentAlive;
            /// <summary>
            /// Raised only when CurrentAlive actually changes; Battle uses it to refresh the enemy
            /// audio.
            /// </summary>
            public event Action CountChanged = delegate { };
            public int CurrentAlive
            {
                get
                {
                    return currentAlive;
                }
                private set
                {
                    if (currentAlive != value)
                    {
                        currentAlive = value;
                        CountChanged();
                    }
                }
            }
            public int TokensUsed { get; private set; }

            public bool CanSpawn()
            {
                return CurrentAlive < MaxAlive;
            }

            public void OnSpawned(ISpawnable spawnable)
            {
                // Each spawn adds one and each death of that spawnable subtracts one, so CanSpawn
                // reopens as soon as one dies.
                CurrentAlive++;
                spawnable.OnDeath += OnSpawnableDeath;
            }

            void OnSpawnableDeath()
            {
                CurrentAlive--;
            }

            /// <summary>
            /// The request is all or nothing. With TokenCount 3 and TokensUsed 2, a request for 2
            /// fails and takes nothing, while a request for 1 succeeds and leaves TokensUsed at 3.
            /// </summary>
            public bool RequestTokens(int amount)
            {
                if (TokenCount - TokensUsed >= amount)
                {
                    TokensUsed += amount;
                    return true;
                }

                return false;
            }

            public void ReleaseTokens(int amount)
            {
                TokensUsed -= amount;
            }
        }

        [Serializable]
        public class Combatant
        {
            public GameObject Prefab;
            public float Delay;
            public int BattleGroupId;
            /// <summary>
            /// When null, Spawn picks a random free spawner in the scene.
            /// </summary>
            public Spawner Location;
            public bool DropMaskOverride;
            public GameObject Data;
            public DropMask DropMask = new DropMask();

            public GameObject RuntimeObject { get; private set; }
            public DefeatableState State { get; private set; }
            public SpawnPool SpawnPool { get; set; }

            /// <summary>
            /// The weight is read from the prefab's Enemy component, not from the spawned instance.
            /// </summary>
            public int Weight
            {
                get
                {
                    return Prefab.GetComponent<Enemy>().BattleWeight;
                }
            }

            public void Reset()
            {
                RuntimeObject = null;
                State = DefeatableState.NotActivated;
            }

            public bool CanSpawn()
            {
                return State == DefeatableState.NotActivated;
            }

            public GameObject Spawn()
            {
                Spawner spawner;
                if (Location != null)
                {
                    spawner = Location;
                }
                else
                {
                    // A spawner is free when it is not Reserved and no Enemy lies within
                    // OVERLAP_RADIUS of it on the XY plane. For example, an enemy 0.3 units away
                    // makes the spawner busy.
                    var spawners = GameObject.FindObjectsOfType<Spawner>();
                    var enemies = GameObject.FindObjectsOfType<Enemy>();
                    var openSpawners = new List<Spawner>();
                    foreach (var c in spawners)
                    {
                        if (c.Reserved)
                            continue;

                        var ok = true;
                        foreach (var e in enemies)
                        {
                            if ((c.transform.position.XY() - e.transform.position.XY()).magnitude < Spawner.OVERLAP_RADIUS)
                            {
                                ok = false;
                                break;
                            }
                        }

                        if (ok)
                            openSpawners.Add(c);
                    }
                    if (openSpawners.Count > 0)
                        spawner = openSpawners[UnityEngine.Random.Range(0, openSpawners.Count)];
                    else
                    {
                        Debug.LogWarning("All spawners are busy! Spawning enemy randomly...");
                        // This fallback draws from every spawner, including reserved and occupied
                        // ones.
                        spawner = spawners[UnityEngine.Random.Range(0, spawners.Length)];
                    }
                }
                
                RuntimeObject = SpawnPool.Spawn(Prefab, spawner.transform.position, spawner.transform.rotation).gameObject;
                // Tells the entity its pool, so it is despawned there when it dies.
                RuntimeObject.GetComponent<Entity>().Setup(SPAWN_POOL_NAME);
                spawner.Setup(RuntimeObject);

                if (GameUtil.IsSeenByMainCamera(spawner.transform))
                {
                    Audio.PostEvent("Enemy_Spawn", RuntimeObject);
                }

                State = DefeatableState.Activated;
                var enemy = RuntimeObject.GetComponent<Enemy>();
                if(enemy != null)
                    enemy.Spawned = true;
                // Combatant is not a MonoBehaviour, so the coroutine runs on the pool's component.
                if(enemy.SpawnAnimation != null)
                {
                    SpawnPool.StartCoroutine(HideFirstFrame(enemy));
                }

                var spawnable = RuntimeObject.GetInterface<ISpawnable>();
                // Death moves this entry to Defeated, which removes its weight from Battle.Update.
                spawnable.OnDeath += spawnable_OnDeath;

                if (DropMaskOverride)
                    spawnable.DropMask.Assign(DropMask);

                return RuntimeObject;
            }

            /// <summary>
            /// Hides the enemy's sprites for the first frame, so the pose before the spawn
            /// animation starts is never seen. Only renderers that exist at spawn time are toggled.
            /// </summary>
            private IEnumerator HideFirstFrame(Enemy enemy)
            {
                var sprites = enemy.GetComponentsInChildren<SpriteRenderer>();
                foreach(var sprite in sprites)
                {
                    sprite.enabled = false;
                }
                yield return null;
                foreach (var sprite in sprites)
                {
                    sprite.enabled = true;
                }
            }

            void spawnable_OnDeath()
            {
                State = DefeatableState.Defeated;
            }
        }
    }
}
