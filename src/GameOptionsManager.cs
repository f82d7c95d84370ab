/*
 * Binds the options screen's help and hint checkboxes, social checkbox and music and effects
 * sliders to stored player preferences. Start subscribes to the static PrefHelper.PrefsLoaded
 * event; OnPrefsLoaded then reads the stored values and pushes them into the widgets. Each widget
 * callback copies its widget's value into a field and writes it straight to preferences. Help and
 * hints also report an analytics event, and music also updates the main menu's volume.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameOptionsManager : MonoBehaviour
{
	#region Constants
	/// <summary>
	/// Volume ceiling just below 1, used as the default when no volume is stored and as the clamp
	/// in the slider callbacks.
	/// </summary>
	private const float maxVolume = 0.9999f;
	#endregion
	
	public PrefHelper prefHelper;
	public bool bHelp = true;
	public bool bHint = true;
	public float fMusic = maxVolume;
	public float fSFX = maxVolume;
	public UICheckbox checkboxHelp;
	public UICheckbox checkboxHints;
	public UICheckbox checkboxOpenFeint;
	public UISlider sliderMusic;
	public UISlider sliderSFX;
	public UILabel socialCheckboxLabel;
	public GameObject goOF;
	public bool bEnableSocialAchievements;
	
	/// <summary>
	/// Set only after OnPrefsLoaded has run, so SaveOptions cannot overwrite stored values with the
	/// inspector defaults.
	/// </summary>
	private bool hasLoadedOptions = false;
	private bool hasRunOpenFeintInit = false;
	private bool _bShowAchievements = false;
	
	void Start( )
	{
		checkboxOpenFeint.startsChecked = bEnableSocialAchievements;
		
		// Reload options to take into account changes in the instance.
		PrefHelper.PrefsLoaded += OnPrefsLoaded;
		
		// Applied both here and in OnEnable, so on Nook builds the social option stays off and
		// hidden whether the object starts enabled or is re-enabled later.
		if (_Globals.isNookBuild)
		{
			bEnableSocialAchievements = false;
			goOF.SetActiveRecursively(false);
		}
		
		socialCheckboxLabel.text = "enable openfeint";
	}
	
	private void SaveOptions( )
	{
		if (!hasLoadedOptions)
		{
			return;
		}
		
		PlayerPrefsX.SetBool("hintsEnabled", bHint, false);
		PlayerPrefsX.SetBool("helpEnabled", bHelp, false);
		PlayerPrefsX.SetFloat("musicVolume", fMusic, false);
		PlayerPrefsX.SetFloat("sfxVolume", fSFX, false);
		PlayerPrefsX.SetBool("openFeintEnabled", bEnableSocialAchievements, false);
	}
	
	void OnDestroy()
	{
		// The event is static, so without unsubscribing a destroyed component would still be
		// called on PrefsLoaded.
		PrefHelper.PrefsLoaded -= OnPrefsLoaded;
	}
	
	private void OnPrefsLoaded(object sender, EventArgs args)
	{
		bHelp = PlayerPrefsX.GetBool("helpEnabled", true, false);
		bHint = PlayerPrefsX.GetBool("hintsEnabled", true, false);
		
		fMusic = PlayerPrefsX.GetFloat("musicVolume", maxVolume, false);
		fSFX = PlayerPrefsX.GetFloat("sfxVolume", maxVolume, false);
		bEnableSocialAchievements = PlayerPrefsX.GetBool("openFeintEnabled", false, false);
		
		PreDisplayOptions();
		
		hasLoadedOptions = true;
	}

	private void ProcessAuthentication (bool success)
	{
		PlayerPrefsX.SetBool("EnabledGameCenter", success, false);
	}
	
	void OnEnable()
	{
		if (_Globals.isNookBuild)
		{
			bEnableSocialAchievements = false;
			goOF.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// Each widget is null-checked so a screen without it still works. Callbacks are bound by
	/// method-name strings, so renaming a handler below means changing its string here.
	/// </summary>
	public void PreDisplayOptions()
	{
		if (checkboxHelp)
		{
			checkboxHelp.eventReceiver = this.gameObject;
			checkboxHelp.functionName = "OnClickHelpCB";
			checkboxHelp.isChecked = bHelp;
		}
		
		if (checkboxHints)
		{
			checkboxHints.eventReceiver = this.gameObject;
			checkboxHints.functionName = "OnClickHintsCB";
			checkboxHints.isChecked = bHint;
		}
		
		if (checkboxOpenFeint)
		{
			checkboxOpenFeint.eventReceiver = this.gameObject;
			checkboxOpenFeint.functionName = "OnClickOpenFeintCB";
			checkboxOpenFeint.isChecked = bEnableSocialAchievements;
		}
		
		if (sliderMusic)
		{
			sliderMusic.eventReceiver = this.gameObject;
			sliderMusic.functionName = "OnUpdateMusicCB";
			sliderMusic.sliderValue = fMusic;
		}
		
		if (sliderSFX)
		{
			sliderSFX.eventReceiver = this.gameObject;
			sliderSFX.functionName = "OnUpdateSFXCB";
			sliderSFX.sliderValue = fSFX;
		}
	}
	
	private void OnClickOpenFeintCB()
	{
		if (checkboxOpenFeint)
		{
			bEnableSocialAchievements = checkboxOpenFeint.isChecked;			
		}
		
		PlayerPrefsX.SetBool("openFeintEnabled", bEnableSocialAchievements, false);
		
		// The hasRunOpenFeintInit flag lets Init run only the first time the option is turned on.
		// Turning the option off later does not undo Init.
		if (bEnableSocialAchievements && !hasRunOpenFeintInit)
		{
			hasRunOpenFeintInit = true;
			OpenFeintController.Init();
		}
	}
	
	private void OnClickedGameCenterCB()
	{
		bEnableSocialAchievements = checkboxOpenFeint.isChecked;			
		
		PlayerPrefsX.SetBool("EnabledGameCenter", bEnableSocialAchievements, false);
		
		// The flag makes the achievements UI open only after this authentication request succeeds,
		// and it is cleared once the UI is shown.
		if (bEnableSocialAchievements)
		{
			_bShowAchievements = true;
			Social.localUser.Authenticate(ProcessAndShowAchievements);
		}
	}
	
    void ProcessAndShowAchievements (bool success)
	{
		PlayerPrefsX.SetBool("EnabledGameCenter", success, false);
		
		if (success && _bShowAchievements)
		{
			Social.ShowAchievementsUI();
			_bShowAchievements = false;
		}
	}
	
	private void OnClickHelpCB()
	{
		if (checkboxHelp)
		{
			bHelp = checkboxHelp.isChecked;			
		}
		
		PlayerPrefsX.SetBool("helpEnabled", bHelp, false);
		
		// For example, unticking help sends Option Help with Enabled set to No.
		Dictionary<string, string> eventParams = new Dictionary<string, string>();
		eventParams.Add("Enabled", bHelp ? "Yes" : "No");
		FlurryManager.ReportEvent("Option Help", eventParams);
	}
	
	private void OnClickHintsCB()
	{
		if (checkboxHints)
		{
			bHint = checkboxHints.isChecked;			
		}
		
		PlayerPrefsX.SetBool("hintsEnabled", bHint, false);
		
		Dictionary<string, string> eventParams = new Dictionary<string, string>();
		eventParams.Add("Enabled", bHint ? "Yes" : "No");
		FlurryManager.ReportEvent("Option Hints", eventParams);
	}
	
	private void OnUpdateMusicCB()
	{
		if (sliderMusic)
		{
			fMusic = sliderMusic.sliderValue;
		}
		
		// A full slider is clamped, for example 1.0 becomes 0.9999, before the volume is saved and
		// applied.
		if (fMusic > maxVolume)
		{
			fMusic = maxVolume;
		}
		
		PlayerPrefsX.SetFloat("musicVolume", fMusic, false);
		MainMenuManager.UpdateMusicVolume();
	}
	
	private void OnUpdateSFXCB()
	{
		if (sliderSFX)
		{
			fSFX = sliderSFX.sliderValue;
		}
		
		if (fSFX > maxVolume)
		{
			fSFX = maxVolume;
		}
		
		PlayerPrefsX.SetFloat("sfxVolume", fSFX, false);
	}
}
