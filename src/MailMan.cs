/*
 * Moves the mail van right along x each frame while the game runs, and manages its speed, street
 * reuse, mailbox contact and a blink effect. Speed goes up through AddVelocity up to a cap of 30,
 * and it can be eased back to 15 over ten seconds. Street pieces the van touches jump 294 units
 * ahead, with events before and after the jump. Shield colliders named Left or Right report their
 * parent mailbox on enter and exit.
 */
using Norveren;
using UnityEngine;

public class MailMan : SceneComponent
{
    public const string EVENT_ON_BEFORE_STREET_PART_JUMP = "on_before_street_jump";
    public const string EVENT_ON_AFTER_STREET_PART_JUMP = "on_after_street_jump";

    public const string EVENT_ON_COLLISION_ENTER_MAILBOX = "on_collision_enter_mailbox";
    public const string EVENT_ON_COLLISION_EXIT_MAILBOX = "on_collision_exit_mailbox";
    public const string EVENT_ON_PASS_MIDDLE_VELOCITY = "on_pass_middle_velocity";

    public const string EVENT_ON_PASS_STREET = "on_pass_street";

    public const float DISTANCE_ONE_INTERPOLATE = 50;
    /// <summary>
    /// Each frame advances velocity times 0.02 units times Time.timeScale, so the default speed of
    /// 15 moves 0.3 units per frame, tied to frame rate, and a time scale of 0 holds the van.
    /// </summary>
    public const float COEF_SPEED_INTERPOLATE = 0.02f;
    public const float DELTA_VELOCITY = 0.25f;
    public const float DELTA_VELOCITY_SECOND_MODE = 0.5f;

    public const int STREET_LENGTH_STEP = 294;
    public const int DEFAULT_VELOCITY = 15;
    public const int MAX_VELOCITY = 30;
    public const int VELOCITY = 20;

    private const float DECREASE_VELOCITY_OFFSET = 0.1f;
    private const float MAX_TIME_DECREASE_VELOCITY = 10f;

    private const float ENABLE_MESH_TIME = 0.25f;
    private const float BLINK_TIME = 0.5f;
    

    public MeshRenderer postCarMesh;

    Controller _controller;

    float velocity = DEFAULT_VELOCITY;
    float lerpTime = 1f;
    float currentLerpTime;

    bool _isTimeToDecreaseVelocity;
    float _currentTimeForDecreaseVelocity;

    public override void OnInit()
    {
        _controller = (Controller)Norveren.SceneController.GetInstance();
    }

    void Update()
    {
        if (!_controller.IsGameProceed())
        {
            return;
        }

        // currentLerpTime climbs to 1 over the first second of play, and perc scales the step from
        // it: at 0.5 s the van moves half a step, and after that it moves the full step.
        currentLerpTime += Time.deltaTime;
        if (currentLerpTime > lerpTime)
        {
            currentLerpTime = lerpTime;
        }        

        float perc = currentLerpTime / lerpTime;

        Vector3 newPosition = transform.localPosition + COEF_SPEED_INTERPOLATE * velocity * Time.timeScale * Vector3.right;
        transform.localPosition = Vector3.Lerp(transform.localPosition, newPosition, perc);

        if (_isTimeToDecreaseVelocity)
        {
            if (_currentTimeForDecreaseVelocity < MAX_TIME_DECREASE_VELOCITY)
            {
                _currentTimeForDecreaseVelocity += Time.deltaTime;
            }

            // Each frame lerps from the current speed with t = timer × 0.1, which reaches 1 at ten
            // seconds. Example: speed 25 with a timer of 0.5 gives 25 + (15 − 25) × 0.05 = 24.5.
            velocity = Mathf.Lerp(velocity, DEFAULT_VELOCITY, _currentTimeForDecreaseVelocity * DECREASE_VELOCITY_OFFSET);

            if (_currentTimeForDecreaseVelocity >= MAX_TIME_DECREASE_VELOCITY)
            {
                _isTimeToDecreaseVelocity = false;
                // Resetting the timer lets a later call to SmoothDecreaseVelocityToDefault start a
                // new ten-second ease.
                _currentTimeForDecreaseVelocity = 0;
            }
        }
    }

