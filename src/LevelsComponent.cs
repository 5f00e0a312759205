/*
 * Tracks level progress by how far the mail man has moved along x. Each level spans 200 units from
 * his start, and the finish stripe marks the next boundary. Update raises a near-finish event once
 * he is within 10 units of the stripe. When he crosses the boundary it saves the incremented level
 * and raises a completed event, and after that it stops checking, since nothing in this class
 * clears the flag.
 */
using Norveren;
using Norveren.Event;
using UnityEngine;

public class LevelsComponent : SceneComponent
{
    public const string EVENT_ON_LEVEL_COMPLETED = "on_level_completed";
    public const string EVENT_ON_NEAR_FINISH = "on_near_finish";

    private const int NEXT_LEVEL_DISTANCE = 200;
    private const int NEAR_FINISH_DISTANCE_OFFSET = 10;

    private const float OFFSET_Y_POSITION = -0.59f;

    [SerializeField]
    GameObject _finishStripe;

    MailMan _mailMan;

    Vector3 _startPosition;
    int _currentLevel;

    bool _isLevelCompleted;
    bool _isWeNearFinish;

    public override void OnInit()
    {
        base.OnInit();
    }

    public override void OnStart()
    {
        _mailMan = SceneController.GetInstance().GetComponentInChildren<MailMan>();
        _startPosition = _mailMan.gameObject.transform.position;
        // A missing key reads as 0, so a fresh save aims for level 1 with the stripe 200 units
        // ahead.
        _currentLevel = PlayerPrefs.GetInt("Level");
        _SetFinishStripePosition();
    }

    void Update()
    {
        if (_isLevelCompleted)
        {
            return;
        }

        // Pressing O wipes every saved PlayerPrefs key, but the level already held in memory is
        // kept.
        if (Input.GetKeyDown(KeyCode.O))
        {
            PlayerPrefs.DeleteAll();
        }

        if (_IsFinishClose())
        {
            // This is checked every frame inside the zone, and the flag makes the event fire only
            // once.
            DispatchEventOnNearFinish();
            _isWeNearFinish = true;
        }

        if (_IsTimeToLevelUp())
        {
            _currentLevel++;
            PlayerPrefs.SetInt("Level", _currentLevel);
            _isLevelCompleted = true;
            Dispatch(EVENT_ON_LEVEL_COMPLETED, new GameEvent());
        }
    }

    bool _IsTimeToLevelUp()
    {
        int currentTargetLevelNumber = _currentLevel + 1;

        // Example: at level 2 the target is 3, and a position 650 past start gives 650/200, which
        // truncates to 3, so the level rises anywhere from 600 up to 800.
        return (int)((_mailMan.gameObject.transform.position.x - _startPosition.x) / NEXT_LEVEL_DISTANCE) == currentTargetLevelNumber;
    }

    void _SetFinishStripePosition()
    {
        int currentTargetLevelNumber = _currentLevel + 1;
        _finishStripe.transform.position = _startPosition + new Vector3(currentTargetLevelNumber * NEXT_LEVEL_DISTANCE, OFFSET_Y_POSITION, 0);
    }

    void DispatchEventOnNearFinish()
    {
        if (_isWeNearFinish)
        {
            return;
        }

        Dispatch(EVENT_ON_NEAR_FINISH, new GameEvent());
    }

    bool _IsFinishClose()
    {
        return Mathf.Abs(_mailMan.gameObject.transform.position.x - _finishStripe.transform.position.x) < NEAR_FINISH_DISTANCE_OFFSET;
    }
}
