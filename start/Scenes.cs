using System.Collections.Generic;
using UnityEngine;
using static Start.SceneBuilder;

namespace Start
{
	/// <summary>
	/// The scenes, described in code as the scene files would hold them: the objects that carry the
	/// game's scripts, the references between them and the receivers of tween and button messages.
	/// </summary>
	public static partial class Scenes
	{
		/// <summary>Builds the named scene; false when it has no description yet.</summary>
		public static bool Build(string name)
		{
			switch (name)
			{
				case "intro": Intro(); return true;
				default: return false;
			}
		}

		/// <summary>Each board of the scene as rows of marble types, as the screen shows them.</summary>
		public static IEnumerable<string> Boards()
		{
			yield break;
		}

		static TweenAlpha Tween(string name, GameObject receiver, string callWhenFinished, float duration)
		{
			TweenAlpha t = Add<TweenAlpha>(Blank(name));
			t.from = 0f; t.to = 1f; t.duration = duration;
			t.eventReceiver = receiver;
			t.callWhenFinished = callWhenFinished;
			t.enabled = false;
			return t;
		}

		static void Intro()
		{
			GameObject uiRoot = Blank("UI Root");
			Add<UIRoot>(uiRoot);
			GameObject introObject = Obj("IntroScriptObject");
			IntroScript intro = Add<IntroScript>(introObject);
			intro.UIRootObject = uiRoot;
			intro.tweenBlack = Tween("Black", introObject, "startFadeOut", 1f);
			intro.tweenName = Tween("Name", introObject, "introFaded", 1f);
			intro.GroupLanguageSelection = Blank("GroupLanguageSelection", uiRoot, false);
			foreach (string lang in new[] { "English", "German", "French", "Italian", "Spanish", "Portuguese", "Finnish" })
				Add<UILabel>(Button("btn" + lang, intro.GroupLanguageSelection, introObject, "lang" + lang)).text = lang;
			intro.txtLoading = Blank("txtLoading", uiRoot, false);
			Add<UILabel>(intro.txtLoading).text = "Loading";
			FillBlanks(intro);
		}
	}
}
