/*
 * Every frame, places the camera 10 units past the mail man on local x, reusing the camera's own
 * world y and z.
 */
using UnityEngine;

using Norveren;

public class TargetCameraComponent : SceneComponent
{
    public GameObject mailMan;

	private void Update ()
	{
        transform.localPosition = new Vector3(mailMan.transform.localPosition.x + 10, transform.position.y, transform.position.z);
	}
}
