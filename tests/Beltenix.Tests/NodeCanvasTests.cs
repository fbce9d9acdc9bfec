/*
 * Drives the game's NodeCanvas tasks from xUnit facts, with no graph assets involved. Each fact
 * starts the game and builds a behaviour tree in code whose prime node is either one task or a
 * sequencer of tasks. It starts that tree on an agent, steps engine time, and then asserts the
 * tree's final status and the game state the tasks changed. Begin, Spawn and GoTo prepare the
 * hero, a pooled enemy or a room, and Run composes and starts a tree. Expect waits for the tree to
 * stop and fails the fact when it ends with the wrong status. The hero field is shared, so Begin
 * or StartGame must run before Spawn or any offset taken from the hero.
 */
using System.Linq;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Driving;
using BELTENIX.Items;
using BELTENIX.Items.Pickups;
using BELTENIX.Quests;
using BELTENIX.Saves;
using BELTENIX.UI.Comics;
using BELTENIX.World;
using NodeCanvas;
using NodeCanvas.Actions;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Conditions;
using NodeCanvas.DialogueTrees;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using NodeCanvas.Variables;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Enemies = Host.Enemies;
using Items = Host.Items;

namespace Beltenix.Tests
{
    /// <summary>The game's tasks in trees composed here as a graph asset would hold them, run on the game's own agents.</summary>
    public class NodeCanvasTests : GameTest
    {
        /// <summary>
        /// Shorthand for the two root statuses that a finished tree can report to Expect.
        /// </summary>
        private const Status S = Status.Success, F = Status.Failure;
        /// <summary>
        /// Set by Begin or StartGame at the start of each fact. Spawn and most positions are
        /// measured from it, so it must be set first.
        /// </summary>
        private Hero hero;

        /// <summary>The game started and the hero in (placed outside the east door, then walked in), put at (0, 3) facing right.</summary>
        private void Begin()
        {
            hero = StartGame();
            // The hero only counts as in when x is past 5 but short of 8, its door transition has
            // ended and its state is Idle. If it gets stuck on the way in, the 5 second cap fails
            // the fact with the label hero in.
            RunUntil(() => hero.transform.position.x > 5f && hero.transform.position.x < 8f && hero.TransitionState == Hero.TransitionType.None && Is(hero, "Idle"), 5f, "hero in");
            // x and y are reset to a fixed spot that later offsets are measured from. The current
            // z is kept so the hero stays at its depth.
            hero.transform.position = new Vector3(0f, 3f, hero.transform.position.z);
            hero.SetFacingDirection(Vector2.right);
        }

        /// <summary>An enemy from the room's pool, its own tree off.</summary>
        private Enemy Spawn(string kind, float x)
        {
            // Spawns the prefab from the enemies pool x units to the side of the hero, on its row;
            // a positive x puts the enemy to the hero's right.
            var e = PoolManager.Pools[Enemies.PoolName].Spawn(Enemies.Prefab(kind), hero.transform.position + new Vector3(x, 0f), Quaternion.identity).GetComponent<Enemy>();
            // Setup is given the name of the pool the enemy came from.
            e.Setup(Enemies.PoolName);
            e.StartAggressive = true;
            // With its own tree disabled, only the trees a fact runs act on the enemy, so results
            // are not mixed with its usual behaviour.
            e.IsBehaviourTreeEnabled = false;
            // One frame lets the new enemy finish starting up before a tree is run on it.
            Frames(1);
            return e;
        }

        /// <summary>
        /// Sends the hero out through the door and waits up to 10 seconds. The wait ends when the
        /// navigator's current room is the door's room and no transition is in progress; the room
        /// name labels a timeout.
        /// </summary>
        private void GoTo(DoorNode door)
        {
            Gameplay.Instance.Navigator.ExitDoor(hero, door);
            RunUntil(() => Gameplay.Instance.Navigator.CurrentRoom == door.Room && hero.TransitionState == Hero.TransitionType.None, 10f, door.Room.name);
        }

        /// <summary>
        /// The first door of the room named Alley in the door graph. First throws if no room has
        /// that name.
        /// </summary>
        private static DoorNode AlleyDoor => DoorGraph.Instance.Rooms.First(r => r.name == "Alley").Doors[0];

        /// <summary>
        /// Compares the entity's current state by reference with the state object registered under
        /// the key, so an equal but separate instance does not count. The dictionary lookup throws
        /// on an unknown key.
        /// </summary>
        private static bool Is(Entity e, string key) => ReferenceEquals(e.State, e.StatesByKey[key]);

        /// <summary>The steps in sequence, run once for the agent, with its blackboard (or the tree's).</summary>
        private static BehaviourTree Run(Component agent, params Node[] steps)
        {
            // Each tree goes on a fresh Director object. Trees built in one fact therefore never
            // share a component, and several can run side by side.
            var bt = Director().gameObject.AddComponent<BehaviourTree>();
            // With runForever off the tree stops after one pass, so Expect can read isRunning and
            // rootStatus once it has finished.
            bt.runForever = false;
            // A lone step becomes the prime node itself, so its status is the tree's status. Two
            // or more steps go under a sequencer, which stops at the first step that fails.
            bt.primeNode = steps.Length == 1 ? steps[0] : new BTSequencer(steps);
            // The agent's own blackboard is preferred, so named variables such as Hero, Side or
            // Spot resolve in the agent's data. An agent without a blackboard uses the Director's
            // fresh one instead.
            bt.StartGraph(agent, agent.GetComponent<Blackboard>() ?? bt.GetComponent<Blackboard>());
            return bt;
        }

        private static Blackboard Director()
        {
            // DontDestroyOnLoad keeps the object, its blackboard and any tree on it alive through
            // the scene loads caused by room and comic changes.
            var go = new GameObject("Director");
            Object.DontDestroyOnLoad(go);
            // The returned blackboard also stores variables that director trees write, such as
            // spawned clones, so facts can read them back.
            return go.AddComponent<Blackboard>();
        }

        private static void Expect(Status expected, BehaviourTree bt, float seconds)
        {
            // Steps engine time until the tree stops or the given seconds run out, whichever comes
            // first.
            Engine.RunUntil(() => !bt.isRunning, seconds);
            // A tree still running at the limit fails the fact whatever its status. The message
            // gives the root status, the running child and every logged error.
            if (bt.isRunning || bt.rootStatus != expected)
                Assert.Fail(bt.rootStatus + ": " + Running(bt) + " " + string.Join(", ", LoggedErrors()));
        }

        /// <summary>
        /// Searches only the prime node's direct children, so it names the sequencer step that is
        /// still running. It gives null when no child runs or the prime node has no children. Facts
        /// compare the result against a task's text, such as Input Any.
        /// </summary>
        private static string Running(BehaviourTree bt) => bt.primeNode.outConnections.Select(c => c.targetNode).FirstOrDefault(n => n.status == Status.Running)?.ToString();

