using UnityEngine;
		
public class EnforceUnique : MonoBehaviour {
	private const string nameSuffix = " (Unique)";

	[SerializeField] private bool _dontDestroyOnLoad = false;

	// Called on initialization
	private void Awake () {
		// A found object with the suffixed name means an earlier copy already exists. Uniqueness
		// rests entirely on the object's name.
		string name = gameObject.name + nameSuffix;
		GameObject instance = GameObject.Find(name);
		if (instance != null)
		{
			// The new copy is destroyed and the first one stays.
			Destroy(gameObject);
		}
		else
		{
			// set the instance status to true; other instances will check it
			gameObject.name = name;
			if (_dontDestroyOnLoad)
			{
				DontDestroyOnLoad(gameObject);
			}
		}

	}
}
