using System;
using UnityEngine;

/// <summary>
/// Localization keys of character names, spelled "Char_Name_" and the speaker's sound prefix.
/// </summary>
public enum EntityNameKey
{
    Char_Name_KO,
    Char_Name_Agile,
    Char_Name_Brute,
    Char_Name_Rider,
    Char_Name_BoxMax,
    Char_Name_Darrel,
    Char_Name_Shannon,
}

/// <summary>
/// How a character is shown: portrait and name, plus the colour-keyed material and pivot the enemy
/// health bar gives the portrait.
/// </summary>
[Serializable]
public class EntityInfo
{
    public Sprite Portrait;
    public EntityNameKey NameKey;
    public Material ColorKeyedMaterial;
    public Vector2 PortraitPivot = new Vector2(0.5f, 0.5f);
}
