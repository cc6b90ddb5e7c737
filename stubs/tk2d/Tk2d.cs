// Stand-in for 2D Toolkit: tk2dSystem (the asset platform), sprites (tk2dBaseSprite, tk2dSprite,
// tk2dTiledSprite) keeping their color, scale and sprite, tk2dSpriteAnimator (a clip plays its frames
// at its frame rate on game time, then stops) and tk2dCamera (sets the engine Camera's viewport and
// zoom). Nothing is drawn.
using UnityEngine;

public static class tk2dSystem
{
	public static string CurrentPlatform = "1x";
}

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int spriteId;
	public string spriteName;
	public void SetSprite(int newSpriteId) { spriteId = newSpriteId; }
	public void SetSprite(string newSpriteName) { spriteName = newSpriteName; }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50, 50);
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	/// <summary>Every clip here has this many frames at this rate; a looping clip starts over.</summary>
	public int frameCount = 6;
	public float fps = 10f;
	public bool loop;
	public string clipName = "default";
	float clipTime;
	bool playing;

	public bool Playing { get { return playing; } }
	public bool IsPlaying(string name) { return playing && clipName == name; }
	public int CurrentFrame { get; private set; }

	public void Play() { Play(clipName); }
	public void Play(string name)
	{
		clipName = name;
		clipTime = 0f;
		CurrentFrame = 0;
		playing = true;
	}
	public void Stop() { playing = false; }

	void Update()
	{
		if (!playing) return;
		clipTime += Time.deltaTime;
		int frame = (int)(clipTime * fps);
		if (frame >= frameCount && !loop) { frame = frameCount - 1; playing = false; }
		CurrentFrame = frame % frameCount;
	}
}

public class tk2dCamera : MonoBehaviour
{
	public int nativeResolutionWidth = 960;
	public int nativeResolutionHeight = 640;
	/// <summary>x, y, width, height in screen pixels; unused while width or height is 0.</summary>
	public Vector4 viewportRegion;
	public float ZoomFactor = 1f;

	/// <summary>Applies the viewport and the zoom to the Camera on this object.</summary>
	public void UpdateCameraMatrix()
	{
		Camera cam = GetComponent<Camera>() ?? gameObject.AddComponent<Camera>();
		if (viewportRegion.z > 0 && viewportRegion.w > 0)
			cam.pixelRect = new Rect(viewportRegion.x, viewportRegion.y, viewportRegion.z, viewportRegion.w);
		cam.unitsPerPixel = 1f / ZoomFactor;
	}
}
