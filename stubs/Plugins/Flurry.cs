// Stand-in for the Flurry analytics plugin: sessions and events are printed to the console.
using System.Collections.Generic;
using UnityEngine;

public class FlurryAgent
{
	static FlurryAgent _instance;

	public static FlurryAgent Instance
	{
		get
		{
			if (_instance == null)
				_instance = new FlurryAgent();
			return _instance;
		}
	}

	public void onStartSession(string apiKey)
	{
		Debug.Log("Flurry: session start");
	}

	public void onEndSession()
	{
		Debug.Log("Flurry: session end");
	}

	public void logEvent(string eventId, bool timed)
	{
		Debug.Log(EventLine(eventId, timed));
	}

	// Parameters are printed in the dictionary's order: " {k=v, k=v}".
	public void logEvent(string eventId, Dictionary<string, string> parameters, bool timed)
	{
		string line = EventLine(eventId, timed);
		if (parameters != null)
		{
			var pairs = new List<string>();
			foreach (KeyValuePair<string, string> pair in parameters)
				pairs.Add(pair.Key + "=" + pair.Value);
			line += " {" + string.Join(", ", pairs) + "}";
		}
		Debug.Log(line);
	}

	public void endTimedEvent(string eventId)
	{
		Debug.Log("Flurry: end timed event " + eventId);
	}

	static string EventLine(string eventId, bool timed)
	{
		return "Flurry: event " + eventId + (timed ? " (timed)" : "");
	}
}
