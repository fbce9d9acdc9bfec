/*
 * Runs the hero's throw attack. On entry it picks the closest facing throwable within the data's
 * auto-target ranges. If that throwable has an Entity component, the hero pre-grabs it, snaps to
 * it and reports quest progress. Otherwise the hero tries an NPC interaction and ends the state at
 * once if one happens. The "Grab" and "Throw" animation triggers then hold and release the target,
 * while targetGrabbed records whether ThrowAbort is still owed on exit.
 */
using BELTENIX;
using BELTENIX.Quests;
using UnityEngine;

public class HeroThrowAttackState : AttackState<Hero, HeroThrowAttackData>
{
    public const float THROW_HEIGHT = 1.25f;
    public const float THROW_SPEED = 16f;
    public const float THROW_DISTANCE = 5f;
    /// <summary>
    /// Set anew on every entry and may be null when nothing is in range.
    /// </summary>
    private IThrowable target;
    private bool throwBlocked;
    private bool targetGrabbed;

    public HeroThrowAttackState (Hero character, HeroThrowAttackData throwData) : base (character, throwData)
    {
    }

    protected override void OnEnter ()
    {
        bool interactedWithNpc = false;

        throwBlocked = false;
        targetGrabbed = false;

        target = GameUtil.FindClosestFacingThrowable (Owner.gameObject, AttackData.DamageType, AttackData.AutoTargetRangeX,
            AttackData.AutoTargetRangeY, false);

        Entity entity = null;
        // A throwable with no Entity component gets no pre-grab or snap, and falls through to the
        // NPC attempt.
        if (target != null)
        {
            entity = target.gameObject.GetComponent<Entity>();
        }
        if (entity != null)
        {
            PreGrab();
            Owner.SnapToTarget(entity, AttackData.ContactPoint, true);
            Gameplay.Instance.Quests.NotifyProgress(this, QuestEventType.SuccessfulMove, AttackData.HeroAttackType.ToString());

        }
        else
        {
            interactedWithNpc = Owner.TryInteractingWithNPC();
        }


        if(interactedWithNpc)
        {
            Done();
        } else {
            // A null target plays the miss animation, and a throwable one plays the throw
            // animation. Any other target plays the fail animation. This also applies to a
            // non-null target that lacked an Entity, since that target is still stored.
            TryPlayAnimation(target == null ? AttackData.ThrowMissAnimation :
                    target.CheckCanBeThrown () ? AttackData.ThrowAnimation : AttackData.ThrowFailAnimation, true);
        }
    }

    protected override void OnExit ()
    {
        base.OnExit ();
        
        // targetGrabbed is cleared only after a successful Throw, so leaving early or after a
        // blocked grab releases the target through ThrowAbort.
        if(targetGrabbed && target != null)
        {
            target.ThrowAbort ();
        }
    }

    public override bool IsValidTarget (DamageType damageType)
    {
        return true;
    }

    protected override void OnTimerDone ()
    {
        Done ();
    }

    public override void OnAnimationTrigger(string key)
    {
        switch (key)
        {
            case "Grab":
                Grab();
                break;

            case "Throw":
                Throw();
                break;

            default:
                base.OnAnimationTrigger(key);
                break;
        }
    }

    void PreGrab()
    {
        if(target != null)
        {
            target.PreGrab();
            targetGrabbed = true;
        }
    }

    void Grab()
    {
        if(target != null)
        {
            // A refused grab blocks the later Throw trigger, and targetGrabbed stays set so OnExit
            // aborts it.
            throwBlocked = !target.Grab(Owner.gameObject);
        }
    }

    public void Throw()
    {
        if(target != null && !throwBlocked)
        {
            // The direction is the negated sign of the x scale, so a scale of 1 throws toward -1
            // and a scale of -1 throws toward +1.
            target.Throw(Owner.gameObject, -Mathf.Sign(Owner.transform.localScale.x), Damage, AttackData.DamageType, AttackData.AirDamageType, Hero.AttackType.Throw,
                AttackData.KnockbackForce, THROW_DISTANCE, THROW_SPEED, THROW_HEIGHT);

            Owner.NotifyDamageDealt(Damage);
            targetGrabbed = false;
        }
    }   

    public Bounds GetFacingHitBounds()
    {
       // A default Bounds has zero size at the origin, and no hit area is computed for a throw.
       return new Bounds();
    }

    public Vector2 GetAttackTargetLocation()
    {
        return Owner.transform.position;
    } 
}
