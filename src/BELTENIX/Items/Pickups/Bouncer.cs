/*
 * Moves a dropped item outward along the ground while faking a few shrinking hops through its
 * child shadow's height, then lands it. Start picks a travel time of distance divided by
 * SpreadSpeed and sets the body's velocity. Update traces each hop until that time runs out, then
 * stops the body, activates EnableAfterBounce and disables itself. While the world is paused,
 * OnPause keeps the velocity and stops Update, and OnResume restores both.
 */
using UnityEngine;

namespace BELTENIX.Items.Pickups
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class Bouncer : MonoBehaviour, IPausable
    {
        public float MinSpreadDistance = .5f;
        public float MaxSpreadDistance = 1f;
        public float SpreadSpeed = .75f;
        public float JumpHeight = 1.5f;
        public float JumpDecay = .5f;
        public int JumpCount = 2;
        public string SoundKey = string.Empty;
        public GameObject EnableAfterBounce;

        public Vector2 SpreadDirection;
        public float OffsetY;

        float totalSpreadTime;
        float spreadTimer;

        new Rigidbody2D rigidbody2D;

        Vector2 pausedRigidBodyVelocity;
        float oldJumpNum;

        public PauseFlags PauseFlags
        {
            get { return PauseFlags.World; }
        }

        protected virtual void Awake()
        {
            rigidbody2D = GetComponent<Rigidbody2D>();
            PauseStack.Instance.AddPausable(this);

            // add depth info
            var depthInfo = gameObject.AddComponent<Depth.DepthInfo>();
            depthInfo.RelativeAnchor = new Vector2(0f, OffsetY);
            depthInfo.ChildrenFollow = true;
        }

        void Start()
        {
            Spread();
        }

        void OnDestroy()
        {
            PauseStack.Instance.RemovePausable(this);
        }

        void Spread()
        {
            var travelDistance = Random.Range(MinSpreadDistance, MaxSpreadDistance);
            // Both timers get the same value: for example, a distance of 0.75 at speed 0.75 gives
            // one second of spread.
            totalSpreadTime = spreadTimer = travelDistance / SpreadSpeed;

            // A zero SpreadDirection picks a random direction, and a set one is normalized, so the
            // speed is always SpreadSpeed.
            var spreadDir = (SpreadDirection != Vector2.zero)
                ? SpreadDirection.normalized
                : MathUtil.RandomOnUnitCircle();

            rigidbody2D.velocity = (spreadDir) * (SpreadSpeed);

            // This object stays hidden until landing, and OnResume reads its state to tell whether
            // the item has landed.
            EnableAfterBounce.SetActive(false);
        }

        void Update()
        {
            if (spreadTimer > 0f)
            {
                //follow a parabola to fake falling back to the ground
                var t = 1f - (spreadTimer / totalSpreadTime); //ranges 0-1 as we go through the spread
                // With JumpCount 2 and t at 0.75, fullJumps is 1.5, so this is hop 1 at its
                // midpoint, and with JumpDecay 0.5 the height scale is 0.5.
                var fullJumps = t * JumpCount;
                var jumpPower = Mathf.Floor(fullJumps);
                var jumpHeightCoefficient = Mathf.Pow(JumpDecay, jumpPower);

                var jumpZeroToOne = fullJumps - Mathf.Floor(fullJumps);
                // oldJumpNum starts at 0, so hop 0 plays no sound; each later hop plays one as it
                // begins.
                if (!string.IsNullOrEmpty(SoundKey) && oldJumpNum != jumpPower)
                {
                    Audio.PostEvent(SoundKey);
                    oldJumpNum = jumpPower;
                }
                var shad = GetComponentInChildren<ShadowController>();
                if (shad != null)
                {
                    // 4x(1-x) peaks at 1 when x is 0.5, so in the example the shadow height is 1.5
                    // × 0.5 × 1 = 0.75.
                    shad.ShadowHeight = JumpHeight * jumpHeightCoefficient * 4f * jumpZeroToOne * (1f - jumpZeroToOne);
                }

                spreadTimer -= Time.deltaTime;
            }
            else
            {
                if (!string.IsNullOrEmpty(SoundKey))
                {
                    Audio.PostEvent(SoundKey);
                }
                rigidbody2D.velocity = Vector2.zero;
                var shad = GetComponentInChildren<ShadowController>();
                if (shad != null)
                {
                    shad.ShadowHeight = 0f;
                }
                EnableAfterBounce.SetActive(true);
                // Disabling stops Update, so the landing sound and activation happen only once.
                enabled = false;
            }
        }

        public void OnPause()
        {
            pausedRigidBodyVelocity = rigidbody2D.velocity;
            rigidbody2D.velocity = Vector2.zero;
            enabled = false;
        }

        public void OnResume()
        {
            rigidbody2D.velocity = pausedRigidBodyVelocity;
            // Only an item that has not landed resumes, a spread that ran out included. Otherwise
            // the landing branch would run again.
            enabled = !EnableAfterBounce.activeSelf;
        }
    }
}
