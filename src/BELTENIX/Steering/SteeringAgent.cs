using System.Collections.Generic;
using UnityEngine;

namespace BELTENIX.Steering {
    /// <summary>
    /// While IsSteering, each fixed step sets the Rigidbody2D velocity to Behaviour's velocity (zero when
    /// it has none) and faces along its look direction. Nothing moves while entities are paused.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class SteeringAgent : MonoBehaviour, ISteeringAgent
    {
        /// <summary>
        /// The enabled agents, for behaviours that keep clear of the others.
        /// </summary>
        public static readonly List<SteeringAgent> Active = new List<SteeringAgent>();

        [SerializeField]
        private float maxSpeed = 5f;

        public ISteeringBehavior Behaviour { get; set; }
        public bool IsSteering { get; set; }

        public float MaxSpeed
        {
            get { return maxSpeed; }
            set { maxSpeed = value; }
        }

        private void OnEnable()
        {
            Active.RemoveAll(agent => agent == null);
            Active.Add(this);
        }

        private void OnDisable()
        {
            Active.Remove(this);
        }

        private void FixedUpdate()
        {
            if (!IsSteering || Behaviour == null || PauseStack.Instance.IsPaused(PauseFlags.Entities))
                return;

            Steering steering = Behaviour.GetSteering(this);
            GetComponent<Rigidbody2D>().velocity = steering.Velocity ?? Vector2.zero;
            if (steering.LookDirection.HasValue)
                SetFacingDirection(steering.LookDirection.Value);
        }

        public void LookAt(Vector2 location)
        {
            SetFacingDirection(location - transform.position.XY());
        }

        /// <summary>
        /// Facing is the sign of localScale.x, its magnitude kept; a zero x leaves it as it is.
        /// </summary>
        public void SetFacingDirection(Vector2 direction)
        {
            if (direction.x != 0f)
            {
                Vector3 scale = transform.localScale;
                scale.x = Mathf.Abs(scale.x) * Mathf.Sign(direction.x);
                transform.localScale = scale;
            }
        }
    }
}
