/// <summary>
/// Idle enemy state that plays the calm animation, lets the owner move and accepts every damage
/// type; each update, unless the hero is in a scripted move, it ends once the hero is within
/// AggroRadius on the XY plane, z ignored.
/// </summary>
public class CalmState : EntityState<Enemy>
{
    public CalmState(Enemy enemy) : base(enemy)
    {
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        TryPlayAnimation(Owner.CalmAnimation);
    }

    public override bool IsValidTarget(DamageType damageType)
    {
        return true;
    }

    public override bool CanMove()
    {
        return true;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (!BELTENIX.Gameplay.Instance.Hero.IsExecutingScriptedMove())
        {
            var distanceFromHero =
                (Owner.transform.position - BELTENIX.Gameplay.Instance.Hero.transform.position).XY().magnitude;
            if (distanceFromHero <= Owner.AggroRadius)
            {
                Done();
            }
        }
    }
}
