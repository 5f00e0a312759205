/*
 * Signs users up and logs them in, and carries the resulting id and token that the other cloud
 * classes read for their requests. The constructor is private, so a User exists only when
 * OnReceiveSignUp or OnReceiveLogIn builds one from a successful reply. Either path passes the new
 * User to the caller's callback, or null on failure.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Norveren.Cloud.User
{
    public class User
    {
        private const string ADRESS_AUTORIZE_USER = "/login/";        // Адрес авторизации пользователя
        private const string ADRESS_REGISTER_USER = "/users/";        // Адрес регистрации пользователя
        public const int ERROR_CODE_CONFLICT = 409;
        public delegate void HandlerUser(User user);

        /// <summary>
        /// Set once in the constructor and never changed, so a new token means a new User.
        /// </summary>
        private readonly string _userId = string.Empty;
        private readonly string _token = string.Empty;

        private User(string userId, string token)
        {
            _userId = userId;
            _token = token;
        }

        public static void SignUp(string login,
            string password,
            string networkId,
            ApiClient.HandlerPostReceive OnSignUp)
        {
            // The plain password is not sent. The server gets the MD5 hash of the password joined
            // with the app secret, and LogIn hashes the same way, so both must agree for a login
            // to match.
            password = App.GetInstance().GetApiClient().GetMd5Hash(
                password + App.GetInstance().GetAppSecret());

            Dictionary<string, object> parametersRegister =
                new Dictionary<string, object>();

            parametersRegister.Add("code", login);
            parametersRegister.Add("password", password);
            parametersRegister.Add("id_network", networkId);

            string targetUrl = ApiClient.SERVER_URL + ADRESS_REGISTER_USER;

            App.Api(targetUrl, parametersRegister, new ApiClient.HandlerReceive(OnReceiveSignUp), OnSignUp);
        }

        private static void OnReceiveSignUp(Dictionary<string, object> result,
            ApiClient.HandlerPostReceive OnSignUp)
        {
            string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

            if (errorMessage != string.Empty)
            {
                Debug.LogException(new Exception(errorMessage));
                OnSignUp(null);
                return;
            }

            // The casts need "token" and "id" to be JSON strings at the top level of the reply. A
            // numeric id would throw InvalidCastException.
            string userToken = (string)result["token"];
            string userId = (string)result["id"];

            User user = new User(userId, userToken);

            OnSignUp(user);
        }

        public static void LogIn(string login,
            string password,
            string networkId,
            ApiClient.HandlerPostReceive OnLogIn)
        {
            password = App.GetInstance().GetApiClient().GetMd5Hash(
                password + App.GetInstance().GetAppSecret());

            Dictionary<string, object> parametersLogin =
                new Dictionary<string, object>();
            parametersLogin.Add("code", login);
            parametersLogin.Add("password", password);
            parametersLogin.Add("id_network", networkId);

            string targetUrl = ApiClient.SERVER_URL + ADRESS_AUTORIZE_USER;

            App.Api(targetUrl, parametersLogin,
                new ApiClient.HandlerReceive(OnReceiveLogIn), OnLogIn);
        }

        private static void OnReceiveLogIn(Dictionary<string, object> result,
            ApiClient.HandlerPostReceive OnLogIn)
        {
            string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

            if (errorMessage != string.Empty)
            {
                // Unlike sign-up, a failed login is not logged; the callback just gets null.
                OnLogIn(null);
                return;
            }

            // Login replies nest the user under "user", whereas sign-up replies carry token and id
            // at the top level.
            result = (Dictionary<string, object>)result["user"];
            string userToken = (string)result["token"];
            string userId = (string)result["id"];

            User user = new User(userId, userToken);

            OnLogIn(user);
        }

        public string GetId()
        {
            return _userId;
        }

        public string GetToken()
        {
            return _token;
        }
    }
}