	public void SetDefaultVelocity ()
	{
		// This sets the speed to 15 at once, and an ease that is running keeps pulling toward 15.
		velocity = DEFAULT_VELOCITY;
	}

	public void SmoothDecreaseVelocityToDefault ()
    {
        // Update clears the flag once the speed is back at default, so later speed gains stay.
        _isTimeToDecreaseVelocity = true;
        
    }

	public void AddVelocity (float velocityValue)
	{
		velocity += velocityValue; 
        // The test is an exact float match. Steps of 0.25 or 0.5 from 15 give exact binary sums,
        // so 15 + 20 × 0.25 lands on 20 exactly and fires the event.
        if (velocity == VELOCITY)
	    {
            Debug.Log("MIDDLE VELOCITY");
            Dispatch(EVENT_ON_PASS_MIDDLE_VELOCITY, new Norveren.Event.GameEvent());
	    }
		// The cap comes after the equality test, so a step that jumps past 20 without landing on
		// it skips the event.
		if (velocity >= MAX_VELOCITY) {
			velocity = MAX_VELOCITY;
		}
	}

	public float GetVelocity()
	{
		return velocity; 
	}

    void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.tag == "Street")
        {
            Dispatch(EVENT_ON_BEFORE_STREET_PART_JUMP, new Norveren.Event.GameEvent(collider.gameObject));
            // The street piece jumps 294 units ahead, and the events on either side of the move
            // let listeners see it at its old and new positions.
            collider.gameObject.transform.position += STREET_LENGTH_STEP * Vector3.right;
            Dispatch(EVENT_ON_AFTER_STREET_PART_JUMP, new Norveren.Event.GameEvent(collider.gameObject));
        }

        if (collider.gameObject.name == "Left")
        {
            // Shields are children of mailboxes, so the parent object is the mailbox sent with the
            // event.
            GameObject mailBox = collider.gameObject.transform.parent.gameObject;
            Dispatch(EVENT_ON_COLLISION_ENTER_MAILBOX, new Norveren.Event.GameEvent(mailBox));
        }
        else if (collider.gameObject.name == "Right")
        {
            GameObject mailBox = collider.gameObject.transform.parent.gameObject;
            Dispatch(EVENT_ON_COLLISION_ENTER_MAILBOX, new Norveren.Event.GameEvent(mailBox));
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.name == "Left")
        {
            GameObject mailBox = collider.gameObject.transform.parent.gameObject;
            Dispatch(EVENT_ON_COLLISION_EXIT_MAILBOX, new Norveren.Event.GameEvent(mailBox));
        }
        else if (collider.gameObject.name == "Right")
        {
            GameObject mailBox = collider.gameObject.transform.parent.gameObject;
            Dispatch(EVENT_ON_COLLISION_EXIT_MAILBOX, new Norveren.Event.GameEvent(mailBox));
        }
    }

    public void EnableBlinkPostCar(float duration)
    {
        // The mesh turns off at 0 s and every 0.5 s after, and turns back on 0.25 s after each of
        // those, so it blinks a quarter second off and a quarter second on.
        InvokeRepeating("_DisableMeshPostCar", 0, BLINK_TIME);
        InvokeRepeating("_EnableMeshPostCar", ENABLE_MESH_TIME, BLINK_TIME);

        Invoke("_DisableBlinkPostCar", duration);
    }

    void _DisableBlinkPostCar()
    {
        CancelInvoke("_DisableMeshPostCar");
        CancelInvoke("_EnableMeshPostCar");
        // The mesh is left shown at the end, whatever point of the blink it was at.
        _EnableMeshPostCar();
    }

    void _EnableMeshPostCar()
    {
        postCarMesh.enabled = true;
    }

    void _DisableMeshPostCar()
    {
        postCarMesh.enabled = false;
    }

}
