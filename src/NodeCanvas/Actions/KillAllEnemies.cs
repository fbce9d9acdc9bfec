/*
 * Ends every Enemy found in the scene at the moment it runs, either by destroying its object
 * outright or by calling its Kill routine so its death plays out; the action succeeds at once,
 * without waiting for any animation.
 */
using BELTENIX;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - AI")]
    [Name("Kill All Enemies")]
    [Description("Kills all enemies in the current scene. Play death animation first if not instant.")]
    public class KillAllEnemies : ActionTask {
        public BBBool Instant;

        protected override string info {
            get { return "Kill All Enemies - " + (Instant ? "Instant" : "Animated"); }
        }

        protected override void OnExecute() {
            var enemies = UnityEngine.Object.FindObjectsOfType<Enemy>();

            foreach (var enemy in enemies) {
                if (Instant) {
                    UnityEngine.Object.Destroy(enemy.gameObject);
                }
                else {
                    // The hero is passed as the killer, with no damage type, sound or attack type
                    // and a zero amount.
                    enemy.Kill(Gameplay.Instance.Hero.gameObject, DamageType.None, ImpactSound.None, Hero.AttackType.None, 0f, false);
                }
            }

            EndAction(true);
        }
    }
}
