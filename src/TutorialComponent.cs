/*
 * Drives the first game mode's three-step tutorial, which stops the game at set moments and waits
 * for a click. Initialize must run before RandomGameItem dispatches its spawn event, because the
 * first two spawned items become the targets of the hint circles. Step one fires when the mail man
 * is more than 15 units from his start. Later steps fire each time he passes the closest point to
 * a mailbox he has entered. Each step queues _OnGameClick for the next click, and the third click
 * hands control back to the controller and removes this component.
 */
using Norveren;
using System;
using UnityEngine; 

public class TutorialComponent: SceneComponent
{   
    public const int COUNT_TUTORIAL_MAILBOX = 3;
    public const int DISTANCE_TO_STEP_ONE = 15;

    private MailMan _mailMan;
    /// <summary>
    /// True from entering a mailbox until passing its closest point. While it is true, Update
    /// checks the distance every frame.
    /// </summary>
    private bool _isCheckReachMailBox = false;
    private GameObject _currentMailBox;

    private MainController _controller;
    /// <summary>
    /// Starts at 0, becomes 1 at the distance check, then goes up by one for each mailbox passed.
    /// </summary>
    private int _tutorialStep ;
    /// <summary>
    /// Distance to the current mailbox in the previous frame, used to notice when it starts to
    /// grow.
    /// </summary>
    private float _lastDistance;

    private event Action _OnClick;

    private Vector3 _startPosition;
     
    private GameObject _pauseButton;
    
    private GameObject _scoreLabel;
     
    private GameObject _circleOne;
    private GameObject _circleTwo;

    private GameObject _targetOne;
    private GameObject _targetTwo;

    private UIFollowTarget _uiFollowOne;
    private UIFollowTarget _uiFollowTwo;

    private RandomGameItem _randomGameItem;
    
    private GameObject _stepOneLabel;
    private bool _isCheckFirstStep = true;
    private GameObject _stepTwoLabel;
    private GameObject _stepThreeLabel;

    public void Initialize()
    {
        _controller = (MainController)MainController.GetInstance();
        _randomGameItem = _controller.randomGameItemComponent;
        _randomGameItem.AddListener(RandomGameItem.EVENT_ON_GAME_ITEMS_SPAWN, _OnSpawnMailBoxes);
        _mailMan = _controller.mailMan;
        _mailMan.AddListener(MailMan.EVENT_ON_COLLISION_ENTER_MAILBOX, _OnMailManEnterMailBox);
        _startPosition = _mailMan.transform.position;
        _circleOne =_controller.circleOne;
        _circleTwo = _controller.circleTwo;
        _stepOneLabel = _controller.stepOneLabel;
        _stepTwoLabel = _controller.stepTwoLabel;
        _stepThreeLabel = _controller.stepThreeLabel;
    }

    private void _OnSpawnMailBoxes(Norveren.Event.GameEvent evnt)
    {
        var mailBoxes = (System.Collections.Generic.List<GameObject>)evnt.Target;

        // The list needs at least two items. Each circle follows its item's MailBoxFind child.
        _targetOne = mailBoxes[0].transform.FindChild("MailBoxFind").gameObject;
        _targetTwo = mailBoxes[1].transform.FindChild("MailBoxFind").gameObject;

        _uiFollowOne = _circleOne.GetComponent<UIFollowTarget>();
        _uiFollowOne.target = _targetOne.transform;

        _uiFollowTwo = _circleTwo.GetComponent<UIFollowTarget>();
        _uiFollowTwo.target = _targetTwo.transform;
    }
    
    private void _OnStepTutorial(int tutorialStep)
    {
        Debug.Log("STEP = " + tutorialStep);
        if(tutorialStep == 1)
        {
            // Step 1 here only queues the click and shows no label.
            _OnClick += _OnGameClick;
        }
        else if(tutorialStep == 2)
        {
            _OnClick += _OnGameClick;
            _stepTwoLabel.SetActive(true);
        }
        else if(tutorialStep == 3)
        {
            _OnClick += _OnGameClick;
            _circleTwo.SetActive(true);
            _stepThreeLabel.SetActive(true);
        }
    }

