// Stand-in for the VoxelBusters Native Plugins: RateMyApp.AskForReview and the demo
// SharingDemo.ShareURLUsingShareSheet only print what the device would show.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public class RateMyApp : MonoBehaviour
    {
        public void AskForReview()
        { Debug.Log("RateMyApp: the device asks \"Enjoying the app? Rate it in the store.\" [Rate] [Later] [No, thanks]"); }
    }
}

namespace VoxelBusters.NativePlugins.Demo
{
    public class SharingDemo : MonoBehaviour
    {
        public void ShareURLUsingShareSheet(string text) { Debug.Log("SharingDemo: the share sheet shows \"" + text + "\""); }
    }
}
