/*
 * Runs the non-null Battles one after another while the section loops. StartLooping begins the
 * first one, and each Defeated state unsubscribes that battle and begins the next. Once the last
 * is defeated, or none exist, ShouldLoop returns false.
 */
using UnityEngine;
using System.Linq;
using BELTENIX.Battles;

namespace BELTENIX.Driving
{
	public class LoopingBattleSection : LoopingSection
	{
		public Battle[] Battles;

		private System.Collections.Generic.List<Battle> validBattles;

		private Battle currentBattle { get { return validBattles[currentBattleIndex]; } }
		private int currentBattleIndex;
		private bool done;

		protected override void Awake()
		{
			base.Awake();

			// Null entries are dropped here, so the index walks only real battles.
			validBattles = Battles.Where(b => b != null).ToList();
		}

		protected override bool ShouldLoop()
		{
			return !done;
		}

		protected override void StartLooping(LoopingSectionPiece sectionPiece)
		{
			base.StartLooping(sectionPiece);
			if(validBattles.Count > 0)
			{
				done = false;
				currentBattleIndex = 0;
				currentBattle.OnStateChanged += OnBattleStateChanged;
				currentBattle.TryBeginBattle();
			}
			else
			{
				done = true;
			}
		}

		private void OnBattleStateChanged(DefeatableState oldState, DefeatableState newState)
		{
			if(newState == DefeatableState.Defeated)
			{
				// The handler is removed before the index advances, because currentBattle reads
				// the index.
				currentBattle.OnStateChanged -= OnBattleStateChanged;
				currentBattleIndex++;
				if(currentBattleIndex < validBattles.Count)
				{
					currentBattle.OnStateChanged += OnBattleStateChanged;
					currentBattle.TryBeginBattle();
				}
				else
				{
					done = true;
				}
			}
		}
	}
}