        /// <summary>
        /// Wraps an action task as a leaf node of the tree.
        /// </summary>
        private static Node Do(ActionTask task) => new BTAction(task);

        /// <summary>
        /// With wait true the condition node keeps running until the condition holds, instead of
        /// failing at once. This is used for listeners that a fact triggers later.
        /// </summary>
        private static Node If(ConditionTask condition, bool wait = false) => new BTCondition(condition, wait);

        /// <summary>
        /// Swaps success and failure, so a step in a sequence can require that a condition is
        /// false.
        /// </summary>
        private static Node Not(Node node) => new BTInverter { decoratedNode = node };

        /// <summary>
        /// A parameter bound by name to a variable on the tree's blackboard, which the task reads
        /// or writes there.
        /// </summary>
        private static BBGameObject Var(string name) => new BBGameObject { dataName = name };

        /// <summary>
        /// A parameter that holds one fixed game object rather than naming a blackboard variable.
        /// </summary>
        private static BBGameObject Obj(Component c) => new BBGameObject { value = c.gameObject };

        /// <summary>
        /// A named Vector2 blackboard variable that a task saves its computed point into.
        /// </summary>
        private static BBVector2 Out(string name) => new BBVector2 { dataName = name };

        /// <summary>
        /// The Vector3-to-Vector2 conversion drops z, so distances measured with it ignore depth.
        /// </summary>
        private static Vector2 XY(Component c) => c.transform.position;

        /// <summary>Where the point shows on screen, in the touch panel's inches.</summary>
        private static Vector2 Inches(Vector3 world) => (Vector2)Camera.main.WorldToScreenPoint(world) / TouchPanel.DPI;

        /// <summary>
        /// Follows the real path, with no tree built by the fact. The hero walks into the Alley,
        /// and the room's battle must then supply a grunt whose graph runs, holds a token holder,
        /// punches and lowers the hero's health.
        /// </summary>
        [Fact]
        public void AlleyEnemiesFightTheHeroThroughTheirTrees()
        {
            hero = StartGame();
            // Holding the axis right walks the hero out to the east. The axis is released once the
            // Alley is current, so the hero stops there.
            Input.SetAxis("Horizontal", 1f);
            RunUntil(() => Gameplay.Instance.Navigator.CurrentRoom.name == "Alley", 4f, "the alley");
            Input.SetAxis("Horizontal", 0f);
            RunUntil(() => hero.TransitionState == Hero.TransitionType.None, 3f, "hero in the alley");
            // Puts the hero at a known spot for the grunt to approach, keeping the hero's depth.
            hero.transform.position = new Vector3(0f, 2f, hero.transform.position.z);
            Enemy grunt = null;
            // The grunt is assigned inside the predicate, so it is set as soon as one exists. The
            // lines after this rely on it not being null.
            RunUntil(() => (grunt = Object.FindObjectsOfType<Enemy>().FirstOrDefault(e => e.name.StartsWith("Grunt"))) != null, 2f, "the battle's grunt");
            RunUntil(() => grunt.GetComponent<GraphOwner>().isRunning, 3f, "its tree running");
            // The grunt has a token holder by the time its tree runs.
            Assert.NotNull(grunt.TokenHolder);
            RunUntil(() => Is(grunt, "Punch"), 4f, "the grunt's punch");
            // Only one second is allowed after the punch state begins for the hero's health to
            // drop.
            RunUntil(() => hero.Health.Value < hero.Health.MaxValue, 1f, "the hero hit");
        }

        [Fact]
        public void MovementAndAimingTasksSteerAndPlaceTheEnemy()
        {
            Begin();
            // The grunt starts 3 units right of the hero on the same row.
            var e = Spawn("Grunt", 3f);
            // The goal point is 2 units right of the hero and 1.5 units below.
            Vector2 h = XY(hero), point = h + new Vector2(2f, -1.5f);
            // SetMaxSpeed runs first, so GoToLocation moves under a cap of 4. The trip from (3, 0)
            // to (2, -1.5) relative to the hero is about 1.8 units, well inside the 2 seconds
            // allowed.
            Expect(S, Run(e, Do(new SetMaxSpeed { NewMax = 4f }), Do(new GoToLocation { LocationPoint = point })), 2f);
            // Arrival is accepted within 0.15 units of the point.
            Assert.True(e.Steering.MaxSpeed == 4f && Vector2.Distance(XY(e), point) <= 0.15f);
            // The grunt lines up on the hero's row, then walks into attack range. InAttackRange
            // must then hold, and LookAtHero turns the grunt toward the hero.
            Expect(S, Run(e, Do(new GoToAttackY()), Do(new GoToAttackLocation()), If(new InAttackRange()), Do(new LookAtHero())), 3f);
            // Being within half a unit above or below the hero counts as being on the hero's row.
            Assert.InRange(e.transform.position.y - h.y, -0.5f, 0.5f);
            // The hero is on the grunt's left here, so looking at the hero means the grunt does
            // not face right.
            Assert.False(e.IsFacingRight());
            // A state that is no melee attack: the approach fails at once.
            Expect(F, Run(e, Do(new GoToAttackLocation { AttackKey = "Taunt" })), 0.1f);

            // CircleHero does not end by itself. The time-out stops it after 1 second and reports
            // success instead of failure, so the sequence can go on.
            var circle = Run(e, new BTTimeOut { TimerLength = 1f, TimeOutStatus = BTTimeOut.TimeOutReturnStatus.ReturnSuccess, decoratedNode = Do(new CircleHero { Radius = 2f }) });
            Frames(2);
            // Two frames in, the circle steering occupies the second steering slot.
            Assert.IsType<BELTENIX.Steering.CircleSteering>(e.SteeringBehaviourSlots[1].Target);
            Expect(S, circle, 1.2f);
            // The slot is empty again once the tree ends, so the circling stops together with the
            // tree.
            Assert.Null(e.SteeringBehaviourSlots[1].Target);
            // After a second of circling at radius 2, the grunt stays within half a unit of that
            // radius around the hero.
            Assert.InRange(Vector2.Distance(XY(e), h), 1.5f, 2.5f);

            // Two AILocation markers sit on the hero's row, 1 and 12 units to its right, under one
            // parent for FindAILocation to search.
            var spots = new GameObject("AILocations");
            foreach (var x in new[] { 1f, 12f })
            {
                var spot = new GameObject("Spot" + x).AddComponent<AILocation>();
                spot.transform.SetParent(spots.transform, false);
                spot.transform.position = h + new Vector2(x, 0f);
            }
            // The grunt's position before the placement tasks run, needed to predict where
            // ChangeSide puts its point.
            Vector2 me = XY(e);
            // Out and Var names resolve on this blackboard, because Run prefers the agent's own
            // blackboard.
            var bb = e.GetComponent<Blackboard>();
            // With equal minimum and maximum radius, the Side and Near points are exact. Ring only
            // has to fall between 1 and 2 units. Spot comes from the NearHero filter, and the last
            // step turns the grunt right.
            Expect(S, Run(e, Do(new ChangeSide { Target = Var("Hero"), MinRadius = 2f, MaxRadius = 2f, SaveAs = Out("Side") }),
                Do(new HorizontalNearObject { Target = Var("Hero"), MinRadius = 1.5f, MaxRadius = 1.5f, VerticalDistance = 0f, SaveAs = Out("Near") }),
                Do(new PointNearObject { Target = Var("Hero"), MinRadius = 1f, MaxRadius = 2f, SaveAs = Out("Ring") }),
                Do(new FindAILocation { AILocationsParent = Obj(spots.transform), FilterMode = FindAILocation.Mode.NearHero, SaveAs = Var("Spot") }),
                Do(new SetFacingDirection { Character = Obj(e), Direction = Vector2.right, CharacterMode = SetFacingDirection.CharacterType.Entity })), 0.1f);
            // Beyond the target from the agent, and a fifth of the way from the agent's height to the target's.
            Assert.Equal(new Vector2(h.x + (h.x > me.x ? 2f : -2f), me.y * 0.8f + h.y * 0.2f), bb.GetDataValue<Vector2>("Side"));
            // Near's offset from the hero must be exactly 1.5 to one side and zero vertically,
            // since VerticalDistance is 0.
            Vector2 near = bb.GetDataValue<Vector2>("Near") - h;
            Assert.True(Mathf.Abs(near.x) == 1.5f && near.y == 0f);
            // Ring must lie in the band from 1 to 2 units around the hero.
            Assert.InRange(Vector2.Distance(bb.GetDataValue<Vector2>("Ring"), h), 1f, 2f);
            // The NearHero mode picks the marker 1 unit from the hero over the one 12 units away.
            Assert.Equal("Spot1", bb.GetDataValue<GameObject>("Spot").name);
            // The final SetFacingDirection step overrides the left facing that LookAtHero set
            // earlier.
            Assert.True(e.IsFacingRight());
            // Nothing left after the filter: Failure, and nothing written.
            Expect(F, Run(e, Do(new FindAILocation { AILocationsParent = Obj(spots.transform), FilterMode = FindAILocation.Mode.AwayFromMe, MeRadius = 50f, SaveAs = Var("None") })), 0.1f);
            // The variable None does not exist afterwards.
            Assert.Null(bb.GetData("None", null, false));
        }

