// Stand-in for the Unity engine: renderers, materials, cameras, lights, audio, animation and
// particle systems. Nothing is drawn or heard; each keeps the state the scripts set and read back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>
		/// Unity returns null when no shader of that name exists. This stub always builds a new
		/// Shader carrying the given name, so a lookup never fails here.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Shader shader;
		public Vector2 mainTextureOffset { get; set; }

		public Material(Shader shader) { this.shader = shader; name = shader.name; }
		public Material(Material source)
		{
			name = source.name; shader = source.shader; mainTextureOffset = source.mainTextureOffset;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
		}
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float v; return floats.TryGetValue(propertyName, out v) ? v : 0f; }
		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
		public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
	}

	/// <summary>Every mesh is the unit cube under its transform, so bounds follow position and scale.</summary>
	public class Renderer : Component
	{
		public bool enabled = true;
		Material shared;
		[NonSerialized] Material instance;

		public Material sharedMaterial
		{
			get { return shared; }
			set { shared = value; if (value != instance) instance = null; }
		}

		/// <summary>This renderer's own copy, made on first use.</summary>
		public Material material
		{
			get
			{
				if (instance == null)
				{
					instance = new Material(shared ?? new Material(Shader.Find("Diffuse")));
					instance.name = instance.name + " (Instance)";
					shared = instance;
				}
				return instance;
			}
			set { instance = value; shared = value; }
		}

		public Bounds bounds { get { return Physics.WorldBox(transform, Vector3.zero, Vector3.one); } }
	}

	public class MeshRenderer : Renderer { }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera mainCamera
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		/// <summary>Perspective projection to pixels from the bottom left; z is the depth in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float z = Math.Abs(local.z) < 1e-5f ? 1e-5f : local.z;
			float nx = local.x / (z * t * aspect), ny = local.y / (z * t);
			return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
		}
	}

	public enum LightType { Spot = 0, Directional = 1, Point = 2 }

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public float range = 10f;
		public float intensity = 1f;
		public Color color = Color.white;
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			// Only the name and the length in seconds are kept. The channels, _3D and stream
			// arguments are ignored and no sample data is stored, unlike Unity, where the clip
			// holds that many samples per channel.
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
	public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

	public class AudioSource : Behaviour
	{
		float _volume = 1f;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; }
		public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
		public AudioRolloffMode rolloffMode { get; set; }
		public float minDistance { get; set; }
		public float maxDistance { get; set; }
		public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
		[NonSerialized] bool playing;
		public float time { get; set; }
		public bool isPlaying { get { return playing; } }

		public void Play() { playing = clip != null; time = 0f; }
		public void Stop() { playing = false; time = 0f; }

		internal void Advance(float dt)
		{
			if (!playing) return;
			time += dt;
			if (time >= clip.length)
			{
				if (loop && clip.length > 0) time %= clip.length;
				else playing = false;
			}
		}
	}

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationClip : Object
	{
		public float length { get; private set; }
		/// <summary>A placeholder clip: no curves, only a name and a length in seconds (made by Engine.Clip).</summary>
		internal AnimationClip(string name, float length) { this.name = name; this.length = length; }
	}

	public class AnimationState
	{
		public string name;
		public float length;
		public float time;
		public float speed = 1f;
		public WrapMode wrapMode = WrapMode.Default;
		public bool enabled;
		public float normalizedTime { get { return length > 0 ? time / length : 1f; } set { time = value * length; } }
	}

	/// <summary>Clips play for their length; non-looping ones stop with normalizedTime at 1.</summary>
	public class Animation : Behaviour
	{
		readonly List<AnimationState> states = new List<AnimationState>();
		public AnimationClip clip;

		public void AddClip(AnimationClip clip, string newName)
		{
			states.Add(new AnimationState { name = newName, length = clip.length });
			if (this.clip == null) this.clip = clip;
		}
		public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
		public bool isPlaying { get { return states.Any(s => s.enabled); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		public bool Play() { return clip != null && Play(clip.name, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			// The mode argument is ignored: every other state is stopped whichever PlayMode is
			// passed. In Unity, StopSameLayer stops only the clips in the same layer.
			foreach (AnimationState o in states) if (o != s) o.enabled = false;
			if (!s.enabled) s.time = 0;
			s.enabled = true;
			return true;
		}
		/// <summary>Stops every clip and rewinds it.</summary>
		public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0; } }
		/// <summary>Poses are not computed (no curves); sampling only settles the clip times.</summary>
		public void Sample() { foreach (AnimationState s in states) s.time = Mathf.Clamp(s.time, 0, s.length); }

		internal void Advance(float dt)
		{
			foreach (AnimationState s in states)
			{
				if (!s.enabled) continue;
				s.time += dt * s.speed;
				bool loops = s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong || s.wrapMode == WrapMode.ClampForever;
				if (!loops && s.time >= s.length) { s.time = s.length; s.enabled = false; }
			}
		}
	}

	public class ParticleSystem : Component
	{
		[NonSerialized] bool playing;
		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
