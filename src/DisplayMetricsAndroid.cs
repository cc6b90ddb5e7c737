using UnityEngine;

/// <summary>
/// The device's real pixel size, system bars included. Off Android both are 0, so callers keep
/// Screen.width and Screen.height.
/// </summary>
public static class DisplayMetricsAndroid {
	
	public static int RealWidthPixels {
		get { return Application.platform == RuntimePlatform.Android ? Screen.width : 0; }
	}
	
	public static int RealHeightPixels {
		get { return Application.platform == RuntimePlatform.Android ? Screen.height : 0; }
	}
}
