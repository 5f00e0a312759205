// Stand-in for the AdColony plug-in: configured zones always have a rewarded (V4VC) video, and
// playing it reports OnVideoFinished(true) then OnV4VCResult(true, "Continue", 1).
using System.Collections.Generic;
using UnityEngine;

public static class AdColony
{
    public delegate void VideoFinishedDelegate(bool ad_shown);
    public delegate void V4VCResultDelegate(bool success, string name, int amount);

    public static VideoFinishedDelegate OnVideoFinished;
    public static V4VCResultDelegate OnV4VCResult;

    static readonly HashSet<string> _zones = new HashSet<string>();

    public static void Configure(string appVersion, string appId, params string[] zoneIds)
    {
        _zones.Clear();
        if (zoneIds != null)
            foreach (string zone in zoneIds)
                if (zone != null) _zones.Add(zone);
        Debug.Log("AdColony.Configure: app " + appId + " version " + appVersion + ", zones " + string.Join(", ", _zones));
    }

    public static bool IsV4VCAvailable(string zoneId) { return zoneId != null && _zones.Contains(zoneId); }

    public static void OfferV4VC(bool postPopup, string zoneId)
    {
        if (!IsV4VCAvailable(zoneId)) { Debug.Log("AdColony.OfferV4VC: zone " + zoneId + " is not configured"); return; }
        Debug.Log("AdColony.OfferV4VC: the player accepts the offer to watch a video for a Continue");
        Play(postPopup, zoneId);
    }

    public static bool ShowV4VC(bool postPopup, string zoneId)
    {
        if (!IsV4VCAvailable(zoneId)) { Debug.Log("AdColony.ShowV4VC: zone " + zoneId + " is not configured"); return false; }
        Play(postPopup, zoneId);
        return true;
    }

    /// <summary>
    /// Both delegates run before ShowV4VC or OfferV4VC returns, while the real plug-in calls them
    /// later, once the video has closed.
    /// </summary>
    static void Play(bool postPopup, string zoneId)
    {
        Debug.Log("AdColony: playing the rewarded video of zone " + zoneId);
        if (OnVideoFinished != null) OnVideoFinished(true);
        if (postPopup) Debug.Log("AdColony: popup \"You earned 1 Continue\"");
        if (OnV4VCResult != null) OnV4VCResult(true, "Continue", 1);
    }
}
