/*
 * Checks whether the hit area of the agent's melee attack state, as it faces now, overlaps the
 * damage collider of the gameplay EnemyTarget on the XY plane. A missing key, or a state that is
 * not a melee attack, logs a warning and counts as out of range.
 */
using BELTENIX;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions {
    [Category("BELTENIX - AI")]
    [Name("In Attack Range")]
    [AgentType(typeof(Entity))]
    public class InAttackRange : ConditionTask {
        public string AttackKey = "Punch";

        public Entity Agent {
            get { return agent as Entity; }
        }

        protected override string info {
            get { return "In Attack Range"; }
        }

        protected override bool OnCheck() {
            var hero = Gameplay.Instance.EnemyTarget;

            if (!Agent.StatesByKey.TryGetValue(AttackKey, out var attackState)) {
                Debug.LogWarning("Not a valid entity state.");
                return false;
            }

            // The pattern match casts and checks the state's type in one step.
            if (!(attackState is IMeleeAttackState meleeAttackState)) {
                Debug.LogWarning("Not a valid attack state.");
                return false;
            }

            var hitBounds = meleeAttackState.GetFacingHitBounds();
            var damageBounds = hero.DamageCollider.bounds;

            return hitBounds.IntersectsXY(damageBounds);
        }
    }
}
