/*
 * Turns touch begin, move and end events into tap, double tap, hold, drag and swipe callbacks that
 * subclasses override. A touch starts in Tap. Movement past distance thresholds, or time counted
 * in Update, promotes it to Swipe, Drag or Hold. Ending the touch sends a Released callback for
 * the state it reached and returns to None. Released taps and swipes open a short window in which
 * a nearby next tap counts as a double tap. The handler registers with the pause stack, disabling
 * itself and dropping the current gesture while input is paused.
 */
using UnityEngine;
using BELTENIX;

public class DefaultGestureHandler : GestureHandler, IPausable {
	private const float HOLD_DELAY = 0.15f;
	private const float DRAG_DISTANCE = 25f;
	private const float SWIPE_MIN_LENGTH = 7f;
	private const float HOLD_WAIT = 0.32f;
	private const float DOUBLE_TAP_MAXIMUM_DELAY = 0.4f;
	private const float DOUBLE_TAP_MAXIMUM_HOLDTIME = 0.5f;
	private const float DOUBLE_TAP_THRESHOLD_DISTANCE = 100f;

	private enum GestureType {
		None,
		Drag,
		Hold,
		Swipe,
		Tap,
		Count
	}

	public enum GestureState {
		Detected,
		Held,
		Released,
		Timeout
	}

	public float HoldThreshold = HOLD_DELAY;
	public float DragDistanceThreshold = DRAG_DISTANCE;
	public float SwipeThresholdLength = SWIPE_MIN_LENGTH;
	public float SwipeTimeout = HOLD_WAIT;
	public float DoubleTapMaximumDelay = DOUBLE_TAP_MAXIMUM_DELAY;
	public float DoubleTapMaximumHoldtime = DOUBLE_TAP_MAXIMUM_HOLDTIME;
	public float DoubleTapThresholdDistance = DOUBLE_TAP_THRESHOLD_DISTANCE;

	public PauseFlags PauseFlags { get { return PauseFlags.Input; } }

	private TouchInfo lastTouchInfo;
	private GestureType gestureType;
	private float stateTimer;
	private float doubleTapTimeWindow;
	private Vector2 previousTapLocation;

	void Awake () {
		PauseStack.Instance.AddPausable(this);
	}

	void OnDestroy () {
		PauseStack.Instance.RemovePausable(this);
	}

	public override void OnTouchBegan (TouchInfo touchInfo) {
		// Every touch reports a detected tap at once, even if it later becomes a hold, drag or
		// swipe.
		SetState(GestureType.Tap);
		OnTap(touchInfo, GestureState.Detected);
		lastTouchInfo = touchInfo;
	}

	public override void OnTouchMoved (TouchInfo touchInfo) {
		switch(gestureType) {
			case GestureType.Drag:
				OnDrag(touchInfo, GestureState.Held);
				break;
			case GestureType.Hold:
				// A held touch becomes a drag once it is DragDistanceThreshold from where it
				// started. Until then, each move reports the hold as still held.
				if(Vector2.Distance(touchInfo.InitialPositionInches, touchInfo.PositionInches) >= DragDistanceThreshold) {
					SetState(GestureType.Drag);
					OnDrag(touchInfo, GestureState.Detected);
				} else {
					OnHold(touchInfo, GestureState.Held);
				}
				break;
			case GestureType.Tap:
				float distance = Vector2.Distance(touchInfo.InitialPositionInches, touchInfo.PositionInches);
				// Swipe is tested first, so with the defaults (7 and 25) any move of 7 inches or
				// more becomes a Swipe. Drag is then reached from Swipe after SwipeTimeout, or
				// from Hold.
				if(distance >= SwipeThresholdLength) {
					SetState(GestureType.Swipe);
					OnSwipe(touchInfo, GestureState.Detected);
				} else if(distance >= DragDistanceThreshold) {
					SetState(GestureType.Drag);
					OnDrag(touchInfo, GestureState.Detected);
				}
				break;
		}
		lastTouchInfo = touchInfo;
	}

	public override void OnTouchEnded (TouchInfo touchInfo) {
		switch(gestureType) {
			case GestureType.Drag:
				OnDrag(touchInfo, GestureState.Released);
				break;
			case GestureType.Hold:
				OnHold(touchInfo, GestureState.Released);
				break;
			case GestureType.Swipe:
				OnSwipe(touchInfo, GestureState.Released);
				TrackTap(touchInfo.PositionInches);
				break;
			case GestureType.Tap:
				if(IsDoubleTap(touchInfo.PositionInches)) {
					OnDoubleTap(touchInfo, GestureState.Released);
				} else {
					OnTap(touchInfo, GestureState.Released);
				}
				TrackTap(touchInfo.PositionInches);
				break;
		}
		SetState(GestureType.None);
	}

	public virtual void OnDoubleTap(TouchInfo touchInfo, GestureState gestureState) {}
	public virtual void OnDrag(TouchInfo touchInfo, GestureState gestureState) {}
	public virtual void OnHold(TouchInfo touchInfo, GestureState gestureState) {}
	public virtual void OnSwipe(TouchInfo touchInfo, GestureState gestureState) {}
	public virtual void OnTap(TouchInfo touchInfo, GestureState gestureState) {}

	private void Update () {
		stateTimer += Time.deltaTime;
		if(doubleTapTimeWindow > 0) {
			doubleTapTimeWindow -= Time.deltaTime;
		}
		switch(gestureType) {
			case GestureType.Tap:
				// A touch still in Tap after HoldThreshold seconds (0.15 by default) becomes a
				// hold. It is reported with the last seen touch, because Update receives no touch
				// of its own.
				if(stateTimer >= HoldThreshold) {
					SetState(GestureType.Hold);
					OnHold(lastTouchInfo, GestureState.Detected);
				}
				break;
			case GestureType.Swipe:
				// A swipe that stays down past SwipeTimeout turns into a drag.
				if(stateTimer >= SwipeTimeout) {
					SetState(GestureType.Drag);
					OnDrag(lastTouchInfo, GestureState.Detected);
				}
				break;
		}
	}

	private bool IsDoubleTap (Vector2 location) {
		// Example: a tap released at (10,10) opens a 0.4-second window. A second tap that ends
		// within it at (50,10), 40 away, is a double tap.
		return doubleTapTimeWindow > 0 && Vector2.Distance(location, previousTapLocation) < DoubleTapThresholdDistance;
	}

	private void TrackTap (Vector2 location) {
		// stateTimer counts from the last state change, so a tap or swipe held
		// DoubleTapMaximumHoldtime or longer opens no double-tap window.
		if(stateTimer < DoubleTapMaximumHoldtime) {
			previousTapLocation = location;
			doubleTapTimeWindow = DoubleTapMaximumDelay;
		}
	}

	private void SetState (GestureType gestureType) {
		this.gestureType = gestureType;
		this.ResetStateTimer();
	}

	private void ResetStateTimer () {
		stateTimer = 0;
	}

	#region IPausable implementation

	public void OnPause () {
		// Disabling stops Update, so the timers and the double-tap window freeze while paused.
		// Resetting to None makes the next touch start fresh.
		this.enabled = false;
		SetState(GestureType.None);
	}

	public void OnResume () {
		this.enabled = true;
	}

	#endregion
}
