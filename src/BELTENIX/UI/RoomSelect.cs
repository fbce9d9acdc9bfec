/*
 * Creates one button per DoorGraph room on Awake and stacks them vertically in Panel, which is
 * sized to fit the count. Clicking a button closes the overlay and sends the hero out through the
 * room's first door.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
	public class RoomSelect : UIOverlay
	{		
		private const float PANEL_HEIGHT = 640;
		private const float OFFSET_Y = 60;
		private const float SIZE_Y = 50;

		public GameObject Panel;
		
		private float nextHeight;

		protected override void Awake()
		{
			base.Awake();
			// With 5 rooms, 5 * 60 + 640 = 940, and the first button is centred at 150, then 90,
			// 30, -30 and -90.
			float panel_offset = DoorGraph.Instance.Rooms.Length * OFFSET_Y + PANEL_HEIGHT;
			Panel.GetComponent<RectTransform>().offsetMin = new Vector2(0, panel_offset);
			this.nextHeight = (panel_offset - PANEL_HEIGHT) / 2;
			foreach (var room_node in DoorGraph.Instance.Rooms)
			{
				CreateButton(room_node);
			}
		}

		private void CreateButton(RoomNode roomNode)
		{

			var button = Instantiate(Resources.Load<Button>("Prefabs/UI/LevelSelectButton"), Vector3.zero, Quaternion.identity);
			button.transform.SetParent(Panel.transform, true);
			button.transform.localScale = Vector3.one;
			button.onClick.AddListener(() =>
			{
				// A room without doors only logs an error, and the overlay stays open.
				if (roomNode.Doors.Count > 0)
				{
					this.Close();
					Gameplay.Instance.Navigator.ExitDoor(Gameplay.Instance.Hero, roomNode.Doors[0]);
				}
				else
				{
					Debug.LogError("No doors found in selected room");
				}
			});

			var rect = button.GetComponent<RectTransform>();
			// Each button spans 50 units (±25) around nextHeight, and the 60-unit step leaves a
			// 10-unit gap.
			rect.offsetMax = new Vector2(0, this.nextHeight + 25);
			rect.offsetMin = new Vector2(0, this.nextHeight - 25);
			// The overlay is inactive until pushed, so the label is looked up among inactive children.
			button.GetComponentInChildren<Text>(true).text = roomNode.name;

            this.nextHeight -= OFFSET_Y;
        }
	}
}
