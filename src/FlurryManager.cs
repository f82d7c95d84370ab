using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Persistent object that runs the analytics session; every static reporter returns early in the
/// editor.
/// </summary>
public class FlurryManager : MonoBehaviour 
{
	private static string flurryKey_GooglePlay 	= "YOUR_FLURRY_KEY_GOOGLEPLAY";
	private static string flurryKey_Kindle 		= "YOUR_FLURRY_KEY_KINDLE";
	private static string flurryKey_Nook 		= "YOUR_FLURRY_KEY_NOOK";

	private static bool _initialized = false;

	/// <summary>
	/// Starts the flurry session.
	/// </summary>
	private static void StartFlurrySession()
	{
		// Set before the agent calls, so a throw below still counts as started and
		// ValidateInstance will not retry.
		_initialized = true;
		
		// Session continuation window of 15 * 1000 = 15000 ms, i.e. 15 seconds.
		FlurryAgent.Instance.setContinueSessionMillis(15 * 1000);
		// Kindle is checked before Nook, so if both flags are set the Kindle key is used; all
		// other builds use the Google Play key.
		if (_Globals.isKindleBuild)
		{
			FlurryAgent.Instance.onStartSession(flurryKey_Kindle);
		}
		else if (_Globals.isNookBuild)
		{
			FlurryAgent.Instance.onStartSession(flurryKey_Nook);
		}
		else
		{
			FlurryAgent.Instance.onStartSession(flurryKey_GooglePlay);
		}
		FlurryAgent.Instance.setUserID(SystemInfo.deviceUniqueIdentifier);
	}
	
	/// <summary>
	/// Awake this instance and initializes the gameObject name.
	/// </summary>
	void Awake()
	{
		// Renames the object to the class name, "FlurryManager".
		gameObject.name = GetType().ToString( );
		// Always survive a new scene being loaded
		DontDestroyOnLoad (this); 
	}
	
	void Start ()
	{	
		if (Application.isEditor)
		{
			return;
		}
		
		StartFlurrySession();
	}
	
	void OnApplicationPause( bool bPause )
	{
		if (Application.isEditor)
		{
			return;
		}
		
		// Pausing ends the session and resuming opens a new one through StartFlurrySession.
		if (bPause)
		{
			FlurryAgent.Instance.onEndSession();
		}
		else
		{
			StartFlurrySession();
		}
	}
	
	void OnApplicationQuit()
	{
		if (Application.isEditor)
		{
			return;
		}
		
		FlurryAgent.Instance.onEndSession();
	}
	
	/// <summary>
	/// Validates that instance is initialized to a valid value for non-debug builds.
	/// </summary>
	private static void ValidateInstance()
	{
		if (Application.isEditor)
		{
			return;
		}
		
		// Debug builds skip this, so events reported there before Start never open a session.
		if (!_initialized && !Debug.isDebugBuild)
		{
			StartFlurrySession();
			_initialized = true;
		}
	}
	
	/// <summary>
	/// Reports an event.
	/// </summary>
	/// <param name="eventItem">Event item.</param>
	public static void ReportEvent(string eventItem)
	{
		// Same editor check as Start, so no agent call is ever made in the editor.
		if (Application.isEditor)
		{
			return;
		}
		
		// Fixes a problem where the startup session was disabled for some reason... 
		// presumably our scene re-loading code might trigger a disable of that object.
		ValidateInstance();
		FlurryAgent.Instance.logEvent(eventItem);
	}
	
	/// <summary>
	/// Reports  an event with an associated dictionary.
	/// </summary>
	/// <param name="eventItem">Event item.</param>
	/// <param name="eventParams">Event parameters.</param>
	public static void ReportEvent(string eventItem, Dictionary<string, string> eventParams)
	{
		if (Application.isEditor)
		{
			return;
		}
		
		ValidateInstance();
		FlurryAgent.Instance.logEvent(eventItem, eventParams);
	}
	
	/// <summary>
	/// Reports a timed event which operates as a period of time event and is reported at the completion of
	/// the event.
	/// </summary>
	/// <param name="eventItem">Event item.</param>
	public static void ReportTimedEvent(string eventItem)
	{
		if (Application.isEditor)
		{
			return;
		}
		
		ValidateInstance();
		FlurryAgent.Instance.logTimedEvent(eventItem);
	}
	
	/// <summary>
	/// Ends a timed event.
	/// </summary>
	/// <param name="eventItem">Event item.</param>
	public static void EndTimedEvent(string eventItem)
	{
		if (Application.isEditor)
		{
			return;
		}
		
		ValidateInstance();
		FlurryAgent.Instance.endTimedEvent(eventItem);
	}
	
	
	/// <summary>
	/// Shows the flurry AD.
	/// </summary>
	/// <returns><c>true</c>, if flurry AD was shown, <c>false</c> otherwise.</returns>
	/// <param name="fullscreen">If set to <c>true</c> show a fullscreen ad.</param>
	/// <param name="xPos">X position.</param>
	/// <param name="yPos">Y position.</param>
	public static bool ShowFlurryAd(bool fullscreen, int xPos = 0, int yPos = 0)
	{
		if (!_initialized)
		{
			return false;
		}
		
		// Currently doing nothing with flurry wall, and do not show for now.
		return false;
	}
	
	/// <summary>
	/// Hides the flurry AD.
	/// </summary>
	public static void HideFlurryAd()
	{
		if (!_initialized)
		{
			return;
		}
	}
}
