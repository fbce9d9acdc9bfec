/*
 * Shows a character introduction overlay whose portrait, name colour and localized text keys come
 * from a CharacterIntroInfo passed as user data. Gameplay is paused under the comic flag while the
 * overlay is visible and resumed when it hides. An animation event named Shake jolts a container
 * through a DOTween position shake.
 */
using System;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI {

[Serializable]
public class CharacterIntroInfo {
    public string PortraitPngLoaderPath;
    public Color CharacterNameColor;
    public EntityNameKey CharacterNameKey;
    public string SpeciesKey;
    public string AgeKey;
    public string OccupationKey;
    public string DescriptionKey;
    public string FunFactKey;
    public string SpeechBubbleKey;
}

[RequireComponent(typeof(AnimationTriggerHandler))]
public class CharacterIntroScreen : UIOverlay{
    public PngLoader PortraitPngLoader;
    public LocalizeText CharacterName;
    public LocalizeText Species;
    public LocalizeText Age;
    public LocalizeText Occupation;
    public LocalizeText Description;
    public LocalizeText FunFact;
    public LocalizeText SpeechBubble;
    public RectTransform ShakeContainer;
    public float ShakeStrengthX = 50f;
    public float ShakeStrengthY = 10f;

    protected override void Awake() {
        base.Awake();

        AnimationTriggerHandler animHandler = base.GetComponent<AnimationTriggerHandler>();
        animHandler.OnTrigger += OnTrigger;
    }

    /// <summary>
    /// Any other user data type, or null, is ignored, and the fields keep whatever values they
    /// already had.
    /// </summary>
    public override void AssignUserData(object userData) {
        CharacterIntroInfo info = userData as CharacterIntroInfo;

        if (info != null) {
            PortraitPngLoader.TexturePath = info.PortraitPngLoaderPath;
            CharacterName.GetComponent<Text>().color = info.CharacterNameColor;
            // The enum member's name is used as the localization key.
            CharacterName.Key = info.CharacterNameKey.ToString();
            Species.Key = info.SpeciesKey;
            Age.Key = info.AgeKey;
            Occupation.Key = info.OccupationKey;
            Description.Key = info.DescriptionKey;
            FunFact.Key = info.FunFactKey;
            SpeechBubble.Key = info.SpeechBubbleKey;
        }
    }
            
    public override void OnShow() {
        base.OnShow();
        PauseStack.Instance.Pause(PauseFlags.Comic);
    }

    /// <summary>
    /// Pairs with the Pause in OnShow, so one Resume per show keeps the pause stack balanced.
    /// </summary>
    public override void OnHide() {
        base.OnHide();
        PauseStack.Instance.Resume();
    }

    private void OnTrigger(string key) {
        if(key == "Shake" && ShakeContainer != null) {
            // Shakes for 0.5 seconds with vibrato 500 and randomness 180, with offsets limited to
            // the X and Y strengths.
            DOTween.Shake(() => ShakeContainer.anchoredPosition, (a) => ShakeContainer.anchoredPosition = a,
                          0.5f, new Vector3(ShakeStrengthX, ShakeStrengthY, 0f), 500, 180f);
        }

    }
}
} // BELTENIX.UI
