// Stand-in for the Unity engine's built-in components: Renderer, SpriteRenderer, ParticleSystem, AudioSource, Camera (not Unity itself).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		Material mat;
		[NonSerialized] bool ownMat;
		// The renderer's own material: a copy of the one it was given (or a new one), made on first use.
		public Material material {
			get { if (!ownMat) { mat = mat == null ? new Material() : (Material)Instantiate(mat); ownMat = true; } return mat; }
			set { mat = value; ownMat = true; }
		}
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class ParticleSystemRenderer : Renderer { }

	public class ParticleSystem : Component {
		// Unity adds the renderer together with the particle system.
		public Renderer renderer { get { return GetComponent<Renderer>() ?? gameObject.AddComponent<ParticleSystemRenderer>(); } }
		public void Play() { }
	}

	// Nothing sounds: isPlaying stays on from Play until Stop.
	public class AudioSource : Behaviour {
		internal static List<AudioSource> delayed = new List<AudioSource>();
		public AudioClip clip;
		public float volume = 1, pitch = 1;
		public bool playOnAwake = true;
		[NonSerialized] float playAt;
		public bool isPlaying { get; private set; }
		public void Play() { delayed.Remove(this); isPlaying = clip != null; }
		// Audio time is not game time: the delay runs in unscaled time.
		public void PlayDelayed(float delay) { playAt = Time.realtimeSinceStartup + delay; if (!delayed.Contains(this)) delayed.Add(this); }
		internal static void PlayDue() {
			foreach (AudioSource a in delayed.ToArray()) if (!a) delayed.Remove(a); else if (a.playAt <= Time.realtimeSinceStartup) a.Play();
		}
		public void PlayOneShot(AudioClip c) { }
		public void Stop() { delayed.Remove(this); isPlaying = false; }
	}

	// Orthographic, looking along +z with no rotation.
	public class Camera : Behaviour {
		public float orthographicSize = 5;
		public Rect rect = new Rect(0, 0, 1, 1);
		public static Camera main { get {
			foreach (GameObject go in Host.objects)
				if (go.activeInHierarchy) {
					var c = go.GetComponent<Camera>();
					if (c && c.enabled) return c;
				}
			return null;
		} }
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		float UnitsPerPixel { get { return 2 * orthographicSize / pixelRect.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 p) {
			Rect r = pixelRect;
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - r.center.x) * UnitsPerPixel, c.y + (p.y - r.center.y) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Rect r = pixelRect;
			Vector3 c = transform.position;
			return new Vector3(r.center.x + (p.x - c.x) / UnitsPerPixel, r.center.y + (p.y - c.y) / UnitsPerPixel, p.z - c.z);
		}
	}
}
