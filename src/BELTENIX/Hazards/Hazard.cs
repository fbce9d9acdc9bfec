/*
 * Base for 2D trigger hazards that track each entering collider exposing T, keyed by collider
 * instance ID. Entering adds an Entry and calls HazardStart. Each frame, Update adds elapsed time
 * and travelled distance to the Entry and calls HazardTick. Leaving the trigger, the tracked
 * object being destroyed, or the hazard being destroyed removes the Entry and calls HazardEnd.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BELTENIX.Hazards {
	[RequireComponent(typeof(Collider2D))]
	public abstract class Hazard<T> : MonoBehaviour where T : IAttackable {

		protected abstract void HazardTick(Entry entry);
		protected abstract void HazardStart(Entry entry);
		protected abstract void HazardEnd(Entry entry);

		/// <summary>
		/// Per-object state. Tick only ever adds to Timer and Distance, so subclasses subtract what
		/// they consume.
		/// </summary>
		protected class Entry {
			public T Interface;
			public float Timer;
			public float Distance;
			public Vector2 PreviousPosition;
			public Entry (T iface) {
				this.Interface = iface;
				this.Timer = 0;
				this.Distance = 0;
				this.PreviousPosition = (Vector2)iface.transform.position;
			}
		}

		private List<int> removeKeys = new List<int>();
		protected Dictionary<int, Entry> HazardEntries = new Dictionary<int, Entry>();

		/// <summary>
		/// Unity calls Reset when the component is added or reset in the editor, so a new hazard
		/// starts as a trigger on the Hazard layer.
		/// </summary>
		private void Reset () {
			GetComponent<Collider2D>().isTrigger = true;
			gameObject.layer = LayerMask.NameToLayer ("Hazard");
		}

		private void Update () {
			foreach(var kvp in HazardEntries) {
				// Component's overloaded null check is true for destroyed objects, so entries
				// whose object vanished without an exit event are dropped. Removal waits for
				// removeKeys because the dictionary cannot change while it is being enumerated.
				if(kvp.Value.Interface as Component != null) {
					Tick(kvp.Value, Time.deltaTime);
				} else {
					this.removeKeys.Add(kvp.Key);
				}
			}
			foreach (var key in removeKeys) {
				RemoveEntry(key);
			}
			removeKeys.Clear();
		}

		void Tick (Entry entry, float dt) {
			entry.Timer += dt;
			// Sums the straight steps between frames, so this is path length, not distance from
			// the entry point.
			entry.Distance += Vector2.Distance(entry.Interface.transform.position, entry.PreviousPosition);
			entry.PreviousPosition = entry.Interface.transform.position;
			HazardTick(entry);
		}

		void OnTriggerEnter2D (Collider2D other) {
			T iface = other.GetInterface<T>();
			int id = other.GetInstanceID();
			// The ID check ignores repeat enter events for a collider that is already tracked.
			if(iface != null && !HazardEntries.ContainsKey(id)) {
				var entry = new Entry (iface);
				HazardEntries.Add(id,entry);
				HazardStart(entry);
			}
		}

		void OnTriggerExit2D (Collider2D other) {
			RemoveEntry(other.GetInstanceID());
		}

		void OnDestroy() {
			foreach(var kvp in HazardEntries) {
				removeKeys.Add(kvp.Key);
			}
			foreach(var key in removeKeys) {
				RemoveEntry(key);
			}
			removeKeys.Clear();
		}

		private void RemoveEntry(int instanceId) {
			Entry entry;
			if(HazardEntries.TryGetValue(instanceId, out entry)) {
				// The entry is removed before HazardEnd runs, so HazardEnd no longer finds it in
				// HazardEntries.
				HazardEntries.Remove(instanceId);
				HazardEnd(entry);
			}
		}
	}
}
