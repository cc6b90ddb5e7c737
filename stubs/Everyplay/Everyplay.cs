// Stand-in for the Everyplay recording plugin (Everyplay.SharedInstance): keeps the recording
// state (recording, paused, a finished recording to play), the metadata set on it, and announces
// a thumbnail path when a recording stops. Records nothing: no thumbnail image can be loaded.
// Logs each start, pause, resume, stop and play.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Everyplay : UnityEngine.Object
{
	static Everyplay shared;
	public static Everyplay SharedInstance { get { return shared ?? (shared = new Everyplay { name = "Everyplay" }); } }

	public delegate void ThumbnailReadyAtFilePathDelegate(string filePath);
	public event ThumbnailReadyAtFilePathDelegate ThumbnailReadyAtFilePath;

	bool recording, paused;
	/// <summary>True once a recording was stopped; PlayLastRecording plays it.</summary>
	public bool HasRecording { get; private set; }
	/// <summary>How many times the last recording was played.</summary>
	public int Playbacks { get; private set; }
	public readonly Dictionary<string, object> Metadata = new Dictionary<string, object>();

	public bool IsSupported() { return true; }
	public bool IsRecording() { return recording; }
	public bool IsPaused() { return recording && paused; }

	public void StartRecording() { recording = true; paused = false; Metadata.Clear(); Debug.Log("Everyplay: recording started"); }
	public void PauseRecording() { if (recording) paused = true; Debug.Log("Everyplay: recording paused"); }
	public void ResumeRecording() { paused = false; Debug.Log("Everyplay: recording resumed"); }
	public void StopRecording()
	{
		Debug.Log("Everyplay: recording stopped");
		if (!recording) return;
		recording = paused = false;
		HasRecording = true;
		ThumbnailReadyAtFilePath?.Invoke(System.IO.Path.Combine(Application.persistentDataPath, "everyplay-thumbnail.png"));
	}
	public void SetMetadata(string key, object value) { Metadata[key] = value; }
	public void PlayLastRecording()
	{
		Debug.Log("Everyplay: last recording played");
		if (HasRecording && !recording) Playbacks++;
	}

	/// <summary>No image is ever written, so loading a thumbnail always fails.</summary>
	public void LoadThumbnailFromFilePath(string filePath, Action<Texture2D> success, Action<string> failure)
	{
		failure?.Invoke("No thumbnail at " + filePath);
	}
}
