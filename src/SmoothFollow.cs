/*
 * Keeps the camera a fixed distance behind its target and eases its yaw and height toward the
 * target's each frame, then points it at the target. It also pins the target's y and z to their
 * values at Start, so the target moves only along x.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Smooth Follow")]

public class SmoothFollow : MonoBehaviour
{
    public Transform target;
    public float distance = 10.0f;
    public float height = 5.0f;
    public float heightDamping = 2.0f;
    public float rotationDamping = 3.0f;

    private Vector3 _startPosition;
    private float currentLerpTime;
    private float lerpTime = 1f;
    private MainController _controller;
	// Use this for initialization
	public void Start ()
    {
	    _startPosition = target.transform.position;
        _controller = (MainController)Norveren.SceneController.GetInstance();
	}

     void LateUpdate ()
    {
        if (!target)
        {
            return;
        }   

        // This writes to the target itself. Doing it in LateUpdate means it runs after the frame's
        // movement.
        target.position = new Vector3(target.position.x, _startPosition.y, _startPosition.z);  

        float wantedRotationAngle = target.eulerAngles.y;
        float wantedHeight = target.position.y + height;

        float currentRotationAngle = transform.eulerAngles.y;
        float currentHeight = transform.position.y;

        // Each easing factor is its damping times the frame time. At 60 fps, heightDamping 2
        // closes about 3 percent of the remaining gap per frame.
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

        Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        transform.position = target.position;
        // With yaw 0, distance 10 and height 5, a target at (x, 0, 0) settles with the camera at
        // (x, 5, -10).
        transform.position -= currentRotation * Vector3.forward * distance;

        transform.position = new Vector3(transform.position.x, currentHeight, transform.position.z);
        transform.LookAt(target);
    }
}
