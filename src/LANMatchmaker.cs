/*
 * Finds and advertises games on the local network over UDP broadcast. A host fills
 * _registeredHostData in RegisterHost and runs BroadcastMatch, which listens on broadcastPort and
 * answers each query naming its game type with ten fields joined by splitChar. A searcher runs
 * SearchForHosts, which broadcasts the game type every half second for five seconds and parses the
 * replies into _foundHostData. PollHostList and FindHost read that table. All state is static, and
 * both coroutines run on one component that the instance property creates on first use.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;

public class LANMatchmaker : MonoBehaviour
{
    /// <summary>
    /// The timeout is the total real time a search runs. The interval is the least real time
    /// between its send-and-receive rounds, so a search makes about ten rounds.
    /// </summary>
    private const float _hostSearchTimeout = 5.0f;
    private const float _hostSearchInterval = 0.5f;

    private static HostData _registeredHostData;
    private static bool _hostRegistered;
    private static bool _searchingForHosts;
    /// <summary>
    /// Keyed by the sender address of each reply, so a host that answers several rounds keeps one
    /// entry holding its latest details. The table is emptied when each search starts.
    /// </summary>
    private static Dictionary<IPAddress, HostData> _foundHostData = new Dictionary<IPAddress, HostData>();
    private static LANMatchmaker _instance;

    /// <summary>
    /// Hosts bind this port and searchers send to it, so both ends must use the same value.
    /// </summary>
    public static int broadcastPort = 4321;

    public static IPAddress broadcastAddress = IPAddress.Broadcast;

    /// <summary>
    /// Seconds the host waits between polls of its socket, so it answers at most one query per
    /// refreshTime.
    /// </summary>
    public static float refreshTime = 1.0f;

    /// <summary>
    /// Adding the component through the GameObject constructor runs Awake at once, which already
    /// sets _instance. GetComponent then returns that same component.
    /// </summary>
    private static LANMatchmaker instance
    {
        get
        {
            if (_instance != null)
            {
                return _instance;
            }
            // Create a LANMatchmaker singlton
            var o = new GameObject("LANMatchmaker", typeof(LANMatchmaker));
            _instance = o.GetComponent<LANMatchmaker>();
            return _instance;
        }
    }
    /// <summary>
    /// The first instance resets the static tables, because statics keep their values while
    /// components come and go. Any later instance removes only itself as a component, not its
    /// GameObject.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _foundHostData = new Dictionary<IPAddress, HostData>();
            _registeredHostData = null;
            _hostRegistered = false;
            _instance = this;
        } else
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// Clearing the reference lets the next use of instance build a fresh object.
    /// </summary>
    void OnDestroy()
    {
        if (this == _instance)
        {
            _instance = null;
        }
    }
    /// <summary>
    /// Separates the reply fields. No field may contain it, because the searcher accepts a reply
    /// only when splitting yields exactly ten parts.
    /// </summary>
    const char splitChar = (char)127;

    /// <summary>
    /// Does nothing while a host is registered. The Network values are a snapshot taken at this
    /// call, and connectedPlayers is refreshed again before each reply. StartCoroutine runs
    /// BroadcastMatch up to its first yield, so _hostRegistered is already true when this returns,
    /// but only if this peer is the server.
    /// </summary>
    public static void RegisterHost(string gameType, string gameName, string comment = "")
    {
        if (_hostRegistered)
        {
            return;
        }
        _registeredHostData = new HostData();
        _registeredHostData.gameName = gameName;
        _registeredHostData.gameType = gameType;
        _registeredHostData.comment = comment;
        _registeredHostData.guid = Network.player.guid;
        _registeredHostData.useNat = !Network.HavePublicAddress();
        _registeredHostData.guid = Network.player.guid;
        // Any non-empty incoming password marks the game as protected.
        _registeredHostData.passwordProtected = Network.incomingPassword != string.Empty;
        _registeredHostData.playerLimit = Network.maxConnections;
        _registeredHostData.ip = new string[] { Network.player.ipAddress };
        _registeredHostData.port = Network.player.port;
        // The +1 counts the host itself alongside its connections.
        _registeredHostData.connectedPlayers = Network.connections.Length + 1;

        instance.StartCoroutine(instance.BroadcastMatch());
    }

    /// <summary>
    /// Only clears the flag. BroadcastMatch sees it at its next loop check, after its current wait,
    /// and then closes the socket.
    /// </summary>
    public static void UnregisterHost()
    {
        _hostRegistered = false;
    }

    /// <summary>
    /// Select drops a socket from the list when it is not ready, so this returns true only if the
    /// socket is still at index 0. The timeout is in microseconds, so 10 makes this a near-instant
    /// poll.
    /// </summary>
    private bool IsSocketUseable(Socket socket, bool forRead, int timeOut)
    {
        Socket[] s = new Socket[] { socket };
        if (forRead)
        {
            Socket.Select(s, null, null, timeOut);
        } else
        {
            Socket.Select(null, s, null, timeOut);
        }
        return s[0] == socket;
    }

    IEnumerator BroadcastMatch()
    {
        // Only a running server answers queries. Otherwise the flag stays false and no socket is
        // opened.
        if (!Network.isServer)
        {
            yield break;
        }
        _hostRegistered = true;
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        // Binds every local address on broadcastPort, so that broadcast queries from searchers
        // reach this socket.
        socket.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
        Debug.Log("Started searching for clients");

        while (Network.isServer && _hostRegistered)
        {
            if (IsSocketUseable(socket, true, 10))
            {
                var receivedData = new byte[1024];
                EndPoint client = new IPEndPoint(IPAddress.Any, 0);

                socket.ReceiveFrom(receivedData, ref client);

                // The buffer is fixed at 1024 bytes. Trimming the unused zero bytes lets the text
                // compare equal to gameType.
                var queriedGameType = Encoding.UTF8.GetString(receivedData).Trim('\0');

                Debug.Log("Found client looking for game type: " + queriedGameType);
                // check to see if request is for my game type.

                if (queriedGameType == _registeredHostData.gameType)
                {
                    _registeredHostData.connectedPlayers = Network.connections.Length + 1;

                    // The field order must match the parse in SearchForHosts: type, name, comment,
                    // useNat, connected, limit, ip, port, guid, passwordProtected. The bools print
                    // as True or False, which bool.Parse reads back.
                    var hostDetails = _registeredHostData.gameType + splitChar
                                      + _registeredHostData.gameName + splitChar
                                      + _registeredHostData.comment + splitChar
                                      + _registeredHostData.useNat + splitChar
                                      + _registeredHostData.connectedPlayers + splitChar
                                      + _registeredHostData.playerLimit + splitChar
                                      + _registeredHostData.ip[0] + splitChar
                                      + _registeredHostData.port + splitChar
                                      + _registeredHostData.guid + splitChar
                                      + _registeredHostData.passwordProtected;
                    var sendData = Encoding.UTF8.GetBytes(hostDetails);
                    Debug.Log("Sending reply to client: " + hostDetails);
                    // Replies to the address and port the query came from, which is the searcher's
                    // own unbound socket.
                    socket.SendTo(sendData, client);
                } else
                {
                    Debug.Log(queriedGameType + " != " + _registeredHostData.gameType);
                }
            }
            yield return new WaitForSeconds(refreshTime);
        }
        // Clearing the flag after closing lets RegisterHost start a new broadcast later.
        socket.Close();
        _hostRegistered = false;
        Debug.Log("Stopped searching for clients");
    }

    IPAddress GetBroadcastAddress()
    {
        return broadcastAddress;
    }

    /// <summary>
    /// Each round sends one query to the broadcast address and reads at most one reply. Timing uses
    /// realtimeSinceStartup, so the search keeps running while timeScale is zero.
    /// </summary>
    IEnumerator SearchForHosts(string gameType)
    {
        _searchingForHosts = true;
        var timeLeft = _hostSearchTimeout;
        var lastRealTime = Time.realtimeSinceStartup;
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        // Add this to the stack as default is off for UDP.
        socket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.Broadcast,true);

        EndPoint endPoint = new IPEndPoint(GetBroadcastAddress(), broadcastPort);

        // Results from a previous search are dropped before the new one begins.
        _foundHostData.Clear();

        Debug.Log("Starting searching for hosts");

        while (timeLeft > 0.0)
        {
            // Waits frame by frame until half a second of real time has passed since the end of
            // the last round.
            while (lastRealTime + _hostSearchInterval > Time.realtimeSinceStartup)
            {
                yield return null;
            }

            if (IsSocketUseable(socket, false, 10))
            {
                Debug.Log("Sending request to server");

                var sendData = Encoding.UTF8.GetBytes(gameType);
                socket.SendTo(sendData, endPoint);
            }

            if (IsSocketUseable(socket, true, 10))
            {
                IPEndPoint server = new IPEndPoint(IPAddress.Any, 0);
                EndPoint serverEndPoint = server;

                Debug.Log("Receiving reply from server");

                var receivedData = new byte[1024];

                // ReceiveFrom writes the sender into serverEndPoint, and its address becomes the
                // table key below.
                if (socket.ReceiveFrom(receivedData, ref serverEndPoint) > 0)
                {
                    var hostDetails = Encoding.UTF8.GetString(receivedData).Trim('\0');
                    var details = hostDetails.Split(splitChar);

                    // A reply is kept only with exactly ten fields and a matching type. Other
                    // replies are logged and skipped.
                    if (details.Length == 10 && details[0] == gameType)
                    {
                        var hostData = new HostData();

                        hostData.gameType = details[0];
                        hostData.gameName = details[1];
                        hostData.comment = details[2];
                        hostData.useNat = bool.Parse(details[3]);
                        hostData.connectedPlayers = int.Parse(details[4]);
                        hostData.playerLimit = int.Parse(details[5]);
                        // The stored ip and port are what the host put in its reply, not the
                        // address the packet came from.
                        hostData.ip = new string[] { details[6] };
                        hostData.port = int.Parse(details[7]);
                        hostData.guid = details[8];
                        hostData.passwordProtected = bool.Parse(details[9]);

                        _foundHostData[((IPEndPoint)serverEndPoint).Address] = hostData;
                    } else if (details[0] != gameType)
                    {
                        Debug.Log("Incorrect game type : " + details[0]);
                    } else
                    {
                        Debug.Log("Malformed packet with " + details.Length + " elements: " + hostDetails);
                    }
                }
            }

            // Subtracts all real time since the last round, including the wait. Example: rounds
            // about 0.5 s apart take 5.0 down to zero after roughly ten rounds.
            timeLeft = timeLeft - (Time.realtimeSinceStartup - lastRealTime);
            lastRealTime = Time.realtimeSinceStartup;

            yield return null;
        }
        socket.Close();
        // Clearing the flag lets RequestHostList start another search.
        _searchingForHosts = false;
        Debug.Log("Stopped searching for hosts");
    }

    /// <summary>
    /// If a search is still running, entries come back as its later rounds get replies.
    /// </summary>
    public static void ClearHostList()
    {
        _foundHostData.Clear();
    }
    public static void RequestHostList(string gameType)
    {
        // Ignored while a search runs, so a second request neither restarts the timer nor changes
        // the game type.
        if (!_searchingForHosts)
        {
            instance.StartCoroutine(instance.SearchForHosts(gameType));
        }
    }

    /// <summary>
    /// Copies the current values into a new array, in the dictionary's enumeration order.
    /// </summary>
    public static HostData[] PollHostList()
    {
        var results = new List<HostData>();
        foreach (var l in _foundHostData.Values)
        {
            results.Add(l);
        }

        return results.ToArray();
    }

    /// <summary>
    /// Returns the first host whose guid matches. On no match it sets ip to null and port to 0.
    /// </summary>
    public static bool FindHost(string guid, out string ip, out int port)
    {
        foreach (var v in _foundHostData.Values)
        {
            if (v.guid == guid)
            {
                ip = v.ip[0];
                port = v.port;
                return true;
            }
        }
        ip = null;
        port = 0;
        return false;
    }
}
