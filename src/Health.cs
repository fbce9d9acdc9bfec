using System;
using UnityEngine;

/// <summary>
/// Hit points from 0 to MaxValue. Hurt removes at most what is left, nothing while Invincible, and
/// returns the amount removed. OnHurt hears every Hurt with that amount; OnChanged hears every
/// change of Value with its delta.
/// </summary>
public class Health : MonoBehaviour
{
    public int MaxValue = 10;
    public bool Invincible;

    public event Action<int> OnHurt;
    public event Action<int> OnChanged;

    public int Value { get; private set; }

    void Awake()
    {
        Value = MaxValue;
    }

    public bool IsDead()
    {
        return Value <= 0;
    }

    public int Hurt(int amount)
    {
        int removed = Invincible ? 0 : Mathf.Clamp(amount, 0, Value);
        Change(-removed);
        if (OnHurt != null)
            OnHurt(removed);
        return removed;
    }

    public void Heal(int amount)
    {
        Set(Value + amount);
    }

    /// <summary>
    /// Clamped to 0..MaxValue.
    /// </summary>
    public void Set(int value)
    {
        Change(Mathf.Clamp(value, 0, MaxValue) - Value);
    }

    public void ResetToFull()
    {
        Set(MaxValue);
    }

    private void Change(int delta)
    {
        if (delta != 0)
        {
            Value += delta;
            if (OnChanged != null)
                OnChanged(delta);
        }
    }
}
