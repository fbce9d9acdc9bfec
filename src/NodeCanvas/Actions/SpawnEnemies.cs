/*
 * Spawns a copy of the agent's game object from the "Enemies" pool at a randomly chosen child of
 * PositionsParent that no existing Enemy stands on. Every child is tested against the positions of
 * the enemies found at the start of the call. The clone is set up for its pool, optionally flagged
 * to play its spawn animation, and saved to the blackboard. The action fails with an error log
 * when no spot is free.
 */
using System.Collections.Generic;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using PathologicalGames;
using UnityEngine;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - AI")]
    [AgentType(typeof(Transform))]
    public class SpawnEnemies : ActionTask {

        public BBGameObject PositionsParent;
        public BBGameObject saveCloneAs = new BBGameObject () { blackboardOnly = true };
        public BBBool SpawnAnimation = false;
		
        protected override string info {
            get { return "Spawn " + agentInfo + ", no overlap"; }
        }

        protected override void OnExecute()
        {
            var enemies = Object.FindObjectsOfType<Enemy>();
            var availablePositions = new List<Transform>();
            // Looping over a Transform visits only its direct children, so deeper descendants are
            // never used as spawn points.
            foreach (Transform point in PositionsParent.value.transform)
            {
                bool isFree = true;
                foreach (var enemy in enemies)
                {
                    var distance = point.position.XY() - enemy.transform.position.XY();
                    // Only X and Y count. Example: a point at (2, 0) and an enemy at (2.3, 0.3)
                    // are about 0.42 apart, which is under 0.5, so the point is taken.
                    if (distance.magnitude < 0.5f)
                    {
                        isFree = false;
                        break;
                    }
                }
                
                if (isFree)
                {
                    availablePositions.Add(point);
                }
            }

            if (availablePositions.Count > 0 && agent.gameObject != null)
            {
                // The integer Random.Range excludes its upper bound, so any free point can be
                // chosen.
                var spawnPosition = availablePositions[Random.Range(0, availablePositions.Count)].position;
                Transform clone = PoolManager.Pools["Enemies"].Spawn(agent.gameObject, spawnPosition, Quaternion.identity);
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
            else
            {
                Debug.LogError("Failed to spawn enemy.");
                EndAction(false);
            }
        }
    }
}
