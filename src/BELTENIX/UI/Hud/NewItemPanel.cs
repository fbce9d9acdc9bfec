/*
 * Shows an item popup. Show(info) fills in the picture, the localized description and the sound
 * key, pauses the world and entities, and fades the canvas group in. Dismiss fades it out,
 * deactivates it when the fade ends and resumes the pause stack.
 */
using DG.Tweening;
using BELTENIX.Items;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
	public class NewItemPanel : MonoBehaviour
	{
		public Image ItemImage;

		public LocalizeText DescriptionLabel;
		public float FadeTime = 0.333f;

		private CanvasGroup canvasGroup;

		private string itemSoundKey;

		protected void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}

		protected void Start()
		{
			// The panel starts transparent and inactive, so the first Show fades in from zero.
			canvasGroup.alpha = 0;
			gameObject.SetActive(false);
		}

		public void Show(NewItemInfo info)
		{
			ItemImage.sprite = info.Picture;
			ItemImage.SetNativeSize();
			DescriptionLabel.Key = info.DescriptionKey;
			itemSoundKey = info.SoundKey;
			Show();
		}

		public void Dismiss()
		{
			Hide();
		}

		private void Show()
		{
			Audio.PostEvent("New_Item_Show");
			Audio.PostEvent(itemSoundKey);
			PauseStack.Instance.Pause(PauseFlags.World | PauseFlags.Entities);
			gameObject.SetActive(true);
			// Killing tweens tagged with this panel stops a fade that is still running, such as a
			// Dismiss fade-out, from competing with the new one.
			DOTween.Kill(this);
			DOTween.To(() => canvasGroup.alpha, a => canvasGroup.alpha = a, 1, FadeTime)
				   .SetId(this);
		}

		private void Hide()
		{
			Audio.PostEvent("New_Item_Hide");
			DOTween.Kill(this);
			DOTween.To(() => canvasGroup.alpha, a => canvasGroup.alpha = a, 0, FadeTime)
				   .SetId(this)
				   .OnComplete(() => { gameObject.SetActive(false); });
			// Resume runs at once rather than in OnComplete, so play restarts while the panel is
			// still fading out.
			PauseStack.Instance.Resume();
		}
	}
}
