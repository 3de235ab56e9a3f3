// Stand-in for the Unity engine's rendering, sound and platform pieces. There is no renderer, sound
// device or phone here: these hold their values so the game's code runs. Camera projects points for
// real, since the game decides when to switch views from it.
using System;

namespace UnityEngine
{
	public enum TransparencySortMode { Default, Perspective, Orthographic }

	public class Camera : Behaviour
	{
		public float fov = 60f;
		public float aspect = (float)Screen.width / Screen.height;
		public bool orthographic;
		public float orthographicSize = 5f;
		public RenderTexture targetTexture;
		public TransparencySortMode transparencySortMode;

		public void ResetAspect()
		{
			aspect = targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;
		}

		/// <summary>0 to 1 across the view in x and y; z is the distance in front of the camera, which looks along its z.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = orthographic ? orthographicSize : local.z * (float)Math.Tan(fov * 0.5f * Mathf.Deg2Rad);
			return new Vector3(0.5f + 0.5f * local.x / (halfHeight * aspect), 0.5f + 0.5f * local.y / halfHeight, local.z);
		}
	}

	public class Texture : Object { }

	public enum RenderTextureFormat { Default }

	public class RenderTexture : Texture
	{
		public int width, height;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;

		public Material(Shader shader) { this.shader = shader; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] triangles;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;

		/// <summary>Unity hands out a copy here; one shared holder is enough without a renderer.</summary>
		public Material material
		{
			get { return sharedMaterial; }
			set { sharedMaterial = value; }
		}

		/// <summary>A unit box at the transform, scaled with it.</summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public class MeshRenderer : Renderer { }

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }

		/// <summary>A blank clip is over as soon as it starts.</summary>
		public void PlayOneShot(AudioClip clip) { }
	}

	/// <summary>Alive for its duration of game time after it starts playing, on waking or on Play.</summary>
	public class ParticleSystem : Component
	{
		public float duration = 1f;
		public bool playOnAwake = true;
		float _startTime = float.NegativeInfinity;

		void Awake()
		{
			if (playOnAwake) Play();
		}

		public void Play() { _startTime = Time.time; }

		public bool IsAlive() { return Time.time - _startTime < duration; }
	}

	public static class Social
	{
		public static SocialPlatforms.IAchievement CreateAchievement() { return new SocialPlatforms.Achievement(); }
	}

	/// <summary>The Android bridge; only built on Android, which this never is.</summary>
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args) { }

		public void Call(string methodName, params object[] args) { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
	}

	class Achievement : IAchievement
	{
		public string id { get; set; }
		public double percentCompleted { get; set; }
	}
}
