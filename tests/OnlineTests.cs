/*
 * Tests online play in two ways. Some tests start two copies of the program that talk over
 * loopback and compare their printed screens. Others check the LAN matchmaker's UDP query and
 * reply format, with the test's own socket standing in for a host or a searcher, and step the
 * lockstep flow controller by hand. Program, WaitFor and Connected handle the two-program tests.
 * WithFakeHost and Answer swap the matchmaker's query target for the single-program ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Online play: two programs on this machine, and the matchmaking and lockstep rules under it.</summary>
public class OnlineTests : GameTest
{
	/// <summary>A started program fed typed commands, whose printed lines are collected.</summary>
	sealed class Program : IDisposable
	{
		readonly Process _process;
		readonly StringBuilder _output = new StringBuilder();
		/// <summary>
		/// Each program runs in a fresh temporary folder of its own, so the two do not share a
		/// working folder.
		/// </summary>
		readonly string _folder = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));

		public Program(IEnumerable<string> commands)
		{
			Directory.CreateDirectory(_folder);
			// This runs the test assembly itself as the program, through dotnet.
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(Host).Assembly.Location + "\"");
			start.WorkingDirectory = _folder;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			_process = Process.Start(start);
			// Output arrives on another thread, so appends and reads of the buffer share one lock.
			_process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
			_process.BeginOutputReadLine();
			Type(commands);
		}

		public void Type(IEnumerable<string> commands)
		{
			foreach (string command in commands)
			{
				_process.StandardInput.WriteLine(command);
			}
			// Flushing sends the typed lines to the program at once instead of leaving them in the
			// writer's buffer.
			_process.StandardInput.Flush();
		}

		public string screen { get { lock (_output) return _output.ToString(); } }

		public void Dispose()
		{
			// The process is waited for after the kill and before the folder is deleted.
			_process.Kill();
			_process.WaitForExit();
			Directory.Delete(_folder, true);
		}
	}

	static void WaitFor(Func<bool> done, int seconds, params Program[] programs)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done())
		{
			// This polls every 200 ms in real time. On timeout it shows every program's screen,
			// separated by rule lines.
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out:\n" + string.Join("\n=====\n", programs.Select(p => p.screen)));
			Thread.Sleep(200);
		}
	}

	static string Result(string screen)
	{
		// This captures the winner text ending in "wins!" or the word "Draw" after the centre-text
		// tag, and gives null while neither is printed.
		Match result = Regex.Match(screen, @"\[Center text\] (.* wins!|Draw)");
		return result.Success ? result.Groups[1].Value : null;
	}

	static IEnumerable<string> Joust(string pick, string key)
	{
		yield return pick;
		yield return "wait 2";
		yield return "Fight";
		// This types 2000 key and 0.1-second wait pairs, which is far longer than the 150 seconds
		// the tests wait for a result.
		for (int i = 0; i < 2000; i++)
		{
			yield return "key " + key;
			yield return "wait 0.1";
		}
	}

	/// <summary>Both programs type OnlinePressed: the first hosts, the second joins it; then the connected pair plays on.</summary>
	static void Connected(Action<Program, Program> then)
	{
		using (Program host = new Program(new[] { "OnlinePressed" }))
		{
			// The guest starts only after the host reports its server, so the guest's
			// OnlinePressed finds that server instead of hosting too.
			WaitFor(() => host.screen.Contains("Started a server"), 30, host);
			using (Program guest = new Program(new[] { "OnlinePressed" }))
			{
				WaitFor(() => host.screen.Contains("Connected!") && guest.screen.Contains("Connected!"), 30, host, guest);
				then(host, guest);
			}
		}
	}

	[Fact]
	public void TwoProgramsFindEachOtherPickAndEndTheMatchAlike()
	{
		Connected((host, guest) =>
		{
			host.Type(Joust("Select 2", "Z"));
			guest.Type(Joust("Select 3", "M"));
			// Each side shows the other's pick under the remote player's slot.
			WaitFor(() => host.screen.Contains("[Player two select name] Baron Stego") && guest.screen.Contains("[Player one select name] Lady Tricera"), 60, host, guest);
			WaitFor(() => Result(host.screen) != null && Result(guest.screen) != null, 150, host, guest);
			Assert.Contains("Player 1 - Sent my state to remote", host.screen);
			Assert.Contains("Player 1 - Received my state from remote", guest.screen);
			Assert.Equal(Result(host.screen), Result(guest.screen));
		});
	}

	[Fact]
	public void CancellingOnlineDisconnectsBothSides()
	{
		Connected((host, guest) =>
		{
			guest.Type(new[] { "CancelOnline" });
			WaitFor(() => guest.screen.Contains("Panel in: Main menu") && host.screen.Contains("Panel in: Main menu"), 30, host, guest);
			Assert.Contains("[Online message] Disconnected", host.screen);
			Assert.Contains("Disconnecting from online", guest.screen);
			host.Type(new[] { "OnlinePressed" });
			// After a disconnect the host can host again, which prints a second "Started a
			// server".
			WaitFor(() => Regex.Matches(host.screen, "Started a server").Count == 2, 20, host, guest);
		});
	}

	[Fact]
	public void AHostAnswersItsOwnGameTypeOnly()
	{
		Host.Start();
		Type("OnlinePressed", "wait 6");
		Assert.True(Network.isServer);
		string gameType = (string)Get(OnlineMatchmaker.instance, "_gameType");
		using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
		{
			client.Client.ReceiveTimeout = 2000;
			IPEndPoint host = new IPEndPoint(IPAddress.Loopback, LANMatchmaker.broadcastPort);
			client.Send(Encoding.UTF8.GetBytes("Another game"), host);
			Type("wait 1.1");
			// A query with another game type gets no reply and is only logged.
			Assert.Equal(0, client.Available);
			Assert.Contains("Another game != " + gameType, screen);
			client.Send(Encoding.UTF8.GetBytes(gameType), host);
			Type("wait 1.1");
			IPEndPoint from = null;
			string[] details = Encoding.UTF8.GetString(client.Receive(ref from)).Split((char)127);
			// The reply has ten fields, split on character 127, and starts with the game type.
			Assert.Equal(new[] { gameType, "A game", "", "True", "1", "2", "127.0.0.1", "5001", Network.player.guid, "False" }, details);
		}
		LANMatchmaker.UnregisterHost();
		Type("wait 1.1");
		Assert.Contains("Stopped searching for clients", screen);
		Type("BackPressed");
		Assert.False(Network.isServer);
		Assert.Contains("[Online message] Disconnected", screen);
	}

	/// <summary>Points the matchmaker's queries at a UDP socket of the test's own while body runs.</summary>
	static void WithFakeHost(Action<UdpClient> body)
	{
		int port = LANMatchmaker.broadcastPort;
		using (UdpClient fakeHost = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
		{
			// Receive throws if no query arrives within 2 seconds, so a search that never asks
			// fails the test instead of hanging.
			fakeHost.Client.ReceiveTimeout = 2000;
			// This binds to a free loopback port and points the matchmaker's broadcast there, so
			// its queries reach this socket only. The old port is put back in the finally block.
			LANMatchmaker.broadcastPort = ((IPEndPoint)fakeHost.Client.LocalEndPoint).Port;
			LANMatchmaker.broadcastAddress = IPAddress.Loopback;
			try
			{
				body(fakeHost);
			}
			finally
			{
				LANMatchmaker.broadcastPort = port;
			}
		}
	}

	/// <summary>Lets the search send its next query, answers it with the reply's fields and returns the query.</summary>
	static string Answer(UdpClient fakeHost, params string[] reply)
	{
		// Six tenths of a simulated second gives the search time to send its next query.
		Host.Wait(0.6f);
		IPEndPoint searcher = null;
		string query = Encoding.UTF8.GetString(fakeHost.Receive(ref searcher));
		fakeHost.Send(Encoding.UTF8.GetBytes(string.Join(((char)127).ToString(), reply)), searcher);
		return query;
	}

	[Fact]
	public void ASearchKeepsWellFormedRepliesOfItsGameType()
	{
		WithFakeHost(fakeHost =>
		{
			LANMatchmaker.RequestHostList("T");
			string[][] replies = {
				new[] { "Other", "A game", "", "False", "1", "2", "127.0.0.1", "6000", "g1", "False" },
				new[] { "T", "A game", "", "False", "1", "2", "127.0.0.1", "6000", "g1" },
				new[] { "T", "A game", "", "False", "1", "2", "127.0.0.1", "6000", "g1", "False" },
			};
			foreach (string[] reply in replies)
			{
				// The list stays empty until the reply that follows is both the right type and all
				// ten fields long.
				Assert.Empty(LANMatchmaker.PollHostList());
				Assert.Equal("T", Answer(fakeHost, reply));
				Host.Wait(0.6f);
			}
			Assert.Equal("g1", LANMatchmaker.PollHostList().Single().guid);
			string ip;
			int hostPort;
			Assert.True(LANMatchmaker.FindHost("g1", out ip, out hostPort));
			Assert.Equal("127.0.0.1:6000", ip + ":" + hostPort);
			Assert.False(LANMatchmaker.FindHost("g2", out ip, out hostPort));
			LANMatchmaker.ClearHostList();
			Assert.Empty(LANMatchmaker.PollHostList());
			Assert.Contains("Incorrect game type : Other", screen);
			// The second reply has nine fields and is rejected with this log line.
			Assert.Contains("Malformed packet with 9 elements", screen);
			// A search ends on its own within five more seconds.
			Host.Wait(5f);
			Assert.Contains("Stopped searching for hosts", screen);
		});
	}

	[Fact]
	public void AListedHostThatCannotBeReachedGivesWayToHosting()
	{
		Host.Start();
		// Opening and then stopping a listener yields a loopback port that nothing listens on, so
		// connecting to it is refused.
		TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		string closedPort = ((IPEndPoint)closed.LocalEndpoint).Port.ToString();
		closed.Stop();
		string gameType = (string)Get(OnlineMatchmaker.instance, "_gameType");
		WithFakeHost(fakeHost =>
		{
			Type("OnlinePressed");
			Assert.Equal(gameType, Answer(fakeHost, gameType, "A game", "", "False", "1", "2", "127.0.0.1", closedPort, "g1", "False"));
			Type("wait 1");
			// The search found the listed host, but connecting fails, so within six seconds the
			// program hosts instead.
			Assert.Contains("Found a server", screen);
		});
		Type("wait 6");
		Assert.True(Network.isServer);
		Type("BackPressed", "wait 1.1");
		Assert.Contains("Stopped searching for clients", screen);
	}

	[Fact]
	public void ASearchThatALevelLoadInterruptsLetsALaterSearchStart()
	{
		Host.Start();
		LANMatchmaker.RequestHostList("T");
		Host.Wait(1f);
		// The level load lands in the middle of the first search. The second request must still
		// start a search, and each search logs one start and one stop.
		LoadController.instance.LoadLevel("Main menu");
		Host.Wait(6f);
		LANMatchmaker.RequestHostList("T");
		Host.Wait(6f);
		Assert.Equal(2, Regex.Matches(screen, "Starting searching for hosts").Count);
		Assert.Equal(2, Regex.Matches(screen, "Stopped searching for hosts").Count);
	}

	[Fact]
	public void TheLockstepGrantsStepsByFramesAndStopsBothSidesForTheCollision()
	{
		Host.Start();
		GameSession.instance.mode = GameSession.Mode.Online;
		LoadController.instance.LoadLevel("Play");
		Type("wait 2");
		OnlineFlowController flow = OnlineFlowController.instance;
		Assert.True(flow.isFrozen);
		Assert.Equal(0, flow.currentStep);
		// Each received frame message grants 10 steps: the controller runs from step 0 to step 10
		// and then freezes again with time stopped.
		Engine.Send(flow, "OnFrameReceived", "False");
		Type("wait 2");
		Assert.Equal(10, flow.currentStep);
		Assert.True(flow.isFrozen);
		Assert.Equal(0f, Time.timeScale);
		Assert.False(flow.shouldCollide);
		// From step 10, step 4 lies 6 steps back: 6 × fixedDeltaTime, which is 0.12 seconds with
		// the stub's 0.02. A step ahead of the current one gives 0.
		Assert.Equal(6 * Time.fixedDeltaTime, flow.EstimateTimePassed(4));
		Assert.Equal(0f, flow.EstimateTimePassed(20));

		// A frame message carrying True sets shouldCollide and grants no further steps.
		Engine.Send(flow, "OnFrameReceived", "True");
		Type("wait 1");
		Assert.Equal(10, flow.currentStep);
		Assert.True(flow.shouldCollide);

		// The next round goes on from the step both peers stopped at, so the limits granted still hold.
		flow.enabled = false;
		flow.enabled = true;
		// Re-enabling clears shouldCollide but keeps the step count, so the next grant runs from
		// 10 to 20.
		Assert.False(flow.shouldCollide);
		Engine.Send(flow, "OnFrameReceived", "False");
		Type("wait 1");
		Assert.Equal(20, flow.currentStep);

		Player remote = GameController.instance.player1;
		Engine.Send(remote, "OnRemotePositionUpdate", 50, 3f, 2f);
		// The update numbered 40 is older than the one numbered 50 already applied, so it is
		// ignored and the stored position stays 3.
		Engine.Send(remote, "OnRemotePositionUpdate", 40, 9f, 9f);
		Assert.Equal(3f, (float)Get(remote, "_lastNetReceivedPosition"));
	}
}
