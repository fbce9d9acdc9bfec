/*
 * Turns the live game state into one-line text. Line() sums up frame, time, top UI entry, room,
 * hero, enemy count, coins, super meter and camera. Enemies() and Show() list enemies, or a whole
 * object tree, one line per object. All three read the scene afresh on each call and keep no state
 * of their own. Per-component details go through Shows() and object names through Name(). Every
 * number uses the invariant culture, so decimals print with a point on any locale.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BELTENIX;
using BELTENIX.Items;
using GAF.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>The status line printed after each command, read from the game's own objects.</summary>
    public static class Status
    {
        /// <summary>The coins item of the shipped item database.</summary>
        public static readonly UnityGuid CoinsID = UnityGuid.FromGuid(new System.Guid("00000001-0000-0000-0000-000000000000"));

        public static string StateName(Entity entity)
        {
            // Looks for the key whose value is the very same object as the current state, compared
            // by reference. With no match, FirstOrDefault yields the default pair with a null key,
            // so the state's type name is used instead. If two keys share one state object, the
            // first in enumeration order wins.
            var key = entity.StatesByKey.FirstOrDefault(kv => ReferenceEquals(kv.Value, entity.State)).Key;
            return key ?? entity.State.GetType().Name;
        }

        public static string Line()
        {
            var game = BeltenixGame.Instance;
            // A missing game and a null top entry both print as -.
            string ui = game != null ? game.UIStack.Peek() ?? "-" : "-";
            var gameplay = Gameplay.Instance;
            // Until a hero exists, only frame, time and UI are shown, because every field below
            // needs the hero.
            if (gameplay == null || gameplay.Hero == null)
                return $"[frame {Time.frameCount} t={Time.time:0.00}] ui={ui}";
            var hero = gameplay.Hero;
            var room = gameplay.Navigator.CurrentRoom;
            Vector3 p = hero.transform.position;
            // Transforms, since a paused enemy disables itself and FindObjectsOfType skips disabled components.
            int enemies = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.GetComponent<Enemy>()).Count(e => e != null && !e.IsDead());
            var super = hero.Super;
            var camera = gameplay.CameraController;
            // Room, super meter and camera fall back to - when absent; the super part prints fill
            // and then tank count, e.g. 0.50/2.
            return string.Format(CultureInfo.InvariantCulture,
                "[frame {0} t={1:0.00}] ui={2} room={3} hero=({4:0.00},{5:0.00}) hp={6}/{7} state={8} enemies={9} coins={10} super={11} camera={12}",
                Time.frameCount, Time.time, ui, room != null ? room.name : "-", p.x, p.y, hero.Health.Value, hero.Health.MaxValue,
                StateName(hero), enemies, hero.HeroProfile.Inventory[CoinsID],
                super != null ? string.Format(CultureInfo.InvariantCulture, "{0:0.00}/{1}", super.FillAmount, super.TankCount) : "-",
                camera != null ? string.Format(CultureInfo.InvariantCulture, "({0:0.00},{1:0.00}) {2}", camera.transform.position.x, camera.transform.position.y, camera.Mode) : "-");
        }

        /// <summary>One line for each live enemy: name, position, health, state and clip.</summary>
        public static IEnumerable<string> Enemies()
            => UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.GetComponent<Enemy>()).Where(e => e != null && !e.IsDead())
                .Select(e => string.Format(CultureInfo.InvariantCulture, "enemy: {0} ({1:0.00},{2:0.00}) {3}", e.name, e.transform.position.x, e.transform.position.y, Shows(e)));

        /// <summary>One line for the object and for each active object under it: path, position, scale and what it shows.</summary>
        public static IEnumerable<string> Show(GameObject root)
        {
            // The result includes the root itself.
            foreach (var t in root.GetComponentsInChildren<Transform>())
            {
                string path = t.name;
                // The path climbs to the scene root, not just to root, so a label under a canvas
                // reads like Canvas/Panel/Label.
                for (var up = t.parent; up != null; up = up.parent) path = up.name + "/" + path;
                Vector3 p = t.position, k = t.localScale;
                var line = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.00},{2:0.00},{3:0.00}) scale=({4:0.##},{5:0.##},{6:0.##})",
                    path, p.x, p.y, p.z, k.x, k.y, k.z));
                // UI objects also report their rect's width and height.
                if (t is RectTransform rt) line.AppendFormat(CultureInfo.InvariantCulture, " size=({0:0.##},{1:0.##})", rt.rect.width, rt.rect.height);
                // A z rotation is printed only when it is more than 0.005 degrees from zero;
                // DeltaAngle makes 359.999 count as near zero.
                if (Mathf.Abs(Mathf.DeltaAngle(t.eulerAngles.z, 0f)) > 0.005f) line.AppendFormat(CultureInfo.InvariantCulture, " rot={0:0.##}", t.eulerAngles.z);
                foreach (var c in t.GetComponents<Component>())
                {
                    string shows = Shows(c);
                    // Components that show nothing add neither text nor an (off) mark.
                    if (shows == null) continue;
                    line.Append(' ').Append(shows);
                    // && binds tighter than ||, so (off) marks a disabled Behaviour or a disabled
                    // Renderer, which is not a Behaviour.
                    if (c is Behaviour b && !b.enabled || c is Renderer r && !r.enabled) line.Append(" (off)");
                }
                yield return line.ToString();
            }
        }

        /// <summary>What a component shows, or null for one that shows nothing the host reads.</summary>
        private static string Shows(Component c)
        {
            var ci = CultureInfo.InvariantCulture;
            // Cases are tried in order and the first type match wins.
            switch (c)
            {
                // Newlines are escaped so that multi-line text stays on one output line.
                case Text text: return "text=\"" + text.text.Replace("\n", "\\n") + "\"";
                case Image image: return string.Format(ci, "image={0} fill={1:0.00} alpha={2:0.00}", Name(image.overrideSprite), image.fillAmount, image.color.a);
                case CanvasGroup group: return string.Format(ci, "group alpha={0:0.00}", group.alpha);
                case Slider slider: return string.Format(ci, "slider={0:0.##}", slider.value);
                case SpriteRenderer sprite: return string.Format(ci, "sprite={0} colour=({1:0.##},{2:0.##},{3:0.##},{4:0.##})", Name(sprite.sprite), sprite.color.r, sprite.color.g, sprite.color.b, sprite.color.a);
                case MeshRenderer renderer:
                    var filter = renderer.GetComponent<MeshFilter>();
                    Vector3 size = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds.size : Vector3.zero;
                    return string.Format(ci, "mesh={0:0.##}x{1:0.##}", size.x, size.y);
                // An entity's clip is on its own line (anim=).
                case Animator animator when animator.GetComponent<Entity>() == null:
                    // With no clip playing, the array is empty, FirstOrDefault gives a struct with
                    // a null clip, and Name prints -.
                    return "clip=" + Name(animator.GetCurrentAnimatorClipInfo(0).FirstOrDefault().clip);
                case GAFBakedAnimator gaf: return "frame=" + gaf.currentFrameNumber;
                case tk2dBaseSprite tk2d:
                    return string.Format(ci, "tk2d colour=({0:0.##},{1:0.##},{2:0.##},{3:0.##}) scale=({4:0.##},{5:0.##},{6:0.##})",
                        tk2d.color.r, tk2d.color.g, tk2d.color.b, tk2d.color.a, tk2d.scale.x, tk2d.scale.y, tk2d.scale.z);
                case Entity entity:
                    // The clip playing tells apart the states that share a type (block, flinch, taunt).
                    var clip = entity.Animator != null ? entity.Animator.GetCurrentAnimatorClipInfo(0).FirstOrDefault().clip : null;
                    return string.Format(ci, "hp={0}/{1} state={2} anim={3}", entity.Health.Value, entity.Health.MaxValue, StateName(entity), Name(clip));
                default: return null;
            }
        }

        /// <summary>The object's name; for a sprite made without one (a page read from PNG bytes), its size in pixels.</summary>
        private static string Name(UnityEngine.Object o)
            => o == null ? "-" : o.name.Length == 0 && o is Sprite s ? string.Format(CultureInfo.InvariantCulture, "{0:0}x{1:0}", s.rect.width, s.rect.height) : o.name;
    }
}