        [Fact]
        public void StateAndCombatTasksGateAttacksOnTokensStatesAndTargets()
        {
            Begin();
            // Grunt a stands 0.9 units right of the hero, inside attack range. Agile b stands 3
            // units to the left.
            var a = Spawn("Grunt", 0.9f);
            var b = Spawn("Agile", -3f);
            // Makes a face the hero before its attack checks run.
            a.LookAt(XY(hero));
            // One group with a single token is shared by both enemies, so only one of them can
            // hold an attack token at a time.
            var group = new Battle.BattleGroup { TokenCount = 1 };
            a.TokenHolder = b.TokenHolder = group;
            // Each call builds a fresh guarded attack. The sequencer runs only while the request
            // holds a token, and with ReturnFailure the request fails when none is free. Inside,
            // the checks are: can attack, in range, on the attack row, in Idle, on screen, and
            // health equal to 1. If all pass, SetState starts a Taunt.
            Node Attack() => new RequestAttackToken
            {
                GuardMode = BTGuard.GuardMode.ReturnFailure,
                decoratedNode = new BTSequencer(If(new CanAttack()), If(new InAttackRange()), If(new AtAttackY()), If(new IsInState { StateKey = "Idle" }),
                    If(new IsOnScreen()), If(new CheckHealth { Value = 1f, Comparator = CheckHealth.ComparisonMode.IsEqual }), Do(new SetState { StateKey = "Taunt" })),
            };
            // Two frames let a start its taunt, post the taunt sound and take the token.
            var first = Run(a, Attack());
            Frames(2);
            Assert.True(Is(a, "Taunt") && group.TokensUsed == 1 && AkSoundEngine.WasPosted("Grunt_Taunt", a.gameObject));
            // The token is taken: the other's request fails; the first succeeds when its state ends and gives the token back.
            Expect(F, Run(b, Attack()), 0.1f);
            // The guard succeeds only once the Taunt state ends.
            Expect(S, first, 1f);
            // The token count is back to zero, so ending the guarded state returns the token to
            // the group.
            Assert.True(Is(a, "Idle") && group.TokensUsed == 0);
            // Left before its end, the state fails the task.
            var left = Run(a, Do(new SetState { StateKey = "Taunt" }));
            Frames(2);
            a.SetState("KnockedDown");
            Expect(F, left, 0.1f);

            // With health 5, the default CheckHealth passes and the IsGreaterThan check fails,
            // which the inverter turns into a pass.
            a.Health.Set(5);
            // Moving b 40 units left takes it off screen, so the inverted IsOnScreen, run with b
            // as its agent, passes.
            b.transform.position += new Vector3(-40f, 0f);
            Expect(S, Run(a, If(new CheckHealth()), Not(If(new CheckHealth { Comparator = CheckHealth.ComparisonMode.IsGreaterThan })),
                Not(If(new IsOnScreen { overrideAgent = b })), Do(new SetEnemyTarget { EnemyTarget = Obj(b) })), 0.1f);
            // Given an object, SetEnemyTarget makes that object the gameplay enemy target.
            Assert.Same(b, Gameplay.Instance.EnemyTarget);
            // With no target given, the enemy target goes back to the hero.
            Expect(S, Run(a, Do(new SetEnemyTarget())), 0.1f);
            Assert.Same(hero, Gameplay.Instance.EnemyTarget);

            // The time-out fails a child still running when time is up, the time left mirrored to the blackboard.
            var bb = a.GetComponent<Blackboard>();
            // CircleHero never finishes, so the time-out's default status decides the result.
            // TimeRemainingOutput writes the countdown to the TimeRemaining variable on a's
            // blackboard.
            var timed = Run(a, new BTTimeOut { TimerLength = 0.5f, TimeRemainingOutput = new BBFloat { dataName = "TimeRemaining" }, decoratedNode = Do(new CircleHero()) });
            Seconds(0.25f);
            // A quarter second into a half-second timer leaves about 0.25, with 0.05 allowed
            // either way.
            Assert.InRange(bb.GetDataValue<float>("TimeRemaining"), 0.2f, 0.3f);
            Expect(F, timed, 0.4f);
            // At the time-out the remainder reads 0, and the circling child has released its
            // steering slot.
            Assert.True(bb.GetDataValue<float>("TimeRemaining") == 0f && a.SteeringBehaviourSlots[1].Target == null);

            Prop prop;
            // Every component the prop needs is added inside the build scope, before the frame
            // that starts it.
            using (Engine.BuildScope())
            {
                // The object is created with its body, health, animator and trigger handler. One
                // box collider then serves as both its world collider and its damage collider.
                var go = new GameObject("Crate", typeof(Rigidbody2D), typeof(Health), typeof(Animator), typeof(AnimationTriggerHandler));
                prop = go.AddComponent<Prop>();
                prop.WorldCollider = prop.DamageCollider = go.AddComponent<BoxCollider2D>();
                prop.ExplodeAttackData = new MeleeAttackData();
            }
            Frames(1);
            // FriendlyIsAlive succeeds while the prop lives and fails once the hero has killed it.
            Expect(S, Run(prop, If(new FriendlyIsAlive())), 0.1f);
            prop.Kill(hero.gameObject, DamageType.None, ImpactSound.None);
            Expect(F, Run(prop, If(new FriendlyIsAlive())), 0.1f);
        }

