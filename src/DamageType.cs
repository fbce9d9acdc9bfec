using System;

[Flags]
public enum DamageType
{
    None = 0,
    Throw = 1 << 0,
    Knockdown = 1 << 1,
    ThrowAirImpact = 1 << 2,
    NoFlinch = 1 << 3,
    Knockback = 1 << 4,
    Ground = 1 << 5,
    NoFriendlyFire = 1 << 6,
    Acid = 1 << 7,
    DrivingObstacle = 1 << 8,
}

/// <summary>
/// The names are Wwise keys: "&lt;prefix&gt;_Impact_From_&lt;Name&gt;".
/// </summary>
public enum ImpactSound
{
    None,
    Metal,
    BattleCry_Mk2,
}

/// <summary>
/// What auto-targeting prefers, first value first.
/// </summary>
public enum AutoTargetDamageKey
{
    Enemy,
    Quest,
    Prop,
}

public enum AutoTargetThrowKey
{
    Enemy,
}

/// <summary>
/// Inspector hint: shows an int or enum field as a mask of the given flags type.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class BitMaskAttribute : UnityEngine.PropertyAttribute
{
    public readonly Type PropType;

    public BitMaskAttribute(Type propType)
    {
        PropType = propType;
    }
}
