/*
 * Tracks the online connection lifecycle. FindMatch asks OnlineMatchmaker for a two-player match
 * and moves state to Searching. The matchmaker's callback moves it to Connected and records
 * whether this peer is the server. Any disconnect event returns it to Disconnected. onStateChange
 * fires only when the value actually changes. Startup also rolls a random number, and a joining
 * player's guid is kept as the opponent id.
 */
using UnityEngine;
using System;

public class OnlineManager : SingletonBehaviour<OnlineManager>
{
    public delegate void OnStateChange(State newState);
    public event OnStateChange onStateChange;

    public float updateFrequency = 1f / 30f;

    public enum State
    {
        Disconnected,
        Searching,
        Connecting,
        Connected
    }

    private State _state;

    public State state
    {
        get { return _state; }
        private set
        {
            // Setting the same value again raises no event, so repeated cleanups notify listeners
            // only once.
            if (_state != value)
            {
                _state = value;
                if (onStateChange != null)
                {
                    onStateChange(value);
                }
            }
        }
    }

    public bool isServer { get; private set; }

    public string opponentAlias {
        get; private set;
    }

    private int _uniqueRoll = -1;
    private int _opponentRoll = -1;
    bool _sentRoll;
    string _opponentId;

    public override void Awake()
    {
        base.Awake();

        // Only the surviving singleton initializes, so duplicates leave the roll untouched.
        if (this == SingletonBehaviour<OnlineManager>.instance)
        {
            Init();
        }
    }

    void Init()
    {
        _opponentId = string.Empty;
        opponentAlias = string.Empty;

        UniqueRoll();
    }

    void UniqueRoll()
    {
        // System.Random's seed is based on time, so we'll create some to generate our unqiue id
        System.Random r = new System.Random();
        // Seeds Unity's generator from a time-seeded System.Random. The integer Range excludes its
        // upper bound, so the roll lies in 0 to int.MaxValue minus 1.
        UnityEngine.Random.seed = r.Next();

        _uniqueRoll = UnityEngine.Random.Range(0, int.MaxValue);

        DebugUtils.Log("My unique roll is " + _uniqueRoll);
    }

    public void FindMatch()
    {
        // A search starts only from Disconnected, so repeated calls while searching or connected
        // are ignored.
        if (state != State.Disconnected)
        {
            return;
        }
        OnlineMatchmaker.instance.FindMatch(2, OnlineMatchFound);
        state = State.Searching;
    }

    void DisconnectCleanup()
    {
        // Stopping the matchmaker also makes it drop any connection it had begun.
        OnlineMatchmaker.instance.StopFinding();
        state = State.Disconnected;
        _opponentId = string.Empty;
    }

    public void Disconnect()
    {
        if (state != State.Disconnected)
        {
            DebugUtils.Log("Disconnecting from online");
            Network.Disconnect();
            DisconnectCleanup();
        }

    }

    void OnlineMatchFound()
    {
        state = State.Connected;

        // The server role is read only now, because the matchmaker decides it while searching.
        isServer = Network.isServer;
    }

    void OnPlayerConnected(NetworkPlayer player)
    {
        if (state != State.Disconnected)
        {
            _opponentId = player.guid;
        }
    }

    void OnPlayerDisconnected(NetworkPlayer player)
    {
        if (state != State.Disconnected)
        {
            // Any leaving player ends the match, because the game has only two, so the server closes.
            Network.Disconnect();
            DisconnectCleanup();
        }
    }

    void OnApplicationPause(bool paused)
    {
    }

    void OnDisconnectedFromServer(NetworkDisconnection mode)
    {
        // Handles the server dropping this client, where no Network.Disconnect call is needed.
        if (state != State.Disconnected)
        {
            DisconnectCleanup();
        }
    }
}
