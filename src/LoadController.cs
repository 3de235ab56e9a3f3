/*
 * Persistent scene loader that freezes time, fades a sprite on its own camera to opaque over half
 * a second, and loads the scene. It then fades the sprite back out and restores time. Because
 * Time.timeScale is zero throughout, the fades are timed with realtimeSinceStartup.
 */
using UnityEngine;
using System.Collections;

public class LoadController : SingletonBehaviour<LoadController> {
	[SerializeField]
	private Camera _camera;
	
	[SerializeField]
	private Sprite _fadeSprite;
	
	public override void Awake() {
		base.Awake();
		
		if(instance == this) {
			DontDestroyOnLoad(this);
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToPortrait = false;
			Screen.autorotateToPortraitUpsideDown = false;
			Screen.orientation = ScreenOrientation.AutoRotation;
		}
		
		// Runs on every instance, duplicates too; the camera is on only during a load.
		_camera.enabled = false;
	}
	
	public void LoadLevel(string scene) {
		StartCoroutine(LoadRoutine(scene));
	}
	
	IEnumerator LoadRoutine(string scene) {
		float t = 0;
		float lastTime = Time.realtimeSinceStartup;
		Time.timeScale = 0.0f;
		_camera.enabled = true;
		
		SingletonBehaviour<MusicController>.instance.FadeOut();
		
		while(t < 0.5f) {
			_fadeSprite.Color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(t / 0.5f));
			yield return null;
			t += Time.realtimeSinceStartup - lastTime;
			lastTime = Time.realtimeSinceStartup;
		}
		
		_fadeSprite.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		
		yield return new WaitForEndOfFrame();
		
		Application.LoadLevel(scene);
		
		// Waits a frame so the new scene is in place before fading in. lastTime is then reset so
		// the load itself is not counted as fade time.
		yield return null;
		
		lastTime = Time.realtimeSinceStartup;
		t = 0;
		while(t < 0.5f) {
			_fadeSprite.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f - Mathf.Clamp01(t / 0.5f));
			yield return null;
			t += Time.realtimeSinceStartup - lastTime;
			lastTime = Time.realtimeSinceStartup;
		}
		
		Time.timeScale = 1.0f;
		_camera.enabled = false;
	}
}
