/*
 * Draws the tournament ladder: one button and name per opponent, stacked upward by _spacing, with
 * the names of already-passed rounds dimmed, and the player's button to the left at the previous
 * round's height. The root is shifted down so that row sits where the root was placed. After a
 * second, the player button slides up one row over about a second, then the Play scene loads.
 */
using UnityEngine;
using System.Collections;

public class Roster : MonoBehaviour {
	[SerializeField]
	Transform _charactersRoot = null;

	[SerializeField]
	GameObject _characterButtonPrefab = null;
	[SerializeField]
	GameObject _characterNamePrefab = null;

	GameObject _playerButton = null;

	[SerializeField]
	float _spacing = 150.0f;
	[SerializeField]
	float _playerSpacing = 150.0f;
	[SerializeField]
	float _nameSpacing = 150.0f;

	// Use this for initialization
	IEnumerator Start () {
		for (int i = 0; i < SingletonBehaviour<GameSession>.instance.tournamentCharacters.Length; ++i) {
			GameObject button = Instantiate(_characterButtonPrefab, _charactersRoot.position + Vector3.up * i * _spacing, Quaternion.identity) as GameObject;
			button.GetComponent<CharacterButton>().Setup(SingletonBehaviour<GameSession>.instance.tournamentCharacters[i], null);
			button.transform.parent = _charactersRoot;

			GameObject name = Instantiate(_characterNamePrefab, button.transform.position + Vector3.right * _nameSpacing, Quaternion.identity) as GameObject;
			name.transform.parent = button.transform;
			SpriteText nameText = name.GetComponent<SpriteText>();
			nameText.Text = SingletonBehaviour<GameSession>.instance.tournamentCharacters[i].displayName;
			Color textColor = nameText.color;
			// Opponents whose index is below tournamentRound get half alpha; at round 2, indices 0
			// and 1 are dimmed.
			textColor.a = SingletonBehaviour<GameSession>.instance.tournamentRound > i ? 0.5f : 1.0f;
			nameText.Color = textColor;
		}

		// Height of the previous round's row, clamped at 0; with round 3 and spacing 150 it is
		// 300, and round 0 gives 0.
		float startHeight = Mathf.Max(SingletonBehaviour<GameSession>.instance.tournamentRound - 1, 0) * _spacing;

		_playerButton = Instantiate(_characterButtonPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		_playerButton.GetComponent<CharacterButton>().Setup(SingletonBehaviour<GameSession>.instance.player1, null);
		_playerButton.transform.parent = _charactersRoot;
		_playerButton.transform.localPosition = new Vector3(-_playerSpacing, startHeight, 0.0f);
		
		GameObject playerName = Instantiate(_characterNamePrefab, _playerButton.transform.position + Vector3.left * _nameSpacing, Quaternion.identity) as GameObject;
		playerName.transform.parent = _playerButton.transform;
		SpriteText playerNameText = playerName.GetComponent<SpriteText>();
		playerNameText.anchor = SpriteText.Anchor_Pos.Middle_Right;
		playerNameText.Text = SingletonBehaviour<GameSession>.instance.player1.displayName;

		// Moves the whole column down by startHeight so the player's current row lines up with the
		// root's starting position.
		_charactersRoot.position += Vector3.down * startHeight;

		yield return new WaitForSeconds(1.0f);

		float targetHeight = Mathf.Max(SingletonBehaviour<GameSession>.instance.tournamentRound, 0) * _spacing;
		Vector3 iconPosition = _playerButton.transform.localPosition;
		float iconStartHeight = iconPosition.y;
		// t grows by frame time, so the slide lasts about one second; the lines after the loop
		// snap to the exact target because t stops short of 1.
		for (float t = 0; t < 1.0f; t += Time.deltaTime) {
			iconPosition.y = Mathf.Lerp(iconStartHeight, targetHeight, t);
			_playerButton.transform.localPosition = iconPosition;
			yield return null;
		}
		iconPosition.y = targetHeight;
		_playerButton.transform.localPosition = iconPosition;

		yield return new WaitForSeconds(1.0f);

		SingletonBehaviour<LoadController>.instance.LoadLevel("Play");
	}
}
