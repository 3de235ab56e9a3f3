/*
 * Tracks inspector-defined achievements and keeps each one's earned points in P31Prefs under
 * "ACHIEVEMENT_" plus its id. It mirrors percent complete to Game Center whenever the player is
 * authenticated. Awake initialises every definition from its saved points and indexes it by id;
 * Report(id, points) forwards to the matching Achievement. That Achievement clamps and saves the
 * new total, reports it, and on the call that first reaches the target logs analytics and queues
 * itself here. Update then passes queued unlocks one at a time to a coroutine that shows, holds
 * and dismisses the banner panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AchievementManager : SingletonBehaviour<AchievementManager> {	
	[SerializeField]
	private Achievement[] _achievementsDetails;
	
	[SerializeField]
	private float _showUnlockedDuration = 2.0f;
	
	[SerializeField]
	private UIPanel _achievementUnlockedPanel;
	
	[SerializeField]
	private SpriteText _achievementMessageTitle;
	
	[SerializeField]
	private SpriteText _achievementMessageDescription;
	
	[SerializeField]
	private GameObject[] _gameCenterPrefabs;
	
	/// <summary>
	/// True for the whole run of ShowUnlockPanel, including both panel transitions; Update checks
	/// it so banners never overlap.
	/// </summary>
	private bool _showingUnlockedMessage = false;
	
	private Dictionary<string, Achievement> _achievements;
	
	/// <summary>
	/// Unlocks waiting for the banner, shown first in, first out.
	/// </summary>
	private List<Achievement> _unlocksToShow;
	
	[System.Serializable]
	public class Achievement {
		public int pointsNeeded = 0;
		public string id = "ID";
		public string name = "NAME";
		public string preEarnedDescription = string.Empty;
		public string earnedDescription = string.Empty;
		
		private UnityEngine.SocialPlatforms.IAchievement achievement;
		
		/// <summary>
		/// Rebuilds percent complete from saved points; an achievement needing zero points counts
		/// as complete once its prefs key exists. Example: pointsNeeded 30 with 15 saved gives 50.
		/// </summary>
		public void Init() {
			achievement = Social.CreateAchievement();
			achievement.id = id;
			if(P31Prefs.HasKey(prefsID)) {
				if(pointsNeeded == 0) {
					achievement.percentCompleted = 100.0;
				} else {
					achievement.percentCompleted = 100.0f * P31Prefs.getInt(prefsID) / pointsNeeded;
				}
			} else {
				achievement.percentCompleted = 0.0;
			}
			//now try and catch up if we lost any progess.
			ReportSavedProgress();
		}
		
		/// <summary>
		/// Re-report achievement progress incase we were offline when we unlocked the achievement.
		/// </summary>
		public void ReportSavedProgress() {
			if(GameCenterBinding.isPlayerAuthenticated()) {
				GameCenterBinding.reportAchievement(id, (float)achievement.percentCompleted);
			}
		}
		
		private string prefsID { get { return "ACHIEVEMENT_" + id; } }
		/// <summary>
		/// Rounded, so for example 99.6 percent already counts as earned.
		/// </summary>
		public bool earned { get { return Mathf.RoundToInt((float)achievement.percentCompleted) == 100; } }
		public int percentComplete { get { return Mathf.RoundToInt((float)achievement.percentCompleted); } }
		
		public void Report(int points) {
			// Only the call that takes the saved total from below pointsNeeded up to pointsNeeded
			// shows the unlock. Example: pointsNeeded 30 with 29 saved, Report(1) gives min(30,
			// 30) = 30, so the banner is queued; a later call finds 30 saved and clears the flag.
			int previousPoints = 0;
			bool shouldShowUnlockedMessage = true;
			if(P31Prefs.HasKey(prefsID)) {
				previousPoints = P31Prefs.getInt(prefsID);
				// A zero-point achievement shows its unlock only on the first report, before any
				// key has been saved.
				if(pointsNeeded == 0) {
					shouldShowUnlockedMessage = false;
				}
			}
			
			if(previousPoints >= pointsNeeded && pointsNeeded > 0) {
				//we already had the achievement
				shouldShowUnlockedMessage = false;
			}
			
			// Clamped so saved points stop at pointsNeeded however many extra reports arrive.
			previousPoints = Mathf.Min(previousPoints + points, pointsNeeded);
			if(pointsNeeded == 0) {
				achievement.percentCompleted = 100.0;
			} else {
				achievement.percentCompleted = 100.0f * previousPoints / pointsNeeded;
			}
			
			if(previousPoints < pointsNeeded) {
				shouldShowUnlockedMessage = false;
			}
			
			// Saved on every call, whether or not Game Center is reachable, so ReportSavedProgress
			// can resend it later.
			P31Prefs.setInt(prefsID, previousPoints);
			DebugUtils.Log("Reporting progress on " + id + " percent complete: " + achievement.percentCompleted);
			
			if(shouldShowUnlockedMessage) {
				DebugUtils.Log("Achievement unlocked: " + id);
				// Queued rather than shown here; Update starts the banner once the panel is free.
				SingletonBehaviour<AchievementManager>.instance.ShowUnlockMessage(this);
				
				SingletonBehaviour<AnalyticsManager>.instance.logEvent("ACHIEVEMENT_UNLOCKED_" + id, false);
				SingletonBehaviour<AnalyticsManager>.instance.logEventWithParameters("ACHIEVEMENT_UNLOCKED", new Dictionary<string, string>() { { "id", id } }, false);
			}
			
			if(GameCenterBinding.isPlayerAuthenticated()) {
				GameCenterBinding.reportAchievement(id, (float)achievement.percentCompleted);
			}
		}
	}
	
	public override void Awake() {
		base.Awake();
		if(instance == this) {
			_unlocksToShow = new List<Achievement>();		
			_achievements = new Dictionary<string, Achievement>();
			if(_achievementsDetails != null) {
				foreach(Achievement achievement in _achievementsDetails) {
					achievement.Init();
					// A repeated id replaces the earlier entry here, though GetAchievements still
					// returns every array element.
					_achievements[achievement.id] = achievement;
				}
			}
			
			// After sign-in, every achievement's percent is resent so progress made while signed
			// out reaches Game Center.
			GameCenterManager.playerAuthenticated += () => {
				foreach(Achievement ach in _achievements.Values) {
					ach.ReportSavedProgress();
				}
			};
			
			DontDestroyOnLoad(this);
		}
	}
	
	public void Report(string id, int points = 1) {
		//report progress on achievement
		if(_achievements.ContainsKey(id)) {
			_achievements[id].Report(points);
		}
	}
	
	private void Update() {
		if(_unlocksToShow.Count > 0 && !_showingUnlockedMessage) {
			StartCoroutine(ShowUnlockPanel(_unlocksToShow[0]));
			_unlocksToShow.RemoveAt(0);
		}
	}
	
	public void ShowUnlockMessage(Achievement achievement) {
		_unlocksToShow.Add(achievement);
	}
	
	public Achievement GetAchievement(string id) {
		if(_achievements.ContainsKey(id)) {
			return _achievements[id];
		}
		return null;
	}
	
	public List<Achievement> GetAchievements() {
		return new List<Achievement>(_achievementsDetails);
	}
	
	IEnumerator ShowUnlockPanel(Achievement achievement) {
		_showingUnlockedMessage = true;
		
		_achievementMessageTitle.Text = achievement.name;
		_achievementMessageDescription.Text = achievement.earnedDescription;
		
		_achievementUnlockedPanel.BringIn();
		
		while(_achievementUnlockedPanel.IsTransitioning) {
			yield return null;
		}
		
		// WaitForSeconds follows scaled time, so the hold pauses while Time.timeScale is zero, as
		// during a LoadController load.
		yield return new WaitForSeconds(_showUnlockedDuration);
		
		_achievementUnlockedPanel.Dismiss();
		
		while(_achievementUnlockedPanel.IsTransitioning) {
			yield return null;
		}
		
		_showingUnlockedMessage = false;
	}
}
