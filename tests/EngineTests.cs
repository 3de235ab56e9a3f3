/*
 * Tests the singleton base classes, level loading with its fade, the tournament ladder,
 * achievement progress that outlives a restart, and state capture. Each test drives the game
 * through Host and Engine in simulated time, then checks live instances, the loaded level's name
 * and the text printed to the screen log.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// These two empty subclasses only give the generic singleton bases a concrete type to be tested
/// through.
/// </summary>
public class AutoThing : AutoSingletonBehaviour<AutoThing> { }

public class Settings : ScriptableObjectSingleton<Settings> { }

/// <summary>The base classes and persistent services that every level rests on.</summary>
public class EngineTests : GameTest
{
	[Fact]
	public void SingletonBehaviourKeepsTheFirstAndRemovesADuplicate()
	{
		Host.Start();
		GameSession first = GameSession.instance;
		GameSession duplicate = new GameObject("Second session").AddComponent<GameSession>();
		// One frame lets the duplicate's start-up run. The test then expects the duplicate and its
		// object to be gone, while instance still points at the first session.
		Host.Wait(Host.FrameTime);
		Assert.Same(first, GameSession.instance);
		// This uses == instead of Assert.Null because a destroyed Unity object compares equal to
		// null while the reference itself is still set.
		Assert.True(duplicate == null);
		Assert.Null(GameObject.Find("Second session"));
	}

	[Fact]
	public void LoadLevelFadesLoadsAndKeepsWhatDontDestroyOnLoadMarked()
	{
		Host.Start();
		GameObject kept = new GameObject("Kept");
		Object.DontDestroyOnLoad(kept);
		LoadController.instance.LoadLevel("TournamentWin");
		// A quarter second into the load, the fade is only partly opaque, time is stopped and the
		// old level is still the loaded one.
		Host.Wait(0.25f);
		Sprite fade = (Sprite)Get(LoadController.instance, "_fadeSprite");
		Assert.InRange(fade.Color.a, 0.3f, 0.7f);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("Main menu", Engine.loadedLevel);
		// After 1.5 more seconds the new level is in, the fade has cleared and the time scale is
		// back to 1.
		Host.Wait(1.5f);
		Assert.Equal("TournamentWin", Engine.loadedLevel);
		Assert.InRange(fade.Color.a, 0f, 0.001f);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(kept != null);
		// The old level's MainMenu is gone, but the object marked with DontDestroyOnLoad and the
		// GameSession singleton both survive.
		Assert.Null(Find<MainMenu>());
		Assert.NotNull(GameSession.instance);
	}

	[Fact]
	public void AutoSingletonBehaviourCreatesItselfUnderSingletons()
	{
		// Reading instance without Host.Start creates the object on demand and parents it under an
		// object named "_Singletons".
		AutoThing thing = AutoThing.instance;
		Assert.Equal("_Singletons", thing.transform.parent.name);
		Assert.Same(thing, AutoThing.instance);
		// Adding a second AutoThing through the constructor gets it destroyed within one step, and
		// the first one stays the instance.
		GameObject other = new GameObject("Other", typeof(AutoThing));
		Engine.Step(Host.FrameTime);
		Assert.True(other == null);
		Assert.Same(thing, AutoThing.instance);
	}

	[Fact]
	public void ScriptableObjectSingletonLoadsItsAssetFromResources()
	{
		// The first read finds no asset and gives null. The later read looks again, so a null
		// result is not kept.
		Assert.Null(Settings.instance);
		Settings asset = ScriptableObject.CreateInstance<Settings>();
		Engine.AddResource("Settings", asset);
		Assert.Same(asset, Settings.instance);
	}

	[Fact]
	public void TournamentFacesEveryOtherCharacterInAFixedOrderAtRisingDifficulty()
	{
		Host.Start();
		Type("TournamentPressed", "Select 3", "Fight");
		GameSession session = GameSession.instance;
		PlayerCharacter[] ladder = session.tournamentCharacters.ToArray();
		PlayerCharacter[] all = (PlayerCharacter[])Get(Find<CharacterSelect>(), "_characters");
		// Both sides are sorted by name, so this checks only membership: every character except
		// player one's appears exactly once.
		Assert.Equal(all.Where(c => c != session.player1).OrderBy(c => c.name), ladder.OrderBy(c => c.name));
		Assert.Same(ladder[0], session.player2);
		// Rebuilding from the same list gives the same order, which shows the ladder order is
		// fixed and not shuffled.
		session.BuildTournament(all);
		Assert.Equal(ladder, session.tournamentCharacters);

		float[] difficulties = new float[3];
		for (int round = 0; round < 3; round++)
		{
			// Each Advance moves player2 to the next ladder entry and raises aiDifficulty: 0.6,
			// then 0.8, then 0.9 over three rounds.
			session.Advance();
			difficulties[round] = session.aiDifficulty;
			Assert.Same(ladder[round + 1], session.player2);
		}
		Assert.Equal(new float[] { 0.6f, 0.8f, 0.9f }, difficulties);
		Host.Wait(1.5f);
		Assert.Equal("Roster", Engine.loadedLevel);
		// One more Advance after the third ends the ladder here, so the load goes to TournamentWin
		// instead of Roster.
		session.Advance();
		Host.Wait(1.5f);
		Assert.Equal("TournamentWin", Engine.loadedLevel);
	}

	[Fact]
	public void AchievementsClampAnnounceOnceAndComeBackAfterARestart()
	{
		Host.Start();
		AchievementManager achievements = AchievementManager.instance;
		AchievementManager.Achievement versus = achievements.GetAchievement("PLAY_VERSUS_10");
		// Reporting 3 on a ten-step achievement gives 30 percent. The later 8 and 1 bring the
		// total to 12, which must stop at 100 and earn it.
		achievements.Report("PLAY_VERSUS_10", 3);
		Assert.Equal(30, versus.percentComplete);
		achievements.Report("PLAY_VERSUS_10", 8);
		achievements.Report("PLAY_VERSUS_10", 1);
		// The second LEAVE_REVIEW report and the report for an unknown id must neither announce
		// again nor throw.
		achievements.Report("LEAVE_REVIEW");
		achievements.Report("LEAVE_REVIEW");
		achievements.Report("NO_SUCH_ACHIEVEMENT");
		Host.Wait(8f);
		Assert.True(versus.earned);
		Assert.Equal(1, screen.Split('\n').Count(l => l.Contains("Achievement unlocked: PLAY_VERSUS_10")));
		Assert.Equal(1, screen.Split('\n').Count(l => l.Contains("Achievement unlocked: LEAVE_REVIEW")));
		// The "Critic" title comes after the first announcement panel slides out, so announcements
		// show one at a time.
		Assert.True(screen.IndexOf("[Title] Critic") > screen.IndexOf("Panel out: Achievement unlocked"));

		// Quitting, resetting the engine and reloading prefs stands in for a restart. Earned state
		// must come back from the stored prefs, and an untouched achievement stays at 0.
		Engine.Quit();
		Engine.Reset();
		P31Prefs.Reload();
		Host.Start();
		Assert.True(AchievementManager.instance.GetAchievement("PLAY_VERSUS_10").earned);
		Assert.True(AchievementManager.instance.GetAchievement("LEAVE_REVIEW").earned);
		Assert.Equal(0, AchievementManager.instance.GetAchievement("WIN_100").percentComplete);
	}

	[Fact]
	public void StateCaptureRestoresBodiesAndHitPointsFromItsText()
	{
		Host.Start();
		Type("QuickJoustPressed", "Fight", "wait 1.5");
		Player rider = GameController.instance.player1;
		StateCapture capture = rider.GetComponent<StateCapture>();
		Vector3 start = rider.dinosaur.position;
		capture.Capture(rider.gameObject);
		rider.dinosaur.position += new Vector3(3f, 0f, 0f);
		rider.Damage(2, start);

		StateCapture receiver = GameController.instance.player2.GetComponent<StateCapture>();
		// Only the serialized text moves across: a different StateCapture restores the rider, so
		// the data is not tied to the component that captured it.
		receiver.serializedData = capture.serializedData;
		receiver.Restore(rider.gameObject);
		Assert.Equal(start, rider.dinosaur.position);
		Assert.Equal(rider.maxHitPoints, rider.hitPoints);
	}
}