        [Fact]
        public void SpawningAndBattleTasksFillTheAlleyAndClearIt()
        {
            Begin();
            // Entering the Alley brings in the Battle object found by name on the next line.
            GoTo(AlleyDoor);
            var battle = GameObject.Find("Battle").GetComponent<Battle>();
            var points = new GameObject("Points");
            // There are two spawn points: at, claimed by the brute, and free, left over for the
            // first agile.
            Vector2 at = new Vector2(4f, 1f), free = new Vector2(4f, -2f);
            foreach (var p in new[] { at, free })
            {
                var point = new GameObject("Point").transform;
                point.SetParent(points.transform, false);
                point.position = p;
            }
            // The director's blackboard stores the clones saved as Brute and Agile so the fact can
            // fetch them.
            var director = Director();
            // Each call spawns an agile at a point under Points that is not already taken and
            // saves the clone as Agile.
            Node SpawnAgile() => Do(new SpawnEnemies { overrideAgent = Enemies.Prefab("Agile").transform, PositionsParent = new BBGameObject { value = points }, saveCloneAs = Var("Agile") });
            // StartBattle activates the alley battle. SpawnEnemy uses an explicit position and
            // plays the spawn animation. SpawnPickup bounces a quest item away from the hero to
            // the left.
            Expect(S, Run(director, Do(new StartBattle { Battle = Obj(battle) }),
                Do(new SpawnEnemy { overrideAgent = Enemies.Prefab("Brute").transform, Position = at, saveCloneAs = Var("Brute"), SpawnAnimation = true }), SpawnAgile(),
                Do(new SpawnPickup { overrideAgent = Resources.Load<Bouncer>("Prefabs/Pickups/QuestItem"), SpawnPosition = Obj(hero), BounceDirection = Vector2.left })), 0.1f);
            Assert.Equal(DefeatableState.Activated, battle.State);
            var brute = director.GetDataValue<GameObject>("Brute").GetComponent<Enemy>();
            var agile = director.GetDataValue<GameObject>("Agile").GetComponent<Enemy>();
            Frames(1);
            // SpawnAnimation leaves the brute in its spawning state, placed exactly on its point.
            // Clones keep the prefab name as a prefix.
            Assert.True(brute.State is SpawningState && XY(brute) == at && brute.name.StartsWith("Brute"));
            // With at already taken, the agile gets the only other point.
            Assert.True(XY(agile) == free && agile.name.StartsWith("Agile"));
            Assert.Equal(Vector2.left, Object.FindObjectsOfType<Bouncer>().Single(b => b.name.StartsWith("QuestItem")).SpreadDirection);
            // Every point taken: no spawn.
            Expect(F, Run(director, SpawnAgile()), 0.1f);
            Assert.Contains("Failed to spawn enemy.", LoggedErrors());
            // The enemies' row drops every one or two calls.
            Expect(S, Run(brute, new BTRepeater(Do(new DropItems { Mask = brute.DropMask }), 2)), 0.1f);
            Assert.Contains(Object.FindObjectsOfType<Bouncer>(), b => b.name.EndsWith("Drop(Clone)") && Vector2.Distance(XY(b), at + brute.DropOffset) < 1f);

            // The battle adds its own grunt after starting. Waiting for it puts the grunt into the
            // snapshot taken next.
            RunUntil(() => Object.FindObjectsOfType<Enemy>().Any(e => e.name.StartsWith("Grunt")), 2f, "the battle's grunt");
            var all = Object.FindObjectsOfType<Enemy>();
            // Plain KillAllEnemies kills every enemy in the snapshot but does not remove them.
            Expect(S, Run(director, Do(new KillAllEnemies())), 0.1f);
            Assert.All(all, e => Assert.True(e.IsDead()));
            // Instant removes them, so after one frame no enemy is left in the scene.
            Expect(S, Run(director, Do(new KillAllEnemies { Instant = true })), 0.1f);
            Frames(1);
            Assert.Empty(Object.FindObjectsOfType<Enemy>());
        }

