/*
 * Tracks whether a thrown paper entered a MailBox-tagged trigger during its flight. A hit
 * dispatches EVENT_PAPER_HIT_MAILBOX at once and hides the paper for one second.
 * CheckPaperInMailBox, called when the flight ends, dispatches EVENT_PAPER_MISS_MAILBOX if no hit
 * was seen and clears the flag for the next throw.
 */
using UnityEngine;
using Norveren;
using Norveren.Event;

public class PaperDetectComponent : SceneComponent 
{
	public const string EVENT_PAPER_HIT_MAILBOX = "on_paper_hit_mailbox";
	public const string EVENT_PAPER_MISS_MAILBOX = "on_paper_miss_mailbox";
	bool _isCollisionMailBox;

	void OnTriggerEnter(Collider other) 
	{
		if(other.gameObject.tag == "MailBox")
		{
		   Dispatch(EVENT_PAPER_HIT_MAILBOX, new GameEvent(this));
		   HidePaperOnTime(1f);
			_isCollisionMailBox = true; 
		}
	}

	/// <summary>
	/// Turning off the collider along with the renderer keeps the same paper from triggering again
	/// while hidden.
	/// </summary>
	private void HidePaperOnTime(float time)
	{
		_HidePaper();
		_ShowPaperWithDelay(time);
	}
	
	private void _ShowPaperWithDelay(float time)
	{
		Invoke("_ShowPaper", time);
	}
	private void _ShowPaper()
	{
		gameObject.GetComponent<MeshRenderer>().enabled = true;
		gameObject.GetComponent<SphereCollider>().enabled = true;
	}
	private void _HidePaper()
	{
		gameObject.GetComponent<MeshRenderer>().enabled = false;
		gameObject.GetComponent<SphereCollider>().enabled = false;
	}
	public void CheckPaperInMailBox()
	{
		if(!_isCollisionMailBox)
		{
			Dispatch(EVENT_PAPER_MISS_MAILBOX, new GameEvent(this));
		}

		_isCollisionMailBox = false;
	}
}