    private void _CheckFirstStep()
    {
        if (Vector3.Distance(_startPosition, _mailMan.transform.position) > DISTANCE_TO_STEP_ONE)
        {
            _isCheckFirstStep = false;
            _tutorialStep = 1;
            // Stops the game process until the click.
            _controller.SwitchGameProcess(false);
            _OnClick += _OnGameClick; 
            _circleOne.SetActive(true);
            _stepOneLabel.SetActive(true);
        }
    }

    private void _OnGameClick()
    {
        _stepOneLabel.SetActive(false);
        _stepTwoLabel.SetActive(false);
        _stepThreeLabel.SetActive(false); 
        
        Debug.Log("_OnGameClick " ); 
        
        // The step one click only resumes play. Later clicks throw a paper through the controller.
        if (_tutorialStep != 1)
        {
            _controller.ShotPaper();
        }

        _controller.SwitchGameProcess(true);

        if (_tutorialStep == 2)
        {
            // At step two the throw counts as a score.
            _controller.AddScore();
            _circleOne.SetActive(false);
        }
        else if (_tutorialStep == 3)
        {
            _circleTwo.SetActive(false);
            // Step three restores the controller's normal events and UI, drops the mailbox
            // listener and destroys this component, so no further steps run.
            _controller.InitializeEvents();
            _controller.ActivateUIAfterTutorial();
            _mailMan.RemoveListener(MailMan.EVENT_ON_COLLISION_ENTER_MAILBOX, _OnMailManEnterMailBox);
            enabled = false;
            Destroy(this);
        }
    }

    private void _OnMailManEnterMailBox(Norveren.Event.GameEvent evt)
    {
        _currentMailBox = (GameObject)evt.Target;

        // The entry distance becomes the baseline for the first comparison.
        float currentDistance = Vector3.Distance(_mailMan.transform.position, _currentMailBox.transform.position);
        _SetModeReachMailBox(currentDistance);
    }

    /// <summary>
    /// For distances of 6, 4, 2 and 3 in successive frames, the mailbox counts as reached at 3, the
    /// first value larger than the one before it.
    /// </summary>
    private void  _CheckReachMailBox()
    {
        float currentDistance = Vector3.Distance(_mailMan.transform.position, _currentMailBox.transform.position);
        if (_IsReachedMailBox(currentDistance))
        {
            Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            _ResetModeReachMailBox();   
            // Pauses play and moves to the next step.
            _controller.SwitchGameProcess(false);
            _tutorialStep +=1;
            _OnStepTutorial(_tutorialStep);
            return;
        }

        _UpdateReachMailBoxData(currentDistance);
    }

    private void _UpdateReachMailBoxData(float currentDistance)
    {
        _lastDistance = currentDistance;
    }

    private bool _IsReachedMailBox(float currentDistance)
    {
        return currentDistance > _lastDistance;
    }

    private void _SetModeReachMailBox(float startDistance)
    {
        _isCheckReachMailBox = true;
        _lastDistance = startDistance;
    }

    private void _ResetModeReachMailBox()
    {
        _isCheckReachMailBox = false;
        // Cleared so the next mailbox entry starts from its own distance.
        _lastDistance = 0;
    }

    private bool _IsModeReachMailBox()
    {
        return _isCheckReachMailBox;
    }

    private void Update()
    {
        if (_isCheckFirstStep)
        {   
            _CheckFirstStep();
        }
        if (_IsModeReachMailBox())
        {
            _CheckReachMailBox();
        }

        // This runs after the checks, so a click in the same frame that queues a handler fires it
        // at once.
        _HandlerClick();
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
            _OnClick = null;
        }
    }
}