        [Fact]
        public void ScreenAndCameraTasksTweenSetAndWait()
        {
            Begin();
            // The transitions object owns the black bars that MoveBlackBars and ResetBlackBars
            // move.
            var transitions = BeltenixGame.Instance.Transitions;
            var camera = Gameplay.Instance.CameraController;
            var panel = new GameObject("Panel", typeof(RectTransform)).transform;
            // Makes a UI child of the panel. A RectTransform object already has its Transform, so
            // an existing component is reused before a new one is added.
            T Ui<T>(string name) where T : Component
            {
                var go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(panel, false);
                return go.GetComponent<T>() ?? go.AddComponent<T>();
            }
            CanvasGroup fade = Ui<CanvasGroup>("Fade"), fadeIn = Ui<CanvasGroup>("FadeIn"), fadeOut = Ui<CanvasGroup>("FadeOut"), popIn = Ui<CanvasGroup>("PopIn"),
                popOut = Ui<CanvasGroup>("PopOut"), slideIn = Ui<CanvasGroup>("SlideIn"), slideOut = Ui<CanvasGroup>("SlideOut");
            Transform node = Ui<Transform>("Node"), spin = Ui<Transform>("Spin"), target = Ui<Transform>("Target"), center = Ui<Transform>("Center");
            // The slide target sits at (3, 2), and the camera later follows it.
            target.position = new Vector3(3f, 2f);
            // A centre placed under the transitions object, 30 below its middle, tells
            // MoveBlackBars where to frame.
            center.SetParent(transitions.transform, false);
            center.localPosition = new Vector3(0f, -30f);
            var image = Ui<Image>("Image");
            Text text = Ui<Text>("Text"), labelText = Ui<Text>("Label");
            // A font is given to the label before LocalizeText is added to it.
            labelText.font = new Font("Kimberley");
            var label = labelText.gameObject.AddComponent<LocalizeText>();
            var button = Ui<Button>("Button");
            // A blank 40 by 20 sprite; SetNativeSize later copies this size to the image.
            var sprite = Host.Scenes.BlankSprite("Panel", 40, 20);
            var director = Director();
            // A Timer value of 3.5 shows on the label as 3.50s.
            director.SetDataValue("Timer", 3.5f);

            // Three trees run at once on the director, each on its own component.
            var rotate = Run(director, Do(new Rotate { Node = spin, TargetAngle = 270f, Length = 0.2f }));
            // UpdateTextLabelTimer keeps running, so the time-out ends it after 0.3 seconds and
            // reports success.
            var timer = Run(director, new BTTimeOut { TimerLength = 0.3f, TimeOutStatus = BTTimeOut.TimeOutReturnStatus.ReturnSuccess,
                decoratedNode = Do(new UpdateTextLabelTimer { TextLabel = text, TimerValue = new BBFloat { dataName = "Timer" } }) });
            // WaitForButtonPressed keeps running until the button is pressed.
            var pressed = Run(director, Do(new WaitForButtonPressed { Button = button }));
            // After six frames the rotation is still under way.
            Frames(6);
            // An absolute angle, the short way: 0 to 270 turns through -45.
            Assert.InRange(spin.eulerAngles.z, 305f, 325f);
            // The label already shows the timer, and the button wait is still pending.
            Assert.True(text.text == "3.50s" && pressed.isRunning);
            // Pressing the button ends the wait.
            button.Press();
            Expect(S, pressed, 0.1f);
            Expect(S, rotate, 0.2f);
            // At the end the rotation sits at exactly 270 degrees, checked to two decimal places.
            Assert.Equal(270f, spin.eulerAngles.z, 2);
            Expect(S, timer, 0.3f);

            // Nineteen steps run in one sequence. Each tween takes 0.1 seconds, so 1.5 seconds
            // covers them all. The Scale step does not hold the sequence up, because WaitUntilDone
            // is off.
            Expect(S, Run(director, Do(new FadeIn { CanvasGroup = fadeIn, Length = 0.1f }), If(new CheckCanvasGroupAlpha { CanvasGroup = fadeIn, Value = 1f }),
                Do(new Fade { CanvasGroup = fade, AlphaInitial = 1f, AlphaTarget = 0f, Length = 0.1f }), Do(new NodeCanvas.Actions.FadeOut { CanvasGroup = fadeOut, Length = 0.1f }),
                Do(new PopFadeIn { CanvasGroup = popIn, Length = 0.1f }), Do(new PopFadeOut { CanvasGroup = popOut, Length = 0.1f }),
                Do(new SlideFadeIn { CanvasGroup = slideIn, Length = 0.1f }), Do(new SlideFadeOut { CanvasGroup = slideOut, Length = 0.1f }),
                Do(new Slide { Node = node, Target = target, Length = 0.1f }), Do(new Scale { Node = node, ScaleTarget = 2f, Length = 0.1f, Delay = 0.5f, WaitUntilDone = false }),
                Do(new Shake { Node = spin, Length = 0.1f }), Do(new ColorGraphic { TargetGraphic = image, NewColor = Color.red, Length = 0.1f }),
                Do(new SetGraphicColor { TargetGraphic = text, NewColor = Color.blue }), Do(new SetImageSprite { TargetImage = image, NewSprite = sprite, SetNativeSize = true }),
                Do(new SetText { TargetText = label, NewKey = "UI.OK" }), Do(new MoveBlackBars { Center = center, Height = 10f, Length = 0.1f }),
                Do(new SetCameraMode { CameraMode = CameraMode.FollowTarget, Target = Obj(target), Blurry = true }),
                Do(new ShakeCamera()), Do(new SetPaused { PauseFlags = PauseFlags.World })), 1.5f);
            // Fading to 0 deactivates the object but keeps it, so the CanvasGroup reference still
            // exists.
            Assert.True(fadeIn.alpha == 1f && fade != null && !fade.gameObject.activeSelf && fade.alpha == 0f);
            // The three fade-out kinds leave their objects destroyed, so Unity's equality compares
            // them as null.
            Assert.True(fadeOut == null && popOut == null && slideOut == null);
            // The pop and slide ins end at full alpha, unit scale and their resting local
            // position.
            Assert.True(popIn.alpha == 1f && popIn.transform.localScale == Vector3.one && slideIn.alpha == 1f && slideIn.transform.localPosition == Vector3.zero);
            // The scale held nothing up: snapped to its start, it waits out its delay.
            Assert.True(node.position == target.position && node.localScale == Vector3.zero);
            // SetNativeSize has given the image the sprite's 40 by 20 size.
            Assert.True(image.color == Color.red && text.color == Color.blue && image.sprite == sprite && image.rectTransform.sizeDelta == new Vector2(40f, 20f));
            Assert.Equal("UI.OK", label.Key);
            // The bars frame a centre 30 below the middle: the top one 30 - 10/2, the bottom one held at the 16:9 minimum.
            Rect rect = transitions.GetComponent<RectTransform>().rect;
            Assert.Equal(new Vector2(0f, -25f), transitions.BarTop.offsetMin);
            // For example, a rect 1920 wide and 1200 high fits 1080 at 16:9, leaving (1200 - 1080)
            // / 2 = 60 for the bottom bar.
            Assert.Equal(new Vector2(0f, (rect.height - rect.width * 9f / 16f) / 2f), transitions.BarBottom.offsetMax);
            // MoveBlackBars posts the comic sequence sound and has stopped moving by the end of
            // the sequence.
            Assert.True(AkSoundEngine.WasPosted("Comic_Sequence_Start") && !transitions.BlackBarsMoving);
            // The camera follows the slide target, and Blurry has turned on the camera's post
            // process.
            Assert.True(camera.Mode == CameraMode.FollowTarget && camera.Target == target && camera.GetComponent<CameraPostProcess>().enabled);
            Frames(1);
            // One frame after ShakeCamera, the camera is not sitting exactly at the target plus
            // its offset.
            Assert.NotEqual((Vector2)target.position + camera.TargetOffset, XY(camera));
            // SetPaused has pushed the world pause flag.
            Assert.True(PauseStack.Instance.IsPaused(PauseFlags.World));
            // Another 0.4 seconds lets the scale's 0.5 second delay and 0.1 second length pass, so
            // the node reaches twice its size.
            Seconds(0.4f);
            Assert.Equal(Vector3.one * 2f, node.localScale);

            // Resume clears the world pause, and ResetBlackBars returns both bar offsets to zero
            // within 0.1 seconds.
            Expect(S, Run(director, Do(new SetPaused { PauseMode = SetPaused.Mode.Resume }), Do(new ResetBlackBars { Duration = 0.1f })), 0.2f);
            Assert.True(PauseStack.Instance.ActiveFlags == PauseFlags.None && transitions.BarTop.offsetMin == Vector2.zero && transitions.BarBottom.offsetMax == Vector2.zero);
        }

