/*
 * Base for spawnable street items: subclasses take a respawn position and a side and report
 * whether they hold a newspaper.
 */
using Norveren;
using UnityEngine;

public abstract class GameItem : SceneComponent
{
    public const string EVENT_ON_BECAME_INVISIBLE = "on_became_invisible";

    public enum SideGameItem
    {
        Left,
        Right
    }

    public abstract void SetPositionForRespawn(Vector3 position);

    public abstract void SetSide(SideGameItem side);

    public abstract bool IsContainsNewsPaper();
}
