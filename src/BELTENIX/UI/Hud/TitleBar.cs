/*
 * Shows an animated title banner with two localized text keys. It waits for the "Done" animation
 * event, then calls the optional Done action and destroys itself. The quest-failed variant also
 * shows the quest status key as a reason, plays the "SlideFailed" clip and posts the failure
 * sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    [RequireComponent(typeof(AnimationTriggerHandler))]
    public class TitleBar : MonoBehaviour
    {
        public LocalizeText Text1;
        public LocalizeText Text2;
        public Action Done;

        public virtual void Show (string textKey1, string textKey2)
        {
            Text1.Key = textKey1;
            Text2.Key = textKey2;

            // Listen for on animation triggers
            AnimationTriggerHandler handler = GetComponentInChildren<AnimationTriggerHandler>();
            // Each call to Show adds another subscription, so Show is meant to be called once per
            // banner.
            handler.OnTrigger += OnTrigger;
        }

        private void OnTrigger (string key)
        {
            if (key == "Done")
            {
                if (Done != null)
                {
                    Done();
                } 
                
                Destroy(this.gameObject);
            }
        }
    }

    public class TitleBarQuestFailed : TitleBar
    {
        public LocalizeText Reason;

        public override void Show (string textKey1, string textKey2)
        {
            // Show regular banner test
            base.Show(textKey1, textKey2);

            string statusKey = Gameplay.Instance.Quests.StatusKey;
            // When there is no Reason text or no status key, the reason keeps whatever key it
            // already had.
            if (Reason != null && statusKey != null)
            {
                Reason.Key = statusKey;
            }

            GetComponent<Animator>().Play("SlideFailed");
            
            Audio.PostEvent("Quest_Fail");
        }
    }
}
