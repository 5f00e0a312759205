/*
 * Contract for a game mode: the item prefab to spawn, the paper shot, and per-side mailbox
 * offsets.
 */
using Norveren.Event;
using UnityEngine;

public abstract class  GameMode : EventDispatcher
{
	public abstract GameObject GetGameItem ();

	public abstract void ShotPaper ();

	public abstract Vector3 GetOffsetLeftMailBox ();

	public abstract Vector3 GetOffsetRightMailBox ();
}
