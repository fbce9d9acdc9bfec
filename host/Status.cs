using System.Globalization;
using System.Linq;
using BELTENIX;
using BELTENIX.Items;
using UnityEngine;

namespace Host
{
    /// <summary>The status line printed after each command, read from the game's own objects.</summary>
    public static class Status
    {
        /// <summary>The coins item of the shipped item database.</summary>
        public static readonly UnityGuid CoinsID = UnityGuid.FromGuid(new System.Guid("00000001-0000-0000-0000-000000000000"));

        public static string StateName(Entity entity)
        {
            var key = entity.StatesByKey.FirstOrDefault(kv => ReferenceEquals(kv.Value, entity.State)).Key;
            return key ?? entity.State.GetType().Name;
        }

        public static string Line()
        {
            var game = BeltenixGame.Instance;
            string ui = game != null ? game.UIStack.Peek() ?? "-" : "-";
            var gameplay = Gameplay.Instance;
            if (gameplay == null || gameplay.Hero == null)
                return $"[frame {Time.frameCount} t={Time.time:0.00}] ui={ui}";
            var hero = gameplay.Hero;
            var room = gameplay.Navigator.CurrentRoom;
            Vector3 p = hero.transform.position;
            // Transforms, since a paused enemy disables itself and FindObjectsOfType skips disabled components.
            int enemies = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.GetComponent<Enemy>()).Count(e => e != null && !e.IsDead());
            return string.Format(CultureInfo.InvariantCulture,
                "[frame {0} t={1:0.00}] ui={2} room={3} hero=({4:0.00},{5:0.00}) hp={6}/{7} state={8} enemies={9} coins={10}",
                Time.frameCount, Time.time, ui, room != null ? room.name : "-", p.x, p.y, hero.Health.Value, hero.Health.MaxValue,
                StateName(hero), enemies, hero.HeroProfile.Inventory[CoinsID]);
        }
    }
}
