// Stand-in for the UniRate rating-prompt plugin (UniRate.Instance): a MonoBehaviour on a hidden
// object made on first use. As the plugin does, it prompts on its own once a run of the app, from
// the first frame that has handlers registered, as soon as they allow it. PromptIfNetworkAvailable asks
// ShouldUniRatePromptForRating and then raises OnPromptedForRating; the answer the game sends back
// by SendMessage is recorded. The prompt and the answers are logged.
using System.Collections.Generic;
using UnityEngine;

public class UniRate : MonoBehaviour
{
	static UniRate instance;
	public static UniRate Instance
	{
		get
		{
			if (instance == null)
			{
				var go = new GameObject("UniRate");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<UniRate>();
			}
			return instance;
		}
	}

	public delegate bool ShouldUniRatePromptForRatingDelegate();
	public delegate void OnPromptedForRatingDelegate();
	/// <summary>Every handler must return true for the prompt to show.</summary>
	public event ShouldUniRatePromptForRatingDelegate ShouldUniRatePromptForRating;
	public event OnPromptedForRatingDelegate OnPromptedForRating;

	/// <summary>The answers received, in order: "rate", "remind" or "decline".</summary>
	public static readonly List<string> Answers = new List<string>();
	bool prompted;

	/// <summary>The plugin's own prompt, once: from the first frame after the game registered its
	/// handlers, on the first frame they allow it.</summary>
	void Update()
	{
		if (!prompted && ShouldUniRatePromptForRating != null) prompted = PromptIfNetworkAvailable();
	}

	/// <summary>Shows the prompt (raises OnPromptedForRating) when the game allows it; the network is
	/// always taken as available. Returns whether it was shown.</summary>
	public bool PromptIfNetworkAvailable()
	{
		if (ShouldUniRatePromptForRating != null)
			foreach (ShouldUniRatePromptForRatingDelegate ask in ShouldUniRatePromptForRating.GetInvocationList())
				if (!ask()) return false;
		ShowPrompt();
		return true;
	}

	/// <summary>Shows the prompt without asking.</summary>
	public void ShowPrompt()
	{
		Debug.Log("UniRate: rating prompt shown");
		if (OnPromptedForRating != null) OnPromptedForRating();
	}

	void UniRateUserWantToRate() { Answer("rate"); }
	void UniRateUserWantRemind() { Answer("remind"); }
	void UniRateUserDeclinedPrompt() { Answer("decline"); }
	static void Answer(string answer) { Answers.Add(answer); Debug.Log("UniRate: answer " + answer); }
}
