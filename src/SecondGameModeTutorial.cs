/*
 * Runs the second mode's two-step tutorial by watching how far the mail man has moved from where
 * he stood at Initialize. Past 2 units it freezes time and shows the first hint until a click.
 * Past 16 units it freezes time again and turns on the swiper. The first swipe then hides the
 * hint, resumes time and writes the player pref that keeps the tutorial from being added again.
 */
using UnityEngine;
using System;

public class SecondGameModeTutorial : Norveren.SceneComponent
{
    public const int DISTANCE_TO_STEP_ONE = 2;

    public const int DISTANCE_TO_STEP_TWO = 16;

    private Vector3 _startPosition;

    private MainController _controller;

    private MailMan _mailMan;

    private GameObject _stepOneLabel;

    private GameObject _stepTwoLabel;

    /// <summary>
    /// Each check flag is cleared when its step fires, so each step happens once.
    /// </summary>
    private bool _isCheckFirstStep = true;

    private bool _isCheckSecondStep = true;

    private SwiperComponent _swiperComponent;

    private bool _isWaitingForClick = true;

    private  event Action _OnClick;



    // Use this for initialization
    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        _controller = (MainController)MainController.GetInstance();
        _swiperComponent = _controller.GetComponent<SwiperComponent>();
        _swiperComponent.GetSwipeDetector().AddListener(SwipeDetector.EVENT_ON_SWIPE_LEFT, _OnSwipe);
        _swiperComponent.GetSwipeDetector().AddListener(SwipeDetector.EVENT_ON_SWIPE_RIGHT, _OnSwipe);
        // The swiper stays off until step two, but the swipe listeners are already attached for
        // when it is turned on.
        _swiperComponent.enabled = false;
        _mailMan = _controller.mailMan;
        _startPosition = _mailMan.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (_isCheckFirstStep)
        {
            _CheckFirstStep();
        }

        if (_isCheckSecondStep)
        {
            _CheckSecondStep();
        }

        _HandlerClick();
    }

    private void _CheckFirstStep()
    {
        if (Vector3.Distance(_startPosition, _mailMan.transform.position) > DISTANCE_TO_STEP_ONE)
        {
            _isCheckFirstStep = false;
            // A time scale of 0 stops time-scaled movement, but Update and input keep running, so
            // the click that ends this step can still be read.
            Time.timeScale = 0;
            _stepOneLabel = _controller._secondGameModeTutorial.transform.Find("StepOneLabel").gameObject;
            _stepOneLabel.SetActive(true);
            _controller.scoresLabel.gameObject.SetActive(false);
            _controller.pauseButton.gameObject.SetActive(false);
            // Runs on the next left click through _HandlerClick.
            _OnClick += _OnClickAfterFirstStep;

        }
    }

    private void _OnClickAfterFirstStep()
    {
        if (_stepOneLabel != null)
        {
            _stepOneLabel.SetActive(false);
        }
        // Brings back the UI that step one hid.
        _controller.ActivateUIAfterTutorial();
        Time.timeScale = 1;
    }

    private void _CheckSecondStep()
    {
        if (Vector3.Distance(_startPosition, _mailMan.transform.position) > DISTANCE_TO_STEP_TWO)
        {
            _isCheckSecondStep = false;
            Time.timeScale = 0;
            _stepTwoLabel = _controller._secondGameModeTutorial.transform.Find("StepTwoLabel").gameObject;
            _stepTwoLabel.SetActive(true);
            // Only a swipe ends step two. No click handler is queued here.
            _swiperComponent.enabled = true;
        }
    }

    private void _HandlerClick()
    {
        if (!Input.GetKeyDown(KeyCode.Mouse0))
        {
            return;
        }

        if (_OnClick != null)
        {
            _OnClick();
            // One click runs every queued handler and then empties the event, so each queued step
            // answers to a single click.
            _OnClick = null;
        }
    }

    private void _OnSwipe(Norveren.Event.GameEvent evnt)
    {
        // Swipes are ignored while the controller reports a pause, so time stays frozen and the
        // hint stays shown.
        if (_controller.IsGamePaused())
        {
            return;
        }

        _stepTwoLabel.SetActive(false);
        Time.timeScale = 1;
        // SecondGameMode checks only whether the key exists, so the stored value does not matter.
        PlayerPrefs.SetString("NonFirstStartSecondMode", string.Empty);
    }
}
