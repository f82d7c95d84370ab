using UnityEngine;
using System;

public class StoryRequirementsInGame : MonoBehaviour {
	
	public UILabel[] goldLevels;
	public UILabel[] crystalLevels;
	public UILabel[] CustomerLevels;
	public M3AudioClip soundTrumpets;
	
	private int lastReportedStar = 0;
	private Match3 m3;
	
	public void Setup(Match3 match3)
	{
		MapScreen.LevelRequirements requirements = MapScreen.GetCurrentLevelRequirements();
		
		m3 = match3;
		lastReportedStar = 0;
		
		//The customers seem to be missing from the story mode requirements right now...
		if (requirements == null)
			return;
		
		gameObject.SetActiveRecursively(true);
		
		goldLevels[0].text = requirements.OneStar.Gold.ToString();
		goldLevels[1].text = requirements.TwoStar.Gold.ToString();
		goldLevels[2].text = requirements.ThreeStar.Gold.ToString();
		
		crystalLevels[0].text = requirements.OneStar.Crystals.ToString();
		crystalLevels[1].text = requirements.TwoStar.Crystals.ToString();
		crystalLevels[2].text = requirements.ThreeStar.Crystals.ToString();
		
		CustomerLevels[0].text = requirements.OneStar.Customers.ToString();
		CustomerLevels[1].text = requirements.TwoStar.Customers.ToString();
		CustomerLevels[2].text = requirements.ThreeStar.Customers.ToString();
		
		animation.Play("requirements_ingame_idle");
		
		M3GoldKeeper.GoldEarned += OnUpdateGoldCrystalsCustomers;
		M3CrystalKeeper.CrystalEarned += OnUpdateGoldCrystalsCustomers;
		M3Customer.ItemDelivered += OnUpdateGoldCrystalsCustomers;
	}
	
	void OnDestroy()
	{
		M3GoldKeeper.GoldEarned -= OnUpdateGoldCrystalsCustomers;
		M3CrystalKeeper.CrystalEarned -= OnUpdateGoldCrystalsCustomers;
		M3Customer.ItemDelivered -= OnUpdateGoldCrystalsCustomers;
	}
	
	void OnUpdateGoldCrystalsCustomers(object sender, EventArgs e)
	{
		MapScreen.LevelRequirements requirements = MapScreen.GetCurrentLevelRequirements();
		
		// don't handle stuff until we're ready to, or if the requirements ran out
		if (requirements == null || lastReportedStar == 3 || !m3.storyMode)
			return;
		
		int nGold = m3.goldKeeper.gold;
		int nCrystals = m3.crystalKeeper.crystals;
		int nCustomers = M3Customer.customersServedLastGame;
		
		// the 3 states are story, endless, and showdown
		// we want story, but we also need the session persistance of not counting
		// gold, crystals or customers to the next level requirement if you've 
		// already satisified them for the past level
		// we'll use 99999 to prevent ourselves from triggering the wrong requirements
		int nGoldRequirement = 99999;
		int nCrystalsRequirement = 99999;
		int nCustomerRequirement = 99999;
		string animationToPlay = string.Empty;
		
		// Only the next unreported star is tested, so one event awards at most one star. A later
		// star whose targets are already met is awarded on the next event.
		switch (lastReportedStar)
		{
		case 0:
			nGoldRequirement = requirements.OneStar.Gold;
			nCrystalsRequirement = requirements.OneStar.Crystals;
			nCustomerRequirement = requirements.OneStar.Customers;
			animationToPlay = "requirements_ingame_1Star";
			break;
		case 1:
			nGoldRequirement = requirements.TwoStar.Gold;
			nCrystalsRequirement = requirements.TwoStar.Crystals;
			nCustomerRequirement = requirements.TwoStar.Customers;
			animationToPlay = "requirements_ingame_2Stars";
			break;
		case 2:
			nGoldRequirement = requirements.ThreeStar.Gold;
			nCrystalsRequirement = requirements.ThreeStar.Crystals;
			nCustomerRequirement = requirements.ThreeStar.Customers;
			animationToPlay = "requirements_ingame_3Stars";
			break;
		}
		
		// All three targets must be met together.
		if (nGold >= nGoldRequirement &&
			nCrystals >= nCrystalsRequirement &&
			nCustomers >= nCustomerRequirement)
		{
			m3.PlaySound(soundTrumpets);
			// The increment comes after the switch, so the animation chosen matches the star just
			// earned.
			lastReportedStar++;
			animation.Play(animationToPlay);
		}
		
	}
}
