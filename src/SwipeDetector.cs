/*
 * Turns a press and a release into at most one swipe event in one of four directions, using the
 * mouse positions in screen pixels at the moments ProcessTouchBegin and ProcessTouchEnd are
 * called. The caller decides when those calls happen, and an end without a pending begin is
 * ignored. Horizontal movement is tested first, so it wins whenever it exceeds SWIPE_TRESHOLD,
 * even if the vertical part is larger.
 */
using UnityEngine;

using Norveren;
using Norveren.Event;

public class SwipeDetector : EventDispatcher
{
    public const float SWIPE_TRESHOLD = 15f;
    public const string EVENT_ON_SWIPE_RIGHT = "swipe_detector_on_swipe_right";
    public const string EVENT_ON_SWIPE_LEFT = "swipe_detector_on_swipe_left";
    public const string EVENT_ON_SWIPE_UP = "swipe_detector_on_swipe_up";
    public const string EVENT_ON_SWIPE_DOWN = "swipe_detector_on_swipe_down";

    private Vector2 _touchBeginPosition;
    private Vector2 _touchEndPosition;
    private bool _isTouchActive;
	
    public void ProcessTouchBegin()
    {
        _touchBeginPosition.x = Input.mousePosition.x;
        _touchBeginPosition.y = Input.mousePosition.y;
        _isTouchActive = true;
    }

	public void ProcessTouchEnd()
    {
        if (!_isTouchActive)
        {
            return;
        }

        // Cleared before the position is read, so a second ProcessTouchEnd for the same press does
        // nothing.
        _isTouchActive = false;

        _touchEndPosition.x = Input.mousePosition.x;
        _touchEndPosition.y = Input.mousePosition.y;

        _CheckSwiped();
	}

    private void _CheckSwiped()
    {
        // Example: a drag of (20, -40) is a right swipe because |20| > 15, while (10, 5) passes
        // neither test and dispatches nothing.
        Vector2 swipeVector = _touchEndPosition - _touchBeginPosition;

        if (_IsSwipeAboutX(swipeVector))
        {
            if (_IsSwipeXPositive(swipeVector))
            {
                _OnSwipeRight();
            }
            else
            {
                _OnSwipeLeft();
            }

        }
        else if (_IsSwipeAboutY(swipeVector))
        {
            if (_IsSwipeYPositive(swipeVector))
            {
                _OnSwipeUp();
            }
            else
            {
                _OnSwipeDown();
            }
        }
	}

    private void _OnSwipeDown()
    {
        Dispatch(EVENT_ON_SWIPE_DOWN, new GameEvent());
    }

    private void _OnSwipeUp()
    {
        Dispatch(EVENT_ON_SWIPE_UP, new GameEvent());
    }

    private void _OnSwipeLeft()
    {
        Dispatch(EVENT_ON_SWIPE_LEFT, new GameEvent());
    }

    private void _OnSwipeRight()
    {
        Dispatch(EVENT_ON_SWIPE_RIGHT, new GameEvent());
    }

    private static bool _IsSwipeXPositive(Vector2 swipeVector)
    {
        return (swipeVector.x > 0);
    }

    private static bool _IsSwipeYPositive(Vector2 swipeVector)
    {
        return (swipeVector.y > 0);
    }

    private static bool _IsSwipeAboutY(Vector2 swipeVector)
    {
        return Mathf.Abs(swipeVector.y) > SWIPE_TRESHOLD;
    }

    private static bool _IsSwipeAboutX(Vector2 swipeVector)
    {
        return Mathf.Abs(swipeVector.x) > SWIPE_TRESHOLD;
    }
}
