/*
 * Runs the startup sequence before the first game scene. Awake hides every canvas group and starts
 * a coroutine that checks the expansion file, waits two frames and plays each video full screen.
 * Each canvas group then fades in, holds for HoldTime or until any key is pressed, fades out and
 * is destroyed, after which scene index 1 loads.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BELTENIX.UI
{
    public class SplashScreen : MonoBehaviour
    {
        public string[] Videos;
        public CanvasGroup[] CanvasGroups;
        public float HoldTime = 3f;
        public float FadeTime = 1f;

        private void Awake()
        {
            for (int i = 0; i < CanvasGroups.Length; ++i)
            {
                CanvasGroups[i].gameObject.SetActive(false);
            }

            StartCoroutine(SplashRoutine());
        }

        private void CheckObb()
        {
            // See if OBB has downloaded
            string obbFilePath = GooglePlayDownloader.GetExpansionFilePath();
            // A download is requested only when an expansion path exists but no main OBB path is
            // found there.
            if (obbFilePath != null)
            {
                string mainObbPath = GooglePlayDownloader.GetMainOBBPath(obbFilePath);
                if (mainObbPath == null)
                {
                    GooglePlayDownloader.FetchOBB();
                }
            }
        }

        IEnumerator SplashRoutine()
        {
            CheckObb();

            yield return null;
            yield return null;

            for (int i = 0; i < Videos.Length; ++i)
            {
                Handheld.PlayFullScreenMovie(Videos[i], Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);

                // Brief pause before the next video.
                yield return new WaitForSeconds(0.1f);
            }

            for (int i = 0; i < CanvasGroups.Length; ++i)
            {
                CanvasGroup group = CanvasGroups[i];

                group.alpha = 0f;
                group.gameObject.SetActive(true);

                yield return group.DOFade(1f, FadeTime).WaitForCompletion();

                // With HoldTime 3 and FadeTime 1, each group stays on screen for about 5 seconds
                // when there is no input.
                float holdUntil = Time.timeSinceLevelLoad + HoldTime;

                // A key press shortens only the hold; the fades still run to completion.
                while(Time.timeSinceLevelLoad < holdUntil && !Input.anyKeyDown)
                {
                    yield return null;
                }

                yield return group.DOFade(0f, FadeTime).WaitForCompletion();

                // Each finished group is destroyed, so it is never shown again.
                Destroy(group.gameObject);
            }
            
            SceneManager.LoadScene(1);

            yield break;
        }
    }
}
