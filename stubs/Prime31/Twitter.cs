// Stand-in for Prime31's Twitter plugin (TwitterCombo, TwitterManager): the login dialog signs in
// at once as TwitterCombo.username; status updates are kept in TwitterCombo.posts and logged.
using System;
using System.Collections.Generic;

public static class TwitterManager
{
	public static event Action<string> loginSucceededEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action<object> requestDidFinishEvent;
	public static event Action<string> requestDidFailEvent;
	public static event Action<bool> tweetSheetCompletedEvent;

	internal static void LoginSucceeded(string username) { loginSucceededEvent?.Invoke(username); }
	internal static void RequestDidFinish(object result) { requestDidFinishEvent?.Invoke(result); }
	internal static void RequestDidFail(string error) { requestDidFailEvent?.Invoke(error); }
}

public static class TwitterCombo
{
	public static string username = "standin";
	public static bool loggedIn;
	public static readonly List<string> posts = new List<string>();

	/// <summary>
	/// The keys are ignored in this stub; the plugin needs them to authenticate with Twitter.
	/// </summary>
	public static void init(string consumerKey, string consumerSecret) { }
	public static bool isLoggedIn() { return loggedIn; }

	public static void showLoginDialog()
	{
		loggedIn = true;
		TwitterManager.LoginSucceeded(username);
	}

	public static void postStatusUpdate(string status)
	{
		if (!loggedIn) { TwitterManager.RequestDidFail("Not logged in"); return; }
		posts.Add(status);
		UnityEngine.Debug.Log("Twitter: status posted: " + status);
		TwitterManager.RequestDidFinish(status);
	}
}
