using System;
using System.Collections.Generic;
using System.Linq;

namespace BELTENIX
{
	/// <summary>
	/// What a pause stops. Comic and AllExceptAnimations stop the whole game beneath an
	/// overlay; All also stops animations.
	/// </summary>
	[Flags]
	public enum PauseFlags
	{
		None = 0,
		World = 1 << 0,
		Entities = 1 << 1,
		Input = 1 << 2,
		Quest = 1 << 3,
		Animations = 1 << 4,
		AllExceptAnimations = World | Entities | Input | Quest,
		Comic = AllExceptAnimations,
		All = AllExceptAnimations | Animations,
	}

	public interface IPausable
	{
		PauseFlags PauseFlags { get; }
		void OnPause();
		void OnResume();
	}

	/// <summary>
	/// Each Pause pushes a frame of flags and each Resume pops one. A pausable is paused while any
	/// frame shares a flag with it, and is told only when a Pause or Resume changes that.
	/// </summary>
	public class PauseStack
	{
		private static PauseStack instance;

		private readonly List<PauseFlags> frames = new List<PauseFlags>();
		private readonly List<IPausable> pausables = new List<IPausable>();
		private readonly HashSet<IPausable> paused = new HashSet<IPausable>();

		public static PauseStack Instance
		{
			get
			{
				if (instance == null)
					instance = new PauseStack();
				return instance;
			}
		}

		public PauseFlags ActiveFlags
		{
			get { return frames.Aggregate(PauseFlags.None, (all, f) => all | f); }
		}

		public bool IsPaused(PauseFlags flags)
		{
			return (ActiveFlags & flags) != 0;
		}

		public void AddPausable(IPausable pausable)
		{
			// A newcomer is told of pauses from the next Pause or Resume on, not at once: many
			// register in Awake, before their OnPause has what it saves.
			if (!pausables.Contains(pausable))
				pausables.Add(pausable);
		}

		public void RemovePausable(IPausable pausable)
		{
			pausables.Remove(pausable);
			paused.Remove(pausable);
		}

		public void Pause(PauseFlags flags)
		{
			frames.Add(flags);
			Refresh();
		}

		/// <summary>
		/// Pops the last pause; with nothing paused it does nothing.
		/// </summary>
		public void Resume()
		{
			if (frames.Count == 0)
				return;
			frames.RemoveAt(frames.Count - 1);
			Refresh();
		}

		public void Clear()
		{
			frames.Clear();
			Refresh();
		}

		private void Refresh()
		{
			PauseFlags active = ActiveFlags;
			foreach (var pausable in pausables.ToArray())
			{
				if (pausable is UnityEngine.Object unityObject && unityObject == null)
				{
					RemovePausable(pausable);
					continue;
				}
				bool shouldPause = (pausable.PauseFlags & active) != 0;
				if (shouldPause && paused.Add(pausable))
					pausable.OnPause();
				else if (!shouldPause && paused.Remove(pausable))
					pausable.OnResume();
			}
		}
	}
}
