using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: builds the levels, loads the main menu and runs frames while it reads one command a
/// frame: "&lt;Method&gt; [n]" taps a button, "key &lt;KeyCode&gt;", "touch &lt;x&gt;", "wait &lt;seconds&gt;".
/// </summary>
public static class Host
{
	public const float FrameTime = 1f / 60f;

	/// <summary>Registers the levels, points the LAN matchmaker at this machine and loads the menu.</summary>
	public static void Start()
	{
		Levels.Register();
		LANMatchmaker.broadcastAddress = System.Net.IPAddress.Loopback;
		Engine.LoadLevel("Main menu");
		// The level's first frame runs before anything can be tapped.
		Engine.Step(FrameTime);
	}

	/// <summary>Runs the game for some seconds, frame by frame.</summary>
	public static void Wait(float seconds, bool realTime = false)
	{
		Stopwatch clock = Stopwatch.StartNew();
		for (int frame = 1; frame <= Mathf.RoundToInt(seconds / FrameTime); frame++)
		{
			Engine.Step(FrameTime);
			int ahead = (int)(frame * FrameTime * 1000f - clock.ElapsedMilliseconds);
			if (realTime && ahead > 0)
			{
				Thread.Sleep(ahead);
			}
		}
	}

	/// <summary>Carries out one typed command; false when it names nothing that can be done.</summary>
	public static bool Execute(string line, bool realTime = false)
	{
		string[] words = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return true;
		}
		KeyCode key;
		float number;
		if (words[0] == "wait" && words.Length == 2 && float.TryParse(words[1], out number))
		{
			Wait(number, realTime);
			return true;
		}
		if (words[0] == "key" && words.Length == 2 && Enum.TryParse(words[1], out key))
		{
			Engine.PressKey(key);
		}
		else if (words[0] == "touch" && words.Length == 2 && float.TryParse(words[1], out number))
		{
			Engine.Touch(number);
		}
		else if (!Tap(words[0], words.Length > 1 && int.TryParse(words[1], out int n) ? n : 1))
		{
			Console.WriteLine("Nothing to do for: " + line.Trim());
			return false;
		}
		Wait(FrameTime, realTime);
		return true;
	}

	/// <summary>Calls the parameterless method of that name on the n-th active component that has one, in scene order.</summary>
	static bool Tap(string method, int n)
	{
		foreach (UnityEngine.Object o in Engine.FindComponents(typeof(MonoBehaviour)))
		{
			for (Type t = o.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (m != null)
				{
					if (--n == 0)
					{
						Engine.Send((Component)o, method);
						return true;
					}
					break;
				}
			}
		}
		return false;
	}

	public static void Main()
	{
		Start();
		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				lines.Add(line);
			}
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();
		while (!lines.IsCompleted)
		{
			string line;
			if (lines.TryTake(out line))
			{
				Execute(line, true);
			}
			else
			{
				Wait(FrameTime, true);
			}
		}
		Engine.Quit();
	}
}
