/*
 * One page of the story map. It subscribes to the shared level-selection event on Start and
 * unsubscribes on OnDestroy. DisplayLevelStage refreshes every level item. It then reselects the
 * stored level, which raises the event and so clears every highlight on the page before the
 * selected item lights up.
 */
using UnityEngine;
using System;
using Zenmetor.Localization;

public class StoryPage : MonoBehaviour {
	
	public StoryLevelItem[] levels;
	public GameObject[] paths;
	
	public int nStars;
	public int nMaxStars;
	public string MapNameKey = string.Empty;
	public string MapName = string.Empty;
	
	void Start()
	{
		StoryLevelItem.ItemSelected += OnLevelSelected;
	}
	
	void OnDestroy()
	{
		StoryLevelItem.ItemSelected -= OnLevelSelected;
	}
    
	public void SetActive(bool bEnable)
	{
		gameObject.SetActiveRecursively(bEnable);
		
		foreach (StoryLevelItem level in levels)
		{
			level.SetActive(bEnable);
		}
	}
	
	public void DisplayLevelStage()
	{
		int nRealLevel = 1;
		
        StoryLevelItem currentlySelectedLevel = null;
		
		// A null key leaves MapName unchanged.
		if (MapNameKey != null)
		{
			MapName = Language.Get(MapNameKey);
		}
		
		foreach (StoryLevelItem level in levels)
		{
			level.Activate();
			nRealLevel++;
			
			// The alert shows for levels with a special item that are at or beyond the highest
			// completed story level.
			level.goAlert.active = MapScreen.GetLevelRequirements(level.nRealLevel).SpecialItem && 
				(MapScreen.GetMaxCompletedStoryLevel() <= level.nRealLevel);
			
			if (level.nRealLevel == StoryLevelItem.selectedLevel)
			{
				currentlySelectedLevel = level;
			}
		}
			
		foreach (GameObject path in paths)
		{
			path.active = true;
		}
		
		// Runs after every item is activated, because Activate turns the highlight off.
		if (currentlySelectedLevel != null)
		{
			currentlySelectedLevel.OnSelected();
		}
	}
	
	void OnLevelSelected(object sender, EventArgs args)
	{
		foreach (StoryLevelItem level in levels)
		{
			level.goSelectHighlight.active = false;
		}
	}
}
