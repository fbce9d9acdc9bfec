/*
 * Item type whose data finds the IHeroAttackMove component on the item's GameObject, linking a
 * move item to the attack move component that requires it.
 */
using System;
using UnityEngine;

namespace BELTENIX.Items
{
    public class HeroMoveItem : Item<HeroMoveItemData>
    {
    }

    [Serializable]
    public class HeroMoveItemData : SimpleItemData
    {
        public IHeroAttackMove GetAttackMove()
        {
            return this.GameObject.GetInterface<IHeroAttackMove>();
        }
    }
}
