/*
 * Lets a level or UI scene be opened directly in the editor and still run through the normal
 * startup. Awake sees that no BeltenixGame exists, records a door and/or UI scene name in static
 * fields, and switches to Global. Bootstrap is then called once the game is up, and
 * BootstrapGameplay once Gameplay exists. The static fields carry that state across scene loads
 * and are cleared as each step is done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using BELTENIX.UI;
using BELTENIX.Saves;
using BELTENIX.Quests;
using BELTENIX.Depth;

namespace BELTENIX
{
    public class Bootstrapper : MonoBehaviour
    {
        public static DoorNode BootstrappedDoor;
        public static string BootstrappedUI;

        public DoorNode StartingDoor;
        public bool RequiresGameplay = true;

        /// <summary>
        /// A recorded door takes priority and loads Game. Any recorded UI is kept for the gameplay
        /// coroutine. Returns false on a normal launch where nothing was recorded.
        /// </summary>
        public static bool Bootstrap()
        {
            if (BootstrappedDoor != null)
            {
                // Profile slot 0 is used, and a profile is created there only when none exists.
                SaveSystem.Instance.CurrentSaveProfileIndex = 0;
                if (SaveSystem.Instance.CurrentSaveProfile == null)
                    SaveSystem.Instance.Create(SaveSystem.Instance.CurrentSaveProfileIndex, overwrite: false);
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                return true;
            }

            
            if (BootstrappedUI != null)
            {
                BeltenixGame.Instance.Transitions.FadeFromColor(1f, Color.black);
                BeltenixGame.Instance.UIStack.Push(BootstrappedUI);
                BootstrappedUI = null;
                return true;
            }            

            return false;
        }

        public static bool BootstrapGameplay()
        {
            if (BootstrappedDoor != null || BootstrappedUI != null)
            {
                // The coroutine is hosted on Gameplay because this static method has no
                // MonoBehaviour of its own to run it.
                Gameplay.Instance.StartCoroutine(BootstrapGameplayInternal());
                return true;
            }
            return false;
        }

        public static IEnumerator BootstrapGameplayInternal()
        {
            if (BootstrappedDoor != null)
            {
                // The UI push below waits until the hero has exited the door.
                yield return Gameplay.Instance.Navigator.ExitDoor(Gameplay.Instance.Hero, BootstrappedDoor);
                // Cleared so later Game loads in the session start normally.
                BootstrappedDoor = null;
            }

            if (BootstrappedUI != null)
            {
                BeltenixGame.Instance.UIStack.Push(BootstrappedUI);
                BootstrappedUI = null;
            }
        }

        public static Bootstrapper Instance => FindObjectOfType<Bootstrapper>();

        public static bool IsBootstrapping()
        {
            // No BeltenixGame instance means this scene was opened directly, without passing through
            // Global.
            return BeltenixGame.Instance == null;
        }

        void Awake()
        {
            if (IsBootstrapping())
            {
                var overlay = FindObjectOfType<UIOverlay>();
                if (overlay != null)
                {
                    // UIStack.Push is later given the scene's own name.
                    BootstrappedUI = SceneManager.GetActiveScene().name;
                    BootstrappedDoor = RequiresGameplay ? DoorGraph.Instance.StartNode : null;
                }
                else
                {
                    BootstrappedUI = null;
                    BootstrappedDoor = StartingDoor ?? FindObjectOfType<Door>().Node;
                }

                // Objects are deactivated so nothing in this scene runs before Global replaces it.
                foreach (var go in FindObjectsOfType<GameObject>())
                    go.SetActive(false);

                SceneManager.LoadScene("Global");
            }
            
            // This runs in every case, not only while bootstrapping. The GameObject is kept when
            // it also carries a WorldCustomizer or DepthSorter.
            if (gameObject.GetComponent<WorldCustomizer>() || gameObject.GetComponent<DepthSorter>())
                Destroy(this);
            else
                Destroy(gameObject);
        }
    }
}
