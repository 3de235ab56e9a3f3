/*
 * Pulses the sprite's alpha between 0.5 and 1 along a sine of level time while spinning it about
 * Z.
 */
using UnityEngine;

public class CrownShine : MonoBehaviour {
	[SerializeField]
	private float _rotateSpeed = 10.0f;
	
	[SerializeField]
	private float _pulseSpeed = 1.0f;
	
	void Update () {
		GetComponent<Sprite>().Color = new Color(1.0f, 1.0f, 1.0f, Mathf.Sin(Time.timeSinceLevelLoad * _pulseSpeed) * 0.25f + 0.75f);
		transform.Rotate(0.0f, 0.0f, _rotateSpeed * Time.deltaTime);
	}
}
