/*
 * Loads and caches the Resources asset named after the type on first read; a failed load logs an
 * error and is retried on the next read.
 */
using UnityEngine;

public abstract class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObject {
	protected static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				DebugUtils.Log("Loading " + typeof(T).Name + " from resource folder");
				_instance = Resources.Load(typeof(T).Name, typeof(T)) as T;
				if (_instance == null)
				{
					DebugUtils.LogError("Error getting the " + typeof(T).Name + " resource");
				}
			}
			return _instance;
		}
	}
}
