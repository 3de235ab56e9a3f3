/*
 * Slides each screen indicator along x to follow the world x of its paired object, pairing them by
 * array index.
 */
using UnityEngine;

public class PlayerIndicators : MonoBehaviour
{
    [SerializeField]
    private Transform[] _indicators;

    [SerializeField]
    private Transform[] _worldObjects;

    [SerializeField]
    private float _worldDistanceScale = 200f;

    [SerializeField]
    private float _screenDistanceScale = 200f;

	void Update () 
    {
        for (int i = 0; i < _indicators.Length && i < _worldObjects.Length; i++)
        {
            var pos = _indicators[i].localPosition;

            // Converts world units to screen units and clamps to half the screen range: with both
            // scales at 200, a world x of 150 gives 150, which is clamped to 100.
            pos.x = _worldObjects[i].position.x / _worldDistanceScale * _screenDistanceScale;
            pos.x = Mathf.Clamp(pos.x, -_screenDistanceScale * 0.5f, _screenDistanceScale * 0.5f);

            _indicators[i].localPosition = pos;
        }
	}
}
