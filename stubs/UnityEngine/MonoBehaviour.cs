// Stand-in for the Unity engine's MonoBehaviour: coroutines (by IEnumerator or by method name,
// WaitForSeconds on game time, nested coroutines), Invoke/InvokeRepeating/CancelInvoke and calls
// by method name, private methods included, as Unity makes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Each script keeps its own lists of coroutines and timed invokes. A started coroutine gets a
	/// stack of enumerators and is first advanced by Engine. Calls by name go through a cache of
	/// methods found by reflection on the script's type and its bases, stopping before
	/// MonoBehaviour.
	/// </summary>
	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public class WaitForEndOfFrame : YieldInstruction { }
	public class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal string methodName;
		internal bool done;
		internal object waitingFor;
		internal float resumeAt;
		internal int resumeFrame;
		internal MonoBehaviour owner;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

		internal class InvokeEntry { public string method; public float at; public float rate; }

		internal void ResetCopiedState()
		{
			awoken = false; started = false;
			typeof(MonoBehaviour).GetField("coroutines", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, new List<Coroutine>());
			typeof(MonoBehaviour).GetField("invokes", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, new List<InvokeEntry>());
		}

		static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
		internal static MethodInfo[] Methods(Type type, string name)
		{
			lock (methodCache)
			{
				if (methodCache.TryGetValue((type, name), out MethodInfo[] found)) return found;
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
				return methodCache[(type, name)] = list.ToArray();
			}
		}

		/// <summary>Calls a method of this script by name as SendMessage, Invoke and the lifecycle do: a
		/// method without parameters takes no value; one returning IEnumerator runs as a coroutine.</summary>
		internal bool CallByName(string method, object value, bool hasValue)
		{
			MethodInfo[] found = Methods(GetType(), method);
			if (found.Length == 0) return false;
			MethodInfo m = found.FirstOrDefault(x => x.GetParameters().Length == 1 && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
				?? found.FirstOrDefault(x => x.GetParameters().Length == 0) ?? found[0];
			object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
			object result = Engine.Guard(() => m.Invoke(this, args));
			if (result is IEnumerator e) StartCoroutineNamed(e, method);
			return true;
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutineNamed(routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Methods(GetType(), methodName).FirstOrDefault(x => typeof(IEnumerator).IsAssignableFrom(x.ReturnType));
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started"); return null; }
			object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
			return StartCoroutineNamed((IEnumerator)m.Invoke(this, args), methodName);
		}

		internal Coroutine StartCoroutineNamed(IEnumerator routine, string methodName)
		{
			var co = new Coroutine { methodName = methodName, owner = this };
			co.stack.Push(routine);
			coroutines.Add(co);
			Engine.Advance(co);
			return co;
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in coroutines.Where(c => c.methodName == methodName).ToList()) { c.done = true; coroutines.Remove(c); }
		}
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.Where(c => c.stack.Contains(routine)).ToList()) { c.done = true; coroutines.Remove(c); }
		}
		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null) return;
			routine.done = true; coroutines.Remove(routine);
		}
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines) c.done = true;
			coroutines.Clear();
		}

		public void Invoke(string methodName, float time)
		{
			invokes.Add(new InvokeEntry { method = methodName, at = Time.time + time, rate = -1 });
		}
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			invokes.Add(new InvokeEntry { method = methodName, at = Time.time + time, rate = repeatRate });
		}
		public void CancelInvoke() { invokes.Clear(); }
		public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }
		public bool IsInvoking(string methodName) { return invokes.Any(i => i.method == methodName); }
		public bool IsInvoking() { return invokes.Count > 0; }

		public static void print(object message) { Debug.Log(message); }
	}
}
