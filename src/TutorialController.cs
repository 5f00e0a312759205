/*
 * Runs the tutorial scene, where each mailbox the mail man enters advances a step counter. Steps
 * one to three freeze time and show their label. The next left click hides the labels, resumes
 * time and throws the next paper from a reused pool toward the current mailbox's side. After the
 * third step, that click also shows the fourth label half a second later. An item passed without a
 * newspaper dispatches the finished-level event, once.
 */
using UnityEngine;
using Norveren.Event;
using Norveren;
using System.Collections;
using System.Collections.Generic;

public class TutorialController : Controller
{
    private enum Step
    {
        stepOne = 1,
        stepTwo,
        stepThree
    }

    public MailMan mailMan;

    [SerializeField]
    UILabel _stepOneLabel;

    [SerializeField]
    UILabel _stepTwoLabel;

    [SerializeField]
    UILabel _stepThreeLabel;

    [SerializeField]
    GameObject _StepFourLabel;

    private bool _isCurrentMailBoxLeft;

    public UILabel scoresLabel;

    public UIButton playButton;

    /// <summary>
    /// Set by each step and cleared by the click that answers it, so each step gets one throw.
    /// </summary>
    private bool _isListenClick = false;

    private int _currentStep;

    private int _currentScore = 0;

    public GameObject[] pullPapers;

    IEnumerator _paperEnumerator;

    bool _isTutorialFinished = false;

    /// <summary>
    /// Misses allowed before game over. Starting at 1, the first item passed without a newspaper
    /// ends the tutorial.
    /// </summary>
    int _missedMailBoxes = 1;

    protected override void OnInit()
    {
        Application.targetFrameRate = 60;
        isGameProceed = true;
    }

    protected override void OnStart()
    {
        _paperEnumerator = pullPapers.GetEnumerator();
        base.OnStart(); 
        mailMan.AddListener(MailMan.EVENT_ON_COLLISION_EXIT_MAILBOX, _OnMailManExitGameItem);
        mailMan.AddListener(MailMan.EVENT_ON_COLLISION_ENTER_MAILBOX, _OnMailManEnterMailBox);
    }

    void _OnMailManEnterMailBox(GameEvent evt)
    {
        _currentStep += 1;
        // The step advances before the side is read. The side is used only at click time, so it is
        // current by then.
        _StepTutorial(_currentStep);
        GameObject mailBox = (GameObject)evt.Target;
        // The side comes from the name of the mailbox's first child. Any name other than Left
        // counts as right.
        if (mailBox.transform.GetChild(0).name == "Left")
        {
            _isCurrentMailBoxLeft = true;
            return;
        }
        _isCurrentMailBoxLeft = false;
    }

    public void _StepTutorial(int step)
    {
        if (step == (int)Step.stepOne)
        {
            _isListenClick = true;
            Time.timeScale = 0;
            _OnStepOne();
        }
        else if (step == (int)Step.stepTwo)
        {
            _isListenClick = true;
            Time.timeScale = 0;
            _OnStepTwo();
        }
        // The step values are distinct, so at most one branch runs. Step 4 and later do nothing.
        if (step == (int)Step.stepThree)
        {
            _isListenClick = true;
            Time.timeScale = 0;
            _OnStepThree();
        }
    }

    private void _OnStepTwo()
    {
        _stepTwoLabel.gameObject.SetActive(true);
    }

    private void _OnStepOne()
    {
        _stepOneLabel.gameObject.SetActive(true);
    }

    private void _OnStepThree()
    {
        _isTutorialFinished = true;
        _stepThreeLabel.gameObject.SetActive(true);
    }

    private void _OnStepFour()
    {
        // Invoke counts scaled time. Update sets the time scale back to 1 right after this call,
        // so the delay runs out.
        Invoke("_ShowStepFourLabel", 0.5f);
    }

    private void _ShowStepFourLabel()
    {
        _StepFourLabel.SetActive(true);
    }

    void _OnMailManExitGameItem(GameEvent evt)
    {
        GameObject gameItemObj = (GameObject)evt.Target;
        GameItem gameItem = gameItemObj.GetComponent<GameItem>();
        if (!gameItem.IsContainsNewsPaper())
        {
            AddMissedGameItem();
        }
    }

    private GameObject GetNextPaper()
    {
        // When the pool runs out, Reset rewinds it and the call repeats. With three papers the
        // order is 0, 1, 2, 0, 1 and so on.
        if (_paperEnumerator.MoveNext())
        {
            return (GameObject)_paperEnumerator.Current;
        }
        _paperEnumerator.Reset();
        return GetNextPaper();
    }

    public void OnClickPlayButton()
    {
        Application.LoadLevel(Game.Constants.SCENE_NAME_MAIN);
    }

    void Update()
    {

        // Clicks are ignored while the game is not proceeding, such as after game over.
        if (!IsGameProceed())
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.Mouse0) && _isListenClick)
        {
            if (_isTutorialFinished)
            {
                _OnStepFour();
                _isTutorialFinished = false;
            }

            _stepOneLabel.gameObject.SetActive(false);
            _stepTwoLabel.gameObject.SetActive(false);
            _stepThreeLabel.gameObject.SetActive(false);

            _isListenClick = false;
            Time.timeScale = 1;
            GameObject paperObj = GetNextPaper();
            paperObj.transform.position = mailMan.transform.position;
            paperObj.transform.rotation = mailMan.transform.rotation;
            // Every throw adds a new FlyPaperComponent.
            FlyPaperComponent flyPaper = gameObject.AddComponent<FlyPaperComponent>();
            flyPaper.AddListener(FlyPaperComponent.EVENT_FINISHED_FLY, _OnPaperFinishedFly);
            // Launched from the mail man's position with his current velocity, toward the side
            // recorded when he entered the mailbox.
            flyPaper.Fly(paperObj.transform, mailMan.transform.position, _isCurrentMailBoxLeft, mailMan.GetVelocity());
        }
    }

    void _OnPaperFinishedFly(Norveren.Event.GameEvent evt)
    {
        Transform paperTransform = (Transform)evt.Target;
        // The landed paper checks for itself whether it reached a mailbox.
        paperTransform.GetComponent<PaperDetectComponent>().CheckPaperInMailBox();
    }

    public void AddMissedGameItem()
    {
        _missedMailBoxes--;
        if (_missedMailBoxes <= 0)
        {
            // Makes sure the finished-level event is dispatched only once after the count reaches
            // zero.
            if (!IsGameProceed())
            {
                return;
            }
            isGameProceed = false;
            _OnGameOver();
        }
    }

    void _OnGameOver()
    {
        Dispatch(MainController.EVENT_ON_FINISHED_LEVEL, new Norveren.Event.GameEvent());
    }

    public void AddScore()
    {
        _currentScore += 1;
		// Each point also speeds the mail man up by MailMan.DELTA_VELOCITY.
		mailMan.AddVelocity(MailMan.DELTA_VELOCITY);
        scoresLabel.text = _currentScore.ToString();
    }

    public void ResetScore()
    {
        _currentScore = 0;
        scoresLabel.text = _currentScore.ToString();
    }
}
