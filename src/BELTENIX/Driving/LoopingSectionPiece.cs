/*
 * Turns two child trigger detectors into section-level events that pass this piece: leaving the
 * enter detector raises EnteringSection, and touching the exit detector raises ExitingSection. Any
 * collider resting inside the piece's own trigger is moved under a "Pickups" child made in Awake,
 * which lets RemovePickups clear them all. TriggerRandomLoopingActivators rerolls the
 * RandomActivators found in Awake and turns their mesh renderers back on.
 */
using UnityEngine;
using BELTENIX.Items.Pickups;
using BELTENIX.Interactables;

namespace BELTENIX.Driving
{
	[RequireComponent (typeof(BoxCollider2D))]
	public class LoopingSectionPiece : MonoBehaviour
	{
		public event System.Action<LoopingSectionPiece> EnteringSection;
		public event System.Action<LoopingSectionPiece> ExitingSection;

		public Collider2DEventForwarder EnterDetector;
		public Collider2DEventForwarder ExitDetector;

		Transform pickupParent;

		RandomActivator[] randomActivators;

		void Awake()
		{
			// Entry is signalled on TriggerExited, so the section starts only once a collider has
			// fully passed the enter detector.
			EnterDetector.TriggerExited += OnEnteringSection;
			ExitDetector.TriggerEntered += OnExitingSection;
			// Collected once, and without inactive objects, so activators already hidden at this
			// point are never rerolled.
			randomActivators = GetComponentsInChildren<RandomActivator>();

			pickupParent = new GameObject("Pickups").transform;
			pickupParent.parent = this.transform;
		}

		void Reset()
		{
			// Runs when the component is added or reset in the editor, setting the layer and
			// making the required box collider a trigger.
			gameObject.layer = LayerMask.NameToLayer("PickupCollider");
			BoxCollider2D col = GetComponent<BoxCollider2D>();

			if (col != null)
			{
				col.isTrigger = true;
			}
		}

		void OnDestroy()
		{
			EnterDetector.TriggerExited -= OnEnteringSection;
			ExitDetector.TriggerEntered -= OnExitingSection;
		}

		public void TriggerRandomLoopingActivators()
		{
			foreach (var activator in randomActivators)
			{
				activator.RandomlyActivate();

				foreach (var meshRenderer in activator.GetComponentsInChildren<MeshRenderer>())
				{
					meshRenderer.enabled = true;
				}
			}
		}

		public void RemovePickups()
		{
			// Destroy waits until the end of the frame, so removing children while iterating them
			// does not disturb the loop.
			foreach (Transform pickup in pickupParent)
			{
				Destroy(pickup.gameObject);
			}
		}

		void OnEnteringSection(Collider2D collider)
		{
			if (EnteringSection != null)
			{
				EnteringSection(this);
			}
		}

		void OnExitingSection(Collider2D collider)
		{
			if (ExitingSection != null)
			{
				ExitingSection(this);
			}
		}

	    void OnTriggerStay2D(Collider2D other)
		{
			// Runs on every physics step for each collider inside, so anything resting in the
			// piece ends up parented to it and moves with it on a loop.
			other.transform.parent = pickupParent;
		}
	}
}