        [Fact]
        public void ComicTasksPlayAComicThatTakesTheHeroOnAndWorldTasksScriptTheAlley()
        {
            Begin();
            // The wipe prefab gets a four-vertex mesh and an animator whose controller holds a 0.2
            // second clip named Wipe.
            var wipe = Engine.NewPrefab("Wipe");
            wipe.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[4] };
            var clip = new AnimationClip { name = "Wipe", length = 0.2f };
            wipe.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { clip } };
            // Set by the scene builder when TestComic loads. The waits below check that it exists
            // and is enabled.
            ComicSlidable slider = null;
            // The room behind unloads; the slider pushed far enough, the next loads as a panel fades in, and the hero goes there.
            UnityEngine.SceneManagement.SceneManager.RegisterScene("TestComic", () =>
            {
                var comic = new GameObject("TestComic", typeof(RectTransform), typeof(Blackboard)).AddComponent<Comic>();
                comic.CurrentSceneName = "TestComic";
                // The slider starts at the hero's position, slides right and travels at most 2
                // units.
                slider = new GameObject("Slider", typeof(BoxCollider2D)).AddComponent<ComicSlidable>();
                slider.transform.SetParent(comic.transform, false);
                slider.transform.position = hero.transform.position;
                slider.Direction = Vector2.right;
                slider.DistanceMax = 2f;
                var panel = new GameObject("Panel", typeof(RectTransform), typeof(CanvasGroup));
                panel.transform.SetParent(comic.transform, false);
                // The states are built from last to first so each can name its successor. Open
                // moves to Next when the slider's distance check passes, Next moves to Exit, and
                // Exit moves to End, which ends the comic and hides the slider.
                var end = new FSMState("End", new EndComic { Comic = comic }, new UpdateComicMovable { Movable = slider, EffectMode = UpdateComicMovable.Mode.Hide });
                var exit = new FSMState("Exit", new ComicSceneExitDoor { Comic = comic }).AddTransition(end);
                var next = new FSMState("Next", new ComicScenePreload { Comic = comic }, new FadeIn { CanvasGroup = panel.GetComponent<CanvasGroup>(), Length = 0.3f }).AddTransition(exit);
                // Open unloads the room behind, enables the slider and turns skipping off. It also
                // creates the wipe mesh, saves it as Wipe and centres it at (1, 1, 1).
                var open = new FSMState("Open", new ComicSceneUnload { Comic = comic }, new UpdateComicMovable { Movable = slider }, new DisableSkipping(),
                    new CreateWipeMesh { WipeMeshPrefab = wipe.AddComponent<WipeMesh>(), WipeAnimation = clip, SaveWipeMeshAs = Var("Wipe") },
                    new SetWipeMeshCenter { WipeMesh = Var("Wipe"), NewCenter = Vector3.one }).AddTransition(next, new CheckSlidableDistance { Slidable = slider });
                // The FSM owner runs the machine, which begins at Open.
                comic.gameObject.AddComponent<FSMOwner>().FSM = comic.gameObject.AddComponent<FSM>();
                comic.GetComponent<FSM>().startState = open;
            });
            // Records the keycard count before the comic, because PlayComic given this item id
            // adds one.
            var id = Items.Id(Items.Keycard);
            int had = hero.HeroProfile.Inventory[id];
            var director = Director();
            // PreloadComic runs first, then PlayComic. When the comic ends, PlayComic takes the
            // hero to the Alley door.
            var play = Run(director, Do(new PreloadComic { ComicKey = "TestComic" }), Do(new PlayComic { ComicKey = "TestComic", ComicItemID = id, NextDoorNode = AlleyDoor }));
            // Waits until the comic is on top of the UI stack and its slider is enabled.
            RunUntil(() => BeltenixGame.Instance.UIStack.Peek() == "TestComic" && slider != null && slider.enabled, 1f, "the comic");
            Assert.True(PauseStack.Instance.IsPaused(PauseFlags.Comic) && hero.HeroProfile.Inventory[id] == had + 1);
            // 0.3 seconds outlasts the wipe's 0.2 second clip.
            Seconds(0.3f);
            Assert.False(Gameplay.Instance.Hud.SkipButton.gameObject.activeSelf);
            // The wipe mesh was placed under the main camera, at its origin, with scale 2 and the
            // centre Open gave it.
            var wiped = Camera.main.GetComponentInChildren<WipeMesh>();
            Assert.True(wiped.WipeScale == 2f && wiped.transform.localPosition == Vector3.zero && wiped.WipeCenter == Vector3.one);
            // Touch positions are in inches, so the slider's world position is converted the same
            // way the panel measures.
            Vector2 from = Inches(slider.transform.position);
            TouchController.Instance.TouchBegan(7, from);
            // Ten moves of 30 screen pixels, one per frame, drag touch 7 a total of 300 pixels to
            // the right.
            for (int i = 1; i <= 10; i++)
            {
                Frames(1);
                TouchController.Instance.TouchMoved(7, from + new Vector2(30f * i, 0f) / TouchPanel.DPI);
            }
            TouchController.Instance.TouchEnded(7, from);
            // The tree succeeds once the comic has ended and the hero has been sent on.
            Expect(S, play, 5f);
            // The comic pause is lifted, and the slider was destroyed along with the comic.
            Assert.True(PauseStack.Instance.ActiveFlags == PauseFlags.None && !slider);
            // The navigator may briefly have no room during the change, hence the
            // null-conditional.
            RunUntil(() => Gameplay.Instance.Navigator.CurrentRoom?.name == "Alley" && hero.TransitionState == Hero.TransitionType.None, 3f, "the alley");

