/*
 * Base for an entity's state objects. The owning entity calls Enter, Exit, Update and LateUpdate;
 * Update first counts stateTimer down and calls OnTimerDone when it reaches zero, then runs
 * OnUpdate. A state ends itself with Done, which marks it finished and runs its Transition
 * callback, usually a request for the next state. The Can queries let the entity ask the current
 * state what it permits.
 */
using System;
using UnityEngine;

public interface IEntityState
{
    void Enter();
    void Exit();
    void OnPause();
    void OnResume();
    void Update();
    void LateUpdate();
    void OnAnimationTrigger(string key);
    bool CanEnter();
    bool CanAbort();
    bool CanReEnter();
    bool IsDone();
    bool IsValidTarget(DamageType damageType);
    bool CanAttack();
    bool CanMove();
    bool CanUpdateAI();
    bool CanBeHurt(DamageType damageType);
    bool CanBlock();
    Action Transition { get; set; }
    event Action OnEntering;
    event Action OnEntered;
    event Action OnExited;
    event Action OnDone;
}

public class EntityState<T> : IEntityState where T : Entity
{
    private class EmptyState : EntityState<T>
    {
        public EmptyState(T owner) : base(owner)
        {
        }
    }

    /// <summary>
    /// One shared ownerless sentinel exists per closed generic type; Entity starts with the
    /// Entity-typed one as its current state.
    /// </summary>
    public static EntityState<T> Empty = new EmptyState(null);
    
    public event Action OnEntering;
    public event Action OnEntered;
    public event Action OnExited;
    public event Action OnDone;
    public Action Transition { get; set; }

    protected float stateTimer;
    protected T Owner;
    protected bool isDone;

    public EntityState(T owner)
    {
        Owner = owner;
    }

    public void LateUpdate()
    {
        OnLateUpdate();
    }

    public void Update()
    {
        UpdateTimer();
        OnUpdate();
    }
    
    public virtual bool CanEnter()
    {
        return true;
    }

    public virtual bool CanAbort()
    {
        return true;
    }

    public virtual bool CanReEnter()
    {
        return false;
    }

    public void Enter()
    {
        // Cleared before OnEnter, so a re-entered state is no longer reported as done.
        this.isDone = false;
        OnEntering?.Invoke();
        OnEnter();
        OnEntered?.Invoke();
    }

    protected virtual void OnEnter()
    {
    }

    public void Exit()
    {
        OnExit();
        OnExited?.Invoke();
    }

    protected virtual void OnExit()
    {
    }

    public virtual void OnPause()
    {
    }

    public virtual void OnResume()
    {
    }

    public virtual bool IsValidTarget(DamageType damageType)
    {
        return false;
    }

    public virtual bool CanAttack()
    {
        return false;
    }

    public virtual bool CanMove()
    {
        return false;
    }

    public virtual bool CanUpdateAI()
    {
        return false;
    }

    public virtual bool CanBeHurt(DamageType damageType)
    {
        return true;
    }

    public virtual bool CanBlock()
    {
        return true;
    }

    public virtual void OnAnimationTrigger(string key)
    {
    }

    protected virtual void OnLateUpdate()
    {
    }

    protected virtual void OnUpdate()
    {
    }

    protected virtual void OnTimerDone()
    {
    }

    public bool IsDone()
    {
        return isDone;
    }

    protected void Done()
    {
        // isDone is set before Transition runs, so a TrySetState call inside it passes the current
        // state's abort check.
        isDone = true;
        OnDone?.Invoke();

        if (Transition != null)
        {            
            Transition();
        }
    }

    protected bool TryPlayAnimation(AnimationClip animationClip, bool setTimer = false)
    {
        if (animationClip == null)
        {
            Debug.LogWarning("Entity attempted to play a null animation.");
        }

        if (animationClip != null)
        {
            // Plays on the default layer from normalized time 0, which restarts a clip that is
            // already playing.
            Owner.Animator.Play(animationClip.name, -1, 0);
            if (setTimer)
            {
                stateTimer = animationClip.length;
            }

            return true;
        }

        // With no clip, a timed request calls OnTimerDone at once, so the state moves on instead
        // of waiting.
        if (setTimer)
        {
            OnTimerDone();
        }

        return false;
    }

    private void UpdateTimer()
    {
        if (stateTimer > 0f)
        {
            this.stateTimer -= Time.deltaTime;
            // Fires once per countdown; counting resumes only if OnTimerDone or a caller sets a
            // new positive value.
            if (this.stateTimer <= 0f)
            {
                this.OnTimerDone();
            }
        }
    }
}
