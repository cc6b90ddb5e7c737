// Stand-in for NGUI's Localization and UILocalize. There are no language files here: a key's text is
// the key itself. Changing the language re-localizes the scene's UILocalize labels.
using UnityEngine;

public class Localization
{
	static Localization instanceValue;
	public static Localization instance { get { return instanceValue ?? (instanceValue = new Localization()); } }

	string language = "English";
	public string currentLanguage
	{
		get { return language; }
		set
		{
			if (language == value) return;
			language = value;
			UIRoot.Broadcast("OnLocalize", this);
		}
	}

	public string Get(string key) { return key; }

	public static string Localize(string key) { return instance.Get(key); }
}

public class UILocalize : MonoBehaviour
{
	public string key;

	void Start() { Localize(); }
	void OnEnable() { Localize(); }
	void OnLocalize(Localization loc) { Localize(); }

	/// <summary>Sets the UILabel on this object to the key's text.</summary>
	public void Localize()
	{
		UILabel label = GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(key)) label.text = Localization.Localize(key);
	}
}
