/*
 * Maps finished gestures to hero attacks. Tap, double tap and hold releases all queue AttackTap.
 * Swipe and drag releases queue the attack set for the direction from the touch's start to its
 * end. Each override calls the base handler first, then acts only on Released.
 */
using UnityEngine;
using BELTENIX;

public class HeroActionGestureHandler : DefaultGestureHandler
{
    /// <summary>
    /// Attack types assigned per gesture or swipe direction.
    /// </summary>
    public Hero.AttackType AttackTap;
    public Hero.AttackType AttackSwipeUp;
    public Hero.AttackType AttackSwipeDown;
    public Hero.AttackType AttackSwipeLeft;
    public Hero.AttackType AttackSwipeRight;

    public override void OnTap(TouchInfo touchInfo, DefaultGestureHandler.GestureState gestureState)
    {
        base.OnTap(touchInfo, gestureState);

        switch (gestureState)
        {
            case GestureState.Released:
                Gameplay.Instance.Hero.AttackQueue.TryAddAttack(AttackTap);
                break;
        }
    }

    public override void OnDoubleTap(TouchInfo touchInfo, DefaultGestureHandler.GestureState gestureState)
    {
        base.OnDoubleTap(touchInfo, gestureState);

        switch (gestureState)
        {
            case GestureState.Released:
                Gameplay.Instance.Hero.AttackQueue.TryAddAttack(AttackTap);
                break;
        }
    }

    public override void OnHold(TouchInfo touchInfo, DefaultGestureHandler.GestureState gestureState)
    {
        base.OnHold(touchInfo, gestureState);

        switch (gestureState)
        {
            case GestureState.Released:
                Gameplay.Instance.Hero.AttackQueue.TryAddAttack(AttackTap);
                break;
        }
    }

    public override void OnSwipe(TouchInfo touchInfo, DefaultGestureHandler.GestureState gestureState)
    {
        base.OnSwipe(touchInfo, gestureState);

        switch (gestureState)
        {
            case GestureState.Released:
                // The vector runs from the touch's start to its last position in inches.
                // ToDirectionType reduces it to a direction that DoDirectionalAttack maps to an
                // attack.
                Vector2 swipeDir = touchInfo.PositionInches - touchInfo.InitialPositionInches;
                DoDirectionalAttack(swipeDir.ToDirectionType());
                break;
        }
    }

    public override void OnDrag(TouchInfo touchInfo, DefaultGestureHandler.GestureState gestureState)
    {
        base.OnDrag(touchInfo, gestureState);

        switch (gestureState)
        {
            case GestureState.Released:
                // Drags end the same way as swipes, so a slow or long stroke still gives a
                // directional attack.
                Vector2 swipeDir = touchInfo.PositionInches - touchInfo.InitialPositionInches;
                DoDirectionalAttack(swipeDir.ToDirectionType());
                break;
        }
    }

    /// <summary>
    /// Any DirectionType other than Up, Down, Left or Right falls through and queues nothing.
    /// </summary>
    private void DoDirectionalAttack(DirectionType directionType)
    {
        Hero hero = Gameplay.Instance.Hero;

        switch (directionType)
        {
            case DirectionType.Up:
                hero.AttackQueue.TryAddAttack(AttackSwipeUp);
                break;
            case DirectionType.Down:
                hero.AttackQueue.TryAddAttack(AttackSwipeDown);
                break;

            case DirectionType.Left:
                hero.AttackQueue.TryAddAttack(AttackSwipeLeft);
                break;
            case DirectionType.Right:
                hero.AttackQueue.TryAddAttack(AttackSwipeRight);
                break;
        }
    }
}
