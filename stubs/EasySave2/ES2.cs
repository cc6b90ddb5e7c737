// Stand-in for Easy Save 2 (ES2, ES2GlobalSettings, ES2Settings): keeps typed values under tags in
// one file in ES2.Folder, which the start and the tests set. The encryption password is kept as a
// setting only; the file is plain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public static class ES2
{
	/// <summary>The folder that holds the save file.</summary>
	public static string Folder = Path.Combine(Path.GetTempPath(), "es2");
	static string FilePath { get { return Path.Combine(Folder, "save.txt"); } }

	static Dictionary<string, string[]> Read()
	{
		if (!File.Exists(FilePath)) return new Dictionary<string, string[]>();
		return JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
	}
	static void Write(Dictionary<string, string[]> data)
	{
		Directory.CreateDirectory(Folder);
		File.WriteAllText(FilePath, JsonSerializer.Serialize(data));
	}

	public static void Save<T>(T value, string tag)
	{
		Dictionary<string, string[]> data = Read();
		data[tag] = new[] { typeof(T).FullName, JsonSerializer.Serialize(value) };
		Write(data);
	}

	public static T Load<T>(string tag)
	{
		if (!Read().TryGetValue(tag, out string[] entry)) throw new InvalidOperationException("ES2: no data saved under " + tag);
		if (entry[0] != typeof(T).FullName) throw new InvalidOperationException("ES2: " + tag + " holds " + entry[0] + ", not " + typeof(T).FullName);
		return JsonSerializer.Deserialize<T>(entry[1]);
	}

	public static bool Exists(string tag) { return Read().ContainsKey(tag); }

	public static void Delete(string tag)
	{
		Dictionary<string, string[]> data = Read();
		if (data.Remove(tag)) Write(data);
	}

	/// <summary>Deletes every saved value (the save folder).</summary>
	public static void DeleteDefaultFolder()
	{
		if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
	}

	/// <summary>Every tag with its value as text (the start's show command).</summary>
	public static IEnumerable<KeyValuePair<string, string>> All()
	{
		foreach (KeyValuePair<string, string[]> e in Read()) yield return new KeyValuePair<string, string>(e.Key, e.Value[1]);
	}
}

public static class ES2GlobalSettings
{
	public static ES2Settings.SaveLocation defaultSaveLocation = ES2Settings.SaveLocation.File;
	public static string defaultEncryptionPassword = "";
}

public class ES2Settings
{
	public enum SaveLocation { File, PlayerPrefs, Memory, Resources }
}
