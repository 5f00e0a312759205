/*
 * Mailbox that catches thrown paper and is reused along the street. When paper enters its trigger
 * it is marked filled, plays a sound, shows a +1 HUD text with a scale pop, and turns its collider
 * off for a second. When it leaves the camera view it turns to face its side, moves to the respawn
 * position it was given, dispatches an event with itself and clears its filled flag.
 */
using Norveren;
using UnityEngine;

public class MailBox : GameItem
{
    public const float DEFAULT_DELAY_ACTIVATE_COLIDER = 1;
    public const float DISTANCE_TO_COLIDER = 3f;

    public const float MAX_SCALE_ANIMATION = 1.7f;
    public const float DURATION_RACE_SCALE = 0.25f;

    public const float DEFAULT_SCALE_ANIMATION = 1.2f;
    public const float DURATION_LOWER_SCALE = 0.5f;

    Vector3 _newPosition;
    public SideGameItem side;

    BoxCollider _colider;
    AudioSource _audioSource;

    bool _isContainsNewsPaper;

    HUDText _hudText;
    UIFollowTarget _target;

    public override bool IsContainsNewsPaper()
    {
        return _isContainsNewsPaper;
    }

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _colider = GetComponent<BoxCollider>();
        _hudText = GameObject.FindObjectOfType<HUDText>();
        _target = _hudText.gameObject.GetComponent<UIFollowTarget>();
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.tag == "Paper")
        {
            _audioSource.PlayOneShot(_audioSource.clip);
            _isContainsNewsPaper = true;
            // While the collider is off, further paper contacts are ignored, so one throw counts
            // once.
            _PauseColider(DEFAULT_DELAY_ACTIVATE_COLIDER);
            _PlayAnimation();
        }
    }

    void _PauseColider(float timeDeactive)
    {
        _colider.enabled = false;
        Invoke("_ActivateColider", timeDeactive);
    }

    void _ActivateColider()
    {
        _colider.enabled = true;
    }

    public override void SetPositionForRespawn(Vector3 position)
    {
        _newPosition = position;
    }

    void _PlayAnimation()
    {
        // The shared HUD text is re-pointed at this box, so the +1 appears over the mailbox hit
        // last.
        _target.target = gameObject.transform;
        _hudText.Add("+1", _hudText.effectColor, -1f);

        Vector3 maxScale = new Vector3(MAX_SCALE_ANIMATION, MAX_SCALE_ANIMATION, MAX_SCALE_ANIMATION);
        iTween.ScaleFrom(gameObject, maxScale, DURATION_RACE_SCALE);

        Vector3 defaultScale = new Vector3(DEFAULT_SCALE_ANIMATION, DEFAULT_SCALE_ANIMATION, DEFAULT_SCALE_ANIMATION);
        iTween.ScaleTo(gameObject, defaultScale, DURATION_LOWER_SCALE);
    }

    public override void SetSide(SideGameItem side)
    {
        this.side = side;

        // The first child is the shield, and its name Left or Right is what MailMan's triggers
        // match to pick out a mailbox through the child's parent.
        GameObject shield = transform.GetChild(0).gameObject;

        if (this.side == SideGameItem.Left)
        {
            shield.name = "Left";
            shield.transform.localPosition = new Vector3(shield.transform.localPosition.x, shield.transform.localPosition.y, DISTANCE_TO_COLIDER);
        }
        else
        {
            shield.name = "Right";
            shield.transform.localPosition = new Vector3(shield.transform.localPosition.x, shield.transform.localPosition.y, DISTANCE_TO_COLIDER);
        }
    }

    void OnBecameVisible()
    {
        if (side == SideGameItem.Left)
        {
            transform.forward = -Vector3.forward;
        }
        if (side == SideGameItem.Right)
        {
            transform.forward = Vector3.forward;
        }
    }

    void OnBecameInvisible()
    {
        if (side == SideGameItem.Left)
        {
            transform.forward = -Vector3.forward;
        }
        if (side == SideGameItem.Right)
        {
            transform.forward = Vector3.forward;
        }
        // If SetPositionForRespawn was never called, this is the zero vector.
        transform.position = _newPosition;

        // The event is sent before the flag is cleared, so listeners can still see whether this
        // box was filled.
        Dispatch(EVENT_ON_BECAME_INVISIBLE, new Norveren.Event.GameEvent(this));

        _isContainsNewsPaper = false;
    }
}
