/*
 * Hero version of the dash attack, adding a facing override, a dust particle effect and an
 * optional super-mode effect. Before the base enter, a nonzero DirectionOverride.x sets facing by
 * its sign. The dust effect is created once per state instance, replayed on later entries and
 * stopped on exit. Damage dealt is reported to the hero.
 */
using UnityEngine;

public class HeroDashAttackState : DashAttackState<Hero, HeroDashAttackData>
{
    private ParticleSystem dustFx;

    public HeroDashAttackState(Hero hero, HeroDashAttackData attackData) : base(hero, attackData)
    {
    }

    private bool ShouldPlaySuperEffect()
    {
        return Owner.Super.IsSuperModeActive && AttackData.SuperEffect != null;
    }

    protected override void OnEnter()
    {
        // Runs before base.OnEnter and keeps the magnitude of the x scale; e.g. x scale -1.5 and
        // override x 1 give facing (1.5, y scale).
        if (AttackData.DirectionOverride.x != 0f)
        {
            Owner.SetFacingDirection(new Vector2(Mathf.Abs(
                Owner.transform.localScale.x) * Mathf.Sign(AttackData.DirectionOverride.x),
                Owner.transform.localScale.y));
        }
        
        base.OnEnter();
        if (AttackData.PlaySuperEffectOnEnter)
        {
            TryPlaySuperEffect();
        }

        if (dustFx == null)
        {
            dustFx = Object.Instantiate(Owner.DustFX);
            // Parenting with worldPositionStays false keeps the prefab's local placement relative
            // to the hero.
            dustFx.transform.SetParent(Owner.transform, false);
        }
        else
        {
            dustFx.Play();
        }
    }
    
    protected override void OnExit()
    {
        base.OnExit();
        dustFx.Stop();
    }

    private void TryPlaySuperEffect()
    {
        if (ShouldPlaySuperEffect())
        {
            var effect = Object.Instantiate(AttackData.SuperEffect);
            // Mirrors the effect when exactly one of these holds, e.g. a backwards dash while
            // facing right.
            if (AttackData.IsBackwards ^ !Owner.IsFacingRight())
            {
                var scale = effect.transform.localScale;
                scale.x *= -1f;
                effect.transform.localScale = scale;
            }

            var position = Owner.transform.position;
            // World z is set to 0 first, then after parenting the local z is set to -0.01.
            position.z = 0f;
            effect.transform.position = position;
            effect.transform.SetParent(Owner.transform);

            var localPosition = effect.transform.localPosition;
            localPosition.z = -0.01f;
            effect.transform.localPosition = localPosition;
        }
    }

    protected override int DealDamage(Hero.AttackType heroAttackType)
    {
        // The data's HeroAttackType is passed on instead of the argument.
        var damageDealt = base.DealDamage(AttackData.HeroAttackType);
        Owner.NotifyDamageDealt(damageDealt);
        return damageDealt;
    }
}
