/*
 * Turns a comic tile into a locked placeholder when its unlock item count in the merged inventory
 * is zero, checked once at Awake.
 */
using BELTENIX;
using BELTENIX.Items;
using UnityEngine;
using UnityEngine.UI;

public class ComicSelectPanel : MonoBehaviour
{
    [ItemIDAttribute(typeof(Item))]
    public UnityGuid ComicUnlockItemID;

    public Image Screenshot;
    public Text QuestionMark;

    public LocalizeText NameLabel;
    public LocalizeText DescriptionLabel;
    public Button ReadButton;

    private void Awake()
    {
        if (BELTENIX.Gameplay.Instance.MergedInventory[ComicUnlockItemID] == 0)
        {
            this.Screenshot.gameObject.SetActive(false);
            this.QuestionMark.gameObject.SetActive(true);

            this.NameLabel.Key = "UI.Unknown";
            this.DescriptionLabel.Key = "Comic_Description_Missing";
            // Only the locked case changes anything; otherwise the panel keeps its authored
            // screenshot, labels and enabled read button.
            this.ReadButton.interactable = false;
        }
    }
}
