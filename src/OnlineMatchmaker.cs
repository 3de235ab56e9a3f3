/*
 * Runs a small state machine from Update. In Searching it polls LANMatchmaker for a host with a
 * free slot and connects to it. If the countdown expires first, it starts a two-player server and
 * registers it instead. Connecting waits for the connect or failure callback, and Hosting waits
 * for a player to join. The callback stored by FindMatch fires on connecting to a server or on a
 * player joining this host, and the state then returns to Idle.
 */
using UnityEngine;
using System;

/// <summary>
/// Searches the local network through LANMatchmaker for an open game of _gameType and becomes the
/// host itself if none shows up within _timeUntilServerStart seconds.
/// </summary>
public class OnlineMatchmaker : SingletonBehaviour<OnlineMatchmaker>
{
    enum InternalState
    {
        Idle,
        Searching,
        Connecting,
        Hosting,
    }

    System.Action _onMatchFound;
    InternalState _internalState;

    [SerializeField]
    string _matchMakerIP = "netgame.matchmaker.example";
    [SerializeField]
    string _gameType = "DinoJoust!";
    [SerializeField]
    float _timeUntilServerStart = 5;
    [SerializeField]
    int _listenPort = 5001;

    /// <summary>
    /// Countdown in scaled seconds, reset to _timeUntilServerStart whenever a search begins.
    /// </summary>
    float _timeToServer;
    void Start()
    {
        _internalState = InternalState.Idle;

        // The master server and the NAT facilitator both use the one configured host.
        MasterServer.ipAddress = _matchMakerIP;
        Network.natFacilitatorIP = _matchMakerIP;
    }

    public void FindMatch(int numPlayers, Action onMatchFound)
    { 
        if (_internalState != InternalState.Idle)
        {
            DebugUtils.LogError("Already finding match");
            return;
        }
        // Refuses while this peer is already a server or client, so the callback is never stored
        // for a live game.
        if (Network.isServer || Network.isClient)
        {
            DebugUtils.LogError("Already connected to a game!");
            return;
        }

        _onMatchFound = onMatchFound;
        _internalState = InternalState.Searching;
        _timeToServer = _timeUntilServerStart;
        LANMatchmaker.RequestHostList(_gameType);
    }

    public void StopFinding()
    {
        // Disconnects only when a search, connection or hosting was under way.
        if (_internalState != InternalState.Idle)
        {
            Network.Disconnect();
        }
        _internalState = InternalState.Idle;
    }

    void Update()
    {
        switch (_internalState)
        {
            case InternalState.Hosting:
                // If this peer stopped being a server, it goes back to searching with a full
                // countdown.
                if (!Network.isServer)
                {
                    _internalState = InternalState.Searching;
                    _timeToServer = _timeUntilServerStart;
                    LANMatchmaker.RequestHostList(_gameType);
                }
                break;
            case InternalState.Searching:
                var hostList = LANMatchmaker.PollHostList();

                HostData hostData = null;
                foreach (var h in hostList)
                {
                    // Takes the first host with a free slot. The host's count includes itself, so
                    // a two-player host with one player is open.
                    if (h.connectedPlayers < h.playerLimit)
                    {
                        hostData = h;
                        break;
                    }
                }
                if (hostData != null)
                {
                    _internalState = InternalState.Connecting;
                    DebugUtils.Log("Found a server");
                    Network.Connect(hostData);
                }
                else if (_timeToServer <= 0)
                {
                    _internalState = InternalState.Hosting;
                    // Allows two connections, and uses NAT when this machine has no public
                    // address.
                    Network.InitializeServer(2, _listenPort, !Network.HavePublicAddress());
                    LANMatchmaker.RegisterHost(_gameType, "A game");
                    DebugUtils.Log("Started a server");
                } else
                {
                    // Counts down by frame time. The default of 5 seconds ends after about 300
                    // frames at 60 frames per second.
                    _timeToServer -= Time.deltaTime;
                }

                break;
            default:
                break;
        }
    }

    void NotifyMatchFound()
    {
        if (_onMatchFound != null)
        {
            _onMatchFound();
        }
        // Returning to Idle lets FindMatch be called again.
        _internalState = InternalState.Idle;
    }

    void OnConnectedToServer()
    {
        if (_internalState == InternalState.Connecting)
        {
            NotifyMatchFound();
        }
    }
    void OnFailedToConnect(NetworkConnectionError error)
    {
        // we ignore the error message and try again.
        if (_internalState == InternalState.Connecting)
        {
            // A failed connect resumes searching without the failed host; this is not counted as a
            // failure.
            LANMatchmaker.ClearHostList();
            _internalState = InternalState.Searching;
        }
    }
    void OnPlayerConnected(NetworkPlayer player)
    {
        if (_internalState == InternalState.Hosting)
        {
            NotifyMatchFound();
        }
    }
    void OnDisconnectedFromServer(NetworkDisconnection mode)
    {
        // Any disconnect ends the matchmaking state.
        _internalState = InternalState.Idle;
    }
}
