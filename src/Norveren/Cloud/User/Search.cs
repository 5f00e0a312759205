/*
 * Searches users by network id and, if codes are given, by a list of codes. SearchUser builds the
 * filter fields and posts them to SERVER_URL + "/users/search/" without a token. OnReceiveSearch
 * reduces each returned user to its id, code and network id before calling OnSearch.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Norveren.Cloud.User
{
    public class Search
    {
        public void SearchUser(int idNetwork, ApiClient.HandlerPostReceive OnSearch, List<string> codes = null)
        {
            // Uses a list of pairs rather than a dictionary, because every code adds another pair
            // with the same key.
            List<KeyValuePair<string, object>> fields = new List<KeyValuePair<string, object>>();
            KeyValuePair<string, object> kv = new KeyValuePair<string, object>("id_network", idNetwork);
            fields.Add(kv);

            int i = 0;
            if (codes != null)
            {
                foreach (string code in codes)
                {
                    // Each code is paired with its index. For codes ["a", "b"] the fields become
                    // ("id_network", n), ("code%26IN", ["0", "a"]) and ("code%26IN", ["1", "b"]).
                    string[] codesList = new string[] { Convert.ToString(i), code };
                    i++;

                    kv = new KeyValuePair<string, object>("code%26IN", codesList);
                    fields.Add(kv);
                }
            }

            string targetUrl = ApiClient.SERVER_URL + "/users/search/";

            Dictionary<string, object> requestPostParams =
                new Dictionary<string, object>();

            requestPostParams.Add("fields", fields);

            App.Api(targetUrl, requestPostParams,
                new ApiClient.HandlerReceive(OnReceiveSearch), OnSearch);
        }

        /// <summary>
        /// OnSearch is called without a null check, so SearchUser needs a non-null callback. The
        /// callback receives an Exception on error, or a list with one dictionary per user in which
        /// "id" has been turned into a string.
        /// </summary>
        private void OnReceiveSearch(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnSearch)
        {
            string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

            if (errorMessage != string.Empty)
            {
                Debug.LogException(new Exception(errorMessage));
                OnSearch(new Exception(errorMessage));
                return;
            }

            List<object> users = (List<object>)result["users"];

            List<Dictionary<string, object>> usersFind = new List<Dictionary<string, object>>();

            foreach (object itemUser in users)
            {
                Dictionary<string, object> userResult = (Dictionary<string, object>)itemUser;
                Dictionary<string, object> userFind = new Dictionary<string, object>();
                userFind.Add("id", userResult["id"].ToString());
                userFind.Add("code", userResult["code"]);
                userFind.Add("id_network", userResult["id_network"]);
                usersFind.Add(userFind);
            }

            Debug.Log("))))))))" + Json.Serialize(usersFind));
            OnSearch(usersFind);
        }
    }
}