            // The alley's charge gate takes one hit, which ResetChargeGate later clears.
            var gate = Object.FindObjectOfType<ChargeGate>();
            gate.Hurt(hero.gameObject, 1, DamageType.None, ImpactSound.None);
            Assert.Equal(1, gate.Hits);
            var dolly = Object.Instantiate(Host.Projectiles.DollyCart()).GetComponent<FollowHeroPlatform>();
            // Both bosses come from Spawn, so their own trees start off.
            var darrell = (BossDarrell)Spawn("BossDarrell", 3f);
            var boxMax = (BossBoxMax)Spawn("BossBoxMax", -3f);
            var package = Host.Scenes.BlankSprite("Package");
            // Answering No to the confirmation popup makes the task fail.
            var popup = Run(director, Do(new NodeCanvas.Actions.ConfirmationPopup { ConfirmationInfo = new BELTENIX.UI.ConfirmationInfo { YesKey = "UI.Yes", NoKey = "UI.No" } }));
            RunUntil(() => GameObject.Find("NoButton") != null, 1f, "the popup");
            GameObject.Find("NoButton").GetComponent<Button>().Press();
            Expect(F, popup, 0.2f);
            // Start time, used to show that PlayAnimation waited out the whole rise animation.
            float start = Time.time;
            Expect(S, Run(director, Do(new ResetChargeGate { ChargeGate = Obj(gate) }),
                Do(new SetDollyPackageSprite { overrideAgent = dolly, NewSprite = package }), Do(new SetDollyToFollow { overrideAgent = dolly }),
                Do(new PlayAnimation { overrideAgent = dolly.PlatformAnimator, Animation = dolly.RiseAnimation }),
                Do(new SetSlamVulnerableDuration { overrideAgent = darrell, NewDuration = 0.5f }), Do(new SetTeleportTarget { overrideAgent = boxMax, TeleportTarget = Obj(hero) }),
                Do(new SetBehaviourTreeEnabled { overrideAgent = hero, Enabled = false }), Do(new SetBehaviourTreeEnabled { overrideAgent = darrell, Enabled = true })), 1f);
            Assert.True(Time.time - start >= dolly.RiseAnimation.length);
            // The gate's hits are back to 0, the dolly shows the package sprite and has left its
            // waiting state.
            Assert.True(gate.Hits == 0 && dolly.PackageSprite.sprite == package && dolly.CurrentState != FollowHeroPlatform.State.Waiting);
            Assert.True(darrell.SlamVulnerableDuration == 0.5f && boxMax.TeleportTarget == hero.transform && !hero.IsBehaviourTreeEnabled);
            // Enabling a behaviour tree takes effect a frame later, when the boss's graph owner
            // becomes enabled.
            Frames(1);
            Assert.True(darrell.GetComponent<GraphOwner>().enabled);
        }

        [Fact]
        public void QuestTasksFollowTheQuestAndADialogueTreeTalksThroughTheHud()
        {
            Begin();
            var quests = Gameplay.Instance.Quests;
            var dialogue = Gameplay.Instance.Hud.Dialogue;
            // The Quest01 item data gives the resource paths of its quest and its starting NPC.
            var data = (QuestItemData)ItemDatabase.Instance.GetItem(Items.Id(Items.Quest01));
            quests.StartQuest(Resources.Load<Quest>(data.ResourcePath));
            // Two frames let the quest start before its tasks run.
            Frames(2);
            var npc = Resources.Load<WorldNpc>(data.StartNpcPath);
            var talk = Director().gameObject.AddComponent<BeltenixDialogueTree>();
            // The first line's key ends in a carriage return, and the HUD still shows it as
            // Line_1.
            talk.primeNode = new BeltenixStatementNode { Name = EntityNameKey.Char_Name_KO, TextKey = "Line_1\r" };
            talk.primeNode.AddChild(new BeltenixStatementNode { Name = EntityNameKey.Char_Name_KO, TextKey = "Line_2" });
            // The objective is two packages.
            var objective = new Inventory();
            objective[Items.Id(Items.Package)] = 2;
            // The sequence sets the objective, updates the goal, waits for a Destroy event keyed
            // Crate, waits for the NPC to be talked to, and then runs the dialogue.
            var quest = Run(Director(), Do(new SetObjectiveInventory { Inventory = objective }), Do(new UpdateQuestGoal { NewQuestGoalKey = new BBString { value = "Goal_Test" } }),
                Do(new QuestEventListener { QuestEventType = QuestEventType.Destroy, Key = "Crate" }), If(new NpcEventListener { Npc = npc }, true), new BTDialogue(talk));
            Frames(1);
            Assert.Equal(2, QuestController.ActiveQuestRuntime.ObjectiveInventory[Items.Id(Items.Package)]);
            Assert.True(quests.GoalOneLinerKey == "Goal_Test" && Gameplay.Instance.Hud.PauseButton.IsNotificationShowing);
            // A Destroy event with another key, and a talk before its step is reached, leave the
            // quest listener waiting.
            quests.NotifyProgress(this, QuestEventType.Destroy, "Other");
            npc.OnHeroInteracted(hero);
            Frames(2);
            // Running names the step that is still waiting.
            Assert.Equal("Destroy Crate", Running(quest));
            quests.NotifyProgress(this, QuestEventType.Destroy, "Crate");
            Frames(2);
            // Only the Crate event moves the tree on. The NPC condition then needs a new
            // interaction, because the earlier one did not count.
            Assert.Equal("Talk to QuestGiver", Running(quest));
            npc.OnHeroInteracted(hero);
            Frames(2);
            Assert.True(dialogue.gameObject.activeSelf && dialogue.Text.Key == "Line_1" && dialogue.Speaker.Key == "Char_Name_KO");
            // Presses the HUD dialogue's button to advance a line.
            void Next() => Host.Program.Find("Dialogue").GetComponent<Button>().Press();
            Next();
            Frames(1);
            Assert.Equal("Line_2", dialogue.Text.Key);
            Next();
            // The second press ends the dialogue, and with it the tree succeeds.
            Expect(S, quest, 1f);
            Assert.False(dialogue.IsActive());
        }

        [Fact]
        public void SoundAndInputTasksPlayAndWaitForTouchesOnTheirTargets()
        {
            Begin();
            // The target collider sits one unit above the hero. In is at its centre and Out is 3
            // units to the right.
            var target = new GameObject("Target").AddComponent<BoxCollider2D>();
            target.transform.position = hero.transform.position + Vector3.up;
            Transform inside = new GameObject("In").transform, outside = new GameObject("Out").transform;
            inside.position = target.transform.position;
            outside.position = target.transform.position + Vector3.right * 3f;
            // A third PlaySound with no event key does not stop the sequence. ContainsPoint must
            // hold for In and fail for Out before the input steps.
            var tree = Run(hero, Do(new PlaySound { EventKey = "Test_Sound" }), Do(new PlayMusic { EventKey = "Music_Test" }), Do(new PlaySound()),
                If(new ContainsPoint { Collider = target, Point = inside }), Not(If(new ContainsPoint { Collider = target, Point = outside })),
                If(new InputAny(), true), Do(new InputTarget { TouchTarget = target, HideOnEnd = true }));
            Frames(2);
            Assert.True(AkSoundEngine.WasPosted("Test_Sound", hero.gameObject) && AkSoundEngine.WasPosted("Music_Test"));
            // The tree is now waiting on InputAny.
            Assert.Equal("Input Any", Running(tree));
            // A tap: the touch begins and ends at the same spot in inches, then two frames pass.
            void Touch(int id, Transform at)
            {
                TouchController.Instance.TouchBegan(id, Inches(at.position));
                TouchController.Instance.TouchEnded(id, Inches(at.position));
                Frames(2);
            }
            // Any tap, even outside the target, satisfies InputAny, so the tree moves on to wait
            // in InputTarget.
            Touch(1, outside);
            Assert.Equal("Input Target - Target", Running(tree));
            // A miss keeps InputTarget running, because FailOnMiss is not set.
            Touch(2, outside);
            Assert.True(tree.isRunning);
            // A tap inside completes the tree, and HideOnEnd deactivates the target.
            Touch(3, inside);
            Expect(S, tree, 0.1f);
            Assert.False(target.gameObject.activeSelf);
            // With FailOnMiss set, a tap that misses fails the task.
            var strict = Run(hero, Do(new InputTarget { TouchTarget = target, FailOnMiss = true }));
            Frames(1);
            Touch(4, outside);
            Expect(F, strict, 0.1f);
        }

        [Fact]
        public void DrivingTasksMoveCheckAndLoopOnTheRoadGrid()
        {
            hero = StartGame();
            // This door leads to the driving scene, where the car and road singletons live.
            GoTo(DoorGraph.Instance.DendyTeleportDoor);
            var car = HeroCar.Instance;
            var road = DrivingTarget.Instance;
            // With scroll speed at zero the road stays put, so cell positions stay fixed.
            road.ScrollSpeed = 0f;
            var go = Object.Instantiate(Host.DrivingScene.Prefab("Truck"));
            var spawner = new GameObject("Spawner").AddComponent<DrivingSpawner>();
            // The truck is placed at cell (1, 0) and set up by a spawner on lane 1.
            spawner.Lane = 1;
            go.transform.position = road.transform.TransformPoint(Host.DrivingScene.Cell(1, 0));
            spawner.Setup(go);
            var truck = go.GetComponent<Truck>();
            // With its own tree off, the truck moves only when a tree run by the fact tells it to.
            truck.IsBehaviourTreeEnabled = false;
            var nav = truck.GetComponent<DrivingGridNavigator>();
            // The trucks drift about their slot, so only their lane moves are waited on.
            RunUntil(() => nav.IsInDrivingGrid && !nav.IsMovingY && car.DrivingGridNavigator.IsInDrivingGrid, 3f, "the truck in place");
            // The car moving down into its lane shoves it down.
            car.DrivingGridNavigator.TryMove(DirectionType.Down);
            // WasShoved reports the push the car gave the truck.
            Expect(S, Run(truck, If(new WasShoved())), 0.1f);
            // The shove moves the truck from lane 1 down to lane 0.
            RunUntil(() => !nav.IsMovingY && nav.Lane == 0, 2f, "shoved");
            // Two rockets, which meets the threshold that CheckRocketAmmo is given.
            car.RocketAmmo = 2;
            // A unit block on the Obstacles layer at cell (0, 1), which IsObstacleAhead detects
            // for the truck in lane 0.
            var block = new GameObject("Block") { layer = LayerMask.NameToLayer("Obstacles") };
            block.AddComponent<BoxCollider2D>().size = Vector2.one;
            block.transform.position = road.transform.TransformPoint(Host.DrivingScene.Cell(0, 1));
            Frames(1);
            // The truck is below the car and not behind it, with an obstacle ahead and the lane
            // above taken. The car also holds enough rockets, so MoveTowardsHeroLane runs.
            Expect(S, Run(truck, If(new IsBelowHero()), Not(If(new IsAboveHero())), If(new IsObstacleAhead()), Not(If(new IsLaneClear { Above = true })),
                If(new CheckRocketAmmo { overrideAgent = car, Threshold = new BBInt { value = 2 } }), Not(If(new IsBehindHero())), Do(new MoveTowardsHeroLane())), 0.1f);
            RunUntil(() => !nav.IsMovingY && !car.DrivingGridNavigator.IsMovingY, 2f, "moved up");
            // Up into the car's lane, which it shoves up in turn.
            Assert.True(nav.Lane == 1 && car.DrivingGridNavigator.Lane == 2);
            // Removing the block clears the truck's lane again.
            Object.Destroy(block);
            // ChangeLane and SetTargetSlot 2 leave the truck at slot 2 in lane 0.
            Expect(S, Run(truck, Do(new ChangeLane()), Do(new SetTargetSlot { Slot = new BBInt { value = 2 } })), 0.1f);
            RunUntil(() => nav.Slot == 2 && nav.Lane == 0 && !nav.IsMovingY, 3f, "the truck at its slot");
            // Down is the road's edge: the move goes up.
            Expect(S, Run(truck, Do(new MoveUpDown())), 0.1f);
            Assert.Equal(1, nav.Lane);
            // SetShouldLoop with false clears the section's DoLoop flag.
            var loop = Object.FindObjectOfType<SimpleLoopingSection>();
            Expect(S, Run(truck, Do(new SetShouldLoop { overrideAgent = loop, ShouldLoop = false })), 0.1f);
            Assert.False(loop.DoLoop);
        }

        [Fact]
        public void AdTasksRequestShowAndCountAnAdOnlyWhenOneIsReady()
        {
            Begin();
            var director = Director();
            // No ad is ready, so the selector runs RequestAd. RequestAd waits until the request is
            // done and fails, which makes the whole selector fail.
            Expect(F, Run(director, new BTSelector(If(new IsAdReady()), Do(new RequestAd { WaitUntilDone = true }))), 0.2f);
            Assert.Contains("RequestAds", FreeWheel.Calls);
            // A ShowAd that failed with no ad ready stays out of a later show.
            Expect(F, Run(director, Do(new ShowAd())), 0.1f);
            // Records the watched-video statistic before the show.
            var stats = hero.HeroProfile.Statistics;
            int watched = stats[Statistic.TimesWatchedVideos];
            // From here on an ad counts as ready.
            FreeWheel.SetAdReady(true);
            // The sequence requests an ad, checks that one is ready, then shows it.
            var show = Run(director, Do(new RequestAd()), If(new IsAdReady()), Do(new ShowAd()));
            Frames(2);
            // While the ad shows, everything is paused, music is muted and pause-on-resume is
            // blocked. No further ad is ready.
            Assert.True(PauseStack.Instance.IsPaused(PauseFlags.All) && AkSoundEngine.WasPosted("Mute_Music") && Gameplay.Instance.BlockPauseOnResume && !FreeWheel.IsReadyToPlayAds());
            // Watched for more than a second.
            System.Threading.Thread.Sleep(1050);
            // Ending the show completes ShowAd.
            FreeWheel.Send("SHOW_ENDED");
            Expect(S, show, 0.1f);
            // The watched-video statistic rose by exactly one for this show.
            Assert.Equal(watched + 1, stats[Statistic.TimesWatchedVideos]);
            Assert.True(PauseStack.Instance.ActiveFlags == PauseFlags.None && AkSoundEngine.WasPosted("Unmute_Voices") && !Gameplay.Instance.BlockPauseOnResume);
            // Music is unmuted exactly once, not once per ad task.
            Assert.Single(AkSoundEngine.PostedEvents, e => e.EventName == "Unmute_Music");
            // An error while no ad shows leaves the pause alone.
            FreeWheel.Send("ERROR");
            Assert.Equal(PauseFlags.None, PauseStack.Instance.ActiveFlags);
        }
    }
}
