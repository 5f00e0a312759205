/*
 * A roadside package. When the mailman touches it, it plays an animation chosen by side and counts
 * a miss through MainController.AddGameItem. When it leaves the camera view, it awards a point and
 * reports a mailbox exit, which never counts as a miss because IsContainsNewsPaper always returns
 * true. It then moves to the position set by SetPositionForRespawn and dispatches
 * EVENT_ON_BECAME_INVISIBLE so the controller recycles it.
 */
using UnityEngine;

public class Package : GameItem 
{
	private BoxCollider _colider;
	private Vector3 _newPosition;
	private SideGameItem side;
	private MainController _controller;
	/// <summary>
	/// Set on the first mailman contact so each pass counts at most one hit; cleared when the
	/// package leaves view.
	/// </summary>
	private bool _isDeactivateTrigger;
	
	public override void SetPositionForRespawn(Vector3 position)
	{
		_newPosition = position;
	}
	
	public override void SetSide(SideGameItem side)
	{
		this.side = side;
	}
	
	public override bool IsContainsNewsPaper()
	{
		return true; 
	}
	
	void Start () 
	{
		_controller = (MainController)Norveren.SceneController.GetInstance();
		_colider = GetComponent<BoxCollider>();
	}
	
	void OnTriggerEnter(Collider collider) 
	{
		if(_isDeactivateTrigger){
			return;
		}
		
		if (collider.gameObject.tag == "MailMan")
		{
			_isDeactivateTrigger = true;
			SwiperComponent swipeComponent = _controller.GetComponent<SwiperComponent>();
			// Positive when the mailman is further along z. Example: mailman at 5 and package at 3
			// give 2 and the IsRight trigger; equal z outside the center lane triggers nothing.
			float deltaPosition = _controller.mailMan.transform.position.z - transform.position.z;
			GameObject mesh = transform.Find("Mesh").gameObject;
			Animator animComponent = mesh.GetComponent<Animator>();
			
			if(swipeComponent.IsMailManInCenterSideRoad())
			{
				animComponent.SetTrigger("IsForward");
			}
			else if(deltaPosition > 0)
			{
				animComponent.SetTrigger("IsRight");
			}
			else if(deltaPosition < 0)
			{
				animComponent.SetTrigger("IsLeft");
			}
			
			_controller.AddGameItem();
		}
	}
	
	void OnBecameVisible ()
	{
	}
	
	void OnBecameInvisible ()
	{
		_isDeactivateTrigger = false;
		GameObject mesh = transform.Find("Mesh").gameObject;
		
		// Only a mesh moved off x 0 is sent back to idle.
		if(mesh.transform.localPosition.x != 0)
		{
			Animator animComponent = mesh.GetComponent<Animator>();
			animComponent.SetTrigger("IsIdle");
		}
		
		_controller.AddScore();
		_controller.mailMan.Dispatch(MailMan.EVENT_ON_COLLISION_EXIT_MAILBOX, new Norveren.Event.GameEvent(gameObject));
		
		gameObject.transform.position = _newPosition;
		Dispatch(EVENT_ON_BECAME_INVISIBLE, new Norveren.Event.GameEvent(this));
	}
}
