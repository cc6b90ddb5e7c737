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

		/// <summary>A black overlay whose TweenColor reports to the receiver.</summary>
		static GameObject Overlay(string name, GameObject parent, GameObject receiver, bool active = true)
		{
			return Tween<TweenColor>(name, parent, receiver, "", active).gameObject;
		}

		static readonly int[] TileTypes = { 1, 2, 3, 4, 5, 6, 7, 20, 30, 40, 41, 50, 51, 60, 61, 70 };

		/// <summary>A marble prefab of the tile pools: plain marbles on layer 10, specials on 11.</summary>
		static GameObject TilePrefab(int type)
		{
			GameObject go = Prefab("marble" + type, false);
			go.layer = type < 20 ? 10 : 11;
			Tile tile = Add<Tile>(go);
			tile.tileType = type;
			tile.fx = Add<ParticleSystem>(go);
			Add<BoxCollider>(go).size = new Vector3(40, 40, 1);
			Add<tk2dSprite>(go).SetSprite("marble" + type);
			tk2dSpriteAnimator anim = Add<tk2dSpriteAnimator>(go);
			if (type == 30) { anim.frameCount = GlobalVars.TILE_COLOR_AMOUNT; anim.loop = true; anim.Play("changing"); }
			Add<Animation>(go).clip = new AnimationClip { name = "TileHighlight", length = 0.5f };
			return go;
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
