/*
 * Runs a match as a state machine. Start sets up the players for the session mode and enters
 * Intro, and Update then moves through Countdown, Running, an online-only Syncing step and
 * Colliding. After that it either restarts the round or finishes the match. Timed steps run as
 * coroutines that set state themselves, which keeps Update from starting them twice. During the
 * pass it slows time near contact, and once the players have passed each other it hands off to
 * Restart when both survive or to FinishRoutine otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class GameController : SingletonBehaviour<GameController>
{
    [SerializeField]
    private Player _player1;
    [SerializeField]
    private Player _player2;
    [SerializeField]
    private AudioClip _mainMusic;
    [SerializeField]
    private AudioClip _victoryMusic;
    /// <summary>
    /// Physics step at time scale 1, which is 1/60 s.
    /// </summary>
    private const float defaultPhysicsStep = 1f / 60f;
    private bool _slowmoStarted;
    /// <summary>
    /// Horizontal gap below which the pass enters slow motion.
    /// </summary>
    [SerializeField]
    private float _slowmoDistance = 2f;
    /// <summary>
    /// Starts at 1 and grows by one in Restart, so it counts rounds begun, including one still
    /// under way.
    /// </summary>
    private int _roundNumber = 1;

    public Player player1
    {
        get
        {
            return _player1;
        }
    }
    public Player player2
    {
        get
        {
            return _player2;
        }
    }
    public State state {get;private set;}
    public bool isPaused {get;private set;}
    public int roundNumber
    {
        get
        {
            return _roundNumber;
        }
    }

    private void Start()
    {
        state = State.Init;
        isPaused = false;
        // Clears any hits left from an earlier match before play starts.
        Singleton<DamageController>.instance.Reset();
        SingletonBehaviour<MusicController>.instance.PlayMusic(_mainMusic, false, true);
        // Each mode fixes which player is human, AI or remote, and AITest logs no analytics event.
        // In Online mode, the server controls player1 locally and sees player2 as remote; the
        // client does the reverse.
        switch (SingletonBehaviour<GameSession>.instance.mode)
        {
            case GameSession.Mode.QuickJoust:
                player1.Init(Player.ControlType.LocalPlayer);
                player2.Init(Player.ControlType.AIPlayer);
                // These start events pass true, and OnDestroy calls endTimedEvent with the same
                // event names. Difficulty is sent as a rounded percentage, so 0.4 becomes "40".
                SingletonBehaviour<AnalyticsManager>.instance.logEventWithParameters("QUICK_JOUST", new Dictionary<string, string>
                {
                    {
                        "player",
                        SingletonBehaviour<GameSession>.instance.player1.displayName
                    },
                    {
                        "difficulty",
                        Mathf.RoundToInt(SingletonBehaviour<GameSession>.instance.aiDifficulty * 100f).ToString()
                    }
                }, true);
                break;
            case GameSession.Mode.Tournament:
                player1.Init(Player.ControlType.LocalPlayer);
                player2.Init(Player.ControlType.AIPlayer);
                SingletonBehaviour<AnalyticsManager>.instance.logEventWithParameters("TOURNAMENT", new Dictionary<string, string>
                {
                    {
                        "player",
                        SingletonBehaviour<GameSession>.instance.player1.displayName
                    },
                    {
                        "round",
                        SingletonBehaviour<GameSession>.instance.tournamentRound.ToString()
                    }
                }, true);
                break;
            case GameSession.Mode.TwoPlayer:
                player1.Init(Player.ControlType.LocalPlayer);
                player2.Init(Player.ControlType.LocalPlayer);
                SingletonBehaviour<AnalyticsManager>.instance.logEventWithParameters("VERSUS", new Dictionary<string, string>
                {
                    {
                        "player1",
                        SingletonBehaviour<GameSession>.instance.player1.displayName
                    },
                    {
                        "player2",
                        SingletonBehaviour<GameSession>.instance.player2.displayName
                    }
                }, true);
                break;
            case GameSession.Mode.Online:
                player1.Init(SingletonBehaviour<OnlineManager>.instance.isServer ? Player.ControlType.LocalPlayer : Player.ControlType.RemotePlayer);
                player2.Init(SingletonBehaviour<OnlineManager>.instance.isServer ? Player.ControlType.RemotePlayer : Player.ControlType.LocalPlayer);
                SingletonBehaviour<AnalyticsManager>.instance.logEventWithParameters("ONLINE", new Dictionary<string, string>
                {
                    {
                        "player1",
                        SingletonBehaviour<GameSession>.instance.player1.displayName
                    },
                    {
                        "player2",
                        SingletonBehaviour<GameSession>.instance.player2.displayName
                    }
                }, true);
                break;
            case GameSession.Mode.AITest:
                player1.Init(Player.ControlType.AIPlayer);
                player2.Init(Player.ControlType.AIPlayer);
                break;
        }
        // Reskin runs only for session characters that are set.
        if (SingletonBehaviour<GameSession>.instance.player1 != null)
        {
            player1.Reskin(SingletonBehaviour<GameSession>.instance.player1);
        }
        if (SingletonBehaviour<GameSession>.instance.player2 != null)
        {
            player2.Reskin(SingletonBehaviour<GameSession>.instance.player2);
        }
        // Input stays off through the intro, and Countdown turns it on.
        SetPlayersEnabled(false);
        SetPlayersInputEnabled(false);
        SingletonBehaviour<CameraController>.instance.SetSplitView();
        SingletonBehaviour<UIController>.instance.IntroCharacters();
        // Update waits in Intro until the UI finishes its intro transition.
        state = State.Intro;
        // Resets any slowed time scale and physics step from a previous match.
        SetTimeScale(1f);
    }

    private void SetPlayersEnabled(bool enabled)
    {
    }

    private void SetPlayersInputEnabled(bool enabled)
    {
        _player1.allowInput = enabled;
        _player2.allowInput = enabled;
    }

    /// <summary>
    /// Below half speed, the physics step is doubled relative to the scale. Example: scale 1 gives
    /// 1/60 s, while scale 0.1 gives 1/60 × 0.1 × 2 = 1/300 s. That is 30 physics steps per real
    /// second instead of 60.
    /// </summary>
    private void SetTimeScale(float scale)
    {
        Time.timeScale = scale;
        if (scale < 0.5f)
        {
            Time.fixedDeltaTime = defaultPhysicsStep * scale * 2f;
        }
        else
        {
            Time.fixedDeltaTime = defaultPhysicsStep * scale;
        }
    }

    /// <summary>
    /// "Round N" shows for 2.25 s and "Fight!" appears after 1.25 s. Input is enabled at 1.75 s,
    /// when state becomes Running.
    /// </summary>
    private IEnumerator Countdown()
    {
        // State is set before the first yield, so the Intro branch of Update starts this coroutine
        // on one frame only.
        state = State.Countdown;
        SingletonBehaviour<CameraController>.instance.Restart(false);
        SetPlayersEnabled(false);
        SetPlayersInputEnabled(false);
        SingletonBehaviour<UIController>.instance.ShowMessage("Round " + _roundNumber.ToString(), 2.25f, true);
        yield return new WaitForSeconds(1.25f);
        SingletonBehaviour<UIController>.instance.ShowMessage("Fight!", 1f, false);
        yield return new WaitForSeconds(0.5f);
        // The player with more hit points growls; on a tie, neither does.
        if (_player1.hitPoints > _player2.hitPoints)
        {
            _player1.Growl(0f);
        }
        else if (_player2.hitPoints > _player1.hitPoints)
        {
            _player2.Growl(0f);
        }
        SetPlayersEnabled(true);
        SetPlayersInputEnabled(true);
        state = State.Running;
    }

    /// <summary>
    /// Waits 3 s after the pass and fades back to split view. It then clears hits and restarts both
    /// players a frame later. After 1 more second it raises the round number and runs Countdown.
    /// State stays Stopping throughout, and Update has no branch for Stopping.
    /// </summary>
    private IEnumerator Restart()
    {
        if (_player1.hitPoints > _player2.hitPoints)
        {
            _player1.Growl(1f);
        }
        else if (_player2.hitPoints > _player1.hitPoints)
        {
            _player2.Growl(1f);
        }
        yield return new WaitForSeconds(3f);
        SingletonBehaviour<CameraController>.instance.Restart(true);
        Singleton<DamageController>.instance.Reset();
        yield return null;
        player1.Restart();
        player2.Restart();
        if (SingletonBehaviour<GameSession>.instance.mode == GameSession.Mode.Online)
        {
            // Turns the online flow controller back on after Syncing turned it off.
            SingletonBehaviour<OnlineFlowController>.instance.enabled = true;
        }
        yield return new WaitForSeconds(1f);
        _roundNumber++;
        StartCoroutine(Countdown());
    }

    /// <summary>
    /// Online play returns the flow controller's shouldCollide instead of the local test. A local
    /// hit only requests the collision through CollideNextFrame.
    /// </summary>
    private bool ShouldSwitchToCollision()
    {
        bool result = SingletonBehaviour<CameraController>.instance.ArePlayersInCollisionView();
        if (SingletonBehaviour<GameSession>.instance.mode == GameSession.Mode.Online)
        {
            if (result)
            {
                SingletonBehaviour<OnlineFlowController>.instance.CollideNextFrame();
            }
            return SingletonBehaviour<OnlineFlowController>.instance.shouldCollide;
        }
        else
        {
            return result;
        }
    }

    private void Update()
    {
        switch (state)
        {
            case State.Running:
                {
                    if (ShouldSwitchToCollision())
                    {
                        SingletonBehaviour<CameraController>.instance.SetCollisionView();
                        SingletonBehaviour<UIController>.instance.ShowHint(false, false);
                        SingletonBehaviour<UIController>.instance.ShowHint(true, false);
                        // Online play first sends both players' full state and then waits in
                        // Syncing until both report isSynced.
                        if (SingletonBehaviour<GameSession>.instance.mode == GameSession.Mode.Online)
                        {
                            state = State.Syncing;
                            player1.SyncFullState();
                            player2.SyncFullState();
                        }
                        else
                        {
                            state = State.Colliding;
                        }
                    }
                    break;
                }
            case State.Syncing:
                {
                    if (player1.isSynced && player2.isSynced)
                    {
                        state = State.Colliding;
                        SingletonBehaviour<OnlineFlowController>.instance.enabled = false;
                    }
                    break;
                }
            case State.Intro:
                {
                    if (!SingletonBehaviour<UIController>.instance.isTransitioning)
                    {
                        StartCoroutine(Countdown());
                    }
                    break;
                }
            case State.Colliding:
                {
                    float dist = Mathf.Abs(_player1.position.x - _player2.position.x);
                    // Example with the default distance 2: players at x 0 and 1.5 are 1.5 apart,
                    // so time drops to 0.1, or stays lower if it already is. Input is also cut for
                    // the rest of the pass.
                    if (dist < _slowmoDistance)
                    {
                        SetTimeScale(Mathf.Min(Time.timeScale, 0.1f));
                        SetPlayersInputEnabled(false);
                    }
                    else if (_player2.position.x < _player1.position.x)
                    {
                        _player1.Stop();
                        _player2.Stop();
                        SetTimeScale(1f);
                        // Both alive means the round is replayed. Otherwise FinishRoutine sets
                        // Finished at once, so this branch does not run again.
                        if (_player1.isAlive && _player2.isAlive)
                        {
                            state = State.Stopping;
                            SingletonBehaviour<CameraController>.instance.SetSplitView();
                            StartCoroutine(Restart());
                        }
                        else
                        {
                            StartCoroutine(FinishRoutine());
                        }
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Follows the loser's head until it lands or 6 real seconds pass, then holds for 2 s. It then
    /// follows the winner and announces the win. One second later, it adds a flawless message if
    /// the winner has full hit points.
    /// </summary>
    private IEnumerator WinRoutine(Player winner, Player loser)
    {
        SingletonBehaviour<CameraController>.instance.FollowTransform(loser.knightHead.transform);
        float timeOut = 6f;
        float startTime = Time.realtimeSinceStartup;
        while (!loser.hitGround && (startTime + timeOut > Time.realtimeSinceStartup))
        {
            yield return null;
        }
        yield return new WaitForSeconds(2f);
        SingletonBehaviour<CameraController>.instance.FollowTransform(winner.dinosaur.transform);
        SingletonBehaviour<UIController>.instance.ShowMessage(winner.playerName + " wins!", 4f, true);
        winner.Roar(2f);
        yield return new WaitForSeconds(1f);
        if (winner.hitPoints == winner.maxHitPoints)
        {
            SingletonBehaviour<UIController>.instance.ShowMessage("Flawless victory!", 3f, false);
        }
    }

    private IEnumerator FinishRoutine()
    {
        // Finished is set before any wait, so Update stops acting on the Colliding branch from
        // this frame on.
        state = State.Finished;
        SingletonBehaviour<MusicController>.instance.PlayMusic(_victoryMusic, false, false);
        yield return new WaitForSeconds(1f);
        // Both players dead is a draw; otherwise the surviving player wins.
        if (!_player1.isAlive && !_player2.isAlive)
        {
            SingletonBehaviour<UIController>.instance.ShowMessage("Draw", 4f, true);
        }
        else if (_player1.isAlive)
        {
            yield return StartCoroutine(WinRoutine(_player1, _player2));
        }
        else if (_player2.isAlive)
        {
            yield return StartCoroutine(WinRoutine(_player2, _player1));
        }
        yield return new WaitForSeconds(3f);
        switch (SingletonBehaviour<GameSession>.instance.mode)
        {
            // In these modes, only player1's result counts toward achievements. Every match adds
            // to PLAY_100, a win adds to WIN_100, and a win at full hit points adds to
            // FLAWLESS_VICTORY.
            case GameSession.Mode.QuickJoust:
            case GameSession.Mode.Tournament:
                {
                    if (_player1.isAlive)
                    {
                        SingletonBehaviour<AchievementManager>.instance.Report("WIN_100", 1);
                    }
                    SingletonBehaviour<AchievementManager>.instance.Report("PLAY_100", 1);
                    if (_player1.isAlive && (_player1.hitPoints == _player1.maxHitPoints))
                    {
                        SingletonBehaviour<AchievementManager>.instance.Report("FLAWLESS_VICTORY", 1);
                    }
                    break;
                }
            case GameSession.Mode.TwoPlayer:
                {
                    SingletonBehaviour<AchievementManager>.instance.Report("PLAY_VERSUS_10", 1);
                    break;
                }
        }
        // In a tournament, a player1 win leads to the end-round menu and a loss to the end menu.
        // Other modes always show the end menu.
        if (SingletonBehaviour<GameSession>.instance.mode == GameSession.Mode.Tournament)
        {
            if (_player1.isAlive)
            {
                SingletonBehaviour<UIController>.instance.ShowEndRoundMenu();
            }
            else
            {
                SingletonBehaviour<UIController>.instance.ShowEndMenu();
            }
        }
        else
        {
            SingletonBehaviour<UIController>.instance.ShowEndMenu();
        }
    }

    public override void OnDestroy()
    {
        // Time.timeScale is global and outlives this object, so a paused match is unpaused before
        // teardown.
        if (isPaused)
        {
            SetPaused(false);
        }

        // Both players alive at destruction, for example when leaving mid-round, counts as
        // aborted.
        string outcome = "aborted";
        if (player1.isAlive && !player2.isAlive)
            outcome = "player1_win";
        else if (!player1.isAlive && player2.isAlive)
            outcome = "player2_win";
        else if (!player1.isAlive && !player2.isAlive)
            outcome = "draw";

        // GameSession may already be gone at teardown, in which case no outcome is logged.
        if (SingletonBehaviour<GameSession>.hasInstance)
        {
            switch (SingletonBehaviour<GameSession>.instance.mode)
            {
                case GameSession.Mode.QuickJoust:
                    SingletonBehaviour<AnalyticsManager>.instance.endTimedEvent("QUICK_JOUST");
                    SingletonBehaviour<AnalyticsManager>.instance.logEventWithParameters("QUICK_JOUST_OUTCOME", new Dictionary<string, string>
                    {
                        {
                            "outcome",
                            outcome
                        },
                        {
                            "rounds_played",
                            _roundNumber.ToString()
                        }
                    }, false);
                    break;
                case GameSession.Mode.Tournament:
                    SingletonBehaviour<AnalyticsManager>.instance.endTimedEvent("TOURNAMENT");
                    SingletonBehaviour<AnalyticsManager>.instance.logEventWithParameters("TOURNAMENT_OUTCOME", new Dictionary<string, string>
                    {
                        {
                            "outcome",
                            outcome
                        },
                        {
                            "rounds_played",
                            _roundNumber.ToString()
                        }
                    }, false);
                    break;
                case GameSession.Mode.TwoPlayer:
                    SingletonBehaviour<AnalyticsManager>.instance.endTimedEvent("VERSUS");
                    SingletonBehaviour<AnalyticsManager>.instance.logEventWithParameters("VERSUS_OUTCOME", new Dictionary<string, string>
                    {
                        {
                            "outcome",
                            outcome
                        },
                        {
                            "rounds_played",
                            _roundNumber.ToString()
                        }
                    }, false);
                    break;
                case GameSession.Mode.Online:
                    SingletonBehaviour<AnalyticsManager>.instance.endTimedEvent("ONLINE");
                    SingletonBehaviour<AnalyticsManager>.instance.logEventWithParameters("ONLINE_OUTCOME", new Dictionary<string, string>
                    {
                        {
                            "outcome",
                            outcome
                        },
                        {
                            "rounds_played",
                            _roundNumber.ToString()
                        }
                    }, false);
                    break;
            }
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Sets Time.timeScale directly and leaves fixedDeltaTime as SetTimeScale last set it.
    /// Unpausing restores 1 rather than any slow-motion scale.
    /// </summary>
    public void SetPaused(bool pause)
    {
        isPaused = pause;
        Time.timeScale = isPaused ? 0f : 1f;
    }

    /// <summary>
    /// Syncing comes last in this list but sits between Running and Colliding in the flow. Stopping
    /// and Finished have no Update branch, so Update does nothing until a coroutine changes state.
    /// </summary>
    public enum State
    {
        Init,
        Intro,
        Countdown,
        Running,
        Colliding,
        Stopping,
        Finished,
        Syncing
    }
}
