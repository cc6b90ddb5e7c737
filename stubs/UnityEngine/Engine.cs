// Stand-in for the Unity engine's player loop: the scene's objects, the lifecycle (Awake and
// OnEnable as an object becomes active, Start before the first Update, Update, LateUpdate,
// OnDisable), coroutines, invokes, deferred Destroy and scene loading, driven frame by frame by
// the start or a test. A script's exception is logged and the frame goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
		static bool loading;
		static string pendingLevel;

		/// <summary>Builds a scene by name (the start's scene descriptions); called by LoadLevel.</summary>
		public static Action<string> SceneLoader;
		/// <summary>Each script exception, as Unity's console would show it.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();
		/// <summary>Where Debug.Log writes; nothing when null.</summary>
		public static TextWriter Log;
		public static bool Quit;

		/// <summary>Clears every object and all engine state (a fresh player).</summary>
		public static void Reset()
		{
			// Objects a script makes while being torn down (a plugin's singleton fetched in OnDisable)
			// go too, in a second round.
			List<GameObject> live;
			while ((live = objects.Where(o => !o.destroyed && o.transform.parent == null).ToList()).Count > 0)
				foreach (GameObject go in live) DestroyNow(go);
			objects.Clear(); behaviours.Clear(); pendingDestroy.Clear(); Errors.Clear();
			pendingLevel = null; loading = false; Quit = false;
			Time.Reset(); Input.Reset(); PlayerPrefs.DeleteAll();
			Application.loadedLevelName = "";
			Camera.main = null;
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
			behaviours.AddRange(go.components.OfType<MonoBehaviour>()); // a copy's scripts (Instantiate)
		}
		public static IEnumerable<GameObject> AllObjects() { return objects.Where(o => !o.destroyed).ToList(); }
		internal static IEnumerable<GameObject> Roots() { return objects.Where(o => !o.destroyed && o.transform.parent == null).ToList(); }

		/// <summary>Loads a scene now: destroys the old one (but objects kept on load), builds the new one
		/// through SceneLoader, then wakes its active scripts.</summary>
		public static void LoadScene(string name)
		{
			foreach (GameObject go in objects.Where(o => !o.destroyed && o.transform.root.gameObject.keepOnLoad == false).ToList())
				DestroyNow(go);
			objects.RemoveAll(o => o.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			pendingDestroy.Clear();
			Application.loadedLevelName = name;
			loading = true;
			try { SceneLoader?.Invoke(name); }
			finally { loading = false; }
			foreach (GameObject go in Roots()) if (go.activeInHierarchy) Activated(go);
		}

		/// <summary>A prefab of the scene: an object kept out of play, to be copied by Instantiate.</summary>
		public static GameObject Prefab(string name)
		{
			return new GameObject(name) { prefab = true };
		}

		internal static void RequestLevel(string name) { pendingLevel = name; }

		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				behaviours.Add(mb);
				if (!loading && mb.gameObject.activeInHierarchy) Wake(mb);
			}
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				mb.CallByName("Awake", null, false);
			}
			if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) mb.CallByName("OnEnable", null, false);
		}

		internal static void Activated(GameObject go)
		{
			if (loading) return;
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
				if (!mb.destroyed && go.activeInHierarchy) Wake(mb);
			foreach (Transform c in go.transform.children.ToList())
				if (c.gameObject.activeSelf && go.activeInHierarchy) Activated(c.gameObject);
		}

		internal static void Deactivated(GameObject go)
		{
			foreach (Transform c in go.transform.children.ToList())
				if (c.gameObject.activeSelf) Deactivated(c.gameObject);
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
			{
				mb.StopAllCoroutines();
				if (mb.awoken && mb.enabled) mb.CallByName("OnDisable", null, false);
			}
		}

		internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
		{
			if (loading || !mb.gameObject.activeInHierarchy) return;
			if (enabled) Wake(mb);
			else if (mb.awoken) mb.CallByName("OnDisable", null, false);
		}

		internal static void Destroy(Object o, float delay)
		{
			if (o != null) pendingDestroy.Add((o, Time.time + delay));
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject go)
			{
				bool wasActive = go.activeInHierarchy;
				foreach (Transform c in go.transform.children.ToList()) DestroyNow(c.gameObject);
				foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
				{
					if (wasActive && mb.awoken && mb.enabled) mb.CallByName("OnDisable", null, false);
					if (mb.awoken) mb.CallByName("OnDestroy", null, false);
					mb.StopAllCoroutines(); mb.CancelInvoke();
					mb.destroyed = true;
				}
				go.transform.SetParentRaw(null);
				go.destroyed = true;
			}
			else if (o is Component c && !(o is Transform))
			{
				if (c is MonoBehaviour mb)
				{
					if (mb.gameObject.activeInHierarchy && mb.awoken && mb.enabled) mb.CallByName("OnDisable", null, false);
					if (mb.awoken) mb.CallByName("OnDestroy", null, false);
					mb.StopAllCoroutines(); mb.CancelInvoke();
				}
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
			else o.destroyed = true;
		}

		static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

		/// <summary>Runs one frame of dt seconds of real time (game time is scaled by Time.timeScale).</summary>
		public static void Step(float dt)
		{
			Time.Advance(dt);
			List<MonoBehaviour> now = behaviours.Where(b => !b.destroyed).ToList();
			List<MonoBehaviour> starting = now.Where(mb => mb.awoken && !mb.started && Live(mb)).ToList();
			// as scripts start, Unity tells them that the app is in the foreground
			foreach (MonoBehaviour mb in starting) mb.CallByName("OnApplicationPause", false, true);
			foreach (MonoBehaviour mb in starting)
				if (!mb.started && Live(mb)) { mb.started = true; mb.CallByName("Start", null, false); }
			foreach (MonoBehaviour mb in now)
				if (mb.started && Live(mb)) mb.CallByName("Update", null, false);
			foreach (MonoBehaviour mb in now)
			{
				if (mb.destroyed) continue;
				foreach (Coroutine co in mb.coroutines.ToList())
					if (!co.done && Ready(co)) Advance(co);
				mb.coroutines.RemoveAll(c => c.done);
			}
			foreach (MonoBehaviour mb in now)
			{
				if (mb.destroyed) continue;
				foreach (MonoBehaviour.InvokeEntry inv in mb.invokes.ToList())
				{
					if (Time.time < inv.at || !mb.invokes.Contains(inv)) continue;
					if (inv.rate >= 0) inv.at += Math.Max(inv.rate, 0.0001f); else mb.invokes.Remove(inv);
					mb.CallByName(inv.method, null, false);
				}
			}
			foreach (MonoBehaviour mb in now)
				if (mb.started && Live(mb)) mb.CallByName("LateUpdate", null, false);
			foreach (var d in pendingDestroy.Where(d => d.at <= Time.time).ToList())
			{
				pendingDestroy.Remove(d);
				DestroyNow(d.obj);
			}
			behaviours.RemoveAll(b => b.destroyed);
			objects.RemoveAll(o => o.destroyed);
			Input.EndFrame();
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadScene(level);
			}
		}

		/// <summary>Runs frames of dt seconds until the given seconds of real time have passed.</summary>
		public static void Run(float seconds, float dt = 1f / 30f)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / dt));
			for (int i = 0; i < frames && !Quit; i++) Step(dt);
		}

		/// <summary>Passes the app's pause or resume to every script, as the phone would.</summary>
		public static void ApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in behaviours.Where(b => !b.destroyed && b.gameObject.activeInHierarchy).ToList())
				mb.CallByName("OnApplicationPause", paused, true);
		}

		public static void ApplicationQuit()
		{
			foreach (MonoBehaviour mb in behaviours.Where(b => !b.destroyed && b.gameObject.activeInHierarchy).ToList())
				mb.CallByName("OnApplicationQuit", null, false);
			Quit = true;
		}

		static bool Ready(Coroutine co)
		{
			object w = co.waitingFor;
			switch (w)
			{
				case null: return Time.frameCount > co.resumeFrame;
				case WaitForSeconds _: return Time.time >= co.resumeAt;
				case Coroutine inner: return inner.done;
				case WWW www: www.WaitDone(); return www.isDone;
				default: return Time.frameCount > co.resumeFrame;
			}
		}

		internal static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0) { co.done = true; ResumeWaiting(co); return; }
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Report(e); co.done = true; return; }
				if (co.done) return;
				if (!more) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waitingFor = y;
				co.resumeFrame = Time.frameCount;
				if (y is WaitForSeconds ws) co.resumeAt = Time.time + ws.seconds;
				if (y is Coroutine inner && inner.done) continue;
				return;
			}
		}

		/// <summary>As in Unity, a coroutine that yielded another goes on in the frame that one ends.</summary>
		static void ResumeWaiting(Coroutine ended)
		{
			foreach (MonoBehaviour mb in behaviours.Where(b => !b.destroyed).ToList())
				foreach (Coroutine co in mb.coroutines.Where(c => !c.done && c.waitingFor == ended).ToList())
					Advance(co);
		}

		internal static object Guard(Func<object> call)
		{
			try { return call(); }
			catch (TargetInvocationException e) { Report(e.InnerException); return null; }
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Log?.WriteLine("Exception: " + e);
		}
	}
}
