/*
 * Runs a boss fight made of one QuantumBattle plus pairs of start and loop battles. StartLooping
 * begins every start battle and the quantum battle together, and a defeated start battle hands off
 * to its pair's loop battle. Defeating the quantum battle ends whichever half of each pair is
 * active, then kills enemies one at a time. ShouldLoop turns false only after the last kill.
 */
using UnityEngine;
using System.Collections;
using BELTENIX.Battles;

namespace BELTENIX.Driving
{
	public class LoopingQuantumBossBattleSection : LoopingSection
	{
		[System.Serializable]
		public class QuantumBattlePair
		{
			public int Index { get; set; }
			public Battle BattleStart;
			public Battle BattleLoop;
		}


		public Battle QuantumBattle;

		public QuantumBattlePair[] BattlePairs;

		public float EnemyKillDelay = 0.666f;

		private bool done;

		protected override void Awake()
		{
			base.Awake();

			foreach(var pair in BattlePairs)
			{
				pair.BattleStart.OnStateChanged += OnBattlePairStateChanged;
			}
			QuantumBattle.OnStateChanged += OnQuantumBattleStateChanged;
		}

		protected override bool ShouldLoop()
		{
			return !done;
		}

		protected override void StartLooping(LoopingSectionPiece sectionPiece)
		{
			base.StartLooping(sectionPiece);
			foreach(var pair in BattlePairs)
			{
				pair.BattleStart.TryBeginBattle();
			}
			QuantumBattle.TryBeginBattle();

			done = false;
		}

		private void OnBattlePairStateChanged(DefeatableState oldState, DefeatableState newState)
		{
			if(newState == DefeatableState.Defeated)
			{
				//we won one of the start battles, activate the loop battle.
				foreach(var pair in BattlePairs)
				{
					// Each Defeated event scans every pair, so any start battle that has fallen
					// begins its loop battle and stops being watched.
					if(pair.BattleStart.State == DefeatableState.Defeated)
					{
						pair.BattleStart.OnStateChanged -= OnBattlePairStateChanged;
						pair.BattleLoop.TryBeginBattle();
					}
				}
			}
		}

		private void OnQuantumBattleStateChanged(DefeatableState oldState, DefeatableState newState)
		{
			if(newState == DefeatableState.Defeated)
			{
				//we won the quantum battle, turn off the active battle, and kill the enemies until cars are gone.
				foreach(var pair in BattlePairs)
				{
					pair.BattleStart.OnStateChanged -= OnBattlePairStateChanged;
					// Only one half of a pair is ended: a start battle that is still active means
					// its loop battle never began.
					if(pair.BattleStart.State == DefeatableState.Activated)
					{
						pair.BattleStart.EndBattle(true);
					}
					else if(pair.BattleLoop.State == DefeatableState.Activated)
					{
						pair.BattleLoop.EndBattle(true);
					}
				}

				StartCoroutine(DestroyAllTrucks());
			}
		}

		private IEnumerator DestroyAllTrucks()
		{
			// This is a snapshot taken when the quantum battle falls, so enemies spawned during
			// the kills are not included.
			var enemies = FindObjectsOfType<Enemy>();
			foreach(var enemy in enemies)
			{
				// One that died and was destroyed during a wait is passed over.
				if(enemy == null) { continue; }
				enemy.Kill(Gameplay.Instance.Hero.gameObject, DamageType.None, ImpactSound.None);
				// With three enemies and the default delay of 0.666 s, done is set about 2 s after
				// the first kill.
				yield return new WaitForSeconds(EnemyKillDelay);
			}

			done = true;
		}
	}
}
