/*
 * Implements a tread piece spawned from the Treads pool when a rider dies. It has no steering, and
 * it plays an explode attack whose completion moves it to the dying state. It is returned to the
 * pool rather than destroyed, and OnSpawned resets its collider, state and shadow for reuse. The
 * explode animation's Damage key halts its slide and hides the shadow.
 */
using PathologicalGames;
using UnityEngine;
using BELTENIX;

public class RiderTread : Enemy
{
    public const string ATTACK_KEY_EXPLODE = "Explode";
    public const string TREAD_POOL_NAME = "Treads";

    public MeleeAttackData ExplodeAttackData;
    protected MeleeAttackState State_Explode;

    protected override void Awake()
    {
        base.Awake();
        Audio.PostEvent("Rider_Tracks_Slide_Start", this.gameObject);
    }

    protected override void SetupComponents()
    {
        base.SetupComponents();

        AnimationTriggerHandler animEvents = GetComponentInChildren<AnimationTriggerHandler>();
        animEvents.OnTrigger += OnTrigger;
    }

    protected override void SetupStates()
    {
        base.SetupStates();

        State_Explode = new MeleeAttackState(this, ExplodeAttackData);
        State_Explode.Transition = State_Explode_OnDone;

        StatesByKey.Add(ATTACK_KEY_EXPLODE, State_Explode);
    }

    /// <summary>
    /// Left empty, so no steering is set up for treads.
    /// </summary>
    protected override void SetupSteering()
    {
        
    }

    void State_Explode_OnDone()
    {
        TrySetState(State_Dying);
    }

    protected override void Remove()
    {
        // Despawns into the shared pool instead of destroying, which lets OnSpawned reinitialise
        // the same instance.
        PoolManager.Pools[TREAD_POOL_NAME].Despawn(transform);
    }

    protected void OnSpawned()
    {
        WorldCollider.enabled = true;
        TrySetState(State_Idle);
        // The explosion hid the shadow.
        Shadow shadow = GetComponentInChildren<Shadow>();
        if (shadow != null)
        {
            shadow.GetComponent<Renderer>().enabled = true;
        }
    }

    void OnTrigger(string key)
    {
        State_Explode.OnAnimationTrigger(key);

        if (key == "Damage")
        {
            rigidbody2D.velocity = Vector2.zero;
            Shadow shadow = GetComponentInChildren<Shadow>();
            if (shadow != null)
            {
                shadow.GetComponent<Renderer>().enabled = false;
            }
        }
        else if (key == "Shake")
        {
            Gameplay.Instance.CameraController.Shake(BELTENIX.CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f);
        }
    }
}
