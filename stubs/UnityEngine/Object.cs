// Stand-in for the Unity engine's object model: Object (with Unity's null for destroyed objects),
// GameObject, Component, Behaviour, MonoBehaviour, Transform, ScriptableObject, coroutines and the
// inspector attributes. Engine.cs runs the lifecycle that these types take part in.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Object gives the engine's null semantics through the _destroyed flag. GameObject, Component
	/// and Transform keep the hierarchy in lists and leave creation, activation, destruction and
	/// coroutines to Engine.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type type;
		public RequireComponent(Type type) { this.type = type; }
	}

	public class Object
	{
		internal bool _destroyed;
		string _name = string.Empty;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		static bool IsNull(Object o) { return (object)o == null || o._destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object && this == (Object)other; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object obj) { Engine.MarkForDestroy(obj); }
		public static void DontDestroyOnLoad(Object target) { Engine.KeepOnLoad(target); }

		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type) { return Engine.FindComponents(type).ToArray(); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool _active = true;
		internal bool asset;
		internal bool keepOnLoad;
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Engine.Register(this);
			AddComponent(typeof(Transform));
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		public Transform transform { get { return (Transform)components[0]; } }

		/// <summary>The object's own flag, as in Unity 3: children keep theirs.</summary>
		public bool active
		{
			get { return _active; }
			set { Engine.SetActive(this, value); }
		}

		/// <summary>A prefab kept by the host, or a part of one: no messages, unseen by Find.</summary>
		internal bool isAsset
		{
			get
			{
				Transform t = transform;
				while (t.parent != null) t = t.parent;
				return t.gameObject.asset;
			}
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform.children.ToArray())
			{
				child.gameObject.SetActiveRecursively(state);
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(required.type) == null) AddComponent(required.type);
			}
			Component component = (Component)Activator.CreateInstance(type, true);
			Engine.Attach(this, component);
			Engine.Awaken(component);
			return component;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c._destroyed) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			Collect(found);
			return found.ToArray();
		}

		/// <summary>
		/// This walks every child whatever its active flag, unlike Unity, whose
		/// GetComponentsInChildren and GetComponentInChildren skip inactive objects by default.
		/// </summary>
		void Collect<T>(List<T> found) where T : Component
		{
			foreach (Component c in components)
			{
				if (c is T && !c._destroyed) found.Add((T)c);
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.Collect(found);
			}
		}

		public static GameObject Find(string name) { return Engine.FindObject(name); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
	}

	public class Component : Object
	{
		internal GameObject _gameObject;
		internal bool awoken, started, dying;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		/// <summary>
		/// This is get-only here, while Unity's Component.tag can also be set.
		/// </summary>
		public string tag { get { return _gameObject.tag; } }

		public override string name
		{
			get { return _gameObject.name; }
			set { _gameObject.name = value; }
		}

		public T GetComponent<T>() where T : Component { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() where T : Component { return _gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return _gameObject.GetComponentsInChildren<T>(); }

		public Renderer renderer { get { return _gameObject.renderer; } }
		public Rigidbody rigidbody { get { return _gameObject.rigidbody; } }
		public Collider collider { get { return _gameObject.collider; } }
		public AudioSource audio { get { return _gameObject.audio; } }
		public Camera camera { get { return _gameObject.camera; } }
		public NetworkView networkView { get { return _gameObject.networkView; } }

		/// <summary>Whether messages reach it: Behaviours also need to be enabled.</summary>
		internal virtual bool isEnabled { get { return true; } }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set { Engine.SetEnabled(this, value); }
		}

		internal override bool isEnabled { get { return _enabled; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object waitingOn;
		internal int resumeFrame;
		internal float resumeTime;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class Transform : Component
	{
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		/// <summary>Setting it keeps the world pose, as Unity does.</summary>
		public Transform parent
		{
			get { return _parent; }
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				Vector3 s = lossyScale;
				if (_parent != null) _parent.children.Remove(this);
				_parent = value;
				if (_parent != null) _parent.children.Add(this);
				rotation = r;
				Vector3 ps = _parent != null ? _parent.lossyScale : Vector3.one;
				localScale = new Vector3(Divide(s.x, ps.x), Divide(s.y, ps.y), Divide(s.z, ps.z));
				position = p;
			}
		}

		static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

		public Vector3 lossyScale
		{
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition); }
			set
			{
				if (_parent == null)
				{
					localPosition = value;
					return;
				}
				Vector3 local = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
				Vector3 s = _parent.lossyScale;
				localPosition = new Vector3(Divide(local.x, s.x), Divide(local.y, s.y), Divide(local.z, s.z));
			}
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		/// <summary>Joins a parent keeping the local pose, as a copied hierarchy needs.</summary>
		internal void SetParentRaw(Transform value)
		{
			_parent = value;
			_parent.children.Add(this);
		}

		internal void Unparent()
		{
			if (_parent != null) _parent.children.Remove(this);
			_parent = null;
		}

		public int GetChildCount() { return children.Count; }
		public Transform GetChild(int index) { return children[index]; }
	}
}
