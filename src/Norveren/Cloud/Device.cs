/*
 * Calls the per-user device and push endpoints for a cloud User, always sending the user's token
 * and building URLs from the user's id. Each request goes through App.Api, so a connection must
 * exist first; the private handlers turn the reply into the value given to the caller's callback,
 * null on any error. The platform sent is fixed to 'android' by the constructor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Norveren.Cloud
{
		public class Device
		{
				private Norveren.Cloud.User.User _user;
				private string _platform = string.Empty;

				public Device(Norveren.Cloud.User.User user)
				{
						_user = user;
						_platform = "android";
				}


				public void Register(string deviceId, ApiClient.HandlerPostReceive OnRegisterer, bool unique = false)
				{
						var parameters = new Dictionary<string, object>();
						parameters.Add("id", deviceId);
						parameters.Add("token", _user.GetToken());
						parameters.Add("platform", _platform);

						// 'unique' is sent as '1' only when requested and is left out otherwise.
						if (unique) {
								parameters.Add("unique", "1");
						}


						string url = ApiClient.SERVER_URL + "/user/" + _user.GetId() + "/device/register/";
						App.Api(url, parameters, _OnReceiveRegisterer, OnRegisterer);
				}

				/// <summary>
				/// On success the callback gets the response's 'item' dictionary; the lookup throws
				/// KeyNotFoundException if a reply without an error lacks 'item'.
				/// </summary>
				private void _OnReceiveRegisterer(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnRegisterer)
				{
						string message = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

						if (message != string.Empty) {
								
								Debug.LogError("Error register divice");
								OnRegisterer(null);
								return;
						}

	
						Dictionary<string, object> item = (Dictionary<string, object>)result["item"];

						OnRegisterer(item);
				}

				public void UnRegister(string deviceId, ApiClient.HandlerPostReceive OnUnRegisterer)
				{
						var parameters = new Dictionary<string, object>();
						parameters.Add("id", deviceId);
						parameters.Add("token", _user.GetToken());
						parameters.Add("platform", _platform);

				
						string url = ApiClient.SERVER_URL + "/user/" + _user.GetId() + "/device/unregister/";
						App.Api(url, parameters, _OnReceiveUnRegisterer, OnUnRegisterer);
				}

				private void _OnReceiveUnRegisterer(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnUnRegisterer)
				{
						string message = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);
						
						if (message != string.Empty) {							
								Debug.LogError("Error unregisterer divice");
								OnUnRegisterer(null);
								return;
						}

						// Unlike registration, the whole response dictionary is passed on.
						OnUnRegisterer(result);
				}


				public void PushMessage(string recipientId, string message, ApiClient.HandlerPostReceive OnPush)
				{
						var parameters = new Dictionary<string, object>();
						// A list value is sent nested: with message 'hi' and recipient 42 the
						// query holds '&object%5Bmessage%5D=hi&recipient=42&token=...', and the
						// signing string 'object=message=hirecipient=42token=...'.
						var objectParameters = new List<KeyValuePair<string, object>> (); 
					
						objectParameters.Add(new KeyValuePair<string, object>("message", message));

						parameters.Add("recipient", recipientId);
						parameters.Add("object", objectParameters);
						parameters.Add("token", _user.GetToken());

						var url = ApiClient.SERVER_URL + "/user/" + _user.GetId() + "/push/add/";
						App.Api(url, parameters, _OnReceivePush, OnPush);
				}


				private void _OnReceivePush(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPush)
				{
						string message = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);
						
						if (message != string.Empty) {							
								Debug.LogError("Error unregisterer divice");
								OnPush(null);
								return;
						}
						
						// Gets the whole response on success, null on error.
						OnPush(result);
				}
		}
}
