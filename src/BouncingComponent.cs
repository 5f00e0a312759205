/*
 * Swings two serialized arrow objects back and forth without end using chained position tweens,
 * each leg taking half a second. Every tween's finished callback starts the opposite leg, so each
 * arrow loops on its own from Start onward. The third arrow field is only held.
 */
using UnityEngine;

public class BouncingComponent : MonoBehaviour {

    [SerializeField]
    GameObject _firstStepArrow;

    [SerializeField]
    GameObject _secondStepArrow;

    [SerializeField]
    GameObject _thirdStepArrow;

    /// <summary>
    /// Length in seconds of one leg, so a full swing out and back takes one second.
    /// </summary>
    const float ARROW_MOVE_DURATION = 0.5f;

    Vector3 _firstArrowFinishedPosition = new Vector3(35f, -256f, 0);

    Vector3 _firstArrowStartPosition = new Vector3(20f, -256f, 0);

    Vector3 _secondArrowFinishedPosition = new Vector3(-35f, -290f, 0);

    Vector3 _secondArrowStartPosition = new Vector3(-20f, -290f, 0);
	
	// Use this for initialization
	void Start () {
        // Each finished callback starts the reverse leg, so the arrow keeps swinging between x 20
        // and x 35. Each arrow starts with one leg, away from its start position.
        TweenPosition.Begin(_firstStepArrow, ARROW_MOVE_DURATION, _firstArrowFinishedPosition).AddOnFinished(new EventDelegate.Callback(_OnFinishedMoveFirstArrow));

        // The second arrow runs the same loop mirrored, between x -20 and x -35 at y -290.
        TweenPosition.Begin(_secondStepArrow, ARROW_MOVE_DURATION, _secondArrowFinishedPosition).AddOnFinished(new EventDelegate.Callback(_OnFinishedMoveSecondArrow));

         
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Runs when the first arrow reaches x 35. It sends the arrow back toward x 20 and hooks the
    /// return callback, which closes the loop.
    /// </summary>
    void _OnFinishedMoveFirstArrow()
    {
        TweenPosition.Begin(_firstStepArrow, ARROW_MOVE_DURATION, _firstArrowStartPosition).AddOnFinished(new EventDelegate.Callback(_OnStartMoveFirstArrow));
    }

    void _OnStartMoveFirstArrow()
    {
        TweenPosition.Begin(_firstStepArrow, ARROW_MOVE_DURATION, _firstArrowFinishedPosition).AddOnFinished(new EventDelegate.Callback(_OnFinishedMoveFirstArrow));
    }

    /// <summary>
    /// The second arrow uses the same pairing: after reaching x -35 it returns to x -20, and
    /// _OnStartMoveSecondArrow sends it out again.
    /// </summary>
    void _OnFinishedMoveSecondArrow()
    {
        TweenPosition.Begin(_secondStepArrow, ARROW_MOVE_DURATION, _secondArrowStartPosition).AddOnFinished(new EventDelegate.Callback(_OnStartMoveSecondArrow));
    }

    void _OnStartMoveSecondArrow()
    {
        TweenPosition.Begin(_secondStepArrow, ARROW_MOVE_DURATION, _secondArrowFinishedPosition).AddOnFinished(new EventDelegate.Callback(_OnFinishedMoveSecondArrow));
    }
}
