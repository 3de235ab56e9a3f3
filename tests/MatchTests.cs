/*
 * Plays jousts in the Play level by typing menu commands and then stepping frames with keys held
 * in a rhythm. The tests check the match flow: intro text, rounds, hearts, the win or draw end
 * menu, achievements and analytics events. They also check pause, capture and restore, charge
 * damage, hit points, the computer's speed rules, split view, indicators and hit particles. Until
 * and StartMatch are shared by every test. StartMatch must run first so that game refers to a
 * running GameController.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>A joust in the Play level, driven from the start in simulated time.</summary>
public class MatchTests : GameTest
{
	/// <summary>
	/// This is null until the Play level has loaded, so conditions that run before that must check
	/// it first.
	/// </summary>
	static GameController game { get { return GameController.instance; } }

	/// <summary>Runs frames until the condition holds, pressing the keys every third frame.</summary>
	void Until(Func<bool> done, float seconds, params KeyCode[] keys)
	{
		// The condition is checked before each frame, so a condition that already holds runs no
		// frame. The timeout counts simulated frame time, not wall time.
		for (int frame = 0; !done(); frame++)
		{
			Assert.True(frame * Host.FrameTime < seconds, "timed out: " + screen);
			// Keys go in on frames 0, 3, 6 and so on, so they arrive as separate presses and not
			// one unbroken hold.
			if (frame % 3 == 0)
			{
				foreach (KeyCode key in keys)
				{
					Engine.PressKey(key);
				}
			}
			Engine.Step(Host.FrameTime);
		}
	}

	void StartMatch(params string[] menuCommands)
	{
		Host.Start();
		Type(menuCommands);
		Type("Fight");
		// A limit of 15 seconds covers the level load and the intro before the state becomes
		// Running.
		Until(() => game != null && game.state == GameController.State.Running, 15f);
	}

	[Fact]
	public void AQuickJoustPlaysFromTheIntroToAFlawlessWinAndReplays()
	{
		StartMatch("QuickJoustPressed", "HardPressed");
		Player one = game.player1, two = game.player2;
		Assert.Contains("[Center text] Vs", screen);
		Assert.Contains("[Center text] Round 1", screen);
		Assert.Contains("[Lower center text] Fight!", screen);
		// At Hard difficulty, with Z tapped, the test expects player one to win round 1. At round
		// 2's start player two has 2 hit points left.
		Until(() => game.roundNumber == 2, 60f, KeyCode.Z);
		Assert.Equal(2, two.hitPoints);
		PackedSprite[] hearts = Object.FindObjectsOfType(typeof(PlayerUI)).Cast<PlayerUI>()
			.Where(ui => Get(ui, "_player") == (object)two).SelectMany(ui => (PackedSprite[])Get(ui, "_hearts")).ToArray();
		// With 2 of 5 hit points, the first two hearts show animation index 0 and the three lost
		// ones show 1.
		Assert.Equal(new[] { 0, 0, 1, 1, 1 }, hearts.Select(h => h.CurAnimIndex));
		Until(() => game.state == GameController.State.Finished, 60f, KeyCode.Z);
		Assert.False(two.isAlive);
		Until(() => screen.Contains("Panel in: End menu"), 20f);
		Assert.Contains("Starting impact cam", screen);
		Assert.Contains("[Center text] " + one.playerName + " wins!", screen);
		Assert.Contains("[Lower center text] Flawless victory!", screen);
		Camera collision = (Camera)Get(CameraController.instance, "_collisionCamera");
		Assert.True(collision.enabled);
		// The end of a match switches to the collision camera, which follows the winner's
		// dinosaur.
		Assert.Same(one.dinosaur.transform, collision.GetComponent<GameCamera>().followTarget);
		foreach (string id in new[] { "WIN_100", "PLAY_100", "DECAPITATE_30" })
		{
			Assert.True(AchievementManager.instance.GetAchievement(id).percentComplete > 0, id);
		}
		Assert.True(AchievementManager.instance.GetAchievement("FLAWLESS_VICTORY").earned);
		Assert.True(AchievementManager.instance.GetAchievement("BONUS_DAMAGE_50").percentComplete > 0);

		Type("ReplayPressed", "wait 1.5");
		// Replaying sends the quick-joust outcome analytics event with the number of rounds
		// played, reloads Play and restores full hit points.
		Assert.Contains("Flurry: event QUICK_JOUST_OUTCOME {outcome=player1_win, rounds_played=2}", screen);
		Assert.Equal("Play", Engine.loadedLevel);
		Assert.Equal(5, game.player2.hitPoints);
	}

	[Fact]
	public void TwoPlayersStepWithTheirKeysOrTheirHalfOfTheScreenToADraw()
	{
		StartMatch("TwoPlayerPressed");
		Player one = game.player1, two = game.player2;
		Type("key Z");
		// One Z press gives player one run speed 1. Player two is still at 0.
		Assert.Equal(new[] { 1, 0 }, new[] { Mathf.RoundToInt(one._runSpeed), Mathf.RoundToInt(two._runSpeed) });
		// The stub's screen is 1280 wide. A touch at x 100 falls on the left half and steps player
		// one, and touches at x 1000 step player two. Speeds go from 1 and 0 (plus the M press) to
		// 2 and 3.
		Type("key M", "touch 100", "touch 1000", "touch 1000");
		Assert.Equal(new[] { 2, 3 }, new[] { Mathf.RoundToInt(one._runSpeed), Mathf.RoundToInt(two._runSpeed) });
		// Both riders keep 1 hit point, so one more hit each ends the match in a draw.
		one.Damage(4, one.position);
		two.Damage(4, two.position);
		Until(() => screen.Contains("Panel in: End menu"), 60f, KeyCode.Z, KeyCode.M);
		Assert.Contains("[Center text] Draw", screen);
		// One finished versus match counts as 10 percent of PLAY_VERSUS_10.
		Assert.Equal(10, AchievementManager.instance.GetAchievement("PLAY_VERSUS_10").percentComplete);
		Type("MenuPressed", "wait 1.5");
		Assert.Contains("Flurry: event VERSUS_OUTCOME {outcome=draw, rounds_played=1}", screen);
	}

	[Fact]
	public void ATournamentClimbsTheLadderRestartsOnALossAndEndsOnTheWinScreen()
	{
		Host.Start();
		Type("TournamentPressed", "Fight", "wait 1.5");
		GameSession session = GameSession.instance;
		PlayerCharacter[] ladder = session.tournamentCharacters;
		// This is set before the Play level starts so that the first match uses that difficulty.
		session.aiDifficulty = 1f;
		Until(() => game != null && game.state == GameController.State.Running, 15f);
		Until(() => screen.Contains("Panel in: End round menu"), 120f, KeyCode.Z);
		Type("NextPressed", "wait 1.5");
		Assert.Equal("Roster", Engine.loadedLevel);
		Assert.Same(ladder[1], session.player2);
		// Winning the first match moves to ladder entry 1 and sets difficulty 0.6, overriding the
		// 1 set above.
		Assert.Equal(0.6f, session.aiDifficulty);
		Until(() => game != null && game.state == GameController.State.Running, 15f);
		Assert.Equal(ladder[1].displayName, game.player2.playerName);

		// Losing a tournament match and replaying starts the ladder again from round 0 and entry
		// 0.
		game.player1.Damage(5, game.player1.position);
		Until(() => screen.Contains("Panel in: End menu"), 60f, KeyCode.Z);
		Type("ReplayPressed", "wait 1.5");
		Assert.Equal("Roster", Engine.loadedLevel);
		Assert.Equal(0, session.tournamentRound);
		Assert.Same(ladder[0], session.player2);

		// This jumps straight to the last ladder match to test what happens after the final win.
		session.tournamentRound = ladder.Length - 1;
		session.aiDifficulty = 1f;
		Until(() => game != null && game.state == GameController.State.Running, 15f);
		game.player2.Damage(4, game.player2.position);
		Until(() => game.state == GameController.State.Finished, 60f, KeyCode.Z);
		// The screen log still holds the first "End round menu" line, so the wait is for a second
		// one.
		Until(() => screen.Split('\n').Count(l => l.Contains("Panel in: End round menu")) == 2, 20f);
		Type("NextPressed", "wait 1.5");
		Assert.Equal("TournamentWin", Engine.loadedLevel);
	}

	[Fact]
	public void PauseFreezesTheMatchUntilContinue()
	{
		StartMatch("QuickJoustPressed", "HardPressed");
		Type("key Z", "PausePressed");
		Vector3 position = game.player1.position;
		Type("wait 1");
		Assert.Equal(0f, Time.timeScale);
		// With time scale 0, a second of waiting must not move the rider, even though Z had given
		// it speed.
		Assert.Equal(position, game.player1.position);
		UIPanel pause = (UIPanel)Get(UIController.instance, "_pauseMenu");
		Assert.Equal(Vector3.zero, pause.transform.localPosition);
		Type("ContinuePressed", "wait 0.2");
		Assert.Equal(1f, Time.timeScale);
		// The pause panel sits at the origin while shown and slides to x -1280, one screen width
		// to the left, when closed.
		Assert.Equal(-1280f, pause.transform.localPosition.x);
		// After Continue the speed that Z gave moves the rider again.
		Assert.True(game.player1.position.x > position.x);
	}

	[Fact]
	public void CaptureAndRestorePutBothRidersBack()
	{
		StartMatch("TwoPlayerPressed");
		Type("key Z", "key M", "wait 0.5", "Capture");
		Vector3[] captured = { game.player1.position, game.player2.position };
		Type("key Z", "key M", "wait 1", "Restore");
		Assert.Equal(captured, new[] { game.player1.position, game.player2.position });
	}

	[Fact]
	public void AChargeDamagesFromHalfSpeedWithOneBonusARound()
	{
		StartMatch("TwoPlayerPressed");
		Player rider = game.player1;
		rider._runSpeed = 2.4f;
		// Reading these numbers: 2.4 gives no damage, 4.8 gives the base 2, and 4.9 gives 3 once.
		// A second call at the same speed drops back to 2, so the bonus is spent for the round.
		Assert.Equal(0, rider.GetChargeImpact(2));
		rider._runSpeed = 4.8f;
		Assert.Equal(2, rider.GetChargeImpact(2));
		rider._runSpeed = 4.9f;
		Assert.Equal(3, rider.GetChargeImpact(2));
		Assert.Equal(2, rider.GetChargeImpact(2));
		// Restart gives the bonus back: at speed 5 a base of 1 becomes 2.
		rider.Restart();
		rider._runSpeed = 5f;
		Assert.Equal(2, rider.GetChargeImpact(1));
		// These direct GetChargeImpact calls must leave BONUS_DAMAGE_50 at 0.
		Assert.Equal(0, AchievementManager.instance.GetAchievement("BONUS_DAMAGE_50").percentComplete);
	}

	[Fact]
	public void HitPointsStopAtZeroAndDeathDropsTheLance()
	{
		StartMatch("TwoPlayerPressed");
		Player rider = game.player1;
		rider.Damage(3, rider.position);
		Assert.True(rider.isAlive);
		// Two hits of 3 against 5 hit points would go below zero. Hit points stop at 0, and the
		// second recorded hit is marked as the killing blow.
		rider.Damage(3, rider.position);
		Assert.Equal(0, rider.hitPoints);
		Assert.Equal(2, Singleton<DamageController>.instance.hits.Count(h => h.affectedPlayer == rider));
		Assert.True(Singleton<DamageController>.instance.hits.Last().isKillingBlow);
		// A tenth of a second lets the death handling free the lance: its hinge is removed and its
		// collider turned on.
		Type("wait 0.1");
		Lance lance = rider.GetComponentInChildren<Lance>();
		Assert.Null(lance.GetComponent<HingeJoint>());
		Assert.True(lance.collider.enabled);
	}

	[Fact]
	public void TheComputerStepsByItsRules()
	{
		StartMatch("QuickJoustPressed");
		Player computer = game.player2;
		// This forces the computer's private good-round flag and the round number, sets a speed,
		// runs 0.2 seconds and returns the change in run speed.
		float Steps(bool good, int round, float speed)
		{
			typeof(Player).GetField("_aiGoodThisRound", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(computer, good);
			typeof(GameController).GetField("_roundNumber", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(game, round);
			computer._runSpeed = speed;
			Type("wait 0.2");
			return computer._runSpeed - speed;
		}
		// Not good, round 2, speed 4: speed rises. Not good, round 1, speed 1: it rises. Not good,
		// round 1, speed 4: it falls. Good, round 2, speed 4: it falls.
		Assert.True(Steps(false, 2, 4f) > 0f);
		Assert.True(Steps(false, 1, 1f) > 0f);
		Assert.True(Steps(false, 1, 4f) < 0f);
		Assert.True(Steps(true, 2, 4f) < 0f);
	}

	[Fact]
	public void SplitViewIndicatorsAndHitParticlesDoTheirParts()
	{
		StartMatch("TwoPlayerPressed");
		SplitView left = Object.FindObjectsOfType(typeof(SplitView)).Cast<SplitView>().First();
		// The split view draws onto a four-vertex mesh from a render texture 768 pixels wide.
		Assert.Equal(4, left.GetComponent<MeshFilter>().mesh.vertices.Length);
		Assert.Equal(768, ((RenderTexture)Get(left, "_renderTexture")).width);
		Transform[] indicators = (Transform[])Get(Find<PlayerIndicators>(), "_indicators");
		// The two indicators sit at x -10 and x 10, compared to one decimal place.
		Assert.Equal(-10f, indicators[0].localPosition.x, 1);
		Assert.Equal(10f, indicators[1].localPosition.x, 1);
		// A copy of the hit particle prefab must still exist after 0.5 seconds and be gone by 1.1
		// seconds.
		GameObject particles = (GameObject)Object.Instantiate((GameObject)Get(game.player1.GetComponentInChildren<Bodypart>(), "_particleEffectPrefab"));
		Type("wait 0.5");
		Assert.True(particles != null);
		Type("wait 0.6");
		Assert.True(particles == null);
	}
}
