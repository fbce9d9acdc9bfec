/*
 * Steers an enemy around the current enemy target by putting a circle steering behaviour into slot
 * 1. On each update it refreshes the circle's centre, radius and thickness, and it fails once the
 * target is no longer valid.
 */
using System;
using GAF.Extras;
using BELTENIX;
using BELTENIX.Steering;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
    [AgentType(typeof (Enemy))]
    [Name("Circle Hero")]
    [Category("BELTENIX - AI")]
    public class CircleHero : ActionTask
    {
        public BBFloat Radius = 2;
        public BBFloat Thickness = .5f;

        /// <summary>
        /// One steering instance per task, so OnStop can tell whether the slot still holds this
        /// task's behaviour.
        /// </summary>
        private CircleSteering steering = new CircleSteering();

        public SteeringBehaviourHandle Behaviour
        {
            get { return (agent as Enemy).SteeringBehaviourSlots[1]; }
        }

        protected override string info
        {
            get { return string.Format("Circle Hero - Radius = {0:0.00}", Radius.value); }
        }

        protected override void OnExecute()
        {
            Behaviour.Target = steering;
            // Each execution has an even chance of inverting the circling direction.
            steering.InvertDirection = UnityEngine.Random.value < .50f;
            Circle();
        }

        protected override void OnUpdate()
        {
            Circle();
        }

        protected override void OnStop()
        {
            // Only clear the slot if no other task has replaced the behaviour in the meantime.
            if (Behaviour.Target == steering)
            {
                Behaviour.Target = null;
            }
        }

        private void Circle()
        {
            // Checked with DamageType.None, so any target that counts as valid for that type keeps
            // the circling going.
            Entity target = Gameplay.Instance.EnemyTarget;

            if (target.IsValidTarget(DamageType.None))
            {
                steering.CircleRadius = Radius;
                steering.CircleThickness = Thickness;
                steering.CircleCenter = target.transform.position.XY();
            }
            else
            {
                EndAction(false);
            }
        }

    }
}
