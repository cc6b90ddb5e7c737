// Stand-in for Prime31's Facebook plugin (Facebook, FacebookCombo, FacebookManager, Prime31.HTTPVerb,
// Prime31.P31Error): login opens a session for the stand-in user the start or a test sets
// (Facebook.user); graph requests for "me", "me/friends" and known users (Facebook.users) are
// answered at once; dialogs complete at once, are kept in Facebook.dialogs and logged.
using System;
using System.Collections.Generic;
using Prime31;

namespace Prime31
{
	public enum HTTPVerb { GET, POST, PUT, DELETE }

	public class P31Error
	{
		public string message;
		public P31Error(string message) { this.message = message; }
		public override string ToString() { return message; }
	}
}

/// <summary>A stand-in Facebook user: the one who signs in, or one the graph knows by id.</summary>
public class FacebookUser
{
	public string id, firstName, pictureUrl = "";
	public List<string> friends = new List<string>();
}

public static class FacebookManager
{
	public static event Action sessionOpenedEvent;
	public static event Action<P31Error> loginFailedEvent;
	public static event Action<string> dialogCompletedWithUrlEvent;
	public static event Action<P31Error> dialogFailedEvent;

	internal static void SessionOpened() { sessionOpenedEvent?.Invoke(); }
	internal static void LoginFailed(P31Error e) { loginFailedEvent?.Invoke(e); }
	internal static void DialogCompleted(string url) { dialogCompletedWithUrlEvent?.Invoke(url); }
	internal static void DialogFailed(P31Error e) { dialogFailedEvent?.Invoke(e); }
}

public static class FacebookCombo
{
	/// <summary>Whether a session is open; it outlives scene loads and engine resets, as the phone's token would.</summary>
	internal static bool session;

	public static void init() { }
	public static bool isSessionValid() { return session; }

	public static void loginWithReadPermissions(string[] permissions)
	{
		session = Facebook.user != null;
		if (session) FacebookManager.SessionOpened();
		else FacebookManager.LoginFailed(new P31Error("The user canceled the login"));
	}

	public static void logout() { session = false; }

	public static void showDialog(string dialogType, Dictionary<string, string> options)
	{
		if (!session) { FacebookManager.DialogFailed(new P31Error("No session")); return; }
		Facebook.dialogs.Add(new KeyValuePair<string, Dictionary<string, string>>(dialogType, options));
		UnityEngine.Debug.Log("Facebook: dialog " + dialogType + " to " + (options != null && options.TryGetValue("to", out string to) ? to : "the player's own wall"));
		FacebookManager.DialogCompleted("fbconnect://success?dialog=" + dialogType);
	}
}

public class Facebook
{
	public static readonly Facebook instance = new Facebook();
	/// <summary>The user who signs in (set by the start or a test); login fails while it is null.</summary>
	public static FacebookUser user;
	/// <summary>Other users the graph knows by id (friends' names and pictures).</summary>
	public static readonly Dictionary<string, FacebookUser> users = new Dictionary<string, FacebookUser>();
	/// <summary>The dialogs shown, with their parameters.</summary>
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> dialogs = new List<KeyValuePair<string, Dictionary<string, string>>>();

	/// <summary>Answers "me", "me/friends" and "ID" (any "?fields=" asked) as parsed JSON.</summary>
	public void graphRequest(string graphPath, HTTPVerb httpMethod, Action<string, object> completionHandler)
	{
		if (!FacebookCombo.session || user == null) { completionHandler("No session", null); return; }
		string path = graphPath.Split('?')[0];
		if (path == "me/friends")
		{
			var data = new List<object>();
			foreach (string id in user.friends)
				data.Add(new Dictionary<string, object> { { "id", id }, { "name", users.ContainsKey(id) ? users[id].firstName : id } });
			completionHandler(null, new Dictionary<string, object> { { "data", data } });
			return;
		}
		FacebookUser u = path == "me" || path == user.id ? user : users.ContainsKey(path) ? users[path] : null;
		if (u == null) { completionHandler("Unsupported get request: " + path, null); return; }
		completionHandler(null, new Dictionary<string, object> {
			{ "id", u.id }, { "first_name", u.firstName }, { "name", u.firstName },
			{ "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", u.pictureUrl ?? "" } } } } } });
	}
}
