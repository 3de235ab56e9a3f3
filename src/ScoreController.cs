using UnityEngine;

/// <summary>
/// This component does nothing yet.
/// </summary>
public class ScoreController : MonoBehaviour
{

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
