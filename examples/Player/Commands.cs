// The host's input: typed commands, one a line, each answered by a status line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Player
{
	public static class Commands
	{
		private static readonly Vector3 _screenCentre = new Vector3(640f, 360f, 0f);

		/// <summary>Registers the scenes and prefabs and loads the named scene.</summary>
		public static void Start(string scene)
		{
			Scenes.Register();
			Engine.LoadScene(scene);
			Engine.Step();
		}

		/// <summary>Runs one command; a scene it loads renders its first frame before the status.</summary>
		public static string Execute(string line)
		{
			int loads = Engine.loadCount;
			string result = _Execute(line);
			if (Engine.loadCount != loads)
			{
				Engine.Step();
				result = Status();
			}
			return result;
		}

		private static string _Execute(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string command = words.Length > 0 ? words[0] : string.Empty;
			string argument = words.Length > 1 ? words[1] : string.Empty;
			switch (command)
			{
				case "frames":
					Engine.Step(int.Parse(argument));
					break;
				case "tap":
					Engine.MouseDown(_screenCentre);
					Engine.Step();
					Engine.MouseUp(_screenCentre);
					Engine.Step();
					break;
				case "swipe":
					if (argument != "left" && argument != "right")
					{
						return "swipe left or swipe right";
					}
					Engine.MouseDown(_screenCentre);
					Engine.Step();
					Engine.MoveMouse(_screenCentre + (argument == "left" ? -100f : 100f) * Vector3.right);
					Engine.Step();
					Engine.MouseUp(Input.mousePosition);
					Engine.Step();
					break;
				case "click":
					UIButton button = Engine.Objects.Where(o => o.name == argument && o.activeInHierarchy)
						.Select(o => o.GetComponent<UIButton>()).FirstOrDefault(b => b != null);
					if (button == null)
					{
						return argument + " is not on screen";
					}
					button.Click();
					Engine.Step();
					break;
				case "key":
					KeyCode key;
					if (!Enum.TryParse(argument == "1" ? "Alpha1" : argument, true, out key))
					{
						return "unknown key " + argument;
					}
					Engine.PressKey(key);
					Engine.Step();
					break;
				case "state":
					return Status() + Environment.NewLine + State();
				default:
					return "commands: frames N, tap, swipe left|right, click BUTTON, key K, state, quit";
			}
			return Status();
		}

		private static string _Number(float value) { return value.ToString("0.##", CultureInfo.InvariantCulture); }

		private static IEnumerable<T> _Active<T>() where T : Component
		{
			return Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null);
		}

		public static string Lane(float z)
		{
			float[] lanes = { Scenes.LANE_LEFT, Scenes.LANE_CENTER, Scenes.LANE_RIGHT };
			string[] names = { "left", "centre", "right" };
			int nearest = Enumerable.Range(0, 3).OrderBy(i => Math.Abs(lanes[i] - z)).First();
			return Math.Abs(lanes[nearest] - z) < 0.06f ? names[nearest] : "between lanes";
		}

		/// <summary>Time, van position and lane, speed, visible labels' texts and open windows.</summary>
		public static string Status()
		{
			MailMan van = _Active<MailMan>().FirstOrDefault();
			string labels = string.Join(" | ", _Active<UILabel>().Where(l => l.GetComponent<FPS>() == null && l.text != string.Empty).Select(l => l.text));
			string windows = string.Join(", ", Engine.Objects.Where(o => o.activeInHierarchy && o.name.EndsWith("Window")).Select(o => o.name));
			return string.Format("[{0} t={1}s] van x={2} lane={3} speed={4} | labels: {5} | windows: {6}",
				Application.loadedLevelName, _Number(Time.time), van == null ? "-" : _Number(van.transform.position.x),
				van == null ? "-" : Lane(van.transform.localPosition.z), van == null ? "-" : _Number(van.GetVelocity()),
				labels, windows == string.Empty ? "none" : windows);
		}

		/// <summary>Every active label and button, each game item's position and side, HUD texts shown, time scale.</summary>
		public static string State()
		{
			List<string> lines = new List<string>();
			lines.Add("labels: " + string.Join(", ", _Active<UILabel>().Select(l => l.name + "=\"" + l.text + "\"")));
			lines.Add("buttons: " + string.Join(", ", _Active<UIButton>().Select(b => b.name)));
			foreach (GameItem item in _Active<GameItem>().OrderBy(i => i.transform.position.x))
			{
				Transform shield = item.transform.childCount > 0 ? item.transform.GetChild(0) : null;
				lines.Add(string.Format("item {0} {1} at x={2} z={3}{4}", item.name, item is MailBox ? ((MailBox)item).side.ToString() : Lane(item.transform.position.z),
					_Number(item.transform.position.x), _Number(item.transform.position.z), item.IsContainsNewsPaper() && item is MailBox ? " (has paper)" : string.Empty));
			}
			HUDText hud = _Active<HUDText>().FirstOrDefault();
			lines.Add("HUD texts: " + (hud == null ? string.Empty : string.Join(", ", hud.ShownTexts)));
			lines.Add("time scale: " + _Number(Time.timeScale));
			return string.Join(Environment.NewLine, lines);
		}
	}
}
