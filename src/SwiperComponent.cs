/*
 * Moves the mail man between three lanes along local z in response to horizontal swipes. Update
 * measures how far a held press has moved horizontally and, once that reaches
 * SwipeDetector.SWIPE_TRESHOLD, ends the swipe immediately instead of waiting for release;
 * otherwise it forwards press and release to the SwipeDetector. The swipe handlers choose a target
 * lane by setting one of three move flags. Update then steps the mail man toward that lane each
 * frame until he is within TRESHHOLD_SWERVE, where _ResetState clears the flags.
 */
using UnityEngine;
using Norveren;
using Norveren.Event;

public class SwiperComponent : SceneComponent
{
    /// <summary>
    /// Local z values of the lanes. Left has the largest z, so moving right decreases z.
    /// </summary>
    public const float RIGHT_SIDE_ROAD = -39.77f;
    public const float LEFT_SIDE_ROAD = -29.83f;
    public const float CENTER_SIDE_ROAD = -34.89f;
    public const float TRESHHOLD_SWERVE = 0.05f;
    /// <summary>
    /// Used as the MoveTowards step per frame, not as a time: at 0.4 units per frame, the 4.88
    /// units from the center to the right lane take 13 frames.
    /// </summary>
    public const float DURATION_SWERVE = 0.4f;

    private SwipeDetector _swipeDetector;
    private MainController _controller;
    private bool _isMoveLeft;
    private bool _isMoveRight;
    /// <summary>
    /// Starting in center mode pulls the mail man onto the center lane during the first frames.
    /// </summary>
    private bool _isMoveCenter = true;
    private MailMan _mailMan;
    private Animator _animator;
    private float _distanceSwipe;
    private Vector3 _pointTouch = Vector3.zero;

    public override void OnStart() {
        _controller = (MainController)SceneController.GetInstance();
        _mailMan = _controller.mailMan;
        _animator = _mailMan.GetComponent<Animator>();

        _swipeDetector = new SwipeDetector();
        // Only left and right swipes are handled here; GetSwipeDetector lets other code listen for
        // the rest.
        _swipeDetector.AddListener(SwipeDetector.EVENT_ON_SWIPE_LEFT, _OnSwipeLeft);
        _swipeDetector.AddListener(SwipeDetector.EVENT_ON_SWIPE_RIGHT, _OnSwipeRight);

        _pointTouch = Vector3.zero;
        _distanceSwipe = 0;
    }

    private void _OnSwipeRight(GameEvent evt) {
        if (_controller.IsGamePaused())
        {
            return;
        }

        if (_IsMailManInRightSideRoad()) {
            return;
        }

        // A right swipe from the left lane, or from between left and center, goes to center. From
        // center, or from between center and right, it goes to the right lane. Example: z = -32
        // lies between -34.84 and -29.88, so the target is center.
        if (_IsMailManLeftAgainstCenter() || _IsMailManInLeftSideRoad())
        {
            _ResetState();
            _isMoveCenter = true;

            _animator.SetTrigger("RightSwerve");
            return;
        }

        _ResetState();

        _isMoveRight = true;
        _animator.SetTrigger("RightSwerve");
    }

    private void _ResetState() {
        _isMoveLeft = false;
        _isMoveRight = false;
        _isMoveCenter = false;
    }

    private void _OnSwipeLeft(GameEvent evt) {
        if (_controller.IsGamePaused())
        {
            return;

        }
        if (_IsMailManInLeftSideRoad())
        {
            return;
        }

        // Mirror of _OnSwipeRight: from the right lane, or from between right and center, the
        // target is center.
        if (_IsMailManRightAgainstCenter() || _IsMailManInRightSideRoad())
        {
            _ResetState();
            _isMoveCenter = true;

			_animator.SetTrigger("LeftSwerve");
            return;
        }

        _ResetState();

        _isMoveLeft = true;
		_animator.SetTrigger("LeftSwerve");
    }

