/*
 * Hosts asynchronous API requests on one lazily created GameObject that survives scene loads. Each
 * ApiClient.Get adds a fresh AsynkRequest component there; Unity's Start then launches a WWW
 * coroutine that parses the JSON reply, raises OnReceive with the post-receive callback, and
 * removes the component. Network failures are turned into the same error shape the server uses, so
 * handlers need only one error path.
 */
using UnityEngine;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;


namespace Norveren.Cloud
{
	internal class CloudBuilderComponent
	{
		public const string CLOUD_OBJECT_NAME = "CloudObject";


		private static GameObject _cloudObject;

		public CloudBuilderComponent() { }


		public static T AddComponent<T>() where T : MonoBehaviour
		{
			return _GetCloudObject().AddComponent<T>();
		}

		/// <summary>
		/// Returns the component already on the shared object, adding one only when none exists.
		/// </summary>
		public static T GetComponent<T>() where T : MonoBehaviour
		{

			var owner = _GetCloudObject();
		
			var componentT = owner.GetComponent<T>();
			
			if(componentT == null) {
				componentT = owner.AddComponent<T>();
			}
			return componentT;

		}

		private static GameObject _GetCloudObject()
		{
			if(_cloudObject == null) {
				_cloudObject = new GameObject(CLOUD_OBJECT_NAME);
				// Keeps the object, and any request still running on it, alive across scene
				// changes.
				GameObject.DontDestroyOnLoad(_cloudObject);
			}

			return _cloudObject;
		}
	

		
	


	
		internal class AsynkRequest : MonoBehaviour
		{
			
			private string _url;
			public ApiClient.HandlerPostReceive OnPostReceive;
			public event ApiClient.HandlerReceive OnReceive;
			
			public AsynkRequest SetHandlerOnReceive(ApiClient.HandlerReceive callBackOnReceive) 
			{
				OnReceive += callBackOnReceive;
				return this;
			}

			public AsynkRequest SetHandlerOnPostReceive(ApiClient.HandlerPostReceive callBackOnPostReceive)
			{
				OnPostReceive = callBackOnPostReceive;
				return this;
			}

			public AsynkRequest SetUrl(string url)
			{		
				_url = url;
				return this;
			}

			private void Start()
			{		
				StartCoroutine(Request(_url));	
			}

			private  IEnumerator Request(string url)
			{
				var www = new WWW(url);

				
				// Only the part before '?' is logged, leaving the query string out.
				Debug.Log("Cloud API: " + url.Split('?')[0]);

				yield return www;

				if (_HasResponseError(www)) {

					Debug.Log("Cloud API Response [No Internet]");
					if (OnReceive != null) OnReceive(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "code", 0 }, { "message", www.error } } } }, OnPostReceive);
					Destroy(this);			
					yield break;
				}
				Debug.Log("Cloud API Response: " + www.text);


				var result = _DeserializeMessage(www.text);	

				if (OnReceive != null) OnReceive(result, OnPostReceive);

				Destroy(this);
			}

			private bool _HasResponseError(WWW www)
			{
				return (www.error != null);
			}

			private Dictionary<string, object> _DeserializeMessage(string message)
			{
				return (Dictionary<string, object>) Json.Deserialize(message);
			}
		}
	}
}
