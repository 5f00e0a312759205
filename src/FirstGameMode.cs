/*
 * Game mode that spawns the MailBox prefab, passes paper shots on to the scene's controller, and
 * adds no offset to mailbox positions.
 */
using Norveren;
using UnityEngine;

public class FirstGameMode : GameMode
{
    MainController _controller;
    
    public FirstGameMode()
    {
        // The cast throws InvalidCastException unless the scene controller singleton is a
        // MainController.
        _controller = (MainController)SceneController.GetInstance();
    }
    
    public override GameObject GetGameItem()
    {
        return (GameObject) Resources.Load("MailBox");
    }

    public override void ShotPaper()
    {
        _controller.ShotPaper();
    }

    public override Vector3 GetOffsetLeftMailBox()
    {
        return Vector3.zero;
    }

    public override Vector3 GetOffsetRightMailBox()
    {
        return Vector3.zero;
    }
}
