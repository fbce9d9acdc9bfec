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
    /// The enemies' behaviour trees, composed from the game's tasks as the graph assets would have been, and given to
    /// the enemy prefabs' BehaviourTreeOwner. Enemy runs its tree only while its state allows AI (idle and attacks, after
    /// the aggro): each time it comes back from another state the tree starts again from the root. The Rider rides the line
    /// of the room it fights in (the Docks hands its RiderPath to RiderLine); with no line it circles instead. BoxMax
    /// teleports to the points the Docks hands to TeleportPoints.
    /// </summary>
    public static class EnemyAI
    {
        /// <summary>The Rider tree's FollowLine, whose path the room that holds one sets.</summary>
        public static FollowLine RiderLine { get; private set; }

        /// <summary>The BoxMax tree's FindAILocation, whose points (where it teleports to) the Docks sets.</summary>
        public static FindAILocation TeleportPoints { get; private set; }

        public static void Register()
        {
            foreach (var kind in Enemies.Kinds)
                Enemies.Prefab(kind).GetComponent<BehaviourTree>().primeNode = Tree(kind);
            // Every room has the navigation map the AI's paths keep to: its floor, 20 by 8 between the doors' ends.
            Scenes.RoomContent.Add((room, root) => NavPolygon(new GameObject("PolyNav2D").AddComponent<PolyNav2D>().gameObject, 20f, 8f).transform.SetParent(root, false));
        }

        /// <summary>A PolyNavObstacle child cutting this box (centred on the parent) out of the room's navigation map.</summary>
        public static void NavObstacle(Transform parent, float width, float height)
        {
            var go = new GameObject("PolyNavObstacle");
            go.transform.SetParent(parent, false);
            NavPolygon(go, width, height).gameObject.AddComponent<PolyNavObstacle>();
        }

        /// <summary>The box as the object's PolygonCollider2D, read by the navigation only (off for physics).</summary>
        private static PolygonCollider2D NavPolygon(GameObject go, float width, float height)
        {
            var polygon = go.AddComponent<PolygonCollider2D>();
            float x = width / 2f, y = height / 2f;
            polygon.points = new[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) };
            polygon.enabled = false;
            return polygon;
        }

        private static Node Tree(string kind)
        {
            switch (kind)
            {
                case "Brute": return new BTSelector(Attack(Melee("Slam")), Circle());
                case "Rider": return new BTSelector(Attack(Melee("Roll", true)), Ride(), Circle());
                case "RiderTreadBack":
                // No steering (RiderTread leaves it empty): a thrown tread explodes once it can.
                case "RiderTreadFront": return new BTSequencer(If(new CanAttack()), Do(new SetState { StateKey = RiderTread.ATTACK_KEY_EXPLODE }));
                case "BossBoxMax":
                    // Close, a gravity blast, then it teleports away and summons a grunt; otherwise a warp punch and, lined up, a
                    // power punch that leave it open; or a power punch alone.
                    return new BTSelector(
                        Attack(new BTSequencer(Close("GravityBlast"), TeleportAndSummon()),
                            new BTSequencer(Melee("WarpPunch"), Ranged("PowerPunch"), Do(new SetState { StateKey = "Vulnerable" }))),
                        Ranged("PowerPunch"), Circle());
                case "BossShannon":
                    // A saw dash and, lined up, a beam; then below half health she lays a landmine, otherwise she is left open. Or
                    // a beam alone.
                    return new BTSelector(
                        Attack(new BTSequencer(Melee("Saw", true), Ranged("Beam"), new BTSelector(
                            new BTSequencer(If(new CheckHealth { Value = 0.5f }), LayMine(kind)), Do(new SetState { StateKey = "Vulnerable" })))),
                        Ranged("Beam"), Circle());
                case "BossDarrell":
                    // Below half health it slams, staying open for a shorter time; it stands a moment at no speed first (nothing
                    // else stops it: no drag, for its dying run-off), so that the slam ends where it lands. Otherwise from afar
                    // it dashes, near it punches (and dashes when the hero keeps out of its reach).
                    return new BTSelector(
                        new BTSequencer(If(new CheckHealth { Value = 0.5f }), Do(new SetSlamVulnerableDuration { NewDuration = 1f }),
                            Do(new SetMaxSpeed { NewMax = 0f }), For(0.5f, new BTRepeater(Do(new LookAtHero()))), Do(new SetState { StateKey = "Slam" }), Do(new SetMaxSpeed { NewMax = 3f })),
                        Attack(new BTSequencer(Far(4f), Melee("Dash", true)), Melee("Punch"), Melee("Dash", true)), Circle());
                default: return new BTSelector(Attack(Melee("Punch")), Circle());
            }
        }

        /// <summary>With the battle's attack token (kept until the tree starts again), the first of these attacks to be had.</summary>
        private static Node Attack(params Node[] attacks) => new RequestAttackToken
        {
            GuardMode = BTGuard.GuardMode.ReturnFailure,
            decoratedNode = new BTSelector(attacks),
        };

        /// <summary>
        /// Walk to the attack spot (for at most 3 s), face the hero and attack once in range (a dash, from its start, once
        /// lined up).
        /// </summary>
        private static Node Melee(string attack, bool dash = false) => new BTSequencer(
            new BTTimeOut { TimerLength = 3f, decoratedNode = Do(new GoToAttackLocation { AttackKey = attack }) },
            Do(new LookAtHero()),
            If(new CanAttack()),
            dash ? If(new AtAttackY()) : If(new InAttackRange { AttackKey = attack }),
            Do(new SetState { StateKey = attack }));

        /// <summary>At least this far from the hero across (at any height).</summary>
        private static Node Far(float x) => new BTInverter { decoratedNode = If(new AtAttackY { MinX = x, Radius = 8f, RequireFacing = false }) };

        /// <summary>Attacks where it stands, the hero being in range already.</summary>
        private static Node Close(string attack) => new BTSequencer(
            If(new InAttackRange { AttackKey = attack }),
            Do(new LookAtHero()),
            If(new CanAttack()),
            Do(new SetState { StateKey = attack }));

        /// <summary>
        /// No attack to be had (no token, out of reach): circle the hero for a while, then try again. While the hero can't
        /// be targeted (CircleHero fails at once) it waits out the while instead.
        /// </summary>
        private static Node Circle() => For(1.5f, new BTRepeater(Do(new CircleHero { Radius = 3f })));

        /// <summary>Runs the node for this many seconds (or until it ends first), then succeeds.</summary>
        private static Node For(float seconds, Node node) => new BTTimeOut
        {
            TimerLength = seconds,
            TimeOutStatus = BTTimeOut.TimeOutReturnStatus.ReturnSuccess,
            decoratedNode = node,
        };

        /// <summary>Teleports to one of the TeleportPoints away from the hero, then summons a grunt beside it.</summary>
        private static Node TeleportAndSummon() => new BTSequencer(
            Do(TeleportPoints = new FindAILocation { FilterMode = FindAILocation.Mode.AwayFromHero, HeroRadius = 4f, SaveAs = new BBGameObject { dataName = "TeleportPoint" } }),
            Do(new SetTeleportTarget { TeleportTarget = new BBGameObject { dataName = "TeleportPoint" } }),
            Do(new SetState { StateKey = "Teleport" }),
            Do(new PointNearObject { MinRadius = 1f, MaxRadius = 1.5f, SaveAs = new BBVector2 { dataName = "SummonPoint" } }),
            Do(new SpawnEnemy { overrideAgent = Enemies.Prefab("Grunt").transform, Position = new BBVector2 { dataName = "SummonPoint" }, SpawnAnimation = true }),
            Do(new SetState { StateKey = "Summon" }));

        /// <summary>Lays a landmine on one of its MineSpots that has room for one.</summary>
        private static Node LayMine(string kind) => new BTSequencer(
            Do(new SpawnEnemies { overrideAgent = Projectiles.Landmine().transform, PositionsParent = new BBGameObject { value = Enemies.Prefab(kind).transform.Find("MineSpots").gameObject } }),
            Do(new SetState { StateKey = "Mines" }));

        /// <summary>Rides along its line for a while (with no line it fails at once).</summary>
        private static Node Ride() => For(2f, Do(RiderLine = new FollowLine()));

        /// <summary>Lines up with the hero and shoots when at the hero's height, facing him.</summary>
        private static Node Ranged(string attack) => new BTSequencer(
            new BTTimeOut { TimerLength = 3f, decoratedNode = Do(new GoToAttackY()) },
            Do(new LookAtHero()),
            If(new AtAttackY()),
            Do(new SetState { StateKey = attack }));

        private static Node Do(ActionTask task) => new BTAction(task);

        private static Node If(ConditionTask condition) => new BTCondition(condition);
    }
}
