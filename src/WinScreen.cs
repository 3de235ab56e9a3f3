using UnityEngine;

/// <summary>
/// Only reached by winning the tournament, so it reports the achievement on start.
/// </summary>
public class WinScreen : MonoBehaviour {
	[SerializeField]
	AudioClip _musicTrack;

	void Start() {
		// The two flags are passed through to MusicController as given.
		SingletonBehaviour<MusicController>.instance.PlayMusic(_musicTrack, false, false);

		// The player won the tournament, so report the achievement
		SingletonBehaviour<AchievementManager>.instance.Report("WIN_TOURNAMENT", 1);
	}

	public void AdvanceButton() {
		SingletonBehaviour<LoadController>.instance.LoadLevel("Main menu");
	}
}
