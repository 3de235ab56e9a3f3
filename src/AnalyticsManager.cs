/*
 * Routes analytics events to FlurryAgent from one persistent object. Only the object the singleton
 * base keeps as its instance opens a session and survives scene loads. Pausing and quitting end
 * the session, and resuming starts it again. The public log methods pass event names, optional
 * string parameters and the timed flag through unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnalyticsManager : SingletonBehaviour<AnalyticsManager>
{
	[SerializeField] private string _flurryID = string.Empty;
	[SerializeField] private string _androidFlurryID = string.Empty;

	public override void Awake()
	{
		base.Awake();
		// Only the object held as the singleton instance passes this check, so other copies
		// neither persist nor open a session.
		if (this == instance)
		{
			DontDestroyOnLoad(this);
			FlurryAgent.Instance.onStartSession(_androidFlurryID);
		}
	}

	/// <summary>
	/// Records whether each of three URL schemes can be opened, stored as "True" or "False"
	/// strings, in one untimed event.
	/// </summary>
	private void ReportJailbreakStatus()
	{
		bool hasHttp = MiscExtensions.CanOpenURL("http://www.game-site.example");
		bool hasCydia = MiscExtensions.CanOpenURL("cydia://home");
		bool hasInstallous = MiscExtensions.CanOpenURL("inst://browse");
		
		string eventName = "JAILBREAK_REPORT";
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("http", hasHttp.ToString());
		parameters.Add("cydia", hasCydia.ToString());
		parameters.Add("installous", hasInstallous.ToString());
		
		logEventWithParameters(eventName, parameters, false);
	}

	#region MonoBehaviour methods
	void OnApplicationQuit()
	{
		FlurryAgent.Instance.onEndSession();
	}

	/// <summary>
	/// Unity passes true when the app goes to the background and false when it returns, so each
	/// pause closes the session and each resume reopens it.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			FlurryAgent.Instance.onEndSession();
		}
		else
		{
			FlurryAgent.Instance.onStartSession(_androidFlurryID);
		}
	}
	#endregion /MonoBehaviour methods
	
	#region Public methods
	public void logEventWithParameters(string eventId, Dictionary<string, string> parameters, bool timed = false)
	{
		FlurryAgent.Instance.logEvent(eventId, parameters, timed);
	}

	public void logEvent(string eventId, bool timed = false)
	{
		FlurryAgent.Instance.logEvent(eventId, timed);
	}

	public void endTimedEvent(string eventId)
	{
		FlurryAgent.Instance.endTimedEvent(eventId);
	}
	#endregion /Public methods
}
