// Stand-in for the Unity engine's services (UnityEngine): time, input, preferences, resources,
// scene loading, logging, screen, audio, animation, WWW and the Social API, with only the members
// the game's scripts call.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Time
	{
		public const float FRAME = 1f / 60f;

		public static float timeScale = 1f;

		public static float deltaTime { get { return FRAME * timeScale; } }

		/// <summary>Scaled time since the start.</summary>
		public static float time { get; internal set; }
	}

	public enum KeyCode
	{
		Alpha1,
		O,
		Mouse0
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
		internal static bool pendingDown;
		internal static bool pendingUp;
		private static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();
		private static bool _down;
		private static bool _up;

		public static Vector3 mousePosition { get; internal set; }

		public static bool GetKeyDown(KeyCode key) { return _keys.Contains(key); }

		public static bool GetMouseButtonDown(int button) { return button == 0 && _down; }

		public static bool GetMouseButtonUp(int button) { return button == 0 && _up; }

		internal static void BeginFrame()
		{
			_keys.UnionWith(pendingKeys);
			_down = pendingDown;
			_up = pendingUp;
			pendingKeys.Clear();
			pendingDown = pendingUp = false;
		}

		internal static void Clear()
		{
			_keys.Clear();
			_down = _up = false;
		}
	}

	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue = 0) { return _values.ContainsKey(key) && _values[key] is int ? (int)_values[key] : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return _values.ContainsKey(key) && _values[key] is float ? (float)_values[key] : defaultValue; }
		public static void SetInt(string key, int value) { _values[key] = value; }
		public static void SetFloat(string key, float value) { _values[key] = value; }
		public static void SetString(string key, string value) { _values[key] = value; }
		public static bool HasKey(string key) { return _values.ContainsKey(key); }
		public static void DeleteKey(string key) { _values.Remove(key); }
		public static void DeleteAll() { _values.Clear(); }
		public static void Save() { }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Engine.LoadPrefab(path); }
	}

	public static class Application
	{
		public static int targetFrameRate;

		public static int loadedLevel { get { return Engine.loadedLevel; } }
		public static string loadedLevelName { get { return Engine.loadedLevelName; } }

		/// <summary>Loads the scene at the end of the frame.</summary>
		public static void LoadLevel(int index) { Engine.RequestLoad(index); }

		public static void LoadLevel(string name) { Engine.RequestLoad(Engine.SceneIndex(name)); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Screen
	{
		public static int sleepTimeout;
		public static int width = 1280;
		public static int height = 720;
	}

	public class AudioClip : Object
	{
	}

	public class RenderTexture : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;

		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; Debug.Log(string.Format("[{0}] plays {1} (volume {2})", name, clip, volume)); }
		public void Stop() { isPlaying = false; Debug.Log(string.Format("[{0}] stops", name)); }
		public void Pause() { isPlaying = false; Debug.Log(string.Format("[{0}] pauses", name)); }
		public void PlayDelayed(float delay) { Play(); }
		public void PlayOneShot(AudioClip oneShot) { Debug.Log(string.Format("[{0}] plays once {1} (volume {2})", name, oneShot, volume)); }
	}

	public class Animator : Behaviour
	{
		public void SetTrigger(string trigger)
		{
			Debug.Log(string.Format("[{0}] animation {1}", name, trigger));
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>An HTTP GET through HttpClient, so the http_proxy setting applies.</summary>
	public class WWW
	{
		private static HttpClient _client;
		private readonly Task _request;

		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return _request.IsCompleted; } }

		public WWW(string url)
		{
			if (_client == null)
			{
				// The server's certificate is checked as on a device. SSL_CERT_FILE names the trusted
				// roots (PEM), as it does for OpenSSL: the cloud server stand-in writes its own there.
				var handler = new SocketsHttpHandler();
				string roots = Environment.GetEnvironmentVariable("SSL_CERT_FILE");
				if (!string.IsNullOrEmpty(roots))
				{
					var policy = new X509ChainPolicy { TrustMode = X509ChainTrustMode.CustomRootTrust, RevocationMode = X509RevocationMode.NoCheck };
					policy.CustomTrustStore.ImportFromPemFile(roots);
					handler.SslOptions.CertificateChainPolicy = policy;
				}
				_client = new HttpClient(handler);
			}
			_request = _Get(url);
		}

		private async Task _Get(string url)
		{
			try
			{
				HttpResponseMessage response = await _client.GetAsync(url);
				text = await response.Content.ReadAsStringAsync();
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}
	}

	public static class Social
	{
		public static ISocialPlatform Active { get; set; }

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }

		void ReportScore(long score, string board, Action<bool> callback);
	}
}
