/*
 * Implements a gate that only a hero slam can open. It shows UpState while a Persistable child
 * exists and DownState otherwise. A valid slam, when the merged inventory holds none of that
 * child's item, notifies quest progress under QuestKey and adds one of the item to the hero's
 * inventory. It then refreshes the shown state.
 */
using UnityEngine;
using BELTENIX;

[RequireComponent(typeof(BELTENIX.World.Persistable))]
public class SlamGate : MonoBehaviour, IAttackable, IDamageable
{
    public GameObject UpState;
    public GameObject DownState;
    public string QuestKey = "SlamGate";

    void Start()
    {
        UpdateState();
    }

    public bool IsValidTarget(DamageType damageType)
    {
        // Targetable only while the gate is up, whatever the damage type.
        return UpState.activeInHierarchy;
    }

    public AutoTargetDamageKey AutoTargetDamageKey
    {
        get { return global::AutoTargetDamageKey.Prop; }
    }

    public bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType)
    {
        return UpState.activeInHierarchy && heroAttackType == Hero.AttackType.Slam;
    }

    public int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool forceHurt = false, bool spawnDeathSpawns = true)
    {
        if (CanBeHurt(damageType, heroAttackType))
        {
            BELTENIX.Items.Item item = GetComponentInChildren<BELTENIX.World.Persistable>().Node;
            // The item is granted only while the merged inventory count for it is zero.
            if (Gameplay.Instance.MergedInventory[item.Data] == 0)
            {
                Gameplay.Instance.Quests.NotifyProgress(this, BELTENIX.Quests.QuestEventType.SlamGate, QuestKey);
                Gameplay.Instance.Hero.HeroProfile.Inventory[item.Data]++;
                UpdateState();
            }
        }
        // Returns 0 in every case, reporting no damage dealt.
        return 0;
    }

    private void UpdateState()
    {
        bool up = GetComponentInChildren<BELTENIX.World.Persistable>() != null;
        UpState.SetActive(up);
        DownState.SetActive(!up);
    }

    Transform IAttackable.transform
    {
        get { return transform; }
    }

    GameObject IAttackable.gameObject
    {
        get { return gameObject; }
    }
}
