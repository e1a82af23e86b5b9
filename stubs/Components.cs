// Stand-in for Unity's rendering, animation, sound and physics components as src/ uses them: they keep their values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Sprite : Object { }

	public class Renderer : Component
	{
		public int sortingOrder;
		public string sortingLayerName = "Default";
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		Dictionary<string, int> ints = new Dictionary<string, int>();
		public void SetInteger(string name, int value) { ints[name] = value; }
		public int GetInteger(string name) { int v; return ints.TryGetValue(name, out v) ? v : 0; }
	}

	public enum ParticleSystemStopAction { None, Destroy }

	/// <summary>
	/// Plays for duration seconds; with stopAction Destroy its object is destroyed when it has played,
	/// as a Unity effect set up that way is.
	/// </summary>
	public class ParticleSystem : MonoBehaviour
	{
		public bool playOnAwake = true;
		public float duration = 0.5f;
		public ParticleSystemStopAction stopAction;
		float elapsed = -1f;

		public struct EmissionModule
		{
			public bool enabled;
		}
		public EmissionModule emission { get { return new EmissionModule(); } }

		public bool isPlaying { get { return elapsed >= 0f; } }
		public void Play() { elapsed = 0f; }
		public void Stop() { elapsed = -1f; }
		public void Clear() { }

		void OnEnable() { if (playOnAwake) Play(); }

		void Update()
		{
			if (elapsed < 0f) return;
			elapsed += Time.deltaTime;
			if (elapsed < duration) return;
			elapsed = -1f;
			if (stopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
		}
	}

	public class AudioClip : Object { }

	/// <summary>Plays nothing; records what plays so the host can show it.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool mute;
		float _volume = 1f;
		public float volume { get { return _volume; } set { _volume = Mathf.Max(0f, Mathf.Min(1f, value)); } }
		public bool isPlaying;
		public string lastPlayedOneShot;
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { if (clip != null) lastPlayedOneShot = clip.name; }
	}

	public class Collider2D : Behaviour { }
	public class BoxCollider2D : Collider2D { }
	public class Collision2D { }

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera")) { Camera c = go.GetComponent<Camera>(); if (c != null) return c; }
				return null;
			}
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}

	public class Canvas : Behaviour
	{
		public string sortingLayerName = "Default";
	}
}
