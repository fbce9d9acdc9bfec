/*
 * Keeps a driving section endless with two copies of one piece. Awake makes a hidden clone of the
 * piece, and the car entering either copy lifts the car and the original by a fixed height. On
 * each exit, the next Update asks the subclass's ShouldLoop whether to loop, which swaps the two
 * pieces and moves the car back one section width, or to stop, which returns the car's piece to
 * the section origin and hides the other copy. Listeners get the new piece, or null on stop,
 * through LoopingSectionPieceChanged.
 */
using UnityEngine;

namespace BELTENIX.Driving
{
	public abstract class LoopingSection : MonoBehaviour
	{
		public static Transform ActiveLoopingSection;

		public event System.Action<LoopingSectionPiece> LoopingSectionPieceChanged;

		public LoopingSectionPiece SectionPiece;
		readonly Vector3 TeleportOffset = new Vector3(0, 50f, 0f);

		LoopingSectionPiece sectionPieceClone;
		bool isExitingSection = false;
		LoopingSectionPiece exitingSectionPiece;

		/// <summary>
		/// Horizontal distance from the enter detector to the exit detector of the original piece;
		/// both the clone's placement and each loop's car shift use it.
		/// </summary>
		float Width { get { return SectionPiece.ExitDetector.transform.position.x - SectionPiece.EnterDetector.transform.position.x; } }

		protected abstract bool ShouldLoop();

		protected virtual void Awake()
		{
			SectionPiece.EnteringSection += OnEnteringSection;
			SectionPiece.ExitingSection += OnExitingSection;
			sectionPieceClone = Instantiate<LoopingSectionPiece>(SectionPiece);
			sectionPieceClone.transform.SetParent(transform);
			// The clone waits one width to the left of the section origin, already raised by the
			// same offset that StartLooping later adds to the car and the original.
			sectionPieceClone.transform.position = transform.position + TeleportOffset -
				new Vector3(Width, 0, 0);

			sectionPieceClone.EnteringSection += OnEnteringSection;
			sectionPieceClone.ExitingSection += OnExitingSection;
			sectionPieceClone.gameObject.SetActive(false);
			isExitingSection = false;
		}

		void Update()
		{
			if (isExitingSection)
			{
				if (ShouldLoop()) {
					Loop (exitingSectionPiece);
				} else {
					StopLooping (exitingSectionPiece);
				}
				isExitingSection = false;
			}
		}

		void OnDestroy()
		{
			SectionPiece.EnteringSection -= OnEnteringSection;
			SectionPiece.ExitingSection -= OnExitingSection;
			sectionPieceClone.EnteringSection -= OnEnteringSection;
			sectionPieceClone.ExitingSection -= OnExitingSection;
		}

		void OnEnteringSection(LoopingSectionPiece sectionPiece)
		{
			StartLooping(sectionPiece);
		}

		void OnExitingSection(LoopingSectionPiece sectionPiece)
		{
			// Only records the exit; Update acts on it next frame, so a second exit in the same
			// frame replaces the stored piece and a single loop or stop runs.
			isExitingSection = true;
			exitingSectionPiece = sectionPiece;
		}

		protected virtual void StartLooping(LoopingSectionPiece sectionPiece)
		{
			ActiveLoopingSection = sectionPiece.transform;
			DrivingTarget.Instance.transform.position += TeleportOffset;
			SectionPiece.transform.position += TeleportOffset;
			// With both enter detectors off, the car re-crossing an entrance cannot lift
			// everything by the offset a second time.
			SectionPiece.EnterDetector.gameObject.SetActive(false);
			sectionPieceClone.EnterDetector.gameObject.SetActive(false);

			OnLoopingSectionPieceChanged(sectionPiece);
		}

		protected virtual void Loop(LoopingSectionPiece sectionPiece)
		{
			// The other copy is whichever of the original and the clone was not just exited.
			LoopingSectionPiece other = sectionPiece != SectionPiece ? SectionPiece : sectionPieceClone;

			// Only the copy that was not just exited keeps a live exit detector, so the next exit
			// event comes from it.
			sectionPiece.ExitDetector.gameObject.SetActive(false);
			other.ExitDetector.gameObject.SetActive(true);

			ActiveLoopingSection = transform;
			sectionPieceClone.gameObject.SetActive(true);

			// If the other copy sat one width behind, the exited piece and the car both move back
			// by Width, so the car keeps its place relative to that piece's contents.
			Vector3 temp = sectionPiece.transform.position;
			sectionPiece.transform.position = other.transform.position;
			other.transform.position = temp;

			DrivingTarget.Instance.transform.position += new Vector3(-Width, 0f, 0f);

			// The copy now away from the car gets its random props rerolled and its collected
			// pickups cleared before it is seen again.
			other.TriggerRandomLoopingActivators();
			other.RemovePickups();

			OnLoopingSectionPieceChanged(sectionPiece);
		}

		void StopLooping(LoopingSectionPiece sectionPiece)
		{
			ActiveLoopingSection = null;
			LoopingSectionPiece other = sectionPiece != SectionPiece ? SectionPiece : sectionPieceClone;

			// Moves the car by the negative of the piece's local offset while the piece snaps to
			// local zero, so the two stay aligned as long as the section is neither scaled nor
			// rotated.
			DrivingTarget.Instance.transform.position += Vector3.zero - sectionPiece.transform.localPosition;
			sectionPiece.transform.localPosition = Vector3.zero;
			other.gameObject.SetActive(false);

			OnLoopingSectionPieceChanged(null);
		}

		void OnLoopingSectionPieceChanged(LoopingSectionPiece piece)
		{
			if (LoopingSectionPieceChanged != null)
			{
				LoopingSectionPieceChanged(piece);
			}
		}
	}
}
