using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// What a scene file would hold: objects with their scripts and the references between them. A
	/// script's public GameObject and engine or UI fields that the description leaves unset become
	/// blank placeholders (see JOBS.md); the game's own scripts are never made up.
	/// </summary>
	public static class SceneBuilder
	{
		public static GameObject Obj(string name, GameObject parent = null, bool active = true)
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.parent = parent.transform;
			if (!active) go.SetActive(false);
			return go;
		}

		public static GameObject Blank(string name, GameObject parent = null, bool active = true)
		{
			GameObject go = Obj(name, parent, active);
			go.blank = true;
			return go;
		}

		/// <summary>A prefab (kept out of play; its copies are live), blank unless said otherwise.</summary>
		public static GameObject Prefab(string name, bool blank = true)
		{
			GameObject go = Engine.Prefab(name);
			go.blank = blank;
			return go;
		}

		public static UILabel Label(string name, GameObject parent, string text = "", bool active = true)
		{
			UILabel l = Add<UILabel>(Blank(name, parent, active));
			l.text = text;
			return l;
		}

		public static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

		/// <summary>A button as NGUI has it: clicking sends the method to the target.</summary>
		public static GameObject Button(string name, GameObject parent, GameObject target, string method, bool active = true)
		{
			GameObject b = Blank(name, parent, active);
			UIButtonMessage m = b.AddComponent<UIButtonMessage>();
			m.target = target;
			m.functionName = method;
			return b;
		}

		/// <summary>Fills the script's unset public fields of GameObject, Transform and stand-in types
		/// with blank objects under the holder, and its unset strings and arrays as Unity's
		/// serializer would; the fields named in leaveEmpty stay as the scene leaves them.</summary>
		public static void FillBlanks(MonoBehaviour script, params string[] leaveEmpty)
		{
			GameObject holder = Blank(script.GetType().Name + "-scene", null);
			foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (leaveEmpty.Contains(f.Name) || f.GetValue(script) != null) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(script, "");
				else if (t.IsArray && (t.GetElementType() == typeof(GameObject) || IsStandIn(t.GetElementType()) || t.GetElementType().IsPrimitive))
					f.SetValue(script, Array.CreateInstance(t.GetElementType(), 0));
				else if (t == typeof(GameObject) && f.Name.Contains("Prefab")) f.SetValue(script, Prefab(f.Name));
				else if (t == typeof(GameObject)) f.SetValue(script, Blank(f.Name, holder));
				else if (t == typeof(Transform)) f.SetValue(script, Blank(f.Name, holder).transform);
				else if (typeof(Component).IsAssignableFrom(t) && IsStandIn(t)) f.SetValue(script, Blank(f.Name, holder).GetComponent(t));
			}
		}

		static bool IsStandIn(Type t) { return t.Assembly == typeof(GameObject).Assembly; }

		/// <summary>Blank objects with the given names under the parent, for arrays a scene fills.</summary>
		public static GameObject[] Blanks(string prefix, int count, GameObject parent, bool active = true)
		{
			return Enumerable.Range(0, count).Select(i => Blank(prefix + i, parent, active)).ToArray();
		}
	}
}
