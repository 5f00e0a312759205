// Stand-in for the Unity engine's player loop (UnityEngine): the host registers scenes and prefabs,
// loads a scene and runs frames of 1/60 s; each frame sends the engine's messages to the scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		private class Timer
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float repeat;
		}

		private static readonly List<GameObject> _objects = new List<GameObject>();
		private static readonly List<Component> _components = new List<Component>();
		private static readonly List<Timer> _timers = new List<Timer>();
		private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		private static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
		private static readonly List<KeyValuePair<string, Action>> _scenes = new List<KeyValuePair<string, Action>>();
		private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
		private static readonly HashSet<Tuple<Collider, Collider>> _contacts = new HashSet<Tuple<Collider, Collider>>();
		private static readonly HashSet<Renderer> _visible = new HashSet<Renderer>();
		private static readonly Dictionary<string, MethodInfo> _messages = new Dictionary<string, MethodInfo>();
		private static int _building;
		private static bool _buildingPrefab;
		private static int? _pendingScene;

		public static int frameCount { get; private set; }
		public static int loadedLevel { get; private set; }
		public static int loadCount { get; private set; }
		public static string loadedLevelName { get { return _scenes[loadedLevel].Key; } }

		/// <summary>The live objects of the loaded scene and the ones kept across loads.</summary>
		public static IEnumerable<GameObject> Objects { get { return _objects.Where(o => !o.destroyed).ToList(); } }

		public static void RegisterScene(string name, Action build) { _scenes.Add(new KeyValuePair<string, Action>(name, build)); }

		/// <summary>Builds a prefab: its objects stay outside the scene and never wake or update.</summary>
		public static void RegisterPrefab(string path, Func<GameObject> build)
		{
			_buildingPrefab = true;
			_building++;
			try { _prefabs[path] = build(); }
			finally { _building--; _buildingPrefab = false; }
		}

		internal static Object LoadPrefab(string path)
		{
			GameObject prefab;
			return _prefabs.TryGetValue(path, out prefab) ? prefab : null;
		}

		public static void LoadScene(string name) { LoadScene(SceneIndex(name)); }

		public static void LoadScene(int index)
		{
			foreach (GameObject go in _objects.Where(o => !o.destroyed && o.transform.parent == null && !o.keptOnLoad).ToList())
			{
				DestroyNow(go);
			}
			loadedLevel = index;
			loadCount++;
			_building++;
			List<Component> before = _components.ToList();
			try { _scenes[index].Value(); }
			finally { _building--; }
			foreach (Component c in _components.Except(before).ToList())
			{
				WakeComponent(c);
			}
		}

		internal static int SceneIndex(string name) { return _scenes.FindIndex(s => s.Key == name); }

		internal static void RequestLoad(int index) { _pendingScene = index; }

		/// <summary>Destroys every object and forgets scenes, prefabs, saved preferences and input.</summary>
		public static void Reset()
		{
			foreach (GameObject go in _objects.Where(o => !o.destroyed && o.transform.parent == null).ToList())
			{
				DestroyNow(go);
			}
			_objects.Clear();
			_components.Clear();
			_timers.Clear();
			_coroutines.Clear();
			_destroys.Clear();
			_scenes.Clear();
			_prefabs.Clear();
			_contacts.Clear();
			_visible.Clear();
			_pendingScene = null;
			PlayerPrefs.DeleteAll();
			Time.timeScale = 1f;
			Time.time = 0f;
			Input.Clear();
			Input.mousePosition = Vector3.zero;
		}

		public static void PressKey(KeyCode key) { Input.pendingKeys.Add(key); }

		public static void MouseDown(Vector3 position)
		{
			Input.mousePosition = position;
			Input.pendingKeys.Add(KeyCode.Mouse0);
			Input.pendingDown = true;
		}

		public static void MouseUp(Vector3 position)
		{
			Input.mousePosition = position;
			Input.pendingUp = true;
		}

		public static void MoveMouse(Vector3 position) { Input.mousePosition = position; }

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
			{
				_RunFrame();
			}
		}

		private static void _RunFrame()
		{
			// Each frame here sends Start, Update, LateUpdate, trigger and visibility messages but
			// never FixedUpdate, OnEnable or OnDisable, which Unity also sends.
			frameCount++;
			Time.time += Time.deltaTime;
			Input.BeginFrame();

			foreach (MonoBehaviour b in _Live())
			{
				if (!b.started && b.awoken)
				{
					b.started = true;
					// A Start that returns IEnumerator is only called here and its enumerator is
					// dropped, while Unity runs such a Start as a coroutine.
					SendMessage(b, "Start");
				}
			}
			if (Time.deltaTime > 0f)
			{
				_Triggers();
			}
			foreach (MonoBehaviour b in _Live())
			{
				if (b.started)
				{
					SendMessage(b, "Update");
				}
			}
			_RunTimers();
			_RunCoroutines();
			foreach (MonoBehaviour b in _Live())
			{
				if (b.started)
				{
					SendMessage(b, "LateUpdate");
				}
			}
			_Visibility();
			foreach (KeyValuePair<Object, float> entry in _destroys.Where(d => d.Value <= Time.time).ToList())
			{
				_destroys.Remove(entry);
				DestroyNow(entry.Key);
			}
			Input.Clear();
			if (_pendingScene.HasValue)
			{
				int index = _pendingScene.Value;
				_pendingScene = null;
				LoadScene(index);
			}
		}

		private static List<MonoBehaviour> _Live()
		{
			_components.RemoveAll(c => c.destroyed);
			return _components.OfType<MonoBehaviour>().Where(b => b.enabled && b.gameObject.activeInHierarchy).ToList();
		}

		internal static void Register(GameObject go)
		{
			if (_buildingPrefab)
			{
				go.isPrefab = true;
				return;
			}
			_objects.Add(go);
		}

		internal static void Added(Component component)
		{
			if (component.gameObject.isPrefab)
			{
				return;
			}
			_components.Add(component);
			if (_building == 0 && component.gameObject.activeInHierarchy)
			{
				WakeComponent(component);
			}
		}

		internal static void Wake(GameObject go)
		{
			if (_building > 0 || go.isPrefab)
			{
				return;
			}
			foreach (Component c in go.components.ToList())
			{
				WakeComponent(c);
			}
			foreach (Transform child in go.transform.children.ToList())
			{
				if (child.gameObject.activeSelf)
				{
					Wake(child.gameObject);
				}
			}
		}

		private static void WakeComponent(Component c)
		{
			if (c.awoken || c.destroyed || !c.gameObject.activeInHierarchy)
			{
				return;
			}
			c.awoken = true;
			if (c is MonoBehaviour)
			{
				SendMessage(c, "Awake");
			}
		}

		/// <summary>Calls the message method found by name on the class or its bases, most derived first.</summary>
		public static void SendMessage(Component target, string message, params object[] args)
		{
			// This reaches only the given component, not every script on its GameObject as Unity's
			// SendMessage does, and a missing method is skipped silently.
			string key = target.GetType().FullName + "." + message;
			MethodInfo method;
			if (!_messages.TryGetValue(key, out method))
			{
				for (Type t = target.GetType(); t != null && method == null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				}
				_messages[key] = method;
			}
			if (method == null)
			{
				return;
			}
			try
			{
				method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (!(obj is null))
			{
				_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go == null)
			{
				Component c = (Component)obj;
				if (c.awoken && c is MonoBehaviour)
				{
					SendMessage(c, "OnDestroy");
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			foreach (Transform child in go.transform.children.ToList())
			{
				DestroyNow(child.gameObject);
			}
			foreach (Component c in go.components.ToList())
			{
				if (c.awoken && c is MonoBehaviour)
				{
					SendMessage(c, "OnDestroy");
				}
				c.destroyed = true;
			}
			go.destroyed = true;
			go.transform.SetParent(null, false);
			_objects.Remove(go);
		}

		/// <summary>Copies a hierarchy with its components' serialized fields, references inside it re-pointed.</summary>
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			_building++;
			GameObject copy;
			try
			{
				copy = _CloneObject(source, null, map);
				copy.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map.ToList())
				{
					if (pair.Key is Component && !(pair.Key is Transform))
					{
						_CopyFields(pair.Key, pair.Value, map);
					}
				}
			}
			finally { _building--; }
			if (position.HasValue)
			{
				copy.transform.position = position.Value;
				copy.transform.rotation = rotation.Value;
			}
			if (copy.activeInHierarchy)
			{
				Wake(copy);
			}
			return map[original];
		}

		private static GameObject _CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.tag = source.tag;
			copy.SetActive(source.activeSelf);
			map[source] = copy;
			Transform t = copy.transform;
			t.SetParent(parent, false);
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			map[source.transform] = t;
			foreach (Component c in source.components.Skip(1))
			{
				Component clone = (Component)Activator.CreateInstance(c.GetType(), true);
				clone.gameObject = copy;
				copy.components.Add(clone);
				Added(clone);
				map[c] = clone;
			}
			foreach (Transform child in source.transform.children)
			{
				_CloneObject(child.gameObject, t, map);
			}
			return copy;
		}

		private static void _CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
					{
						continue;
					}
					f.SetValue(to, _Remap(f.GetValue(from), map));
				}
			}
		}

		private static object _Remap(object value, Dictionary<Object, Object> map)
		{
			Object obj = value as Object;
			if (!(obj is null))
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			if (value is Array)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(source.GetType().GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					copy.SetValue(_Remap(source.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value)
				{
					copy.Add(_Remap(item, map));
				}
				return copy;
			}
			// Values other than Unity objects, arrays and generic lists, such as instances of
			// serializable classes, are shared with the original here, whereas Unity's Instantiate
			// gives the clone its own copy.
			return value;
		}

		internal static void AddTimer(MonoBehaviour owner, string method, float delay, float repeat)
		{
			_timers.Add(new Timer { owner = owner, method = method, due = Time.time + delay, repeat = repeat });
		}

		internal static void CancelTimers(MonoBehaviour owner, string method)
		{
			_timers.RemoveAll(t => t.owner == (object)owner && t.method == method);
		}

		private static void _RunTimers()
		{
			foreach (Timer timer in _timers.OrderBy(t => t.due).ToList())
			{
				if (timer.owner.destroyed)
				{
					_timers.Remove(timer);
					continue;
				}
				if (timer.due > Time.time || !_timers.Contains(timer))
				{
					continue;
				}
				if (timer.repeat > 0f)
				{
					timer.due += timer.repeat;
				}
				else
				{
					_timers.Remove(timer);
				}
				SendMessage(timer.owner, timer.method);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
			_coroutines.Add(coroutine);
			_Resume(coroutine);
			return coroutine;
		}

		private static void _RunCoroutines()
		{
			foreach (Coroutine c in _coroutines.ToList())
			{
				// Coroutines stop here only when their owner is destroyed, not when its GameObject
				// is deactivated as in Unity; any yield other than WaitForSeconds or WWW,
				// including a nested coroutine, waits just one frame instead of until that
				// coroutine ends.
				if (c.owner.destroyed || c.done)
				{
					_coroutines.Remove(c);
					continue;
				}
				if (c.resumeFrame >= frameCount || Time.time < c.resumeTime || (c.www != null && !c.www.isDone))
				{
					continue;
				}
				_Resume(c);
			}
		}

		private static void _Resume(Coroutine c)
		{
			c.resumeFrame = frameCount;
			c.resumeTime = 0f;
			c.www = null;
			bool running;
			try { running = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); c.done = true; return; }
			if (!running)
			{
				c.done = true;
				return;
			}
			object yielded = c.routine.Current;
			if (yielded is WaitForSeconds)
			{
				c.resumeTime = Time.time + ((WaitForSeconds)yielded).seconds;
			}
			else if (yielded is WWW)
			{
				c.www = (WWW)yielded;
			}
		}

		private static List<Collider> _LiveColliders()
		{
			return _components.OfType<Collider>().Where(c => c.enabled && !c.destroyed && c.gameObject.activeInHierarchy).ToList();
		}

		/// <summary>Pairs of colliders that begin to overlap get OnTriggerEnter, pairs that part get OnTriggerExit.</summary>
		private static void _Triggers()
		{
			List<Collider> colliders = _LiveColliders();
			HashSet<Tuple<Collider, Collider>> current = new HashSet<Tuple<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					// Any two colliders under different roots whose bounds overlap count as
					// touching, with no check for isTrigger or a Rigidbody as Unity requires.
					if (a.transform.root != b.transform.root && a.bounds.Intersects(b.bounds))
					{
						current.Add(Tuple.Create(a, b));
					}
				}
			}
			foreach (Tuple<Collider, Collider> pair in current.Where(p => !_contacts.Contains(p)).ToList())
			{
				_Notify(pair.Item1, pair.Item2, "OnTriggerEnter");
			}
			foreach (Tuple<Collider, Collider> pair in _contacts.Where(p => !current.Contains(p)).ToList())
			{
				if (colliders.Contains(pair.Item1) && colliders.Contains(pair.Item2))
				{
					_Notify(pair.Item1, pair.Item2, "OnTriggerExit");
				}
			}
			_contacts.Clear();
			_contacts.UnionWith(current);
		}

		private static void _Notify(Collider a, Collider b, string message)
		{
			foreach (MonoBehaviour script in a.gameObject.components.OfType<MonoBehaviour>().ToList())
			{
				SendMessage(script, message, b);
			}
			foreach (MonoBehaviour script in b.gameObject.components.OfType<MonoBehaviour>().ToList())
			{
				SendMessage(script, message, a);
			}
		}

		internal static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = new RaycastHit();
			float nearest = maxDistance;
			foreach (Collider c in _LiveColliders())
			{
				float distance;
				// Only axis-aligned bounds are tested and only hit.collider is filled, while Unity
				// tests each collider's shape and also sets point, normal and distance.
				if (c.bounds.IntersectRay(ray, out distance) && distance <= nearest)
				{
					nearest = distance;
					hit.collider = c;
				}
			}
			return hit.collider != null;
		}

		internal static IEnumerable<Camera> Cameras()
		{
			return _components.OfType<Camera>().Where(c => c.isActiveAndEnabled);
		}

		/// <summary>A renderer is visible while it stands in front of an enabled camera, within its far clip.</summary>
		private static void _Visibility()
		{
			List<Camera> cameras = Cameras().ToList();
			foreach (Renderer r in _components.OfType<Renderer>().Where(r => !r.destroyed).ToList())
			{
				bool active = r.gameObject.activeInHierarchy;
				// Only the renderer's position is tested, not its bounds against the camera
				// frustum as in Unity.
				bool visible = active && r.enabled && cameras.Any(cam => cam.Sees(r.transform.position));
				if (visible == _visible.Contains(r))
				{
					continue;
				}
				if (visible)
				{
					_visible.Add(r);
				}
				else
				{
					_visible.Remove(r);
				}
				if (!active)
				{
					continue;
				}
				foreach (MonoBehaviour script in r.gameObject.components.OfType<MonoBehaviour>().ToList())
				{
					SendMessage(script, visible ? "OnBecameVisible" : "OnBecameInvisible");
				}
			}
		}
	}
}
