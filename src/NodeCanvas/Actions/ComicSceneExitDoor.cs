/*
 * NodeCanvas action: with a comic and its next door node set, it yields on the comic's exit
 * routine before succeeding; otherwise it resumes gameplay audio and succeeds at once.
 */
using System.Collections;
using UnityEngine;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using BELTENIX.UI.Comics;
namespace NodeCanvas.Actions
{

	[Category("BELTENIX - Comics")]
	[Name("Go To Next Scene")]
    [Description("Switch to the next scene in the background")]
    public class ComicSceneExitDoor : ActionTask
	{ 
        public Comic Comic;

        protected override void OnExecute()
        {
            if (Comic != null && Comic.NextDoorNode != null)
            {
                StartCoroutine(ComicExitDoor());
            }
            else
            {
                Audio.ResumeGameplayAudio();
                EndAction(true);
            }
        }

        IEnumerator ComicExitDoor()
        {
            // The task stays running until this yield returns, so the graph does not move on
            // early.
            yield return Comic.OnComicSceneExitDoor(false);
            EndAction(true);
        }
    }
}
