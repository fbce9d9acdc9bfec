/// <summary>
/// Entity state entered only when the owner can be thrown; plays the grabbed animation on enter.
/// </summary>
public class GrabbedState : EntityState<Entity>
{
    public GrabbedState(Entity entity) : base(entity)
    {
    }

    public override bool CanEnter()
    {
        return this.Owner.CanBeThrown;
    }

    protected override void OnEnter()
    {
        TryPlayAnimation(this.Owner.GrabbedAnimation);
    }
}
