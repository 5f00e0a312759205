/*
 * Game mode that uses the Package resource as its item and places items sideways by 5, 9 or 13
 * units. Building it adds the tutorial component only while the NonFirstStartSecondMode player
 * pref is absent; SecondGameModeTutorial writes that key when the tutorial ends.
 */
using UnityEngine;

public class SecondGameMode : GameMode
{
    MainController _controller;
    
    public SecondGameMode()
    {
        _controller = (MainController)MainController.GetInstance();
    

        if (_IsFirstStartThisMode())
        {
            Debug.Log("Here is tutorial starter point");
            _controller.gameObject.AddComponent<SecondGameModeTutorial>();
        }
    }

    public override GameObject GetGameItem()
    {
        return (GameObject)Resources.Load("Package");
    }

    public override void ShotPaper()
    {

    }

    public override Vector3 GetOffsetLeftMailBox()
    {
        // Random.Range(0, 3) picks index 0, 1 or 2, so the offset is 5, 9 or 13 units along
        // negative z. The right side mirrors this along positive z.
        int[] waySides = {5, 9, 13};
        int rand = Random.Range(0, waySides.Length);
        return Vector3.back * waySides[rand];
    }

    public override Vector3 GetOffsetRightMailBox()
    {
        int[] waySides = {5, 9, 13};
        int rand = Random.Range(0, waySides.Length);
        return Vector3.forward * waySides[rand];
    }
    

    private bool _IsFirstStartThisMode()
    {
        return !(PlayerPrefs.HasKey("NonFirstStartSecondMode"));
    }
}
