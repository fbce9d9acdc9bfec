/*
 * Builds the whole driving room in code under one root. BuildRoom sets the 2D collision matrix
 * first, then the grid carrying the car, skyline and enemy spawners, then the road with its
 * pick-ups, hazards and looping sections, each section owning the battles it starts. Prefab makes
 * one enemy of each kind, shared by every battle that spawns that kind. The helpers at the end
 * build every object, so a body's idle, flinch and death clips always sit first in its animator.
 * DrivingRoom, added last, points the camera at the grid and logs the road's state as it changes.
 */
using System;
using System.Collections.Generic;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Driving;
using BELTENIX.Hazards;
using BELTENIX.Interactables;
using GAF.Assets;
using GAF.Core;
using GAFInternal.Data;
using NodeCanvas;
using NodeCanvas.Actions;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Conditions;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The driving room "Highway": the road grid scrolling right with the hero's car on it and a skyline behind it
    /// (ScrollingDrivingBackground), an open stretch (rocket pick-ups, an obstacle, a lane changer), three looping sections
    /// (a battle of trucks, a masher and a bomber, whose plane plays its baked GAF clip through a GAFForwarder; the
    /// mine-dropping truck boss; the quantum boss and its battle pairs), a tunnel, and an endless looping road.
    /// </summary>
    public static class DrivingScene
    {
        /// <summary>
        /// The road and the grid both sit RoadY above the room root, so the y values from Lane mean
        /// the same on both.
        /// </summary>
        public const float RoadY = 20f, PieceWidth = 20f;
        /// <summary>
        /// X along the road of each section's start, the tunnel's entrance (its exit is 30 further,
        /// at 235) and the endless road.
        /// </summary>
        public const float Section1X = 30f, Section2X = 100f, Section3X = 160f, TunnelX = 205f, EndX = 260f;

        /// <summary>Project layers of the loop detectors and of the road's marker that they alone see.</summary>
        public const int LoopDetectorLayer = 20, LoopTargetLayer = 21;

        /// <summary>
        /// Item ids for the car's health pick-up and its four parts, built by Id from small
        /// numbers.
        /// </summary>
        private static readonly UnityGuid HealthID = Id(0x05), LaneChangeID = Id(0x1c), BoostID = Id(0x1d), MachineGunID = Id(0x1e), RocketID = Id(0x1f);

        /// <summary>
        /// Pads n to eight hex digits as the first group of a Guid whose other groups are zero:
        /// Id(0x1c) gives "0000001c-0000-0000-0000-000000000000".
        /// </summary>
        private static UnityGuid Id(int n) => UnityGuid.FromGuid(new Guid(n.ToString("x8") + "-0000-0000-0000-000000000000"));

        private static int Layer(string name) => LayerMask.NameToLayer(name);

        public static void BuildRoom(Transform roomRoot)
        {
            // Runs before any collider below is created, so every trigger built afterwards already
            // falls under these layer rules.
            SetCollisionMatrix();
            // The road lends the car its parts while the hero is in this room.
            if (Gameplay.Instance != null)
                foreach (var id in new[] { LaneChangeID, BoostID, MachineGunID, RocketID })
                    Gameplay.Instance.Navigator.RoomInventory[id] = 1;

            // The grid is built first because the car, the skyline and every spawner hang under it
            // and move with it; the road is a separate child of the room root.
            var target = BuildGrid(roomRoot);
            BuildCar(target.transform);
            Skyline(target.transform);
            // The fixed track that sections, props and tunnels sit on, at the same height as the
            // grid.
            var road = Child(roomRoot, "Road", new Vector2(0f, RoadY)).transform;

            // One prefab per enemy kind, reused by every battle that spawns that kind.
            var prefabs = new Dictionary<string, GameObject>();
            foreach (var kind in new[] { "Truck", "Masher", "Bomber", "MineBoss", "QuantumBoss" }) prefabs[kind] = Prefab(kind);

            // The open road.
            RocketPickups(road, new Vector2(15f, Lane(2)), new Vector2(18f, Lane(2)));
            // The open road's mine at (12, -2) in lane 1; false makes it a scene object under the
            // road rather than a prefab.
            Mine(road, new Vector2(12f, Lane(1)), false);
            // Lane(4) is y 4, the top lane; the changer there shunts the car down.
            LaneChanger(road, new Vector2(75f, Lane(4)));

            // Each tuple is (prefab, lane, slot, delay): the truck enters at Cell(0, 3) = (10, -4)
            // and the masher at Cell(1, 0) = (-10, -2); in the bomber battle the truck comes half
            // a second late.
            var trucks = Fight(target, "TruckBattle", (prefabs["Truck"], 0, 3, 0f), (prefabs["Masher"], 1, 0, 0f));
            var bombers = Fight(target, "BomberBattle", (prefabs["Bomber"], 4, 3, 0f), (prefabs["Truck"], 0, 2, 0.5f));
            // Section builds the piece, runs this fill on it and reparents the given battles under
            // the section; the Battles list is still set after it returns.
            var truckSection = Section<LoopingBattleSection>(road, "TruckSection", Section1X, piece =>
            {
                // Road blocks at the bottom and top lanes, 10 apart along the piece, each showing
                // with probability 0.5; the pick-up lies between them in lane 3 (y 2).
                Hazard(piece, new Vector2(5f, Lane(0)), 0.5f);
                Hazard(piece, new Vector2(15f, Lane(4)), 0.5f);
                RocketPickups(piece, new Vector2(10f, Lane(3)));
            }, trucks, bombers);
            truckSection.Battles = new[] { trucks, bombers };

            // The mine boss enters at Cell(2, 3) = (10, 0), the middle lane at the front slot.
            var boss = Fight(target, "MineBossBattle", (prefabs["MineBoss"], 2, 3, 0f));
            // No road block on the boss's road: it changes lanes, and one (as any hit not the hero's) would wreck it.
            var mineBossSection = Section<LoopingBattleSection>(road, "MineBossSection", Section2X, piece => { }, boss);
            mineBossSection.Battles = new[] { boss };

            // All five battles go to Section only so they are reparented under it; the fields set
            // below say which is the boss battle and which start and loop belong together.
            var quantum = Fight(target, "QuantumBattle", (prefabs["QuantumBoss"], 2, 3, 0f));
            // Pair starts bring trucks in lanes 0 and 4 at slot 2; the loops bring a masher in
            // lane 1 at slot 0 and a truck in lane 4 at slot 1.
            var starts = new[] { Fight(target, "PairStart0", (prefabs["Truck"], 0, 2, 0f)), Fight(target, "PairStart1", (prefabs["Truck"], 4, 2, 0f)) };
            var loops = new[] { Fight(target, "PairLoop0", (prefabs["Masher"], 1, 0, 0f)), Fight(target, "PairLoop1", (prefabs["Truck"], 4, 1, 0f)) };
            var quantumSection = Section<LoopingQuantumBossBattleSection>(road, "QuantumSection", Section3X, piece => { }, quantum, starts[0], starts[1], loops[0], loops[1]);
            quantumSection.QuantumBattle = quantum;
            quantumSection.BattlePairs = new[]
            {
                new LoopingQuantumBossBattleSection.QuantumBattlePair { BattleStart = starts[0], BattleLoop = loops[0] },
                new LoopingQuantumBossBattleSection.QuantumBattlePair { BattleStart = starts[1], BattleLoop = loops[1] },
            };

            // The tunnels shift this foreground, which sits 7 above the road as a child of the
            // room, not of the road or the grid.
            var foreground = new GameObject("ScrollingForeground").transform;
            foreground.SetParent(roomRoot, false);
            foreground.localPosition = new Vector3(0f, RoadY + 7f, 0f);
            // Entrance at 205 and exit at 235, between the quantum section at 160 and the endless
            // road at 260.
            Tunnel(road, TunnelX, TunnelTransition.TransitionType.Enter, foreground);
            Tunnel(road, TunnelX + 30f, TunnelTransition.TransitionType.Exit, foreground);

            // The last section has no battles; its single road block in lane 3 (y 2) shows half
            // the time.
            Section<SimpleLoopingSection>(road, "EndlessRoad", EndX, piece => Hazard(piece, new Vector2(12f, Lane(3)), 0.5f));

            // Its Start runs after BuildRoom returns, so the FindObjectsOfType calls there see
            // every section and battle built above.
            var room = new GameObject("DrivingRoom").AddComponent<DrivingRoom>();
            room.transform.SetParent(roomRoot, false);
            room.Target = target;
        }

        /// <summary>
        /// Unity's layer collision matrix, for the layers whose triggers must meet one kind only: a looping piece
        /// gathers pick-ups (HeroTrigger) and mines (Props), and a loop detector sees the road's marker alone.
        /// </summary>
        private static void SetCollisionMatrix()
        {
            int pickups = Layer("PickupCollider"), heroTrigger = Layer("HeroTrigger"), props = Layer("Props");
            // For each of the 32 layers, ignore is true for every partner but the allowed ones, so
            // a loop detector (20) meets layer 21 alone. IgnoreLayerCollision sets a pair in both
            // directions, which is why the target layer's line mirrors the detector's.
            for (int i = 0; i < 32; i++)
            {
                Physics2D.IgnoreLayerCollision(pickups, i, i != heroTrigger && i != props);
                Physics2D.IgnoreLayerCollision(LoopDetectorLayer, i, i != LoopTargetLayer);
                Physics2D.IgnoreLayerCollision(LoopTargetLayer, i, i != LoopDetectorLayer);
            }
        }

        /// <summary>The y of a lane's line on the road (the grid has its default bounds: 5 lanes 2 apart, 4 slots 20/3 apart).</summary>
        public static float Lane(int lane) => -4f + 2f * lane;

        /// <summary>
        /// Slots start at x -10 and step 20/3: slot 0 is -10, slot 3 is 10, and Cell(2, 0) = (-10,
        /// 0) is where the car starts.
        /// </summary>
        public static Vector2 Cell(int lane, int slot) => new Vector2(-10f + slot * 20f / 3f, Lane(lane));

        #region The grid and the car

        private static DrivingTarget BuildGrid(Transform parent)
        {
            var go = Child(parent, "DrivingTarget", new Vector2(0f, RoadY));
            var target = go.AddComponent<DrivingTarget>();
            // The marker sits at the grid's origin on LoopTargetLayer, so only the section
            // detectors on LoopDetectorLayer register it as the grid passes them.
            var marker = Child(go.transform, "LoopTarget", Vector2.zero, LoopTargetLayer);
            Box(marker, new Vector2(0.2f, 0.2f), true);
            return target;
        }

        private static HeroCar BuildCar(Transform target)
        {
            var explode = Trigger(0.1f, "Explode");
            // Body hands the clips to the animator in this order, so indices 3 to 6 are the lane
            // change, boost, machine gun and rocket clips read back below. Health follows the
            // hero's maximum when a Gameplay exists, else 6.
            var car = Body<HeroCar>(target, "HeroCar", Cell(2, 0),
                new Vector2(3f, 1.2f), "Hero", Gameplay.Instance != null ? Gameplay.Instance.Hero.Health.MaxValue : 6,
                Clip("CarIdle", 1f, true), Clip("CarFlinch", 0.3f), Clip("CarDeath", 0.5f, false, explode),
                Clip("CarLaneChange", 0.4f), Clip("CarBoost", 0.5f), Clip("CarMachineGun", 0.05f, false, Trigger(0f, "ShootProjectile")),
                Clip("CarRocket", 0.4f, false, Trigger(0.1f, "ShootProjectile")));
            var clips = car.Animator.runtimeAnimatorController.animationClips;
            car.LaneChangeAnimation = clips[3];
            car.BoostAnimation = clips[4];
            car.MachineGunAnimation = clips[5];
            car.RocketAnimation = clips[6];
            car.SoundPrefix = "Car";
            car.IsInterruptedByDamage = true;
            car.HealthItemID = HealthID;
            car.LaneChangeItemID = LaneChangeID;
            car.BoostItemID = BoostID;
            car.MGItemID = MachineGunID;
            car.RocketItemID = RocketID;
            car.LeftBulletOffset = new Vector2(2f, 0.4f);
            car.RightBulletOffset = new Vector2(2f, -0.4f);
            // Bullets leave from the car's origin for 1 damage; the rocket leaves 2 ahead for 3.
            // Both reuse clips 5 and 6 as their attack animation.
            car.MachinegunAttackData = Shots<HeroProjectileAttackData>(Bullet("CarBullet", 40f, 0.2f), Vector2.zero, 1, DamageType.None, clips[5]);
            car.MachinegunAttackData.HeroAttackType = Hero.AttackType.MachineGun;
            car.RocketAttackData = Shots<HeroProjectileAttackData>(Rocket(), new Vector2(2f, 0f), 3, DamageType.None, clips[6]);
            car.RocketAttackData.HeroAttackType = Hero.AttackType.Rocket;
            car.MachinegunAttackData.DirectionOverride = car.RocketAttackData.DirectionOverride = Vector2.right;
            car.GafRenderer = Child(car.transform, "Gaf", Vector2.zero).AddComponent<MeshRenderer>();
            car.Booster = Child(car.transform, "Booster", new Vector2(-2f, 0f));
            car.MachineGunParticlesOver = Child(car.transform, "ParticlesOver", new Vector2(2f, 0.4f)).AddComponent<ParticleSystem>();
            car.MachineGunParticlesUnder = Child(car.transform, "ParticlesUnder", new Vector2(2f, -0.4f)).AddComponent<ParticleSystem>();
            var overheat = Child(car.transform, "Overheat", new Vector2(0f, 1f));
            overheat.AddComponent<SpriteRenderer>();
            // The overheat gauge has its own animator on a child above the car; its idle and
            // flinch clips are also stored on the car.
            car.MGOverheat = Animate(overheat, car.MGOverheatIdle = Clip("OverheatIdle", 1f, true), car.MGOverheatFlinch = Clip("OverheatFlinch", 0.3f));
            var explosion = Child(car.transform, "Explosion", Vector2.zero);
            // The explosion child gets its animator while active and is hidden only afterwards.
            car.ExplosionGafAnimator = Animate(explosion, car.ExplosionAnimation = Clip("CarExplosion", 0.6f));
            explosion.SetActive(false);
            // The car follows the road like every enemy except the bomber.
            car.gameObject.AddComponent<FollowRoad>();
            // Speed (10, 4) against the enemies' (8, 4); the car starts in lane 2, the middle of
            // five, and never drifts.
            Navigator(car.gameObject, new Vector2(10f, 4f), 2, false);
            return car;
        }

        /// <summary>The skyline above the road: it moves with the grid, its buildings drifting back at a pace that follows the road's speed.</summary>
        private static void Skyline(Transform target)
        {
            // Placed 6 above the grid's centre and parented to it, so it moves with the grid.
            var skyline = Child(target, "Skyline", new Vector2(0f, 6f)).AddComponent<ScrollingDrivingBackground>();
            skyline.Extents = new Vector3(40f, 4f, 1f);
            skyline.BaseSpeed = -2f;
            // Four 300 by 400 pixel buildings, 3 by 4 units each at 100 pixels per unit, 10 apart
            // from -15 to 15.
            foreach (float x in new[] { -15f, -5f, 5f, 15f })
                Child(skyline.transform, "Building", new Vector2(x, 0f)).AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite("Building", 300, 400);
        }

        #endregion

        #region Enemies

        /// <summary>The driving enemies the battles spawn: "Truck", "Masher", "Bomber", "MineBoss", "QuantumBoss".</summary>
        public static GameObject Prefab(string kind)
        {
            // Every kind is built inside Engine.PrefabScope(); each case returns from within the
            // using block, and an unknown kind leaves it and reaches the exception below.
            using (Engine.PrefabScope())
            {
                switch (kind)
                {
                    case "Truck":
                    {
                        // Health 3, as for the masher; the bomber has 2, the mine boss 8 and the
                        // quantum boss 6.
                        var truck = Enemy<Truck>("Truck", 3);
                        // The truck's attack requirement is Same for the lane and None for the
                        // slot; the masher's below is Adjacent and Same.
                        TruckParts(truck, Requirement(truck, DrivingAttackRequirements.RequirementType.Same, DrivingAttackRequirements.RequirementType.None));
                        // If it can attack it sets the shoot state and target slot 2; otherwise it
                        // steers toward the hero's lane.
                        AI(truck, new BTSelector(
                            new BTSequencer(Check(new CanAttack()), Do(new SetState { StateKey = Truck.ATTACK_KEY_SHOOT }), Do(new SetTargetSlot { Slot = new BBInt { value = 2 } })),
                            Do(new MoveTowardsHeroLane())));
                        return truck.gameObject;
                    }
                    case "Masher":
                    {
                        var masher = Enemy<Masher>("Masher", 3);
                        Requirement(masher, DrivingAttackRequirements.RequirementType.Adjacent, DrivingAttackRequirements.RequirementType.Same);
                        masher.AttackUpData = Melee(new Vector3(0f, 2f), "MasherUp");
                        masher.AttackDownData = Melee(new Vector3(0f, -2f), "MasherDown");
                        masher.FlinchUpAnimation = Clip("MasherFlinchUp", 0.3f);
                        masher.FlinchDownAnimation = Clip("MasherFlinchDown", 0.3f);
                        // Each melee attack has a single animation entry; its attack and recover
                        // clips are appended after the body's three clips.
                        foreach (var data in new[] { masher.AttackUpData.AnimationDataList[0], masher.AttackDownData.AnimationDataList[0] })
                            AddClips(masher.Animator, data.Attack, data.Recover);
                        AddClips(masher.Animator, masher.FlinchUpAnimation, masher.FlinchDownAnimation);
                        // After each ram it idles a moment (the car can shove it then), unless it is shoved first.
                        AI(masher, new BTSelector(
                            new BTSequencer(Check(new CanAttack()), Check(new IsBelowHero()), Do(new SetState { StateKey = Masher.ATTACK_KEY_UP }), Pause(1.5f)),
                            new BTSequencer(Check(new CanAttack()), Check(new IsAboveHero()), Do(new SetState { StateKey = Masher.ATTACK_KEY_DOWN }), Pause(1.5f)),
                            new BTSequencer(Check(new WasShoved()), Do(new MoveUpDown())),
                            Do(new MoveTowardsHeroLane { Offset = new BBInt { value = 1 } })));
                        return masher.gameObject;
                    }
                    case "Bomber":
                    {
                        // Health 2; Enemy gives the bomber no FollowRoad.
                        var bomber = Enemy<Bomber>("Bomber", 2);
                        bomber.SpawnAnimation = Clip("BomberArrive", 1f);
                        AddClips(bomber.Animator, bomber.SpawnAnimation);
                        // A bomb dropped from 1 below, released by the event 0.05 s into the 0.2 s
                        // drop clip; the recover clip is then set on that same entry.
                        bomber.BombAttackData = Shots<ProjectileAttackData>(Bomb(), new Vector2(0f, -1f), 1, DamageType.None, Clip("BomberDrop", 0.2f, false, Trigger(0.05f, "ShootProjectile")));
                        bomber.BombAttackData.AnimationDataList[0].Recover = Clip("BomberRecover", 1.5f);
                        AddClips(bomber.Animator, bomber.BombAttackData.AnimationDataList[0].Attack, bomber.BombAttackData.AnimationDataList[0].Recover);
                        bomber.BombFallDuration = 1.5f;
                        // The plane's baked GAF clip, its frames called by the Animator on its child through a GAFForwarder.
                        var plane = Child(bomber.transform, "Plane", Vector2.zero).AddComponent<GAFBakedAnimator>();
                        plane.asset = PlaneAsset();
                        var forwarder = Child(plane.transform, "Frames", Vector2.zero).AddComponent<GAFForwarder>();
                        forwarder.gameObject.AddComponent<Animator>();
                        forwarder.Target = plane;
                        // Initialized only once the forwarder has its Animator and its Target
                        // plane.
                        forwarder.initialize(plane.asset, 0);
                        // The condition, with its wait flag set, gates the single step that sets
                        // the shoot state.
                        AI(bomber, new BTSequencer(Check(new CanAttack(), true), Do(new SetState { StateKey = Bomber.ATTACK_KEY_SHOOT })));
                        return bomber.gameObject;
                    }
                    case "MineBoss":
                    {
                        var boss = Enemy<MineBossTruck>("MineBoss", 8);
                        // TruckParts gives the boss the truck's gun and its aim, shoot and recover
                        // clips.
                        TruckParts(boss, null);
                        // The event 0.3 s into the 0.6 s clip sends the boss's drop key.
                        boss.MineDrop = Clip("MineDrop", 0.6f, false, Trigger(0.3f, MineBossTruck.ATTACK_KEY_DROP));
                        AddClips(boss.Animator, boss.MineDrop);
                        // Mine's prefab branch builds a parentless mine at the origin; its
                        // DrivingProp is what the boss spawns, 3 behind it.
                        boss.MinePrefab = Mine(null, Vector2.zero, true).GetComponent<DrivingProp>();
                        boss.MineSpawnOffset = new Vector2(-3f, 0f);
                        Obstacle(boss);
                        // The drop allows no AI, so it comes last: the tree starts again from its root once the mine is down,
                        // and the boss leaves that lane first.
                        AI(boss, new BTSequencer(Check(new CanAttack(), true), Do(new MoveUpDown()), Check(new CanAttack(), true),
                            Do(new SetState { StateKey = Truck.ATTACK_KEY_SHOOT }), Do(new SetState { StateKey = MineBossTruck.ATTACK_KEY_DROP })));
                        return boss.gameObject;
                    }
                    case "QuantumBoss":
                    {
                        var boss = Enemy<QuantumBossTruck>("QuantumBoss", 6);
                        TruckParts(boss, null);
                        // Enemy sets StartAggressive true for every kind; this boss alone turns it
                        // off, with looping calm and death idle clips.
                        boss.StartAggressive = false;
                        boss.CalmAnimation = Clip("QuantumCalm", 1f, true);
                        boss.DeathIdleAnimation = Clip("QuantumDeathIdle", 1f, true);
                        AddClips(boss.Animator, boss.CalmAnimation, boss.DeathIdleAnimation);
                        // The shield child has its own animator with looping off and on clips,
                        // both also stored on the boss.
                        boss.Shield = Animate(Child(boss.transform, "Shield", Vector2.zero),
                            boss.ShieldOffAnimation = Clip("ShieldOff", 0.5f, true), boss.ShieldOnAnimation = Clip("ShieldOn", 0.5f, true));
                        Obstacle(boss);
                        // After shooting it moves up a lane when the lane above is clear,
                        // otherwise it runs ChangeLane with its defaults.
                        AI(boss, new BTSequencer(Check(new CanAttack(), true), Do(new SetState { StateKey = Truck.ATTACK_KEY_SHOOT }),
                            new BTSelector(new BTSequencer(Check(new IsLaneClear { Above = true }), Do(new ChangeLane { Up = true })), Do(new ChangeLane()))));
                        return boss.gameObject;
                    }
                }
            }
            throw new ArgumentException("no driving enemy " + kind);
        }

        /// <summary>
        /// Every enemy body is 3 by 1.2 on the Enemies layer, parentless, with clips named after
        /// it, e.g. "TruckIdle", "TruckFlinch" and "TruckDeath".
        /// </summary>
        private static T Enemy<T>(string name, int health) where T : Enemy
        {
            var enemy = Body<T>(null, name, Vector2.zero, new Vector2(3f, 1.2f), "Enemies", health,
                Clip(name + "Idle", 1f, true), Clip(name + "Flinch", 0.3f), Clip(name + "Death", 0.5f));
            enemy.StartAggressive = true;
            // Every kind weighs 1 in its battle and gets the Enemy damage priority.
            enemy.BattleWeight = 1;
            enemy.SoundPrefix = name;
            enemy.DamagePriority = AutoTargetDamageKey.Enemy;
            enemy.gameObject.AddComponent<BehaviourTreeOwner>();
            // Bombers alone skip FollowRoad; the others get one with AccelerationTime 2.
            if (!(enemy is Bomber)) enemy.gameObject.AddComponent<FollowRoad>().AccelerationTime = 2f;
            // Facing left, toward the hero's car.
            enemy.transform.localScale = new Vector3(-1f, 1f, 1f);
            // Enemies start in lane 0 at speed (8, 4); only bosses (BossTruck) have drifting
            // turned off.
            Navigator(enemy.gameObject, new Vector2(8f, 4f), 0, !(enemy is BossTruck));
            return enemy;
        }

        private static void TruckParts(Truck truck, DrivingAttackRequirements requirements)
        {
            truck.GafRenderer = Child(truck.transform, "Gaf", Vector2.zero).AddComponent<MeshRenderer>();
            var aim = Clip(truck.name + "Aim", 0.5f);
            var shoot = Clip(truck.name + "Shoot", 0.2f, false, Trigger(0.05f, "ShootProjectile"));
            var recover = Clip(truck.name + "Recover", 1f);
            AddClips(truck.Animator, aim, shoot, recover);
            // The bullet is named after the truck (e.g. "TruckBullet"), with speed 15 and radius
            // 0.3, and leaves 2 ahead and 0.2 up; the aim and recover clips go on its first entry,
            // and the angle limit is 45.
            truck.ShootAttackData = Shots<ProjectileAttackData>(Bullet(truck.name + "Bullet", 15f, 0.3f), new Vector2(2f, 0.2f), 1, DamageType.NoFriendlyFire, shoot);
            truck.ShootAttackData.AnimationDataList[0].Anticipation = aim;
            truck.ShootAttackData.AnimationDataList[0].Recover = recover;
            truck.ShootAttackData.AngleLimit = 45f;
        }

        /// <summary>The plane's baked animation: one quad bobbing over four frames at 12 fps, and the looping clip that calls each frame.</summary>
        private static GAFAnimationAsset PlaneAsset()
        {
            // One event per frame at 0, 1/12, 2/12 and 3/12 s, each calling updateToFrameAnimator
            // with frame 1 to 4; the clip is 4/12 s long and loops.
            var events = new AnimationEvent[4];
            var timeline = new GAFTimelineData { fps = 12f };
            // The single object, id 1, is a 2 by 1 quad centred on its origin.
            timeline.objects.Add(new GAFObjectData { id = 1, initialVertices = new[] { new Vector3(-1f, -0.5f), new Vector3(1f, -0.5f), new Vector3(1f, 0.5f), new Vector3(-1f, 0.5f) } });
            for (int f = 1; f <= 4; f++)
            {
                events[f - 1] = new AnimationEvent { functionName = "updateToFrameAnimator", intParameter = f, time = (f - 1) / 12f };
                // Even frames lift the quad to y 5 and odd ones put it back at 0, which gives the
                // bob.
                timeline.frames.Add(new GAFFrameData { states = new[] { new GAFObjectStateData { id = 1, a = 1f, d = 1f, localPosition = new Vector2(0f, f % 2 == 0 ? 5f : 0f) } } });
            }
            timeline.animatorController = new RuntimeAnimatorController { animationClips = new[] { Clip("PlaneFly", 4f / 12f, true, events) } };
            var asset = ScriptableObject.CreateInstance<GAFAnimationAsset>();
            asset.timelines.Add(timeline);
            return asset;
        }

        private static DrivingAttackRequirements Requirement(Component enemy, DrivingAttackRequirements.RequirementType lane, DrivingAttackRequirements.RequirementType slot)
        {
            var requirements = enemy.gameObject.AddComponent<DrivingAttackRequirements>();
            requirements.LaneRequirement = lane;
            requirements.SlotRequirement = slot;
            return requirements;
        }

        /// <summary>The wreck of a boss truck smashes what it falls back into.</summary>
        private static void Obstacle(BossTruck boss)
        {
            // On DrivingProps, the layer every navigator's ObstacleMask names, with a 3 by 1.2
            // trigger matching the truck's body.
            var go = Child(boss.transform, "TruckObstacle", Vector2.zero, Layer("DrivingProps"));
            Box(go, new Vector2(3f, 1.2f), true);
            var obstacle = go.AddComponent<TruckObstacle>();
            obstacle.Truck = boss;
            obstacle.Damage = 2;
        }

        private static MeleeAttackData Melee(Vector3 hitCentre, string name)
        {
            // The hit comes from the event 0.1 s into the 0.3 s attack clip; the 3 by 1.5 hit
            // bounds are centred 2 above or below the masher.
            var attack = Clip(name, 0.3f, false, Trigger(0.1f, "Damage"));
            return new MeleeAttackData
            {
                Damage = 1,
                DamageType = DamageType.NoFriendlyFire,
                AnimationDataList = new[] { new AttackAnimationData { Attack = attack, Recover = Clip(name + "Recover", 0.8f), HitBounds = new Bounds(hitCentre, new Vector3(3f, 1.5f, 1f)) } },
                Effects = new GameObject[0],
            };
        }

        /// <summary>
        /// The enemy must already have a BehaviourTreeOwner, which Enemy adds.
        /// </summary>
        private static void AI(Component enemy, Node root)
        {
            enemy.GetComponent<BehaviourTreeOwner>().BT = new BehaviourTree { primeNode = root };
        }

        private static BTAction Do(ActionTask task) => new BTAction(task);

        private static BTCondition Check(ConditionTask task, bool wait = false) => new BTCondition(task, wait);

        /// <summary>
        /// A timer of the given seconds around a waiting WasShoved check, which reports success
        /// when the time runs out.
        /// </summary>
        private static BTTimeOut Pause(float seconds) => new BTTimeOut
        {
            TimerLength = new BBFloat { value = seconds },
            TimeOutStatus = BTTimeOut.TimeOutReturnStatus.ReturnSuccess,
            decoratedNode = Check(new WasShoved(), true),
        };

        #endregion

        #region Projectiles

        /// <summary>
        /// The projectile is the BaseProjectile found on the given object; callers fill the
        /// remaining fields of AnimationDataList[0], such as anticipation and recover, after this
        /// returns.
        /// </summary>
        private static T Shots<T>(GameObject projectile, Vector2 source, int damage, DamageType type, AnimationClip attack) where T : ProjectileAttackData, new()
        {
            return new T
            {
                Projectile = projectile.GetComponent<BaseProjectile>(),
                ProjectileSource = source,
                Damage = damage,
                DamageType = type,
                AnimationDataList = new[] { new AttackAnimationData { Attack = attack } },
            };
        }

        /// <summary>
        /// Built as a prefab on the Projectiles layer, with a 1 s time-out.
        /// </summary>
        private static GameObject Bullet(string name, float speed, float radius)
        {
            using (Engine.PrefabScope())
            {
                var go = new GameObject(name) { layer = Layer("Projectiles") };
                go.AddComponent<CircleCollider2D>().radius = radius;
                var bullet = go.AddComponent<DrivingProjectile>();
                bullet.Speed = speed;
                bullet.TimeOut = 1f;
                return go;
            }
        }

        /// <summary>
        /// Starts 0.3 up with upward speed 4 under gravity -8; its body carries a ShadowController
        /// whose shadow is a child of that body.
        /// </summary>
        private static GameObject Rocket()
        {
            using (Engine.PrefabScope())
            {
                var go = new GameObject("CarRocket") { layer = Layer("Projectiles") };
                go.AddComponent<CircleCollider2D>().radius = 0.6f;
                var rocket = go.AddComponent<CarRocketProjectile>();
                rocket.Speed = 20f;
                rocket.TimeOut = 3f;
                rocket.InitialHeight = 0.3f;
                rocket.InitialSpeedY = 4f;
                rocket.Gravity = -8f;
                rocket.MaxExplosionHeight = 0.6f;
                var body = Child(go.transform, "Body", Vector2.zero);
                body.AddComponent<ShadowController>().shadow = Child(body.transform, "Shadow", Vector2.zero).AddComponent<Shadow>();
                return go;
            }
        }

        /// <summary>
        /// The ShadowController sits on the body while its shadow hangs from the bomb's root; the
        /// explosion child follows the road, and its clip fires Done at its 0.5 s end.
        /// </summary>
        private static GameObject Bomb()
        {
            using (Engine.PrefabScope())
            {
                var go = new GameObject("Bomb") { layer = Layer("Projectiles") };
                var bomb = go.AddComponent<BomberProjectile>();
                bomb.Speed = 4f;
                var body = Child(go.transform, "Body", Vector2.zero);
                body.AddComponent<MeshRenderer>();
                bomb.ShadowController = body.AddComponent<ShadowController>();
                bomb.ShadowController.shadow = Child(go.transform, "Shadow", Vector2.zero).AddComponent<Shadow>();
                var explosion = Child(go.transform, "Explosion", Vector2.zero);
                explosion.AddComponent<FollowRoad>();
                bomb.Explosion = Animate(explosion, bomb.ExplodeAnim = Clip("BombExplosion", 0.5f, false, Trigger(0.5f, "Done")));
                bomb.Reticule = Child(go.transform, "Reticule", Vector2.zero);
                bomb.Reticule.AddComponent<MeshRenderer>();
                return go;
            }
        }

        #endregion

        #region The road

        /// <summary>A mine on the road (with a null parent: the prefab the mine boss drops).</summary>
        private static GameObject Mine(Transform parent, Vector2 position, bool prefab)
        {
            // With prefab false the using statement gets null, which C# allows and disposes
            // nothing, so the mine becomes an ordinary object under parent.
            using (prefab ? Engine.PrefabScope() : null)
            {
                // Body makes a solid box; the next line turns it into a trigger.
                var mine = Body<DrivingProp>(parent, "Mine", position, Vector2.one, "Props", 1, Clip("MineIdle", 1f, true), Clip("MineFlinch", 0.1f), Clip("MineDeath", 0.3f));
                mine.GetComponent<BoxCollider2D>().isTrigger = true;
                mine.SoundPrefix = "Mine";
                mine.Damage = 1;
                EnemyAI.NavObstacle(mine.transform, 1f, 1f);
                return mine.gameObject;
            }
        }

        /// <summary>A road block that may or may not be there on each pass: it hurts what drives into it.</summary>
        private static void Hazard(Transform parent, Vector2 position, float probability)
        {
            // On DrivingProps, the layer navigators treat as obstacles.
            var go = Child(parent, "RoadBlock", position, Layer("DrivingProps"));
            Box(go, new Vector2(2f, 1f), true);
            var hazard = go.AddComponent<DamageOverTime>();
            hazard.DamageType = DamageType.DrivingObstacle;
            go.AddComponent<RandomActivator>().ShowProbability = probability;
            Child(go.transform, "Gaf", Vector2.zero).AddComponent<MeshRenderer>();
        }

        private static void RocketPickups(Transform parent, params Vector2[] positions)
        {
            foreach (var position in positions)
            {
                // The outer trigger is on HeroTrigger, one of the two layers the looping piece's
                // layer meets; the RocketPickup itself sits on a CharacterTrigger child.
                var go = Child(parent, "RocketPickup", position, Layer("HeroTrigger"));
                Box(go, Vector2.one, true);
                var pickup = Child(go.transform, "Rocket", Vector2.zero, Layer("CharacterTrigger"));
                Box(pickup, Vector2.one, true);
                pickup.AddComponent<RocketPickup>();
            }
        }

        private static void LaneChanger(Transform parent, Vector2 position)
        {
            var go = Child(parent, "LaneChanger", position, Layer("CharacterTrigger"));
            Box(go, new Vector2(2f, 1f), true);
            go.AddComponent<LaneChanger>().ShuntDirection = BELTENIX.Driving.LaneChanger.ShuntDirectionType.Down;
        }

        private static void Tunnel(Transform parent, float x, TunnelTransition.TransitionType type, Transform foreground)
        {
            // A trigger 1 wide and 12 tall on HeroTrigger, named TunnelEnter or TunnelExit.
            var go = Child(parent, "Tunnel" + type, new Vector2(x, 0f), Layer("HeroTrigger"));
            Box(go, new Vector2(1f, 12f), true);
            var tunnel = go.AddComponent<TunnelTransition>();
            tunnel.Transition = type;
            tunnel.ScrollingForeground = foreground;
        }

        private static T Section<T>(Transform parent, string name, float x, Action<Transform> fill, params Battle[] battles) where T : LoopingSection
        {
            var go = Child(parent, name, new Vector2(x, 0f));
            // The piece is on PickupCollider, so of all layers it meets only HeroTrigger and
            // Props.
            var piece = Child(go.transform, "Piece", Vector2.zero, Layer("PickupCollider"));
            // The piece reaches on past its exit by the grid's half width, so what is dropped on the grid ahead of the
            // target lies on the piece it drives on.
            Box(piece, new Vector2(PieceWidth + 10f, 10f), true).offset = new Vector2((PieceWidth + 10f) / 2f, 0f);
            var loopingPiece = piece.AddComponent<LoopingSectionPiece>();
            // Enter sits at the piece's start, Exit PieceWidth (20) further on.
            loopingPiece.EnterDetector = Detector(piece.transform, 0f);
            loopingPiece.ExitDetector = Detector(piece.transform, PieceWidth);
            // Fill places hazards and pick-ups under the piece, at x measured from the section
            // start.
            fill(piece.transform);
            // SetParent with false keeps each battle's zero local position, so it ends up at the
            // section's start.
            foreach (var battle in battles) battle.transform.SetParent(go.transform, false);
            var section = go.AddComponent<T>();
            section.SectionPiece = loopingPiece;
            return section;
        }

        private static Collider2DEventForwarder Detector(Transform piece, float x)
        {
            // Named Enter at x 0 and Exit at any other x: a 0.5 by 10 trigger on
            // LoopDetectorLayer, which meets the grid's marker alone.
            var go = Child(piece, x == 0f ? "Enter" : "Exit", new Vector2(x, 0f), LoopDetectorLayer);
            Box(go, new Vector2(0.5f, 10f), true);
            return go.AddComponent<Collider2DEventForwarder>();
        }

        /// <summary>A battle (started by its section) whose enemies enter the grid at their lane and slot.</summary>
        private static Battle Fight(DrivingTarget target, string name, params (GameObject prefab, int lane, int slot, float delay)[] enemies)
        {
            // Made parentless; Section later places it under its section.
            var battle = Child(null, name, Vector2.zero).AddComponent<Battle>();
            battle.AutoStart = false;
            foreach (var (prefab, lane, slot, delay) in enemies)
            {
                // Each spawner hangs on the grid at its cell, so it moves with the grid, and also
                // stores its lane and slot.
                var spawner = Child(target.transform, name + "Spawner", Cell(lane, slot)).AddComponent<DrivingSpawner>();
                spawner.Lane = lane;
                spawner.Slot = slot;
                battle.Combatants.Add(new Battle.Combatant { Prefab = prefab, Location = spawner, Delay = delay });
            }
            return battle;
        }

        #endregion

        #region Building blocks

        private static GameObject Child(Transform parent, string name, Vector2 localPosition, int layer = 0)
        {
            // Layer 0, Unity's Default layer, unless one is given.
            var go = new GameObject(name) { layer = layer };
            // A null parent leaves the object at the scene root, where localPosition is its world
            // position.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        private static BoxCollider2D Box(GameObject go, Vector2 size, bool trigger)
        {
            var box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        /// <summary>An entity's body: collider, kinematic body, health, animator (idle, flinch, death first) and its trigger relay.</summary>
        private static T Body<T>(Transform parent, string name, Vector2 localPosition, Vector2 size, string layer, int health, params AnimationClip[] clips) where T : Entity
        {
            var go = Child(parent, name, localPosition, Layer(layer));
            var box = Box(go, size, false);
            // Kinematic, so forces and collisions don't move it.
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            go.AddComponent<Health>().MaxValue = health;
            var entity = go.AddComponent<T>();
            // The first three clips must be idle, flinch and death; any later ones only reach the
            // animator.
            entity.Animator = Animate(go, clips);
            entity.DamageCollider = entity.WorldCollider = box;
            entity.IdleAnimation = clips[0];
            entity.FlinchAnimation = clips[1];
            // One clip serves both as the death and the thrown death.
            entity.DeathAnimation = entity.ThrowDeathAnimation = clips[2];
            return entity;
        }

        private static void Navigator(GameObject go, Vector2 speed, int lane, bool drift)
        {
            // Reuses a navigator already on the object or adds one; every navigator spawns 2 out,
            // has a 0.5 s shove cooldown and treats DrivingProps as obstacles.
            var navigator = go.GetComponent<DrivingGridNavigator>() ?? go.AddComponent<DrivingGridNavigator>();
            navigator.Speed = speed;
            navigator.StartingLane = lane;
            navigator.CanDrift = drift;
            navigator.SpawnOffsetX = 2f;
            navigator.ShoveCooldown = 0.5f;
            navigator.ObstacleMask = LayerMask.GetMask("DrivingProps");
        }

        private static Animator Animate(GameObject go, params AnimationClip[] clips)
        {
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
            // Added once, even if Animate runs twice on the same object.
            if (go.GetComponent<AnimationTriggerHandler>() == null) go.AddComponent<AnimationTriggerHandler>();
            return animator;
        }

        private static void AddClips(Animator animator, params AnimationClip[] clips)
        {
            // Copies the current clips and appends, so earlier indices, such as Body's idle,
            // flinch and death at 0 to 2, stay in place.
            var all = new List<AnimationClip>(animator.runtimeAnimatorController.animationClips);
            all.AddRange(clips);
            animator.runtimeAnimatorController.animationClips = all.ToArray();
        }

        public static AnimationClip Clip(string name, float length, bool loop = false, params AnimationEvent[] events)
            => new AnimationClip { name = name, length = length, isLooping = loop, events = events };

        /// <summary>
        /// An event at the given time that calls a method named Trigger with the key as its string,
        /// e.g. Trigger(0.1f, "Damage") for the masher's ram.
        /// </summary>
        private static AnimationEvent Trigger(float time, string trigger)
            => new AnimationEvent { time = time, functionName = "Trigger", stringParameter = trigger };

        #endregion
    }

    /// <summary>
    /// Host glue of the driving room: the camera follows the road while in it, and what changes on the road is
    /// printed (the car, the looping sections, the battles).
    /// </summary>
    public class DrivingRoom : MonoBehaviour
    {
        /// <summary>
        /// The grid the camera follows; set by BuildRoom.
        /// </summary>
        public DrivingTarget Target;
        /// <summary>
        /// The last car line logged, so Update prints only changes.
        /// </summary>
        private string lastCar;

        private void Start()
        {
            // Switches the camera to follow the grid; OnDestroy puts it back in Gameplay mode.
            var camera = Gameplay.Instance.CameraController;
            camera.Mode = CameraMode.FollowTarget;
            camera.Target = Target.transform;
            foreach (var section in FindObjectsOfType<LoopingSection>())
            {
                string name = section.name;
                // Each handler closes over its own section's name; a null piece logs done, any
                // other piece logs loops.
                section.LoopingSectionPieceChanged += piece => Debug.Log("road: " + name + (piece != null ? " loops" : " done"));
            }
            foreach (var battle in FindObjectsOfType<Battle>())
            {
                string name = battle.name;
                // Logs only the state each battle moves to.
                battle.OnStateChanged += (from, to) => Debug.Log("battle " + name + ": " + to);
            }
        }

        private void Update()
        {
            var car = HeroCar.Instance;
            if (car == null) return;
            var nav = car.DrivingGridNavigator;
            // Invariant culture keeps the decimal point a dot. Heat is floored to quarters first:
            // 0.6 becomes floor(2.4) / 4 = 0.5, printed 0.5, so small changes in heat make no new
            // line.
            string line = string.Format(System.Globalization.CultureInfo.InvariantCulture, "car: lane={0} slot={1} hp={2}/{3} heat={4:0.0}{5} rockets={6}{7}{8}",
                nav.Lane, nav.Slot, car.Health.Value, car.Health.MaxValue, Mathf.Floor(car.Overheat * 4f) / 4f, car.IsOverheated ? " overheated" : "",
                car.RocketAmmo, car.IsBoosting ? " boosting" : "", car.IsDead() ? " dead" : "");
            // Stores and logs the line in one step, only when it differs from the last one.
            if (line != lastCar) Debug.Log(lastCar = line);
        }

        private void OnDestroy()
        {
            // Restores the Gameplay camera mode only when both the Gameplay and its camera
            // controller are still there.
            if (Gameplay.Instance != null && Gameplay.Instance.CameraController != null)
                Gameplay.Instance.CameraController.Mode = CameraMode.Gameplay;
        }
    }
}
