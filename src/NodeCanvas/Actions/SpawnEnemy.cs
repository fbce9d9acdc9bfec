/*
 * Spawns a copy of the agent's game object from the "Enemies" pool at a blackboard position,
 * moving it first to the nearest edge point of the current PolyNav2D map if it lies off the
 * navigable area. The clone is set up for its pool, flagged to play its spawn animation when
 * asked, saved to the blackboard, and the action succeeds.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using PathologicalGames;
using UnityEngine;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - AI")]
    [AgentType(typeof(Transform))]
    public class SpawnEnemy : ActionTask {
        public BBVector2 Position;
        public BBGameObject saveCloneAs = new BBGameObject { blackboardOnly = true };
        public BBBool SpawnAnimation = false;
		
        protected override string info {
            get { return "Spawn " + agentInfo; }
        }

        protected override void OnExecute() {
            var spawnPosition = Position.value;

            // This snapping keeps a spawn inside the area where enemies can move.
            if (!PolyNav2D.current.PointIsValid(spawnPosition)) {
                spawnPosition = PolyNav2D.current.GetCloserEdgePoint(spawnPosition);
            }

            var clone = PoolManager.Pools["Enemies"].Spawn(agent.gameObject, spawnPosition, Quaternion.identity);
            // Tells the enemy its pool, so it is despawned there when it dies.
            clone.GetComponent<Entity>().Setup("Enemies");
            if (SpawnAnimation)
            {
                Enemy cloneEnemyComponent = clone.gameObject.GetComponent<Enemy>();
                cloneEnemyComponent.Spawned = true;
            }
            saveCloneAs.value = clone.gameObject;
            EndAction(true);
        }
    }
}
