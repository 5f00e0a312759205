// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB.Init and FB.ShareLink. After Init
// a share is "posted" (the result holds a new "postId"); before Init the result holds an "error".
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult { IDictionary<string, object> ResultDictionary { get; } }

    public interface IShareResult : IResult { }

    public static class FB
    {
        static int _posts;

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Initialization here is immediate and takes no callback, while the real FB.Init completes
        /// asynchronously and reports through an init callback.
        /// </summary>
        public static void Init() { IsInitialized = true; Debug.Log("FB.Init: Facebook SDK initialized"); }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "",
            Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            var result = new Dictionary<string, object>();
            if (IsInitialized)
            {
                _posts++;
                result["postId"] = "post_" + _posts;
                Debug.Log("FB.ShareLink: posted [" + contentTitle + "] \"" + contentDescription + "\" link " + contentURL
                    + " picture " + photoURL + " as " + result["postId"]);
            }
            else
            {
                result["error"] = "FB.Init() has not been called";
                Debug.Log("FB.ShareLink: not shared, FB.Init() has not been called");
            }
            if (callback != null) callback(new ShareResult(result));
        }

        class ShareResult : IShareResult
        {
            public ShareResult(IDictionary<string, object> dict) { ResultDictionary = dict; }
            public IDictionary<string, object> ResultDictionary { get; private set; }
        }
    }
}
