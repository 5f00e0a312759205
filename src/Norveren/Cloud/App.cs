/*
 * Holds the single connected cloud application and routes every API call through its ApiClient.
 * Connect authorizes once under a lock: it creates the instance and client, sends the id plus an
 * MD5 key of 'id_secret', and on reply stores the session id so later requests are signed. Api
 * requires that connection and wraps the caller's receive handler so an incorrect-login error
 * raises OnCloudFailure before the caller's handler runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Norveren.Cloud
{
		public class App
		{
				public event Action OnCloudFailure;

				private const string ADRESS_AUTORIZE_APP = "/auth/";

				private static volatile App _instance;

				private readonly string _appId;
				private readonly string _appSecret;

				private ApiClient _apiClient;

				private static readonly System.Object _lock = new System.Object ();
				

				private App( string appId, string appSecret)
				{
						_appId = appId;
						_appSecret = appSecret;
				}

				/// <summary>
				/// Double-checked lock: the outer test avoids locking once connected, the inner one
				/// stops two threads from both authorizing. A call made after a connection exists
				/// throws.
				/// </summary>
				public static void Connect(string applicationId, string applicationSecret, ApiClient.HandlerPostReceive OnConnected)
				{
						if (!_IsConnected())
						{
								lock (_lock)
								{
										if (!_IsConnected())
										{
												Auth(applicationId, applicationSecret, OnConnected);
										}
								}
						}
						else
						{
								throw new Exception("Already Connected");               
						}
				}

				private static void Auth(string applicationId, string applicationSecret, ApiClient.HandlerPostReceive OnConnected = null)
				{
						//Auth
						string url = ApiClient.SERVER_URL + ADRESS_AUTORIZE_APP;

						var parameters = new Dictionary<string, object>();
						ApiClient apiClient = new ApiClient(applicationId, applicationSecret);
						// The instance and its client must be set before _GetKeyHeshAutorize,
						// which reads both; the instance also counts as connected from here on,
						// before the server has answered.
						_instance = new App (applicationId, applicationSecret);
						_instance._apiClient = apiClient;

						string keyHash = _GetKeyHeshAutorize();

						parameters.Add("id", applicationId);
						parameters.Add("key", keyHash);

						apiClient.Get(url, parameters, OnReceiveAuth, OnConnected);
				}

				/// <summary>
				/// OnConnected gets the int error code for an incorrect login, an Exception for any
				/// other error, or null once the sid is stored; it must not be null.
				/// </summary>
				private static void OnReceiveAuth(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnConnected)
				{
						string message = GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

						if (result.ContainsKey("error"))
						{
								
								result = (Dictionary<string, object>) result["error"];
								
								
								int code = Convert.ToInt32(result["code"]);

								if (code == (int)ApiError.AUTH_INCORRECT_LOGIN)
								{
										OnConnected(code);
										return;
								}
						}

						if (message != string.Empty)
						{
								Debug.LogException(new Exception(message));
								OnConnected(new Exception(message));
								return;
						}

						_instance._apiClient.SetSid((string)result["sid"]); 
						OnConnected(null);
				}

				private static string _GetKeyHeshAutorize()
				{
						string id = _instance.GetAppId();
						string key = _instance.GetAppSecret() ;

						string stringForHesh = id + "_" + key;

						return _instance._apiClient.GetMd5Hash(stringForHesh);
				}


				private static bool _IsConnected()
				{
						return (_instance != null);
				}			

				/*
				 * call App class as static
				 */
				public static void Api(string url ,Dictionary<string, object> parameters, ApiClient.HandlerReceive OnReceive = null ,ApiClient.HandlerPostReceive OnPostReceive = null)
				{
						ApiClient.HandlerReceive tempOnReceive = null;


						if(!_IsConnected()) {
								throw new Exception("First of all used method connected");
						}
						//RebuildOnReceive if not null		
						if(OnReceive != null) {		
								tempOnReceive = new ApiClient.HandlerReceive(OnReceive);
								OnReceive = null;
						}


						// Added first so it runs ahead of the caller's handler in the combined
						// delegate; reassigning result here does not change the dictionary the
						// caller's handler receives.
						OnReceive +=  delegate(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPostReceiver) {
								if(! result.ContainsKey("error")) return;

								result = (Dictionary<string, object>)result["error"];
								int code = Convert.ToInt32(result["code"]);

								if (code == (int)ApiError.AUTH_INCORRECT_LOGIN) {
									
										Debug.Log("_HandlerError::Call [OnCloudFailure] " + _instance);
										if (_instance.OnCloudFailure != null) _instance.OnCloudFailure();
								}
						};

					

						// Adding a null tempOnReceive leaves the error check as the only handler.
						OnReceive = OnReceive + tempOnReceive;
						_instance._apiClient.Get(url, parameters, OnReceive, OnPostReceive); 
				}

				/// <summary>
				/// Clears the shared instance even though it is called on an object, so the next
				/// Connect authorizes again.
				/// </summary>
				public void Reset()
				{
						_instance = null;
				}

				public static App GetInstance()
				{
						if (_instance == null) return null;

						return _instance;
				}

				public string GetAppId()
				{
						return _appId;
				}

				public string GetAppSecret()
				{
						return _appSecret;
				}

				public ApiClient GetApiClient() {
						return _instance._apiClient;
				}
		}
}
