/*
 * Holds match settings that outlive scene loads: the mode, the two characters, the AI difficulty
 * and tournament progress. BuildTournament fixes an opponent order for player1 and starts at round
 * 0. Advance moves to the next opponent or loads the win scene, and RestartSession returns to the
 * first opponent.
 */
using System;
using UnityEngine;

public class GameSession : SingletonBehaviour<GameSession>
{
    public Mode mode;
    public PlayerCharacter player1;
    public PlayerCharacter player2;
    public PlayerCharacter[] tournamentCharacters;
    public int tournamentRound;
    public float aiDifficulty = 0.5f;

    public override void Awake()
    {
        base.Awake();
        // Only the surviving singleton is kept across loads, along with its parent object when it
        // has one.
        if (SingletonBehaviour<GameSession>.instance == this)
        {
            DontDestroyOnLoad(this);
            if (transform.parent != null)
            {
                DontDestroyOnLoad(transform.parent.gameObject);
            }
        }
    }

    public void BuildTournament(PlayerCharacter[] characters)
    {
        // The array has one slot fewer than characters because player1 is left out. To fill it,
        // characters must contain player1 exactly once.
        tournamentCharacters = new PlayerCharacter[characters.Length - 1];
        int index = 0;
        foreach (PlayerCharacter playerCharacter in characters)
        {
            if (playerCharacter != player1)
            {
                tournamentCharacters[index++] = playerCharacter;
            }
        }
        // Each character's sort key is the first Random value after seeding with player1's name
        // hash times its own, wrapping on overflow. A given player1 therefore always meets
        // opponents in the same order. The global Random seed is left changed afterwards.
        int player1Hash = player1.displayName.GetHashCode();
        Array.Sort<PlayerCharacter>(tournamentCharacters, delegate(PlayerCharacter x, PlayerCharacter y) {
            UnityEngine.Random.seed = player1Hash * x.displayName.GetHashCode();
            float xVal = UnityEngine.Random.value;
            UnityEngine.Random.seed = player1Hash * y.displayName.GetHashCode();
            float yval = UnityEngine.Random.value;
            return xVal.CompareTo(yval);
        });
        tournamentRound = 0;
        player2 = tournamentCharacters[0];
        aiDifficulty = GenerateDifficulty();
    }

    public void Advance()
    {
        tournamentRound++;
        // Example with four opponents: winning round index 3 makes it 4, which equals the length,
        // so the win scene loads.
        if (tournamentRound >= tournamentCharacters.Length)
        {
            SingletonBehaviour<LoadController>.instance.LoadLevel("TournamentWin");
        }
        else
        {
            player2 = tournamentCharacters[tournamentRound];
            SingletonBehaviour<LoadController>.instance.LoadLevel("Roster");
            aiDifficulty = GenerateDifficulty();
        }
    }

    public void RestartSession()
    {
        if (mode == Mode.Tournament)
        {
            tournamentRound = 0;
            player2 = tournamentCharacters[0];
            aiDifficulty = GenerateDifficulty();
        }
    }

    private float GenerateDifficulty()
    {
        // Difficulty rises with the round: 0.4, 0.6, 0.8 and 0.9, then 1 from round index 4 on.
        switch (tournamentRound)
        {
            case 0:
                return 0.4f;
            case 1:
                return 0.6f;
            case 2:
                return 0.8f;
            case 3:
                return 0.9f;
            default:
                return 1f;
        }
    }

    public enum Mode
    {
        QuickJoust,
        Tournament,
        TwoPlayer,
        AITest,
        Online
    }
}
