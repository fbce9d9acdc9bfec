using UnityEngine;

/// <summary>
/// A hit in front of the attacker, with the impact effects it shows (only on a hit when
/// EffectRequiresDamage). IsBackwards mirrors the effects for attacks that hit behind.
/// </summary>
[System.Serializable]
public class MeleeAttackData : AttackData {
    public GameObject[] Effects;
    public bool EffectRequiresDamage = true;
    public bool IsBackwards;
}
