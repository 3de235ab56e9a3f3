using UnityEngine;

public class AutoDestroyParticles : MonoBehaviour {
	private ParticleSystem _system;
	
	private void Awake() {
		_system = GetComponent<ParticleSystem>();
	}

	// Update is called once per frame
	void Update () {
		// Checks every frame; once no particles remain alive the whole object is removed.
		if(!_system.IsAlive()) {
			Destroy(gameObject);
		}
	}
}
