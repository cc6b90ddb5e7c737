// Stand-in for Audio Toolkit's AudioController: no sound. It remembers what plays (until stopped),
// the current music, the category volumes and what is paused, on a hidden object made on first use.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioController : MonoBehaviour
{
	readonly HashSet<string> playing = new HashSet<string>();
	readonly HashSet<string> pausedCategories = new HashSet<string>();
	readonly Dictionary<string, float> volumes = new Dictionary<string, float>();
	string music;
	bool musicPaused, allPaused;

	static AudioController inst;
	static AudioController I
	{
		get
		{
			if (inst == null || !Engine.AllObjects().Contains(inst.gameObject))
			{
				var host = new GameObject("~AudioController");
				DontDestroyOnLoad(host);
				inst = host.AddComponent<AudioController>();
			}
			return inst;
		}
	}

	/// <summary>The sounds and music playing now, for the start and the tests.</summary>
	public static IEnumerable<string> Playing { get { return I.playing.ToList(); } }
	public static string CurrentMusic { get { return I.music; } }

	public static void Play(string audioID) { I.playing.Add(audioID); }
	/// <summary>
	/// Volume, delay and start time are ignored here, where Audio Toolkit's AudioController applies
	/// them to the sound it plays.
	/// </summary>
	public static void Play(string audioID, float volume, float delay, float startTime) { Play(audioID); }
	public static bool IsPlaying(string audioID) { return I.playing.Contains(audioID); }
	public static void Stop(string audioID) { I.playing.Remove(audioID); }

	public static void PlayMusic(string audioID)
	{
		StopMusic();
		I.music = audioID;
		I.musicPaused = false;
		I.playing.Add(audioID);
	}
	public static void StopMusic() { StopMusic(0f); }
	/// <summary>
	/// The fade-out time is ignored and the music stops at once, where Audio Toolkit fades it out
	/// over fadeOut seconds.
	/// </summary>
	public static void StopMusic(float fadeOut)
	{
		if (I.music != null) I.playing.Remove(I.music);
		I.music = null;
	}
	public static void PauseMusic() { PauseMusic(0f); }
	public static void PauseMusic(float fadeOut) { I.musicPaused = true; }
	public static void UnpauseMusic() { UnpauseMusic(0f); }
	public static void UnpauseMusic(float fadeIn) { I.musicPaused = false; }
	public static bool IsMusicPaused() { return I.musicPaused || I.allPaused; }

	public static void PauseAll() { PauseAll(0f); }
	public static void PauseAll(float fadeOut) { I.allPaused = true; }
	public static void UnpauseAll() { UnpauseAll(0f); }
	public static void UnpauseAll(float fadeIn) { I.allPaused = false; I.musicPaused = false; I.pausedCategories.Clear(); }
	public static bool IsPaused() { return I.allPaused; }

	public static void PauseCategory(string categoryName, float fadeOut) { I.pausedCategories.Add(categoryName); }
	public static void UnpauseCategory(string categoryName, float fadeIn) { I.pausedCategories.Remove(categoryName); }
	public static bool IsCategoryPaused(string categoryName) { return I.allPaused || I.pausedCategories.Contains(categoryName); }

	public static void SetCategoryVolume(string name, float volume) { I.volumes[name] = volume; }
	public static float GetCategoryVolume(string name) { return I.volumes.TryGetValue(name, out float v) ? v : 1f; }
}
