/*
 * Polls gamepad buttons each frame and queues the attack type assigned to each face and shoulder
 * button on the hero on this GameObject. Either trigger tries to start the hero's super. The
 * component registers with the pause stack, so pausing input disables it and stops polling.
 */
using UnityEngine;
using BELTENIX;

[RequireComponent(typeof(Hero))]
public class HeroGamepadHandler : MonoBehaviour, IPausable
{
    public Hero.AttackType AttackA;
    public Hero.AttackType AttackB;
    public Hero.AttackType AttackX;
    public Hero.AttackType AttackY;

    public Hero.AttackType AttackLeftShoulder;
    public Hero.AttackType AttackRightShoulder;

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
        // The else-if chain handles at most one button per frame, in the order listed. For
        // example, pressing A and B in the same frame queues only AttackA.
        if (Input.GetButtonDown("A"))
            hero.AttackQueue.TryAddAttack(AttackA);
        else if (Input.GetButtonDown("B"))
            hero.AttackQueue.TryAddAttack(AttackB);
        else if (Input.GetButtonDown("X"))
            hero.AttackQueue.TryAddAttack(AttackX);
        else if (Input.GetButtonDown("Y"))
            hero.AttackQueue.TryAddAttack(AttackY);

        else if (Input.GetButtonDown("LeftShoulder"))
            hero.AttackQueue.TryAddAttack(AttackLeftShoulder);
        else if (Input.GetButtonDown("RightShoulder"))
            hero.AttackQueue.TryAddAttack(AttackRightShoulder);
        
        // Doing super attacks here for now.
        // It's hacky but we don't have buttons for it otherwise.
        else if (Input.GetButtonDown("LeftTrigger"))
            hero.Super.TryStart();
        else if (Input.GetButtonDown("RightTrigger"))
            hero.Super.TryStart();
    }

    /// <summary>
    /// Disabling stops Update, so no button presses are read while input is paused.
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
