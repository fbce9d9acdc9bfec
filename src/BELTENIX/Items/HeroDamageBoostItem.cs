/*
 * Item type whose data exposes the HeroDamageBoost component that RequireComponent places on the
 * item's own GameObject.
 */
using System;
using UnityEngine;
namespace BELTENIX.Items
{
    [RequireComponent(typeof(HeroDamageBoost))]
    public class HeroDamageBoostItem : Item<HeroDamageBoostItemData>
    {
    }

    [Serializable]
    public class HeroDamageBoostItemData : SimpleItemData
    {
        public HeroDamageBoost GetDamageBoost()
        {
            return this.GameObject.GetComponent<HeroDamageBoost>();
        }
    }
}
