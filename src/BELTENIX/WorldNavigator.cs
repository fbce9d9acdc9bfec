/*
 * Moves the hero between rooms that are loaded as Unity scenes. EnterDoor pauses the game, fades
 * to a colour and walks the hero out, then hands off to the exit process. The exit process loads
 * the target room, places the hero at the entrance door and fades back in. A loading screen is
 * shown only when the zone changes; within a zone the next scene is preloaded in the background.
 * CurrentRoom, loadInProgress, loadingRoom and fade are shared across these coroutines, and events
 * fire at each stage. Sound banks and music are swapped according to how the old and new zones
 * differ.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using BELTENIX;
using BELTENIX.UI;
using BELTENIX.Items;

namespace BELTENIX
{
	public class WorldNavigator : MonoBehaviour
	{
		/// <summary>
		/// Duration in seconds of the fades around the loading screen and the menu.
		/// </summary>
		private const float LOAD_FADE_TIME = 0.3f;

		public event System.Action<DoorNode> DoorEntryStarted;
		public event System.Action<DoorNode> DoorEntryFinished;
		public event System.Action<RoomNode, RoomNode> RoomLoadStarted;
		public event System.Action<RoomNode, RoomNode> RoomLoadFinished;
		public event System.Action<DoorNode> DoorExitStarted;
		public event System.Action DoorExitFinished;

		[System.NonSerialized]
		public RoomNode CurrentRoom;

		[System.NonSerialized]
		public Inventory ZoneInventory = new Inventory();

		[System.NonSerialized]
		public Inventory RoomInventory = new Inventory();

		/// <summary>
		/// Reports 1 once the room being loaded has become CurrentRoom. A scene loaded without a
		/// preload is not stored, so progress stays 0 until FinishLoad runs.
		/// </summary>
		public float LoadingProgress {
			get {
				if (loadingRoom == CurrentRoom) return 1f;
				return loadInProgress != null ? loadInProgress.progress : 0f;
			}
		}
		
		/// <summary>
		/// Set by ShowLoadingScreen without being awaited. HideLoadingScreen waits for it and
		/// clears it, so the fade-in of the loading screen finishes before the fade-out starts.
		/// </summary>
		YieldInstruction fade;

		AsyncOperation loadInProgress;
		RoomNode loadingRoom;

		public void EnterDoor(Hero hero, Door door)
		{
			if (door.Node == null || door.Node.Target == null) {
				Debug.LogError("Target door node or room is invalid.");
				return;
			}
			StartCoroutine(EnterDoorProcess(hero, door));
		}

		public YieldInstruction UnloadRoomAndAudio()
		{
			// Passing null as the next room unloads every bank of the current zone and starts no
			// music.
			SoundBankTransition(CurrentRoom, null);
			return UnloadRoom();
		}

		YieldInstruction UnloadRoom()
		{
			return StartCoroutine(UnloadRoomProcess());
		}

		IEnumerator UnloadRoomProcess()
		{
			// The extra frame after the "Empty" scene loads comes before CurrentRoom is cleared.
			yield return SceneManager.LoadSceneAsync("Empty");
			yield return null;
			CurrentRoom = null;
		}

		public YieldInstruction ExitDoor(Hero hero, DoorNode door)
		{
			// Shows the loading screen only when the door leads out of the current room, and
			// always fades in.
			return ExitDoor(hero, door, door.Room != CurrentRoom, true);
		}

		public YieldInstruction ExitDoor(Hero hero, DoorNode door, bool showLoadingScreen, bool doFadeIn = false)
		{
			return StartCoroutine(ExitDoorProcess(hero, door, showLoadingScreen, doFadeIn));
		}

		IEnumerator EnterDoorProcess(Hero hero, Door door)
		{
			// The pause set here is resumed only by ExitDoorProcess with fromDoor true.
			Gameplay.Instance.Hud.PauseButton.enabled = false;
			PauseStack.Instance.Pause(PauseFlags.Quest);

			if (DoorEntryStarted != null) DoorEntryStarted(door.Node.Target);
			// A zone change gets a loading screen. A move within a zone starts loading the target
			// scene now, while the hero walks out and the screen fades.
			bool showLoadingScreen = door.Node.Target.Room.Zone != door.Node.Room.Zone;
			if (!showLoadingScreen) {
				Preload(door.Node.Target.Room);
			}

			hero.TransitionState = Hero.TransitionType.Exiting;
			hero.MoveTo(door.OutsideLocation);

			yield return BeltenixGame.Instance.Transitions.FadeToColor().WaitForCompletion();
			if (DoorEntryFinished != null) DoorEntryFinished(door.Node.Target);

			yield return StartCoroutine(ExitDoorProcess(hero, door.Node.Target, showLoadingScreen, true, true));
		}

		IEnumerator ExitDoorProcess(Hero hero, DoorNode doorNode,
			bool showLoadingScreen = true, bool doFadeIn = true, bool fromDoor = false)
		{
			// Captured before ShowLoadingScreen unloads the room and Load replaces CurrentRoom.
			RoomNode oldRoom = CurrentRoom;
			if (RoomLoadStarted != null) RoomLoadStarted(oldRoom, doorNode.Room);
			if (showLoadingScreen) {
				loadingRoom = doorNode.Room;
				yield return StartCoroutine(ShowLoadingScreen());
			}
			SoundBankTransition(oldRoom, doorNode.Room);
			// Load returns null when the room is already current, which makes this wait a single
			// frame.
			yield return Load(doorNode.Room);
			if (showLoadingScreen) yield return StartCoroutine(HideLoadingScreen());
			if (RoomLoadFinished != null) RoomLoadFinished(oldRoom, doorNode.Room);
			EnterHero(hero, doorNode);

			if (DoorExitStarted != null) DoorExitStarted(doorNode);
			Gameplay.Instance.Hud.EnemyHealthBar.Hide();

			if (doFadeIn) {
				yield return BeltenixGame.Instance.Transitions.FadeFromColor().WaitForCompletion();
			}

			// Calls made through the public ExitDoor pass fromDoor false and never resume a pause.
			if (fromDoor) {
				PauseStack.Instance.Resume();
			}
			Gameplay.Instance.Hud.PauseButton.enabled = true;
		}

		public YieldInstruction Quit(string sceneName)
		{
			return StartCoroutine(QuitProcess(sceneName));
		}

		IEnumerator QuitProcess(string sceneName)
		{
			// Captured before ShowLoadingScreen clears CurrentRoom, so the zone's banks are unloaded.
			RoomNode oldRoom = CurrentRoom;
			yield return StartCoroutine(ShowLoadingScreen());
			SoundBankTransition(oldRoom, null);
			UIOverlayHandle menuHandle = BeltenixGame.Instance.UIStack.Load(sceneName);
			yield return menuHandle.Yield;
			yield return StartCoroutine(HideLoadingScreen());
			BeltenixGame.Instance.UIStack.Push(menuHandle);
			// The fade is not awaited, because Gameplay is destroyed straight away.
			BeltenixGame.Instance.Transitions.FadeFromColor(LOAD_FADE_TIME);
			Destroy(Gameplay.Instance.gameObject);
			// Unload save.
			Saves.SaveSystem.Instance.CurrentSaveProfileIndex = -1;
		}

		/// <summary>
		/// Pushes the loading overlay and waits for it to load. It then starts the fade from colour
		/// and unloads the current room into the "Empty" scene before freeing memory.
		/// </summary>
		IEnumerator ShowLoadingScreen()
		{
			UIOverlayHandle screenHandle = BeltenixGame.Instance.UIStack.Load("LoadingScreen");
			BeltenixGame.Instance.UIStack.Push(screenHandle);
			yield return screenHandle.Yield;
			fade = BeltenixGame.Instance.Transitions.FadeFromColor(LOAD_FADE_TIME).WaitForCompletion();
			yield return UnloadRoom();
			System.GC.Collect();
			yield return Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Ends covered by a colour with the overlay popped; the caller does the fade-in. The two
		/// idle frames let the popped overlay go before memory is freed.
		/// </summary>
		IEnumerator HideLoadingScreen()
		{
			if (fade != null) {
				yield return fade;
				fade = null;
			}

			yield return BeltenixGame.Instance.Transitions.FadeToColor(LOAD_FADE_TIME).WaitForCompletion();
			BeltenixGame.Instance.UIStack.Pop();
			yield return null;
			yield return null;
			System.GC.Collect();
			yield return Resources.UnloadUnusedAssets();
		}


		/// <summary>
		/// A null doorNode matches the first Door found in the scene. Otherwise the Door whose Node
		/// equals it is returned, or null with an error logged.
		/// </summary>
		Door FindDoor(DoorNode doorNode)
		{
			var doors = FindObjectsOfType<Door>();
			foreach (var d in doors) {
				if (doorNode == null || doorNode == d.Node) {
					doorNode = d.Node;
					return d;
				}
			}
			Debug.LogError("Door not found.", this);
			return null;
		}

		void EnterHero(Hero hero, DoorNode entranceDoor)
		{
			Door door = FindDoor(entranceDoor);
			Gameplay.Instance.GameMode = entranceDoor.Room.GameMode;
			hero.TransitionState = Hero.TransitionType.Entering;
			if (entranceDoor != null) {
				entranceDoor.Room.DiscoveredBy(hero.HeroProfile);
				Saves.SaveSystem.Instance.Save();
			}
			
			// The hero starts outside the door and walks in, and DoorExitFinished fires on
			// arrival. The camera is offset by the midpoint of its deadzone: a bottom-left of
			// (-2,-1) and top-right of (2,3) give (0,1), so the camera sits at InsideLocation
			// minus (0,1).
			if (door != null) {
				var cam = Camera.main.GetComponent<CameraController>();
				hero.transform.position = door.OutsideLocation;
				hero.MoveTo(door.InsideLocation, OnDoorExitFinished);
				Camera.main.transform.position = door.InsideLocation - Vector2.Lerp(cam.DeadzoneBottomLeft, cam.DeadzoneTopRight, 0.5f);
			} else {
				hero.transform.position = Vector2.zero;
				hero.TransitionState = Hero.TransitionType.None;
			}
			Audio.PostEvent(entranceDoor.Room.name);
		}
		
		void OnDoorExitFinished()
		{
			if (DoorExitFinished != null) DoorExitFinished();
		}

		/// <summary>
		/// Only one preload runs at a time. With activation off, Unity holds the scene unactivated
		/// until LoadProcess allows it.
		/// </summary>
		public void Preload(RoomNode nextRoom)
		{
			if (loadInProgress != null) return;
			var async = SceneManager.LoadSceneAsync(nextRoom.name);
			async.allowSceneActivation = false;
			loadInProgress = async;
			loadingRoom = nextRoom;
		}

		YieldInstruction Load(RoomNode nextRoom)
		{
			// Returning null skips loading when the room is already current or none is given.
			if (CurrentRoom == nextRoom || nextRoom == null)
				return null;
			return StartCoroutine(LoadProcess(nextRoom));
		}

		IEnumerator LoadProcess(RoomNode nextRoom)
		{
			StartLoad(nextRoom);
			if (loadInProgress != null) {
				loadInProgress.allowSceneActivation = true;
				yield return loadInProgress;
			} else {
				yield return SceneManager.LoadSceneAsync(nextRoom.name);
			}
			FinishLoad(nextRoom);
		}

		void StartLoad(RoomNode nextRoom)
		{
			// The first load or a zone change clears ZoneInventory. RoomInventory is cleared on
			// every load.
			if (CurrentRoom == null || CurrentRoom.Zone != nextRoom.Zone) {
				ZoneInventory.Clear();
				Audio.PostEvent("To_Next_Zone");
			} else {
				Audio.PostEvent("To_Next_Subzone_" + CurrentRoom.Zone.AudioKey);
			}

			RoomInventory.Clear();
		}

		void FinishLoad(RoomNode currentRoom)
		{
			// Clearing the pending operation lets Preload start a new one.
			loadInProgress = null;
			CurrentRoom = currentRoom;
			Gameplay.Instance.Hero.ResetFloorSurface();
		}

		void SoundBankTransition(RoomNode current, RoomNode next)
		{
			Zone currentZone = current != null ? current.Zone : null;
			Zone nextZone = next != null ? next.Zone : null;

			// Banks used only by the current zone are unloaded, and banks used only by the next
			// zone are loaded; shared banks stay loaded. For current {A,B} and next {B,C}, A is
			// unloaded and C is loaded.
			IEnumerable<string> nextSoundBanks = nextZone ? next.Zone.SoundBanks : Enumerable.Empty<string>();
			IEnumerable<string> currentSoundBanks = currentZone ? current.Zone.SoundBanks : Enumerable.Empty<string>();
			foreach (var soundBank in currentSoundBanks.Except(nextSoundBanks)) {
				AkBankManager.UnloadBank(soundBank);
			}
			foreach (var soundBank in nextSoundBanks.Except(currentSoundBanks)) {
				AkBankManager.LoadBank(soundBank);
			}
			if (nextZone != null) {
				// Music and ambiance restart only when the audio key changes, so zones that share
				// a key keep playing.
				if ((currentZone == null || nextZone.AudioKey != currentZone.AudioKey)) {
					Audio.PlayMusic("Music_" + nextZone.AudioKey);
					Audio.PlayAmbiance("Amb_" + nextZone.AudioKey);
				}
			}
		}
	}
}
