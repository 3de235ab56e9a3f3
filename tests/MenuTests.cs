/*
 * Drives the menu levels from start-up by typing button names and keys. It checks the mode and
 * difficulty settings, character picks and their preview, roster and win screens, donation and
 * review handling, the achievement list, pick counting, analytics sessions and which objects
 * persist across loads. Results are read from the session singletons, from private fields through
 * Get, and from the lines printed to the screen log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The menu, character select, roster, win screen, info menu and achievements, from the start.</summary>
public class MenuTests : GameTest
{
	static CharacterSelect Selector(bool playerOne)
	{
		// First throws if no selector has the matching flag, so this needs the menu level to be
		// loaded.
		return Object.FindObjectsOfType(typeof(CharacterSelect)).Cast<CharacterSelect>().First(s => (bool)Get(s, "_isPlayerOne") == playerOne);
	}

	[Fact]
	public void ModeButtonsSetTheSessionAndTheMenuMusicPlays()
	{
		Host.Start();
		AudioSource music = MusicController.instance.audio;
		Assert.Equal("Menu music", music.clip.name);
		Assert.True(music.isPlaying);
		Type("QuickJoustPressed", "MediumPressed");
		Assert.Equal(GameSession.Mode.QuickJoust, GameSession.instance.mode);
		// The difficulty buttons map Easy, Medium and Hard to 0.5, 0.75 and 1.
		Assert.Equal(0.75f, GameSession.instance.aiDifficulty);
		Type("HardPressed");
		Assert.Equal(1f, GameSession.instance.aiDifficulty);
		Type("EasyPressed", "wait 0.5");
		Assert.Equal(0.5f, GameSession.instance.aiDifficulty);
		// Half a second after a difficulty is picked, the character preview camera is on.
		Assert.True(((Camera)Get(Find<MainMenu>(), "_characterPreviewCamera")).enabled);
		Type("BackPressed", "TwoPlayerPressed");
		Assert.Equal(GameSession.Mode.TwoPlayer, GameSession.instance.mode);
		Type("TournamentPressed");
		Assert.Equal(GameSession.Mode.Tournament, GameSession.instance.mode);

		// Each P press toggles the music between silent and volume 0.8.
		Type("key P");
		Assert.Equal(0f, music.volume);
		Type("key P");
		Assert.Equal(0.8f, music.volume);
	}

	[Fact]
	public void APickReskinsThePreviewAndAModeResetsThePicks()
	{
		Host.Start();
		Player preview = (Player)Get(Selector(true), "_playerPreview");
		KnightHead head = preview.GetComponentInChildren<KnightHead>();
		object riderHead = Get(head, "_headSprite");
		// Picking character 3 renames player one's selection, swaps the preview's armour material
		// and replaces the head sprite. The old head sprite was not a PackedSprite.
		Type("Select 3", "wait 0.1");
		Assert.Contains("[Player one select name] Baron Stego", screen);
		Assert.Equal("Armour of Baron Stego", preview.GetComponentsInChildren<Renderer>().First(r => r.name == "Knight body").sharedMaterial.name);
		Assert.NotSame(riderHead, Get(head, "_headSprite"));
		Assert.True(riderHead as PackedSprite == null);
		// Among the first five character buttons, only the third, the one just picked, is
		// highlighted.
		bool[] highlights = Object.FindObjectsOfType(typeof(CharacterButton)).Take(5).Select(b => ((GameObject)Get(b, "_highlight")).active).ToArray();
		Assert.Equal(new[] { false, false, true, false, false }, highlights);

		// Select 8 gives player two the same character that Select 3 gave player one.
		Type("Select 8");
		Assert.Equal("Baron Stego", GameSession.instance.player2.displayName);
		// Pressing a mode button resets both picks to the defaults.
		Type("TwoPlayerPressed");
		Assert.Equal("Sir Rex", GameSession.instance.player1.displayName);
		Assert.Equal("Lady Tricera", GameSession.instance.player2.displayName);

		// With the feather sprite removed, a later pick must still reskin without logging errors.
		typeof(KnightHead).GetField("_featherSprite", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(head, null);
		Type("Select 5");
		Assert.Empty(Engine.errors);
		Assert.Equal("Count Bronto", GameSession.instance.player1.displayName);
	}

	[Fact]
	public void QuickJoustFightsARandomOtherCharacterInPlay()
	{
		Host.Start();
		Type("QuickJoustPressed", "Select 4", "Fight");
		PlayerCharacter opponent = GameSession.instance.player2;
		// Quick Joust draws the opponent at random but never the player's own pick.
		Assert.NotEqual(GameSession.instance.player1, opponent);
		Type("wait 1.5");
		Assert.Equal("Play", Engine.loadedLevel);
		Assert.Equal("Duke Raptor", GameController.instance.player1.playerName);
		Assert.Equal(opponent.displayName, GameController.instance.player2.playerName);
	}

	[Fact]
	public void RosterDimsBeatenOpponentsAndMovesThePlayerUp()
	{
		Host.Start();
		Type("TournamentPressed", "Fight");
		// This is set before the Roster loads, so two ladder opponents count as already beaten.
		GameSession.instance.tournamentRound = 2;
		Type("wait 1.5");
		Assert.Equal("Roster", Engine.loadedLevel);
		SpriteText[] names = Object.FindObjectsOfType(typeof(SpriteText)).Cast<SpriteText>().Where(t => t.name.StartsWith("Character name")).ToArray();
		// The roster lists the ladder and then player one's default pick, since no Select was
		// typed.
		Assert.Equal(GameSession.instance.tournamentCharacters.Select(c => c.displayName).Concat(new[] { "Sir Rex" }), names.Select(n => n.Text));
		// Beaten opponents are dimmed to alpha 0.5. The rest stay at 1.
		Assert.Equal(new[] { 0.5f, 0.5f, 1f, 1f }, names.Take(4).Select(n => n.Color.a));
		Transform icon = names[4].transform.parent;
		// The player's icon starts at y 150, climbs to 300 within 2.5 seconds, and about 2 seconds
		// later Play loads.
		Assert.Equal(150f, icon.localPosition.y);
		Type("wait 2.5");
		Assert.Equal(300f, icon.localPosition.y);
		Type("wait 2");
		Assert.Equal("Play", Engine.loadedLevel);
	}

	[Fact]
	public void WinningTheTournamentShowsTheAchievementAndReturnsToTheMenu()
	{
		Host.Start();
		LoadController.instance.LoadLevel("TournamentWin");
		Type("wait 2");
		Assert.Contains("[Title] Champion", screen);
		Assert.True(AchievementManager.instance.GetAchievement("WIN_TOURNAMENT").earned);
		CrownShine crown = Find<CrownShine>();
		Assert.InRange(crown.GetComponent<Sprite>().Color.a, 0.5f, 1f);
		// The crown's rotation must have moved away from zero in both directions, so it turns and
		// is not stuck at rest.
		Assert.InRange(crown.transform.rotation.eulerAngles.z, 1f, 359f);
		Type("AdvanceButton", "wait 1.5");
		Assert.Equal("Main menu", Engine.loadedLevel);
	}

	[Fact]
	public void DonatingNeedsABillingAnswer()
	{
		Host.Start();
		// Before any billing check has answered, Donate only shows the connection problem.
		Type("DonatePressed");
		Assert.Contains("[Donate text] There was a problem making a connection. Please try again later!", screen);

		BillingPlugin billing = BillingPlugin.instance;
		Engine.Send(billing, "OnBillingChecked", "True");
		Type("DonatePressed");
		Assert.Contains("[Donate text] Connecting..", screen);
		// Purchase answers arrive as the product id, a dollar sign and the result. An error
		// changes the message, and a user cancel returns to the info menu as the last panel.
		Engine.Send(billing, "OnRequestPurchaseResponse", "donate$RESULT_ERROR");
		Assert.Contains("[Donate text] Oops! There was a problem making a connection. Please try again later!", screen);
		Engine.Send(billing, "OnRequestPurchaseResponse", "donate$RESULT_USER_CANCELED");
		Assert.EndsWith("Panel in: Info menu", screen.Trim());
		// Only the purchased state thanks the player, counts the donation, sends the analytics
		// event and earns the achievement.
		Engine.Send(billing, "OnPurchaseStateChange", "donate$PURCHASED");
		Assert.Contains("[Donate text] Thank you!", screen);
		Assert.Contains("[Times donated] Thanks for the coffee!", screen);
		Assert.Contains("Flurry: event DONATION_MADE {times_donated=1}", screen);
		Assert.True(AchievementManager.instance.GetAchievement("KIND_DONATION").earned);
	}

	[Fact]
	public void ReviewingStoresItsFlagAndOpensTheStore()
	{
		Host.Start();
		Type("ReviewPressed");
		Assert.True(P31Prefs.HasKey("PLAYER_LEFT_REVIEW"));
		Assert.True(AchievementManager.instance.GetAchievement("LEAVE_REVIEW").earned);
		Assert.Contains("Flurry: event LEAVE_REVIEW", screen);
		// The stub's OpenURL prints "Opening" followed by the address, which shows that the store
		// page was requested.
		Assert.Contains("Opening market://details?id=", screen);
	}

	[Fact]
	public void TheAchievementListShowsTwoToARowWithProgress()
	{
		Host.Start();
		AchievementManager.instance.Report("WIN_100", 42);
		Type("GameCenterPressed", "wait 0.1");
		Assert.Contains("Panel in: Achievement Menu", screen);
		AchievementDescription[] rows = Object.FindObjectsOfType(typeof(AchievementDescription)).Cast<AchievementDescription>().ToArray();
		Assert.Equal(10, rows.Length);
		// With two entries to a row, rows[3] is the second entry of the second row.
		Assert.Equal(new Vector3(100f, -100f, 0f), rows[3].transform.localPosition);
		// WIN_100 reported at 42 shows "42%" in the first row. The second row hides its percentage
		// label.
		Assert.Equal("42%", ((SpriteText)Get(rows[0], "_percentComplete")).Text);
		Assert.False(((SpriteText)Get(rows[1], "_percentComplete")).gameObject.active);
	}

	[Fact]
	public void EachCharactersFirstPickCountsOnce()
	{
		Host.Start();
		foreach (string pick in new[] { "Select 1", "Select 1", "Select 2" })
		{
			// Picks 1, 1 and 2 in Quick Joust cover two distinct characters, which gives 40
			// percent. Repeating a pick adds nothing.
			Type("QuickJoustPressed", pick, "Fight", "wait 1.5", "MenuPressed", "wait 1.5");
		}
		Assert.Equal(40, AchievementManager.instance.GetAchievement("PLAY_ALL_CHARACTERS").percentComplete);
		Type("TwoPlayerPressed", "Select 3", "Fight");
		// A two-player pick typed with Fight leaves the count unchanged.
		Assert.Equal(40, AchievementManager.instance.GetAchievement("PLAY_ALL_CHARACTERS").percentComplete);
	}

	[Fact]
	public void AnalyticsSessionsFollowLaunchPauseAndQuit()
	{
		Host.Start();
		Engine.SendToAll("OnApplicationPause", true);
		Engine.SendToAll("OnApplicationPause", false);
		Engine.Quit();
		string[] sessions = screen.Split('\n').Where(l => l.StartsWith("Flurry: session")).Select(l => l.Trim()).ToArray();
		// Pausing ends the analytics session, resuming starts a new one, and quitting ends it
		// again.
		Assert.Equal(new[] { "Flurry: session start", "Flurry: session end", "Flurry: session start", "Flurry: session end" }, sessions);
	}

	[Fact]
	public void PersistentObjectsSurviveLoadsAndTheirDuplicateGoes()
	{
		Host.Start();
		GameObject persistent = GameObject.Find("Persistent (Unique)");
		GameSession session = GameSession.instance;
		Type("QuickJoustPressed", "Fight", "wait 0.2");
		// Two tenths of a second into the load, the music is partway through its fade.
		Assert.InRange(MusicController.instance.audio.volume, 0.1f, 0.7f);
		Type("wait 1.3");
		Assert.Equal("Battle music", MusicController.instance.audio.clip.name);
		Assert.True(MusicController.instance.audio.isPlaying);
		Assert.Equal(0.8f, MusicController.instance.audio.volume);
		Type("MenuPressed", "wait 1.5");
		Assert.Equal("Main menu", Engine.loadedLevel);
		Assert.True(persistent != null);
		Assert.Same(session, GameSession.instance);
		// The level's own "Persistent" object is removed on load in favour of the one kept from
		// start-up, so exactly one AchievementManager remains.
		Assert.Null(GameObject.Find("Persistent"));
		Assert.Single(Object.FindObjectsOfType(typeof(AchievementManager)));
	}
}
