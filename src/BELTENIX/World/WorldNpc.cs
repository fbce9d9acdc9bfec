/*
 * Relays a hero's interaction to any HeroInteracted subscribers and carries the EntityInfo that
 * Npc.UpdateNode copies in; assets resolve under the world item directory by room name.
 */
using BELTENIX.Items;
using System;

namespace BELTENIX.World
{
    public class WorldNpc : WorldObject
    {
        public event Action<Hero> HeroInteracted;
        public EntityInfo EntityInfo;

        public override string AssetDirectoryPath
        {
            get
            {
                return Item.WORLD_ITEM_DIRECTORY + Room.name + "/";
            }
        }

        public void OnHeroInteracted(Hero hero)
        {
            if (HeroInteracted != null)
            {
                HeroInteracted(hero);
            }
        }
    }
}
