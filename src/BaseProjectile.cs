/*
 * Moves a 2D projectile for the spawn pool named by SpawnPoolName. Awake caches the Rigidbody2D,
 * adds a DepthInfo anchored at RelativeDepthAnchorY and registers with the pause stack, and
 * OnDestroy unregisters it. Setup must run after Awake because it writes the cached body's
 * velocity; it also stores hit parameters for subclasses and restarts the elapsed timer.
 */
using BELTENIX.Depth;
using PathologicalGames;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class BaseProjectile : MonoBehaviour, BELTENIX.IPausable
{
    public float Speed = 5;
    public float RelativeDepthAnchorY;

    public virtual string SpawnPoolName
    {
        get
        {
            return "Projectiles";
        }
    }

    public virtual BELTENIX.PauseFlags PauseFlags
    {
        get
        {
            return BELTENIX.PauseFlags.Entities;
        }
    }

    protected GameObject shooter;
    protected Vector2 direction;
    protected int damage;
    protected DamageType damageType;
    protected ImpactSound impactSound;
    protected float knockbackForce;
    protected Hero.AttackType heroAttackType;
    protected Rigidbody2D rigidbody2D;
    private Vector2 pausedVelocity;
    protected float elapsed;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, so new projectile
    /// prefabs default to the Projectiles layer.
    /// </summary>
    protected virtual void Reset()
    {
        gameObject.layer = LayerMask.NameToLayer("Projectiles");
    }

    public virtual void Preload(SpawnPool spawnPool)
    {

    }

    public virtual void Setup(GameObject shooter, Vector2 direction, int damage, DamageType damageType, ImpactSound impactSound, float knockbackForce, Hero.AttackType heroAttackType)
    {
        this.shooter = shooter;
        this.direction = direction;
        this.damage = damage;
        this.damageType = damageType;
        this.impactSound = impactSound;
        this.knockbackForce = knockbackForce;
        this.heroAttackType = heroAttackType;

        // Restarts the age count on every Setup, so an instance that is set up again does not keep
        // its old time.
        elapsed = 0;

        // Direction is not normalized here, so its length scales the speed: Speed 5 with direction
        // (2, 0) gives velocity (10, 0).
        rigidbody2D.velocity = Speed * direction;

        // Make sure projectiles are not in hierarchy, don't need local transforms, and it'll simplify their depth calculations
        transform.parent = shooter.transform.parent;
    }

    protected virtual void Update()
    {
        elapsed += Time.deltaTime;
    }

    protected virtual void Awake()
    {
        rigidbody2D = GetComponent<Rigidbody2D>();
        DepthInfo depthInfo = gameObject.AddComponent<DepthInfo>();
        depthInfo.ChildrenFollow = true;
        depthInfo.RelativeAnchor = new Vector2(0, RelativeDepthAnchorY);

        BELTENIX.PauseStack.Instance.AddPausable(this);
    }

    protected virtual void OnDestroy()
    {
        BELTENIX.PauseStack.Instance.RemovePausable(this);
    }

    public virtual void OnPause()
    {
        // The velocity is saved so OnResume can restore the exact motion; disabling the component
        // also stops Update from advancing elapsed while paused.
        pausedVelocity = rigidbody2D.velocity;
        rigidbody2D.velocity = Vector2.zero;
        enabled = false;
    }

    public virtual void OnResume()
    {
        rigidbody2D.velocity = pausedVelocity;
        // Wakes the body in case physics let it sleep while it was held at zero velocity.
        rigidbody2D.WakeUp();
        enabled = true;
    }
}
