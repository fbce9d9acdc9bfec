using System;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Saves;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX
{
	/// <summary>
	/// Root of the Game scene; it lives across room loads until quitting to the main menu destroys
	/// it. Hero and Hud are its children and start inactive: each reads the other in its Awake, so
	/// both are set here before either wakes.
	/// </summary>
	[RequireComponent(typeof(WorldNavigator))]
	public class Gameplay : MonoBehaviour
	{
		public Hero Hero;
		public UI.Hud.Hud Hud;
		public CameraController CameraController;

		private GameMode gameMode;
		private Entity enemyTarget;
		private bool overlayWasShown;

		public static Gameplay Instance { get; private set; }

		public event Action<GameMode> GameModeChanged;

		public WorldNavigator Navigator { get; private set; }
		public QuestController Quests { get; private set; }

		/// <summary>
		/// Hero profile, zone, room and quest-keep inventories seen as one.
		/// </summary>
		public InventoryMerger MergedInventory { get; private set; }

		/// <summary>
		/// The objective amounts of the active quest: the same object as the quest runtime's
		/// ObjectiveInventory.
		/// </summary>
		public Inventory QuestTargetInventory
		{
			get { return Quests.ObjectiveInventory; }
		}

		/// <summary>
		/// Set while an ad plays, so coming back to the app does not open the pause menu.
		/// </summary>
		public bool BlockPauseOnResume { get; set; }

		/// <summary>
		/// What enemies go for: the hero, unless something else (the hero car) is set.
		/// </summary>
		public Entity EnemyTarget
		{
			get { return enemyTarget != null ? enemyTarget : Hero; }
			set { enemyTarget = value; }
		}

		public GameMode GameMode
		{
			get { return gameMode; }
			set
			{
				if (gameMode == value)
					return;
				gameMode = value;
				if (GameModeChanged != null)
					GameModeChanged(gameMode);
			}
		}

		public Inventory GetInventory(InventoryType inventoryType)
		{
			switch (inventoryType)
			{
				case InventoryType.Zone:
					return Navigator.ZoneInventory;
				case InventoryType.Room:
					return Navigator.RoomInventory;
				case InventoryType.QuestKeep:
					// Outside a quest, the permanent inventory.
					return QuestController.ActiveQuest != null ? Quests.KeepInventory : Hero.HeroProfile.Inventory;
				default:
					return Hero.HeroProfile.Inventory;
			}
		}

		void Awake()
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);

			Navigator = GetComponent<WorldNavigator>();
			Quests = new QuestController();
			MergedInventory = new InventoryMerger(true);
			MergedInventory.AddInventory(SaveSystem.Instance.CurrentSaveProfile.HeroProfile.Inventory);
			MergedInventory.AddInventory(Navigator.ZoneInventory);
			MergedInventory.AddInventory(Navigator.RoomInventory);
			MergedInventory.AddInventory(Quests.KeepInventory);

			Hero.gameObject.SetActive(true);
			Hud.gameObject.SetActive(true);
		}

		void Start()
		{
			// A room or screen opened directly in the editor brings the hero through its own door.
			if (!Bootstrapper.BootstrapGameplay())
				Navigator.ExitDoor(Hero, DoorGraph.Instance.StartNode);

			Hud.PauseButton.GetComponent<Button>().onClick.AddListener(OpenPauseMenu);
		}

		void Update()
		{
			// Back pressed while an overlay was up belongs to that overlay.
			if (Input.GetKeyDown(KeyCode.Escape) && !overlayWasShown)
				OpenPauseMenu();
		}

		void LateUpdate()
		{
			overlayWasShown = BeltenixGame.Instance.UIStack.Peek() != null;
		}

		void OnApplicationPause(bool paused)
		{
			if (!paused && !BlockPauseOnResume)
				OpenPauseMenu();
		}

		public void OpenPauseMenu()
		{
			// Door transitions and respawns disable the pause button to keep the menu out of them.
			if (!Hud.PauseButton.enabled || BeltenixGame.Instance.UIStack.Peek() != null)
				return;

			PauseStack.Instance.Pause(PauseFlags.AllExceptAnimations);
			BeltenixGame.Instance.UIStack.Push("PauseMenu", o => PauseStack.Instance.Resume(), true);
		}
	}
}