	private void Update () {
        // A zero _pointTouch means no press is being tracked, so a press exactly at screen
        // position (0, 0) is not measured.
        if (_IsFingerPressed()) {
            _RecalculateDistanceSwipe();
        }

        // Ending here takes the current mouse position as the swipe end. Clearing _pointTouch
        // stops the measuring, so the later release finds the detector inactive and dispatches
        // nothing. The return skips lane movement for this frame.
        if (_IsSwipedThanTreshhold()) {
			_swipeDetector.ProcessTouchEnd();

			_distanceSwipe = 0;
			_pointTouch = Vector3.zero;
            return;
        }

		if (Input.GetMouseButtonDown(0))
		{
			_pointTouch = Input.mousePosition;

			_swipeDetector.ProcessTouchBegin();

		}
		else if (Input.GetMouseButtonUp(0))
		{
			_swipeDetector.ProcessTouchEnd();

			_distanceSwipe = 0;
			_pointTouch = Vector3.zero;
		}

        // The handlers set at most one flag at a time, so these early returns just pick the active
        // move.
        if (_isMoveCenter) {
            _MoveToCenterRoad();

            return;
        }

        if (_isMoveLeft) {
            _MoveToLeftSide();
            
            return;
        }

        if (_isMoveRight) {
            _MoveToRightSide();
        }
	}

    private bool _IsSwipedThanTreshhold() {
        return _distanceSwipe >= SwipeDetector.SWIPE_TRESHOLD;
    }

    private void _RecalculateDistanceSwipe() {
        // Only horizontal travel counts, so a vertical drag is judged only on release.
        _distanceSwipe = Mathf.Abs((_pointTouch - Input.mousePosition).x);
    }

    private bool _IsFingerPressed() {
        return _pointTouch != Vector3.zero;
    }

    private void _MoveToCenterRoad() {
        Vector3 targetSidePosition = new Vector3(_mailMan.transform.localPosition.x, _mailMan.transform.localPosition.y, CENTER_SIDE_ROAD);

        _controller.mailMan.transform.localPosition = Vector3.MoveTowards(_mailMan.transform.localPosition, targetSidePosition, DURATION_SWERVE);

        if (IsMailManInCenterSideRoad()) {
            _ResetState();
        }
    }

    private void _MoveToRightSide() {
        Vector3 targetSidePosition = new Vector3(_mailMan.transform.localPosition.x, _mailMan.transform.localPosition.y, RIGHT_SIDE_ROAD);

        _controller.mailMan.transform.localPosition = Vector3.MoveTowards(_mailMan.transform.localPosition, targetSidePosition, DURATION_SWERVE);

        if (_IsMailManInRightSideRoad())
        {
            _ResetState();
        }
    }

    private void _MoveToLeftSide() {
        Vector3 targetSidePosition = new Vector3(_mailMan.transform.localPosition.x, _mailMan.transform.localPosition.y, LEFT_SIDE_ROAD);

        _controller.mailMan.transform.localPosition = Vector3.MoveTowards(_mailMan.transform.localPosition, targetSidePosition, DURATION_SWERVE);

        if (_IsMailManInLeftSideRoad()) {
            _ResetState();
        }
    }

    private bool _IsMailManInLeftSideRoad() {
        float currentValue = _mailMan.transform.localPosition.z;
        return Mathf.Abs(currentValue - LEFT_SIDE_ROAD) <= TRESHHOLD_SWERVE;
    }

    private bool _IsMailManInRightSideRoad() {
        float currentValue = _mailMan.transform.localPosition.z;
        return Mathf.Abs(currentValue - RIGHT_SIDE_ROAD) <= TRESHHOLD_SWERVE;
    }

    public bool IsMailManInCenterSideRoad() {
        float currentValue = _mailMan.transform.localPosition.z;

        return Mathf.Abs(currentValue - CENTER_SIDE_ROAD) <= TRESHHOLD_SWERVE;
    }

    private bool _IsMailManRightAgainstCenter()
    {
        float currentValue = _mailMan.transform.localPosition.z;

        // Strict bounds exclude the lanes themselves: z must lie between -39.72 and -34.94.
        return currentValue < (CENTER_SIDE_ROAD - TRESHHOLD_SWERVE) && currentValue > (RIGHT_SIDE_ROAD + TRESHHOLD_SWERVE);
    }

    private bool _IsMailManLeftAgainstCenter()
    {
        float currentValue = _mailMan.transform.localPosition.z;

        return currentValue > (CENTER_SIDE_ROAD + TRESHHOLD_SWERVE) && currentValue < (LEFT_SIDE_ROAD - TRESHHOLD_SWERVE);
    }

    public SwipeDetector GetSwipeDetector()
    {
        return _swipeDetector;
    }
}
