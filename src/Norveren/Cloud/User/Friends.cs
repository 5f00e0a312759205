/*
 * Wraps the friends endpoints of the cloud API for one signed-in user. Each static method builds a
 * URL from ApiClient.SERVER_URL and the user's id, puts the user's token in the request parameters
 * and hands both to App.Api. Add and Remove pass no handlers, so their responses are not read.
 * Load passes OnReceiveLoadListFriend, which turns the "friends" array into InfoFriend records and
 * gives the list to the caller's callback.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Norveren.Cloud.User
{
    public class Friends
    {
        /// <summary>
        /// One friend entry as read from the server. The avatar fields keep the raw decoded JSON
        /// values, so they may hold a string, null or another type.
        /// </summary>
        public class InfoFriend
        {
            public string id_friend = null;  // Идентификатор друга
            public string id_friend_code = null;  // Код, по которому вошел друг
            public string name;  // Полное имя пользователя
            public string first_name;  // Имя пользователя
            public string last_name;  // Фамилия пользователя
            public object avatar;  // URL аватара
            public object avatar_hesh;  // Хэш аватара
        }

        public Friends()
        {
        }

        public static void Add(Norveren.Cloud.User.User user, int idFriend)
        {
            Dictionary<string, object> parameters =
                new Dictionary<string, object>();

            string userId = user.GetId();
            string userToken = user.GetToken();
            // For a user id of "42" the request goes to SERVER_URL + "/user/42/friends/add/".
            string targetUrl = ApiClient.SERVER_URL + "/user/" + userId + "/friends/add/";

            parameters.Add("id_friend", idFriend);
            parameters.Add("token", userToken);

            App.Api(targetUrl, parameters, null, null);
        }

        public static void Load(Norveren.Cloud.User.User user, ApiClient.HandlerPostReceive OnLoad = null)
        {
            Dictionary<string, object> parameters =
                new Dictionary<string, object>();

            string userId = user.GetId();
            string userToken = user.GetToken();
            string targetUrl = ApiClient.SERVER_URL + "/user/" + userId + "/friends/";
            parameters.Add("token", userToken);

            App.Api(targetUrl, parameters, new ApiClient.HandlerReceive(Friends.OnReceiveLoadListFriend), OnLoad);
        }

        /// <summary>
        /// Calls OnLoad with one of two things: an Exception built from the server's error message,
        /// or a List&lt;InfoFriend&gt; in the order the server listed the friends. A non-empty
        /// error message marks the request as failed.
        /// </summary>
        private static void OnReceiveLoadListFriend(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnLoad = null)
        {
            string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

            if (errorMessage != string.Empty)
            {
                Debug.LogException(new Exception(errorMessage));
                if (OnLoad != null) OnLoad(new Exception(errorMessage));
				return;
            }

            List<InfoFriend> ret = new List<InfoFriend>();
            List<object> friends = (List<object>)result["friends"];

            foreach (object itemFriend in friends)
            {
                Dictionary<string, object> friend = (Dictionary<string, object>)itemFriend;

                InfoFriend item = new InfoFriend();

                // Every key read here must be present and non-null in each entry. A missing key
                // throws KeyNotFoundException and a null value throws on ToString, and then no
                // list is delivered.
                item.id_friend = friend["id_friend"].ToString();
                item.id_friend_code = friend["id_friend_code"].ToString();
                item.name = friend["name"].ToString();
                item.first_name = friend["first_name"].ToString();
                item.last_name = friend["last_name"].ToString();
                item.avatar = friend["avatar"];
                item.avatar_hesh = friend["avatar_hesh"];

                ret.Add(item);
            }

            if (OnLoad != null) OnLoad(ret);
        }

        public static void Remove(Norveren.Cloud.User.User user, int idFriend)
        {
            Dictionary<string, object> parameters =
                new Dictionary<string, object>();

            string userId = user.GetId();
            string userToken = user.GetToken();
            string targetUrl = ApiClient.SERVER_URL + "/user/" + userId + "/friends/remove/";
            parameters.Add("id_friend", idFriend);
            parameters.Add("token", userToken);

            App.Api(targetUrl, parameters, null, null);
        }
    }
}
