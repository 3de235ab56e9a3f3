// Stand-in for Unity's legacy networking (Network, NetworkView, RPC, MasterServer): TCP on loopback only, polled once a frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine
{
	/// <summary>
	/// Game scripts call NetworkView.RPC and the Network entry points. The host calls Poll once a
	/// frame: it finishes a pending connect, accepts clients, reads frames into PendingCall
	/// records, runs them through Deliver, and then drops closed peers. Close and Reset clear all
	/// of this shared static state.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class RPC : Attribute { }

	/// <summary>
	/// Only Others exists here, and SendCall ignores the mode, sending to every greeted peer. Unity
	/// also offers Server, All and buffered modes.
	/// </summary>
	public enum RPCMode { Others }

	public enum NetworkConnectionError { NoError, ConnectionFailed }

	public enum NetworkDisconnection { LostConnection, Disconnected }

	public struct NetworkPlayer
	{
		public string ipAddress;
		public int port;
		public string guid;
	}

	public class HostData
	{
		public string gameType, gameName, comment, guid;
		public bool useNat, passwordProtected;
		public int connectedPlayers, playerLimit, port;
		public string[] ip;
	}

	public static class MasterServer
	{
		/// <summary>Only held: no master server is ever contacted.</summary>
		public static string ipAddress;
	}

	public class NetworkView : Behaviour
	{
		/// <summary>Calls the method on every component of the object of this view's name on the other side; arguments may be int, float, string or bool.</summary>
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			Network.SendCall(gameObject, name, mode, args);
		}
	}

	/// <summary>
	/// One server and its clients on 127.0.0.1 over TCP. Each message is a length-prefixed frame: a
	/// client's hello carrying its guid, or an RPC carrying the view's object name, the method and
	/// tagged arguments. Everything is read in Poll, on the main thread; an RPC for an object that is
	/// not there yet waits, as do the later ones from the same sender.
	/// </summary>
	public static class Network
	{
		const byte Hello = 0, Call = 1;
		const byte IntTag = 0, FloatTag = 1, StringTag = 2, BoolTag = 3;

		class Peer
		{
			public Socket socket;
			public NetworkPlayer player;
			public bool greeted, closed;
			public byte[] buffer = new byte[4096];
			public int count;
		}

		class PendingCall
		{
			public Peer sender;
			public string view, method;
			public object[] args;
		}

		static readonly string processGuid = Guid.NewGuid().ToString("N");
		static readonly List<Peer> peers = new List<Peer>();
		static readonly List<PendingCall> calls = new List<PendingCall>();
		static TcpListener listener;
		static Socket connecting;
		static NetworkPlayer connectingTo;
		static bool connectFailed;

		/// <summary>Only held: NAT punchthrough is never used and nothing is contacted.</summary>
		public static string natFacilitatorIP;
		/// <summary>
		/// This is never checked here, so any client joins. Unity refuses a client whose password
		/// does not match.
		/// </summary>
		public static string incomingPassword = string.Empty;
		public static int maxConnections;
		public static bool isServer { get; private set; }
		public static bool isClient { get; private set; }
		public static NetworkPlayer player;
		/// <summary>On the server the clients that said hello; on a client only the server.</summary>
		public static NetworkPlayer[] connections = new NetworkPlayer[0];

		/// <summary>
		/// This is always false here, whereas Unity reports whether the machine has a public
		/// address.
		/// </summary>
		public static bool HavePublicAddress() { return false; }

		/// <summary>Listens on 127.0.0.1 only; useNat is ignored.</summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (isServer || isClient || connecting != null) return NetworkConnectionError.ConnectionFailed;
			try
			{
				listener = new TcpListener(IPAddress.Loopback, listenPort);
				listener.Start();
			}
			catch (SocketException)
			{
				listener.Stop();
				listener = null;
				return NetworkConnectionError.ConnectionFailed;
			}
			isServer = true;
			// This is only stored: Poll accepts every waiting client, while Unity refuses
			// connections beyond this limit.
			maxConnections = connections;
			player = Player(((IPEndPoint)listener.LocalEndpoint).Port, processGuid);
			return NetworkConnectionError.NoError;
		}

		/// <summary>Starts connecting to hostData.ip[0]:hostData.port, a loopback address only; Poll finishes it with OnConnectedToServer or OnFailedToConnect.</summary>
		public static NetworkConnectionError Connect(HostData hostData)
		{
			if (isServer || isClient || connecting != null) return NetworkConnectionError.ConnectionFailed;
			IPAddress address;
			if (hostData == null || hostData.ip == null || hostData.ip.Length == 0 || !IPAddress.TryParse(hostData.ip[0], out address)
				|| !IPAddress.IsLoopback(address) || hostData.port < 1 || hostData.port > IPEndPoint.MaxPort)
			{
				connectFailed = true;
				return NetworkConnectionError.ConnectionFailed;
			}
			connectingTo = Player(hostData.port, hostData.guid);
			connecting = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			connecting.Blocking = false;
			try
			{
				connecting.Connect(new IPEndPoint(address, hostData.port));
			}
			catch (SocketException e)
			{
				if (e.SocketErrorCode != SocketError.WouldBlock && e.SocketErrorCode != SocketError.InProgress)
				{
					connecting.Close();
					connecting = null;
					connectFailed = true;
					return NetworkConnectionError.ConnectionFailed;
				}
			}
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect()
		{
			bool wasConnected = isServer || isClient;
			Close();
			if (wasConnected) Engine.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		internal static void SendCall(GameObject view, string method, RPCMode mode, object[] args)
		{
			if (args == null) args = new object[0];
			BinaryWriter writer = Begin(Call);
			writer.Write(view.name);
			writer.Write(method);
			writer.Write(checked((byte)args.Length));
			foreach (object arg in args)
			{
				if (arg is int)
				{
					writer.Write(IntTag);
					writer.Write((int)arg);
				}
				else if (arg is float)
				{
					writer.Write(FloatTag);
					writer.Write((float)arg);
				}
				else if (arg is string)
				{
					writer.Write(StringTag);
					writer.Write((string)arg);
				}
				else if (arg is bool)
				{
					writer.Write(BoolTag);
					writer.Write((bool)arg);
				}
				else throw new ArgumentException("RPC " + method + ": only int, float, string and bool arguments are sent, not " + (arg == null ? "null" : arg.GetType().Name));
			}
			byte[] frame = Finish(writer);
			// The server only runs a client's call locally and never relays it to the other
			// clients, which Unity's server does for RPCMode.Others.
			foreach (Peer peer in peers)
			{
				if (peer.greeted) Send(peer, frame);
			}
		}

		internal static void Poll()
		{
			if (connectFailed)
			{
				connectFailed = false;
				Engine.SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
			}
			if (connecting != null) FinishConnect();
			while (listener != null && listener.Pending())
			{
				Peer peer = new Peer();
				peer.socket = listener.AcceptSocket();
				peer.socket.NoDelay = true;
				peers.Add(peer);
			}
			foreach (Peer peer in peers.ToArray())
			{
				if (peers.Contains(peer)) Read(peer);
			}
			Deliver();
			foreach (Peer peer in peers.ToArray())
			{
				if (peer.closed && peers.Contains(peer)) Drop(peer);
			}
		}

		internal static void Reset()
		{
			Close();
			player = new NetworkPlayer();
			maxConnections = 0;
			natFacilitatorIP = null;
			incomingPassword = string.Empty;
			MasterServer.ipAddress = null;
		}

		static NetworkPlayer Player(int port, string guid)
		{
			NetworkPlayer p = new NetworkPlayer();
			p.ipAddress = "127.0.0.1";
			p.port = port;
			p.guid = guid;
			return p;
		}

		static void Close()
		{
			if (listener != null) listener.Stop();
			listener = null;
			if (connecting != null) connecting.Close();
			connecting = null;
			connectFailed = false;
			foreach (Peer peer in peers) peer.socket.Close();
			peers.Clear();
			calls.Clear();
			connections = new NetworkPlayer[0];
			isServer = false;
			isClient = false;
		}

		static void FinishConnect()
		{
			Socket socket = connecting;
			if (!socket.Poll(0, SelectMode.SelectWrite) && !socket.Poll(0, SelectMode.SelectError)) return;
			connecting = null;
			if ((int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error) != 0)
			{
				socket.Close();
				Engine.SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
				return;
			}
			socket.Blocking = true;
			socket.NoDelay = true;
			Peer server = new Peer();
			server.socket = socket;
			server.player = connectingTo;
			server.greeted = true;
			peers.Add(server);
			connections = new NetworkPlayer[] { server.player };
			isClient = true;
			player = Player(((IPEndPoint)socket.LocalEndPoint).Port, processGuid);
			BinaryWriter writer = Begin(Hello);
			writer.Write(processGuid);
			Send(server, Finish(writer));
			Engine.SendToAll("OnConnectedToServer");
		}

		static BinaryWriter Begin(byte kind)
		{
			BinaryWriter writer = new BinaryWriter(new MemoryStream());
			writer.Write(0);
			writer.Write(kind);
			return writer;
		}

		static byte[] Finish(BinaryWriter writer)
		{
			byte[] frame = ((MemoryStream)writer.BaseStream).ToArray();
			BitConverter.GetBytes(frame.Length - 4).CopyTo(frame, 0);
			return frame;
		}

		static void Send(Peer peer, byte[] frame)
		{
			try
			{
				peer.socket.Send(frame);
			}
			catch (SocketException)
			{
				peer.closed = true;
			}
		}

		/// <summary>Takes what has arrived, then handles each whole frame; a closed socket or a broken frame marks the peer closed.</summary>
		static void Read(Peer peer)
		{
			try
			{
				while (!peer.closed && peer.socket.Poll(0, SelectMode.SelectRead))
				{
					if (peer.buffer.Length - peer.count < 1024) Array.Resize(ref peer.buffer, peer.buffer.Length * 2);
					int read = peer.socket.Receive(peer.buffer, peer.count, peer.buffer.Length - peer.count, SocketFlags.None);
					if (read == 0) peer.closed = true;
					peer.count += read;
				}
				int offset = 0;
				while (peer.count - offset >= 4 && peers.Contains(peer))
				{
					int length = BitConverter.ToInt32(peer.buffer, offset);
					if (length < 1) throw new InvalidDataException("Bad network frame");
					if (peer.count - offset - 4 < length) break;
					Handle(peer, new BinaryReader(new MemoryStream(peer.buffer, offset + 4, length)));
					offset += 4 + length;
				}
				Buffer.BlockCopy(peer.buffer, offset, peer.buffer, 0, peer.count - offset);
				peer.count -= offset;
			}
			catch (IOException)
			{
				peer.closed = true;
			}
			catch (SocketException)
			{
				peer.closed = true;
			}
		}

		static void Handle(Peer peer, BinaryReader reader)
		{
			byte kind = reader.ReadByte();
			if (kind == Hello && isServer && !peer.greeted)
			{
				peer.player = Player(((IPEndPoint)peer.socket.RemoteEndPoint).Port, reader.ReadString());
				peer.greeted = true;
				UpdateConnections();
				Engine.SendToAll("OnPlayerConnected", peer.player);
			}
			else if (kind == Call && peer.greeted)
			{
				PendingCall call = new PendingCall();
				call.sender = peer;
				call.view = reader.ReadString();
				call.method = reader.ReadString();
				call.args = new object[reader.ReadByte()];
				for (int i = 0; i < call.args.Length; i++)
				{
					switch (reader.ReadByte())
					{
						case IntTag: call.args[i] = reader.ReadInt32(); break;
						case FloatTag: call.args[i] = reader.ReadSingle(); break;
						case StringTag: call.args[i] = reader.ReadString(); break;
						case BoolTag: call.args[i] = reader.ReadBoolean(); break;
						default: throw new InvalidDataException("Bad RPC argument");
					}
				}
				calls.Add(call);
			}
			else throw new InvalidDataException("Unexpected network message");
		}

		static void UpdateConnections()
		{
			List<NetworkPlayer> players = new List<NetworkPlayer>();
			foreach (Peer peer in peers)
			{
				if (peer.greeted) players.Add(peer.player);
			}
			connections = players.ToArray();
		}

		/// <summary>Runs the waiting calls in order; a call whose object is not there yet holds back the later ones from its sender.</summary>
		static void Deliver()
		{
			List<Peer> held = new List<Peer>();
			int i = 0;
			while (i < calls.Count)
			{
				PendingCall call = calls[i];
				List<GameObject> targets = held.Contains(call.sender) ? null : Targets(call.view);
				if (targets == null || targets.Count == 0)
				{
					held.Add(call.sender);
					i++;
					continue;
				}
				calls.RemoveAt(i);
				foreach (GameObject target in targets) Invoke(target, call.method, call.args);
			}
		}

		static List<GameObject> Targets(string name)
		{
			List<GameObject> targets = new List<GameObject>();
			foreach (Object found in Engine.FindComponents(typeof(NetworkView)))
			{
				GameObject go = ((NetworkView)found).gameObject;
				if (go.name == name && !targets.Contains(go)) targets.Add(go);
			}
			return targets;
		}

		static void Invoke(GameObject target, string method, object[] args)
		{
			foreach (Component c in target.GetComponentsInChildren<Component>())
			{
				if (c.gameObject == target) Engine.Send(c, method, args);
			}
		}

		/// <summary>A peer that left: its waiting calls go, then the server hears OnPlayerDisconnected or the client OnDisconnectedFromServer.</summary>
		static void Drop(Peer peer)
		{
			peers.Remove(peer);
			peer.socket.Close();
			calls.RemoveAll(call => call.sender == peer);
			if (isServer)
			{
				if (!peer.greeted) return;
				UpdateConnections();
				Engine.SendToAll("OnPlayerDisconnected", peer.player);
			}
			else
			{
				connections = new NetworkPlayer[0];
				isClient = false;
				Engine.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
			}
		}
	}
}
