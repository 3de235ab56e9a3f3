/*
 * Provides logging that is silent outside debug builds and two singleton bases: a plain class
 * built lazily with new T(), and a MonoBehaviour base whose instance is whichever scene object
 * awakes first.
 */
using UnityEngine;

public class DebugUtils {
	public delegate void LogFunction(object message);

	static void DummyLog(object message)
	{
		//no-op
	}

	public static LogFunction Log
	{
		get
		{
			// Outside debug builds the no-op is returned, so calls still run but print nothing.
			if (Debug.isDebugBuild) return Debug.Log;
			return DummyLog;
		}
	}

	public static LogFunction LogWarning
	{
		get
		{
			if (Debug.isDebugBuild) return Debug.LogWarning;
			return DummyLog;
		}
	}

	public static LogFunction LogError
	{
		get
		{
			if (Debug.isDebugBuild) return Debug.LogError;
			return DummyLog;
		}
	}
}

public abstract class Singleton<T> where T : class, new() {
	protected static T _instance;

	protected Singleton() { }

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new T();
			}
			return _instance;
		}
	}
}

public abstract class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour {
	protected static T _instance;

	protected SingletonBehaviour() {}

	public static T instance {
		get {
			// Never creates an object: stays null until a component of T runs Awake, and becomes
			// null again after that component is destroyed.
			return _instance;
		}
	}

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
			_instance = null;
		}
	}
}
