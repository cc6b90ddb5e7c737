using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// Does Unity's part for the game: sets up the screen, the save folder and the random seed,
	/// loads scenes from their descriptions, runs frames at a fixed game-time step and passes input.
	/// The command line program and the tests both drive the game through it.
	/// </summary>
	public class Host
	{
		public const float FrameTime = 1f / 30f;
		public readonly List<string> UnbuiltScenes = new List<string>();

		public Host(int width = 320, int height = 480, string saveFolder = null, int seed = 1)
		{
			Engine.Reset();
			Screen.width = width;
			Screen.height = height;
			ES2.Folder = saveFolder ?? Path.Combine(Directory.GetCurrentDirectory(), "save");
			UnityEngine.Random.seed = seed;
			Engine.SceneLoader = name =>
			{
				if (!Scenes.Build(name)) UnbuiltScenes.Add(name);
			};
		}

		public string Scene { get { return Application.loadedLevelName; } }

		public void Load(string scene) { Engine.LoadScene(scene); Step(); }
		public void Step() { Engine.Step(FrameTime); }
		public void Wait(float seconds) { Engine.Run(seconds, FrameTime); }

		/// <summary>Finds an object by name or by the end of its path ("shopItem003/button-buy"), the
		/// active one first.</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/');
			return Engine.AllObjects().Where(g => EndsWith(g.transform, parts))
				.OrderBy(g => g.activeInHierarchy ? 0 : 1).FirstOrDefault();
		}

		static bool EndsWith(Transform t, string[] parts)
		{
			for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
				if (t == null || t.name != parts[i]) return false;
			return true;
		}

		/// <summary>Calls a handler as a button would: the method on the object, or the object's own
		/// click (OnClick) when no method is named. Then one frame runs.</summary>
		public void Click(string obj, string method = null)
		{
			GameObject go = Find(obj) ?? throw new ArgumentException("no object " + obj);
			UIButton button = go.GetComponent<UIButton>();
			if (method == null && button != null && !button.isEnabled) { Step(); return; }
			go.SendMessage(method ?? "OnClick", null, SendMessageOptions.DontRequireReceiver);
			Step();
		}

		public void Touch(float x, float y)
		{
			Input.SetTouch(new Touch { position = new Vector2(x, y), phase = TouchPhase.Began, tapCount = 1 });
			Step();
			Input.SetTouch(new Touch { position = new Vector2(x, y), phase = TouchPhase.Ended, tapCount = 1 });
			Step();
		}

		/// <summary>A finger put down at one point and drawn to another over a few frames.</summary>
		public void Drag(float x1, float y1, float x2, float y2, int frames = 6)
		{
			var from = new Vector2(x1, y1);
			var to = new Vector2(x2, y2);
			Vector2 last = from;
			Input.SetTouch(new Touch { position = from, phase = TouchPhase.Began });
			Step();
			for (int i = 1; i <= frames; i++)
			{
				Vector2 p = from + (to - from) * (i / (float)frames);
				Input.SetTouch(new Touch { position = p, deltaPosition = p - last, phase = TouchPhase.Moved });
				last = p;
				Step();
			}
			Input.SetTouch(new Touch { position = to, phase = TouchPhase.Ended });
			Step();
		}

		public void Back() { Input.PressKey(KeyCode.Escape); Step(); }

		/// <summary>The visible label texts, by their object's name.</summary>
		public List<string> Labels()
		{
			return Engine.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<UILabel>())
				.Where(l => l.enabled && !string.IsNullOrEmpty(l.text)).Select(l => LabelPath(l.transform) + ": " + l.text.Replace("\n", "|")).ToList();
		}

		/// <summary>The label's name, under its parent's name when the parent is not a root.</summary>
		static string LabelPath(Transform t)
		{
			Transform p = t.parent;
			return p == null || p.parent == null ? t.name : p.name + "/" + t.name;
		}

		public string Show()
		{
			var sb = new StringBuilder();
			sb.AppendLine("scene: " + Scene);
			sb.AppendLine("labels:");
			foreach (string l in Labels()) sb.AppendLine("  " + l);
			foreach (string board in Scenes.Boards()) sb.Append(board);
			sb.AppendLine("saved:");
			foreach (KeyValuePair<string, string> kv in ES2.All().OrderBy(k => k.Key, StringComparer.Ordinal)) sb.AppendLine("  " + kv.Key + " = " + kv.Value);
			return sb.ToString();
		}

		/// <summary>Runs one command line; returns what it prints.</summary>
		public string Command(string line)
		{
			string[] a = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0) return "";
			float F(int i) { return float.Parse(a[i], System.Globalization.CultureInfo.InvariantCulture); }
			switch (a[0])
			{
				case "wait": Wait(a.Length > 1 ? F(1) : 1f); break;
				case "click": Click(a[1], a.Length > 2 ? a[2] : null); break;
				case "touch": Touch(F(1), F(2)); break;
				case "drag": Drag(F(1), F(2), F(3), F(4)); break;
				case "back": Back(); break;
				case "slide": Find(a[1]).GetComponent<UISlider>().sliderValue = F(2); Step(); break;
				case "pause": Engine.ApplicationPause(true); Step(); break;
				case "resume": Engine.ApplicationPause(false); Step(); break;
				case "quit": Engine.ApplicationQuit(); break;
				case "show": return Show();
				default: return "commands: wait S | click OBJECT [METHOD] | slide OBJECT VALUE | touch X Y | drag X1 Y1 X2 Y2 | back | pause | resume | show | quit\n";
			}
			return "";
		}
	}
}
