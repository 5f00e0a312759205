/*
 * Holds a cached copy of one user's profile and keeps it in step with the server. Set posts
 * changed values and Get fetches a profile. Both pass the response to a private handler that, on
 * success, reads the "profile" object into the private fields and then calls the caller's callback
 * with that object. The Get* accessors return what the last successful response stored, and stay
 * null until one arrives.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Norveren.Cloud.User
{
    public class Profile
    {
        /// <summary>
        /// The user whose id and token the requests use.
        /// </summary>
        private readonly Norveren.Cloud.User.User _user;

        private object _avatar;
        private object _avatarHesh;
        private string _firstName;
        private string _lastName;
        private string _name;

        public Profile(Norveren.Cloud.User.User user)
        {
            _user = user;
        }

        public object GetAvatarHesh()
        {
            return _avatarHesh;
        }

        public object GetAvatar()
        {
            return _avatar;
        }

        public string GetName()
        {
            return _name;
        }

        public string GetLastName()
        {
            return _lastName;
        }

        /// <summary>
        /// profileParameters is sent as a list of pairs under "values", together with the user's
        /// token, to SERVER_URL + "/user/{id}/profile/".
        /// </summary>
        public void Set(
            List<KeyValuePair<string, object>> profileParameters,
            ApiClient.HandlerPostReceive OnSet = null)
        {
            Dictionary<string, object> requestPostParams =
                new Dictionary<string, object>();

            string userId = _user.GetId();
            string userToken = _user.GetToken();

            requestPostParams.Add("values", profileParameters);
            requestPostParams.Add("token", userToken);

            string targetUrl = ApiClient.SERVER_URL + "/user/" + userId + "/profile/";

            App.Api(targetUrl, requestPostParams,
            new ApiClient.HandlerReceive(OnReceiveSetProfile), OnSet);
        }

        private void OnReceiveSetProfile(
            Dictionary<string, object> result,
            ApiClient.HandlerPostReceive OnSet = null)
        {
            string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);
            
            if (errorMessage != string.Empty)
            {
                Debug.LogException(new Exception(errorMessage));
                if (OnSet != null) OnSet(new Exception(errorMessage));
                return;
            }

            // On success the callback receives the inner "profile" dictionary, not the whole
            // response. On failure it receives an Exception carrying the server's message, and the
            // cached fields keep their old values.
            result = (Dictionary<string, object>)result["profile"];

            // first_name, last_name and name must be non-null, or ToString throws. If, say,
            // last_name is null, _firstName has already been replaced while the remaining fields
            // keep their old values.
            _firstName = result["first_name"].ToString();
            _lastName = result["last_name"].ToString();
            _avatar = result["avatar"];
            _avatarHesh = result["avatar_hash"];
            _name = result["name"].ToString();

            if (OnSet != null) OnSet(result);
        }

        /// <summary>
        /// An empty userId fetches the signed-in user's own profile. Any other id fetches that
        /// user's profile, still sent with this user's token.
        /// </summary>
        public void Get(string userId = "", ApiClient.HandlerPostReceive OnGet = null)
        {
            Dictionary<string, object> requestGetParams =
                new Dictionary<string, object>();

            string getUserId = _user.GetId();

            if (userId != string.Empty)
            {
                getUserId = userId;
            }

            string userToken = _user.GetToken();

            requestGetParams.Add("token", userToken);

            string targetUrl = ApiClient.SERVER_URL + "/user/" + getUserId + "/profile/get/";

            App.Api(targetUrl, requestGetParams,
                new ApiClient.HandlerReceive(OnReceiveGetProfile), OnGet);
        }

        private void OnReceiveGetProfile(
            Dictionary<string, object> result,
            ApiClient.HandlerPostReceive OnGet = null)
        {
            string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);
            
            if (errorMessage != string.Empty)
            {
                Debug.LogException(new Exception(errorMessage));
                if (OnGet != null) OnGet(new Exception(errorMessage));
                return;
            }
            
            // The fetched profile overwrites the cached fields even when Get was called with
            // another user's id.
            result = (Dictionary<string, object>)result["profile"];

            _firstName = result["first_name"].ToString();
            _lastName = result["last_name"].ToString();
            _avatar = result["avatar"];
            _avatarHesh = result["avatar_hash"];
            _name = result["name"].ToString();
            if (OnGet != null) OnGet(result);
        }

        public string GetFirstName()
        {
            return _firstName;
        }

        public void Sync()
        {

        }
    }
}
