/*
 * Drives the in-game overlay: a coroutine that introduces both players' names with a "Vs" between
 * them, timed message panels, the HUD, hints, and the pause, end and end-of-round menus, with
 * button handlers that forward to GameController, GameSession and LoadController. isTransitioning
 * is true only while the intro runs, and panel animations are awaited by polling each UIPanel's
 * IsTransitioning every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIController : SingletonBehaviour<UIController> {

	[SerializeField]
	UIPanel _topLeftText;
	[SerializeField]
	UIPanel _centerText;
	[SerializeField]
	UIPanel _lowerCenterText;
	[SerializeField]
	UIPanel _bottomRightText;
	
	[SerializeField]
	UIPanel _pauseMenu;
	[SerializeField]
	GameObject _fadeBackdrop;
	[SerializeField]
	UIButton _pauseButton;
	[SerializeField]
	Transform _hudRoot;

	[SerializeField]
	UIPanel _endMenu;

	[SerializeField]
	UIPanel _endRoundMenu;

	[SerializeField]
	AudioClip _whooshClip, _clunkClip, _messageClip;

	[SerializeField]
	PackedSprite _player1Hint;
	[SerializeField]
	PackedSprite _player2Hint;

	public bool isTransitioning {
		get; private set;
	}

	/// <summary>
	/// Both hints and the fade backdrop start hidden; ShowHint and PausePressed turn them on.
	/// </summary>
	void Start() {
		_player1Hint.gameObject.SetActiveRecursively(false);
		_player2Hint.gameObject.SetActiveRecursively(false);
		_fadeBackdrop.SetActiveRecursively(false);
	}

	public void IntroCharacters() {
		StartCoroutine(IntroCharactersRoutine());
	}

	IEnumerator IntroCharactersRoutine() {
		isTransitioning = true;
		
		// The pause button stays hidden for the whole intro and comes back only after all three
		// panels are dismissed.
		_pauseButton.gameObject.SetActiveRecursively(false);
		
		// Wait a bit, then show the players.
		yield return new WaitForSeconds(1.0f);

		if (SingletonBehaviour<GameSession>.instance.mode == GameSession.Mode.Online) {
			
			// Online, the server's own alias goes top left and the opponent's bottom right; the
			// client gets the reverse, so both devices show the server top left.
			if (SingletonBehaviour<OnlineManager>.instance.isServer) {
				_topLeftText.GetComponentInChildren<SpriteText>().Text = GameCenterBinding.playerAlias();
				_bottomRightText.GetComponentInChildren<SpriteText>().Text = SingletonBehaviour<OnlineManager>.instance.opponentAlias;
			}
			else {
				_bottomRightText.GetComponentInChildren<SpriteText>().Text = GameCenterBinding.playerAlias();
				_topLeftText.GetComponentInChildren<SpriteText>().Text = SingletonBehaviour<OnlineManager>.instance.opponentAlias;
			}
		} else {
			_topLeftText.GetComponentInChildren<SpriteText>().Text = SingletonBehaviour<GameController>.instance.player1.playerName;
			_bottomRightText.GetComponentInChildren<SpriteText>().Text = SingletonBehaviour<GameController>.instance.player2.playerName;
		}

		// Panels come in one after another: each BringIn is awaited before the next, with a sound
		// on entry and 0.1 s pauses, then all three are dismissed together.
		_topLeftText.BringIn();
		audio.PlayOneShot(_whooshClip);
		while (_topLeftText.IsTransitioning) {
			yield return null;
		}

		yield return new WaitForSeconds(0.1f);
		
		_centerText.GetComponentInChildren<SpriteText>().Text = "Vs";
		_centerText.BringIn();
		while (_centerText.IsTransitioning) {
			yield return null;
		}
		audio.PlayOneShot(_clunkClip);

		yield return new WaitForSeconds(0.1f);
		
		_bottomRightText.BringIn();
		audio.PlayOneShot(_whooshClip);
		while (_bottomRightText.IsTransitioning) {
			yield return null;
		}

		yield return new WaitForSeconds(2.0f);

		_topLeftText.Dismiss();
		_centerText.Dismiss();
		_bottomRightText.Dismiss();

		while (_topLeftText.IsTransitioning || _centerText.IsTransitioning || _bottomRightText.IsTransitioning) {
			yield return null;
		}

		_pauseButton.gameObject.SetActiveRecursively(true);
		
		isTransitioning = false;
	}

	/// <summary>
	/// Returns the Coroutine so callers can yield on it until the message has come in, stayed for
	/// duration seconds and gone out.
	/// </summary>
	public Coroutine ShowMessage(string message, float duration = 2.0f, bool isUpper = true) {
		return StartCoroutine(ShowMessageRoutine(message, duration, isUpper));
	}

	IEnumerator ShowMessageRoutine(string message, float duration, bool isUpper) {
		// isUpper picks the centre panel, the same one the intro uses for "Vs"; otherwise the
		// lower one is used.
		UIPanel target = isUpper ? _centerText : _lowerCenterText;
		DebugUtils.Log("Start " + message);
		target.GetComponentInChildren<SpriteText>().Text = message;
		target.BringIn();
		while (target.IsTransitioning) {
			yield return null;
		}
		audio.PlayOneShot(_messageClip);

		yield return new WaitForSeconds(duration);

		target.Dismiss();
		while (target.IsTransitioning) {
			yield return null;
		}
		// One more frame passes after the dismiss finishes before the coroutine ends.
		yield return null;
		DebugUtils.Log("End " + message);
	}
	
	public void ShowHUD(bool show) {
		_hudRoot.gameObject.SetActiveRecursively(show);
	}

	public void ShowEndMenu() {
		_endMenu.BringIn();
	}

	public void ShowEndRoundMenu() {
		_endRoundMenu.BringIn();
	}

	public void ShowHint(bool isPlayerTwo, bool show) {
		if (isPlayerTwo) {
			_player2Hint.gameObject.SetActiveRecursively(show);
			// Animation 0 is replayed on every call, whether showing or hiding.
			_player2Hint.DoAnim(0);
		}
		else {
			_player1Hint.gameObject.SetActiveRecursively(show);
			_player1Hint.DoAnim(0);
		}
	}

	public void PausePressed() {
		_pauseButton.gameObject.SetActiveRecursively(false);

		// Pausing moves the pause menu to the local origin and ContinuePressed moves it back to x
		// = -1280; the intro panels are deactivated while paused and reactivated on continue.
		_pauseMenu.transform.localPosition = Vector3.zero;

		SingletonBehaviour<GameController>.instance.SetPaused(true);

		_fadeBackdrop.SetActiveRecursively(true);

		_bottomRightText.gameObject.SetActiveRecursively(false);
		_centerText.gameObject.SetActiveRecursively(false);
		_topLeftText.gameObject.SetActiveRecursively(false);
	}

	public void ContinuePressed() {
		SingletonBehaviour<GameController>.instance.SetPaused(false);

		_pauseMenu.transform.localPosition = new Vector3(-1280.0f, 0.0f, 0.0f);
		_pauseButton.gameObject.SetActiveRecursively(true);
		_fadeBackdrop.SetActiveRecursively(false);

		_bottomRightText.gameObject.SetActiveRecursively(true);
		_centerText.gameObject.SetActiveRecursively(true);
		_topLeftText.gameObject.SetActiveRecursively(true);
	}

	public void MenuPressed() {
		SingletonBehaviour<LoadController>.instance.LoadLevel("Main menu");
	}
	
	public void NextPressed() {
		SingletonBehaviour<GameSession>.instance.Advance();
	}
	
	public void ReplayPressed() {
		// The session is reset first; then Tournament mode returns to the Roster scene to show the
		// ladder, while other modes go straight to Play.
		SingletonBehaviour<GameSession>.instance.RestartSession();
		if (SingletonBehaviour<GameSession>.instance.mode == GameSession.Mode.Tournament) {
			SingletonBehaviour<LoadController>.instance.LoadLevel("Roster");
		}
		else {
			SingletonBehaviour<LoadController>.instance.LoadLevel("Play");
		}
	}
}
