/*
 * Creates a button for every SaveProfileContainer asset found in Resources, stacked vertically in
 * Panel with the same spacing as the room list. Clicking one replaces the current save profile
 * slot with that asset's data and saves at once, and the overlay stays open.
 */
using BELTENIX.Saves;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
    public class SaveSelect : UIOverlay
    {		
        private const float PANEL_HEIGHT = 640;
        private const float OFFSET_Y = 60;
        private const float SIZE_Y = 50;

        public GameObject Panel;
        
        private float nextHeight;

        protected override void Awake()
        {
            base.Awake();

            // With 3 assets the offset is 3 * 60 + 640 = 820, so the buttons are centred at 90, 30
            // and -30.
            var assets = Resources.LoadAll<SaveProfileContainer>("Prefabs/Items/SaveProfiles");
            float panel_offset = assets.Length * OFFSET_Y + PANEL_HEIGHT;
            Panel.GetComponent<RectTransform>().offsetMin = new Vector2(0, panel_offset);
            nextHeight = (panel_offset - PANEL_HEIGHT) / 2;

            foreach (var asset in assets)
            {
                CreateButton(asset);
            }
        }

        private void CreateButton(SaveProfileContainer save)
        {
            var button = Instantiate(Resources.Load<Button>("Prefabs/UI/LevelSelectButton"), Vector3.zero, Quaternion.identity);
            button.transform.SetParent(Panel.transform, true);
            button.transform.localScale = Vector3.one;

            button.onClick.AddListener(() =>
            {
                // The slot at CurrentSaveProfileIndex is overwritten, then Save persists it.
                SaveSystem.Instance.Assign(SaveSystem.Instance.CurrentSaveProfileIndex, save.Data);
                SaveSystem.Instance.Save();
            });

            var rect = button.GetComponent<RectTransform>();
            // Each button spans 50 units around nextHeight, and the next one sits 60 units lower.
            rect.offsetMax = new Vector2(0, nextHeight + 25);
            rect.offsetMin = new Vector2(0, nextHeight - 25);
            button.GetComponentInChildren<Text>().text = save.name;

            nextHeight -= OFFSET_Y;
        }
    }
}
