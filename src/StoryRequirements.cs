/*
 * Shows the level number and its one-, two- and three-star targets whenever any StoryLevelItem is
 * selected. Each label array is indexed 0 to 2 for one to three stars. The panel's intro animation
 * plays, with its loop queued after it.
 */
using UnityEngine;
using System;

public class StoryRequirements : MonoBehaviour {
	
	public UILabel levelNum;
	public UILabel[] goldRequirements;
	public UILabel[] crystalRequirements;
	public UILabel[] customerRequirements;
	
	void Start()
	{
		StoryLevelItem.ItemSelected += OnLevelSelected;
	}
	
	void OnDestroy()
	{
		StoryLevelItem.ItemSelected -= OnLevelSelected;
	}
	
	void OnLevelSelected(object sender, EventArgs args)
	{
		MapScreen.LevelRequirements requirements = MapScreen.GetCurrentLevelRequirements();
		
		// The stored level starts at 0, so level 0 is shown as "1".
		levelNum.text = (StoryLevelItem.selectedLevel+1).ToString();
		
		goldRequirements[0].text = requirements.OneStar.Gold.ToString();
		goldRequirements[1].text = requirements.TwoStar.Gold.ToString();
		goldRequirements[2].text = requirements.ThreeStar.Gold.ToString();
		
		crystalRequirements[0].text = requirements.OneStar.Crystals.ToString();
		crystalRequirements[1].text = requirements.TwoStar.Crystals.ToString();
		crystalRequirements[2].text = requirements.ThreeStar.Crystals.ToString();
		
		customerRequirements[0].text = requirements.OneStar.Customers.ToString();
		customerRequirements[1].text = requirements.TwoStar.Customers.ToString();
		customerRequirements[2].text = requirements.ThreeStar.Customers.ToString();
		
		animation.Play("requirements_in");
		animation.PlayQueued("requirements_loop");
	}
}
