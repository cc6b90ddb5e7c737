using System.Collections.Generic;
using System.Reflection;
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
		/// <summary>Builds the named scene from its description, the method Build_NAME of this class
		/// (one file each); false when it has none yet.</summary>
		public static bool Build(string name)
		{
			MethodInfo m = typeof(Scenes).GetMethod("Build_" + name, BindingFlags.Static | BindingFlags.NonPublic);
			if (m == null) return false;
			m.Invoke(null, null);
			return true;
		}

		/// <summary>Each board in the scene as rows of marble types, as the screen shows them: what the
		/// methods Boards_NAME of this class give for the loaded scene.</summary>
		public static IEnumerable<string> Boards()
		{
			MethodInfo m = typeof(Scenes).GetMethod("Boards_" + Application.loadedLevelName, BindingFlags.Static | BindingFlags.NonPublic);
			return m == null ? new string[0] : (IEnumerable<string>)m.Invoke(null, null);
		}

		/// <summary>A tween, waiting to be played, that reports its end to the receiver.</summary>
		static T Tween<T>(string name, GameObject parent, GameObject receiver, string callWhenFinished = "", bool active = true) where T : UITweener
		{
			T t = Add<T>(Blank(name, parent, active));
			t.eventReceiver = receiver;
			t.callWhenFinished = callWhenFinished;
			t.enabled = false;
			return t;
		}

		static void Build_intro()
		{
			GameObject uiRoot = Blank("UI Root");
			Add<UIRoot>(uiRoot);
			GameObject introObject = Obj("IntroScriptObject");
			IntroScript intro = Add<IntroScript>(introObject);
			intro.UIRootObject = uiRoot;
			intro.tweenBlack = Tween<TweenAlpha>("Black", uiRoot, introObject, "startFadeOut");
			intro.tweenName = Tween<TweenAlpha>("Name", uiRoot, introObject, "introFaded");
			intro.GroupLanguageSelection = Blank("GroupLanguageSelection", uiRoot, false);
			foreach (string lang in new[] { "English", "German", "French", "Italian", "Spanish", "Portuguese", "Finnish" })
				Add<UILabel>(Button("btn" + lang, intro.GroupLanguageSelection, introObject, "lang" + lang)).text = lang;
			intro.txtLoading = Blank("txtLoading", uiRoot, false);
			Add<UILabel>(intro.txtLoading).text = "Loading";
			FillBlanks(intro);
		}
	}
}
