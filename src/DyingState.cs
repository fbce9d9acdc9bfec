/*
 * Plays an entity's death. Enter picks the thrown or normal death animation, disables world
 * collision and has the save profile's drop manager drop from the owner. The first time the timer
 * ends in Flash mode, sprites fade to transparent over FADE_TIME and update blinks the renderers.
 * In Disappear mode, or when the fade timer ends, the state is done. It reports that it cannot be
 * aborted, and exit undoes the fade and blink.
 */
using DG.Tweening;
using UnityEngine;

public class DyingState : EntityState<Entity>
{
    public enum DyingMode
    {
        Flash,
        Disappear,
    }

    private enum State
    {
        Animating,
        FlashingOut,
    }

    public const float BLINK_INTERVAL = 0.10f;
    public const float FADE_TIME = 1f;

    private State state;

    public DyingMode Mode { get; set; }

    private bool isThrown;

    public DyingState(Entity entity) : base(entity)
    {
    }

    public override bool CanAbort()
    {
        return false;
    }

    /// <summary>
    /// Must be called before entering, since OnEnter reads isThrown; without it the previous value
    /// is used.
    /// </summary>
    public void PreEnter(bool isThrown)
    {
        this.isThrown = isThrown;
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        TryPlayAnimation(isThrown ? Owner.ThrowDeathAnimation : Owner.DeathAnimation, true);
        Owner.WorldCollider.enabled = false;

        BELTENIX.Saves.SaveSystem.Instance.CurrentSaveProfile.DropManager.DropFromEntity(Owner);

        this.state = State.Animating;
    }

    protected override void OnExit()
    {
        base.OnExit();

        // Stops the DOFade and restores full alpha so a reused entity shows up again.
        foreach (var spriteRenderer in Owner.GetComponentsInChildren<SpriteRenderer>())
        {
            DOTween.Kill(spriteRenderer);
            spriteRenderer.color = Color.white;
        }

        // The blink may have left the renderers hidden.
        if (this.Mode == DyingMode.Flash)
        {
            foreach (var spriteRenderer in Owner.GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.enabled = true;
            }

            foreach (var meshRenderer in Owner.GetComponentsInChildren<MeshRenderer>())
            {
                meshRenderer.enabled = true;
            }
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (this.state == State.FlashingOut && this.Mode == DyingMode.Flash)
        {
            foreach (var spriteRenderer in Owner.GetComponentsInChildren<SpriteRenderer>())
            {
                // Visible when the remainder is above 0.05, so each 0.10 s alternates shown and
                // hidden; e.g. a timer of 0.87 leaves 0.07 and shows, 0.83 leaves 0.03 and hides.
                spriteRenderer.enabled = stateTimer % BLINK_INTERVAL > 0.05f;
            }

            foreach (var meshRenderer in Owner.GetComponentsInChildren<MeshRenderer>())
            {
                meshRenderer.enabled = stateTimer % BLINK_INTERVAL > 0.05f;
            }
        }
    }

    protected override void OnTimerDone()
    {
        base.OnTimerDone();
        // Only the first timer end in Flash mode starts the fade; any other end finishes the
        // state.
        if (this.state == State.Animating && Mode == DyingMode.Flash)
        {
            foreach (var spriteRenderer in Owner.GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.DOFade(0f, DyingState.FADE_TIME);
            }

            // The fading phase lasts exactly as long as the fade tween.
            this.stateTimer = DyingState.FADE_TIME;
            this.state = State.FlashingOut;
        }
        else
        {
            Done();
        }
    }
}
