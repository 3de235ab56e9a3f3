/*
 * Shows a player's hit points as a row of hearts built once from maxHitPoints. The heart
 * animations are refreshed every frame except while the game is in its Colliding state.
 */
using UnityEngine;

public class PlayerUI : MonoBehaviour
{
    [SerializeField]
    private Player _player;

    [SerializeField]
    private Transform _heartRoot;

    [SerializeField]
    private GameObject _heartPrefab;

	[SerializeField]
	private Vector3 _heartSpacing;

	[SerializeField]
	private Sprite _touchIndicator;

    private PackedSprite[] _hearts;

    void Awake()
    {
        var heartCount = _player.maxHitPoints;

        _hearts = new PackedSprite[heartCount];

        for (int i = 0; i < heartCount; i++)
        {
            // Each heart is offset from the root position by its index times _heartSpacing.
            GameObject heart = Instantiate(_heartPrefab, _heartRoot.position + i * _heartSpacing, Quaternion.identity) as GameObject;
            heart.transform.parent = _heartRoot;
            _hearts[i] = heart.GetComponent<PackedSprite>();
        }
    }
	
	void Update () 
    {
        if (GameController.instance.state != GameController.State.Colliding)
        {
            for (int i = 0; i < _hearts.Length; i++)
            {
                // With 2 hit points, hearts 0 and 1 play animation 0 and the rest switch to
                // animation 1, which is started only when it is not already current.
                if (_player.hitPoints >= i + 1)
                {
                    _hearts[i].PlayAnim(0);
                }
                else if (_hearts[i].CurAnimIndex != 1)
                {
                    _hearts[i].PlayAnim(1);
                }
            }
        }

		const bool showTouch = false;
		// The touch indicator shows only when showTouch is true; its alpha falls from 0.5 at the
		// last step to 0 half a second later.
		if (_player.timeLastStepTaken > 0f && showTouch)
		{
			var tElapsed = Time.timeSinceLevelLoad - _player.timeLastStepTaken;
			var tDesired = 0.5f - Mathf.Clamp(tElapsed, 0.0f, 0.5f);
			var color = _touchIndicator.Color;
			color.a = tDesired;
			_touchIndicator.Color = color;
			_touchIndicator.renderer.enabled = true;
		}
		else
		{
			_touchIndicator.renderer.enabled = false;
		}
	}
}
