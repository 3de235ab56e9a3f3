/*
 * Gives a MonoBehaviour type one shared instance, created on first read under a "_Singletons" root
 * if none exists; Awake keeps the first registered copy and destroys any later ones.
 */
using UnityEngine;

public abstract class AutoSingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour {
	protected static T _instance;

	public static T instance {
		get {
			if (_instance == null) {
				var singletonsRoot = GameObject.Find("_Singletons");
				if (singletonsRoot == null) {
					singletonsRoot = new GameObject("_Singletons");
				}
				_instance = new GameObject(string.Empty + typeof(T)) { transform = { parent = singletonsRoot.transform } }.AddComponent<T>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Reads instance, so this creates the object when it is missing and then returns true.
	/// </summary>
	public static bool hasInstance {
		get {
			return instance != null;
		}
	}

	public virtual void Awake() {
		if (_instance == null) {
			_instance = this as T;
		}
		else {
			Destroy(gameObject);
			return;
		}
	}

	public virtual void OnDestroy() {
		if (_instance == this as T) {
			Destroy(_instance.gameObject);
			_instance = null;
		}
	}
}
