/*
 * Polls keyboard-mapped buttons each frame and queues the attack type assigned to each key on the
 * hero on this GameObject. Space tries to start the hero's super. The component registers with the
 * pause stack, so pausing input disables it and stops polling.
 */
using UnityEngine;
using BELTENIX;

[RequireComponent(typeof(Hero))]
public class HeroKeyboardHandler : MonoBehaviour, IPausable
{
    public Hero.AttackType AttackI;
    public Hero.AttackType AttackJ;
    public Hero.AttackType AttackK;
    public Hero.AttackType AttackL;


    public Hero.AttackType Attack1;
    public Hero.AttackType Attack2;
    public Hero.AttackType Attack3;
    public Hero.AttackType Attack4;

    private Hero hero;

    public PauseFlags PauseFlags
    {
        get
        {
            return PauseFlags.Input;
        }
    }

    void Awake()
    {
        // Cached once. RequireComponent guarantees a Hero on this GameObject.
        hero = GetComponent<Hero>();

        PauseStack.Instance.AddPausable(this);
    }

    private void OnDestroy()
    {
        PauseStack.Instance.RemovePausable(this);
    }

    void Update()
    {
        if (Input.GetButtonDown("I"))
            hero.AttackQueue.TryAddAttack(AttackI);
        else if (Input.GetButtonDown("J"))
            hero.AttackQueue.TryAddAttack(AttackJ);
        else if (Input.GetButtonDown("K"))
            hero.AttackQueue.TryAddAttack(AttackK);
        else if (Input.GetButtonDown("L"))
            hero.AttackQueue.TryAddAttack(AttackL);

        else if (Input.GetButtonDown("1"))
            hero.AttackQueue.TryAddAttack(Attack1);
        else if (Input.GetButtonDown("2"))
            hero.AttackQueue.TryAddAttack(Attack2);
        else if (Input.GetButtonDown("3"))
            hero.AttackQueue.TryAddAttack(Attack3);
        else if (Input.GetButtonDown("4"))
            hero.AttackQueue.TryAddAttack(Attack4);
        
        else if (Input.GetButtonDown("Space"))
            hero.Super.TryStart();
    }

    /// <summary>
    /// Disabling stops Update, so no key presses are read while input is paused.
    /// </summary>
    public void OnPause()
    {
        enabled = false;
    }

    public void OnResume()
    {
        enabled = true;
    }
}
