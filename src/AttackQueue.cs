using System.Collections.Generic;

/// <summary>
/// Buffers attack input until the owner's state allows an attack. Each attack runs the state
/// registered under its type's name, so move keys are HeroAttackType.ToString().
/// </summary>
public class AttackQueue
{
    private readonly Entity owner;
    private readonly bool singleAttack;
    private readonly Queue<Hero.AttackType> attacks = new Queue<Hero.AttackType>();

    /// <summary>
    /// With singleAttack, at most one attack waits and a newer input replaces it.
    /// </summary>
    public AttackQueue(Entity owner, bool singleAttack)
    {
        this.owner = owner;
        this.singleAttack = singleAttack;
    }

    public bool TryAddAttack(Hero.AttackType attackType)
    {
        // Unbound inputs carry None and queue nothing.
        if (attackType == Hero.AttackType.None)
            return false;

        if (singleAttack)
            attacks.Clear();

        attacks.Enqueue(attackType);
        return true;
    }

    /// <summary>
    /// Takes the next attack off the queue and tries its state; a refused attack is dropped.
    /// </summary>
    public bool ExecuteNextAttack()
    {
        if (attacks.Count == 0)
            return false;

        return owner.SetState(attacks.Dequeue().ToString());
    }

    public void Clear()
    {
        attacks.Clear();
    }
}
