// Stand-in for the Unity engine's built-in components: Camera (a screen point is taken as the world
// point, offset by the camera's place and its viewport), Collider/BoxCollider and Physics.Raycast
// (against enabled box colliders on active objects, seen from the front), Renderer, Material,
// Texture2D, Shader, Animation (a clip has a length and plays for it), ParticleSystem. No rendering.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static Camera mainValue;
		/// <summary>The scene's main camera; the start sets it (a blank one when none).</summary>
		public static Camera main
		{
			// Unity returns null when no camera is tagged MainCamera; this stub makes one instead.
			get { if (mainValue == null) mainValue = new GameObject("Main Camera").AddComponent<Camera>(); return mainValue; }
			set { mainValue = value; }
		}
		public Color backgroundColor;
		public float orthographicSize = 1f;
		public bool orthographic = true;
		/// <summary>The screen pixels this camera draws to; the whole screen unless set.</summary>
		public Rect? viewport;
		public Rect pixelRect { get { return viewport ?? new Rect(0, 0, Screen.width, Screen.height); } set { viewport = value; } }
		/// <summary>World units per screen pixel.</summary>
		public float unitsPerPixel = 1f;

		/// <summary>
		/// Rotation and orthographicSize are ignored, and p.z is kept as the world z, unlike Unity,
		/// which takes it as the distance from the camera.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Rect r = pixelRect;
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - r.x) * unitsPerPixel, c.y + (p.y - r.y) * unitsPerPixel, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Rect r = pixelRect;
			Vector3 c = transform.position;
			return new Vector3((w.x - c.x) / unitsPerPixel + r.x, (w.y - c.y) / unitsPerPixel + r.y, w.z);
		}
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 w = ScreenToWorldPoint(p);
			return new Ray(new Vector3(w.x, w.y, float.NegativeInfinity), Vector3.forward);
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		internal virtual bool Contains(Vector3 world, out float z) { z = 0; return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override bool Contains(Vector3 p, out float z)
		{
			Vector3 s = transform.lossyScale, c = transform.position + Vector3.Scale(s, center);
			float hx = Math.Abs(size.x * s.x) / 2, hy = Math.Abs(size.y * s.y) / 2;
			z = c.z - Math.Abs(size.z * s.z) / 2;
			return p.x >= c.x - hx && p.x <= c.x + hx && p.y >= c.y - hy && p.y <= c.y + hy;
		}
	}

	public static class Physics
	{
		/// <summary>The nearest enabled collider under the ray's point, on an active object whose layer
		/// is in the mask.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
		{
			// The ray's direction and distance are ignored, and hit.distance gets the box's front
			// z, not Unity's distance from the ray's origin.
			hit = new RaycastHit();
			float best = float.PositiveInfinity;
			foreach (GameObject go in Engine.AllObjects())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Collider c in go.components.OfType<Collider>())
					if (c.enabled && c.Contains(ray.origin, out float z) && z < best)
					{
						best = z;
						hit = new RaycastHit { collider = c, point = new Vector3(ray.origin.x, ray.origin.y, z), distance = z };
					}
			}
			return hit.collider != null;
		}
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Raycast(ray, out hit, distance, ~0); }
		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, Mathf.Infinity, ~0); }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Never null here, unlike Unity, which gives null for a shader name it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		Color[] pixels;
		/// <summary>
		/// Only checks that there are bytes; Unity decodes the image and resizes the texture to it.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
		public Color[] GetPixels() { return pixels ?? (pixels = new Color[width * height]); }
		public Color[] GetPixels(int x, int y, int w, int h) { return new Color[w * h]; }
		public void SetPixels(Color[] colors) { pixels = colors; }
		public void SetPixels(int x, int y, int w, int h, Color[] colors) { }
		public void Apply() { }
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material materialValue;
		public Material material { get { return materialValue ?? (materialValue = new Material((Shader)null)); } set { materialValue = value; } }
		/// <summary>
		/// The same object as material, unlike Unity, where material gives the renderer its own
		/// copy.
		/// </summary>
		public Material sharedMaterial { get { return material; } set { material = value; } }
	}

	public class MeshRenderer : Renderer { }

	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum Space { World, Self }

	public class AnimationClip : Object
	{
		public float length = 0.5f;
		public WrapMode wrapMode;
	}

	public class AnimationState
	{
		public AnimationClip clip;
		public float speed = 1f;
		public float time;
		public string name;
		public bool enabled;
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return clip.length > 0 ? time / clip.length : 1; } set { time = value * clip.length; } }
	}

	/// <summary>Holds named clips (each a length); playing one runs for its length on game time.</summary>
	public class Animation : MonoBehaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		AnimationClip clipValue;
		public AnimationClip clip { get { return clipValue ?? (clipValue = new AnimationClip { name = "clip" }); } set { clipValue = value; } }
		public bool playAutomatically = true;
		public AnimationState this[string name]
		{
			// An unknown name gives a new state here, unlike Unity, which gives null.
			get
			{
				if (!states.TryGetValue(name, out AnimationState s))
					states[name] = s = new AnimationState { name = name, clip = name == clip.name ? clip : new AnimationClip { name = name, length = clip.length } };
				return s;
			}
		}
		public bool isPlaying { get { return states.Values.Any(s => s.enabled); } }
		public bool IsPlaying(string name) { return states.TryGetValue(name, out AnimationState s) && s.enabled; }
		public bool Play() { return Play(clip.name); }
		public bool Play(string name)
		{
			foreach (AnimationState s in states.Values) s.enabled = false;
			AnimationState st = this[name];
			st.enabled = true;
			if (st.speed < 0 && st.time <= 0) st.time = st.length;
			return true;
		}
		public void Stop() { foreach (AnimationState s in states.Values) s.enabled = false; }
		public void Stop(string name) { if (states.TryGetValue(name, out AnimationState s)) s.enabled = false; }
		public void Rewind() { foreach (AnimationState s in states.Values) s.time = 0; }
		public void Rewind(string name) { this[name].time = 0; }
		public void Sample() { }

		void Update()
		{
			foreach (AnimationState s in states.Values.Where(s => s.enabled))
			{
				s.time += Time.deltaTime * s.speed;
				if (s.time >= s.length || s.time <= 0) { s.time = Mathf.Clamp(s.time, 0, s.length); s.enabled = false; }
			}
		}
	}

	/// <summary>Plays for its duration on game time; no particles are drawn.</summary>
	public class ParticleSystem : Component
	{
		public float duration = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public bool enableEmission = true;
		float playedAt = float.NegativeInfinity;
		bool playing;
		public bool isPlaying { get { return playing && (loop || Time.time - playedAt < duration); } }
		public bool isStopped { get { return !isPlaying; } }
		public void Play() { playing = true; playedAt = Time.time; }
		public void Play(bool withChildren) { Play(); }
		public void Stop() { playing = false; }
		public void Stop(bool withChildren) { Stop(); }
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Emit(int count) { Play(); }
	}
}
