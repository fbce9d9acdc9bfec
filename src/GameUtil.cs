using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Damage casts, auto-target searches and small platform helpers.
/// </summary>
public static class GameUtil
{
    /// <summary>
    /// Hurts each damageable with a collider overlapping the bounds on XY, once per call, skipping the
    /// attacker and the objects in ignore (which may be null); each one hurt is added to ignore.
    /// Returns the total damage dealt.
    /// </summary>
    public static int BoxcastDamageXY(GameObject attacker, Bounds bounds, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType, float knockbackForce, HashSet<GameObject> ignore)
    {
        return DamageColliders(Physics2D.OverlapAreaAll(bounds.min, bounds.max), attacker, damage, damageType, impactSound, heroAttackType, knockbackForce, ignore);
    }

    /// <summary>
    /// As BoxcastDamageXY, for the colliders the line from start to end crosses.
    /// </summary>
    public static int LinecastDamageXY(GameObject attacker, Vector2 start, Vector2 end, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType, float knockbackForce, HashSet<GameObject> ignore)
    {
        RaycastHit2D[] hits = Physics2D.LinecastAll(start, end);
        Collider2D[] colliders = new Collider2D[hits.Length];
        for (int i = 0; i < hits.Length; ++i)
            colliders[i] = hits[i].collider;
        return DamageColliders(colliders, attacker, damage, damageType, impactSound, heroAttackType, knockbackForce, ignore);
    }

    private static int DamageColliders(Collider2D[] colliders, GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType, float knockbackForce, HashSet<GameObject> ignore)
    {
        if (ignore == null)
            ignore = new HashSet<GameObject>();
        int damageDealt = 0;
        foreach (Collider2D collider in colliders)
        {
            // Colliders sit on child objects, so the damageable is looked up the parents.
            IDamageable target = collider.GetComponentInParent<IDamageable>();
            if (target == null || target.gameObject == attacker || !ignore.Add(target.gameObject))
                continue;
            damageDealt += target.Hurt(attacker, damage, damageType, impactSound, heroAttackType, knockbackForce);
        }
        return damageDealt;
    }

    /// <summary>
    /// The valid target in the box rangeX ahead of the attacker (behind it when isBackwards) and rangeY
    /// above and below, of the first AutoTargetDamageKey, nearest first. Null when there is none.
    /// </summary>
    public static IDamageable FindClosestFacingDamageable(GameObject attacker, DamageType damageType, float rangeX, float rangeY, bool isBackwards)
    {
        return FindClosestFacing<IDamageable>(attacker, rangeX, rangeY, isBackwards,
            d => d.IsValidTarget(damageType), d => (int)d.AutoTargetDamageKey);
    }

    /// <summary>
    /// As FindClosestFacingDamageable, for throwables, by AutoTargetThrowKey. Throwables that cannot
    /// be thrown are found too: the throw then fails.
    /// </summary>
    public static IThrowable FindClosestFacingThrowable(GameObject attacker, DamageType damageType, float rangeX, float rangeY, bool isBackwards)
    {
        return FindClosestFacing<IThrowable>(attacker, rangeX, rangeY, isBackwards,
            t => !(t is IAttackable) || ((IAttackable)t).IsValidTarget(damageType), t => (int)t.AutoTargetThrowKey);
    }

    private static T FindClosestFacing<T>(GameObject attacker, float rangeX, float rangeY, bool isBackwards, Func<T, bool> isValid, Func<T, int> priority) where T : class
    {
        Vector2 origin = attacker.transform.position.XY();
        float facing = Mathf.Sign(attacker.transform.localScale.x) * (isBackwards ? -1f : 1f);
        Collider2D[] colliders = Physics2D.OverlapAreaAll(origin + new Vector2(0f, -rangeY), origin + new Vector2(facing * rangeX, rangeY));

        T best = null;
        int bestPriority = int.MaxValue;
        float bestDistance = float.PositiveInfinity;
        foreach (Collider2D collider in colliders)
        {
            T candidate = collider.GetComponentInParent<T>();
            Component component = candidate as Component;
            if (component == null || component.gameObject == attacker || !isValid(candidate))
                continue;
            int candidatePriority = priority(candidate);
            float distance = (component.transform.position.XY() - origin).sqrMagnitude;
            if (candidatePriority < bestPriority || (candidatePriority == bestPriority && distance < bestDistance))
            {
                best = candidate;
                bestPriority = candidatePriority;
                bestDistance = distance;
            }
        }
        return best;
    }

    /// <summary>
    /// Whether the position lies inside the main camera's view. False without a main camera.
    /// </summary>
    public static bool IsSeenByMainCamera(this Transform transform)
    {
        Camera camera = Camera.main;
        if (camera == null)
            return false;
        Vector3 viewport = camera.WorldToViewportPoint(transform.position);
        return viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
    }

    /// <summary>
    /// Minutes and seconds: 75 gives "1:15".
    /// </summary>
    public static string FormatTimeString(int seconds)
    {
        return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
    }

    /// <summary>
    /// The localization code for a SystemLanguage name; an empty string when the game has none.
    /// </summary>
    public static string GetLanguageCode(string systemLanguage)
    {
        switch (systemLanguage)
        {
            case "English": return "en";
            case "French": return "fr";
            case "Spanish": return "es";
            case "Italian": return "it";
            case "German": return "de";
            case "Portuguese": return "pt";
            case "Turkish": return "tr";
            case "Russian": return "ru";
            case "Korean": return "ko";
            case "Japanese": return "ja";
            case "Chinese":
            case "ChineseSimplified": return "zh-CHS";
            case "ChineseTraditional": return "zh-CHT";
            default: return string.Empty;
        }
    }

    public static string StreamingAssetPath(string fileName)
    {
        return Path.Combine(Application.streamingAssetsPath, fileName);
    }

    /// <summary>
    /// A file path as a URL; a path that already is one is kept.
    /// </summary>
    public static string PathToUrl(string path)
    {
        return path.Contains("://") ? path : new Uri(Path.GetFullPath(path)).AbsoluteUri;
    }
}
