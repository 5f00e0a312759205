/*
 * Throws a paper along a ballistic arc from a start point to a target 9 units to one side, then
 * removes itself. Fly sets gravity from the throw speed and picks the target. The coroutine then
 * works out the launch speed for the fixed firing angle, moves the paper each frame and dispatches
 * a finished event that carries the paper.
 */
using System.Collections;
using System.Collections.Generic;
using Norveren;
using Norveren.Event;
using UnityEngine;

public class FlyPaperComponent : SceneComponent {

    public const string EVENT_FINISHED_FLY = "on_fly_finished";

    private const float COEF_VELOCITY = 20f;

    private Vector3 _target;
    private Transform _paper;
    private Vector3 _startPosition;

    public float xOffset = 0;
    public float firingAngle = 35;
    public float gravity = 50;
    public float zOffset = -9.0f;

    public void Fly(Transform paper, Vector3 startPosition, bool isLeft, float velocity)
    {
        gravity = velocity * COEF_VELOCITY;
        _paper = paper;
        _startPosition = startPosition;

        // The coroutine yields before it reads _target, so the target assigned below is already
        // set when the coroutine resumes.
        StartCoroutine(SimulateProjectile());

        if (isLeft)
        {
            zOffset = 9.0f;
        }
        _target = _startPosition + new Vector3(xOffset, 0.0f, zOffset);
    }

    IEnumerator SimulateProjectile()
    {   
        yield return new WaitForSeconds(0);

        _paper.position = _startPosition;

        // Example: velocity 15 gives gravity 300, and the distance is 9 at an angle of 35, so
        // speed squared is 9*300/sin70 ≈ 2873. That gives a speed of about 53.6, Vx ≈ 43.9 and a
        // flight of about 0.2 s.
        float target_Distance = Vector3.Distance(_paper.position, _target);

        // Calculate the velocity needed to throw the object to the target at specified angle.
        float projectile_Velocity = target_Distance / (Mathf.Sin(2 * firingAngle * Mathf.Deg2Rad) / gravity);

        // Extract the X  Y componenent of the velocity
        float Vx = Mathf.Sqrt(projectile_Velocity) * Mathf.Cos(firingAngle * Mathf.Deg2Rad);
        float Vy = Mathf.Sqrt(projectile_Velocity) * Mathf.Sin(firingAngle * Mathf.Deg2Rad);

        // Calculate flight time.
        float flightDuration = target_Distance / Vx;

        // Rotate projectile to face the target.
        _paper.rotation = Quaternion.LookRotation(_target - _paper.position);

        float elapse_time = 0;

        while (elapse_time < flightDuration)
        {
            if (_paper != null)
            {
                // Translate works in local space, and the rotation above points local z at the
                // target, so z carries the paper forward while y first rises and then falls.
                _paper.Translate(0, (Vy - (gravity * elapse_time)) * Time.deltaTime, Vx * Time.deltaTime);
            }

            elapse_time += Time.deltaTime;

            yield return null;
        }

		Dispatch (EVENT_FINISHED_FLY, new GameEvent (_paper));
		DestroyImmediate(this);
    }
}
