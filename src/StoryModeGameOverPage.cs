/*
 * Fills the game-over labels with what the player earned, the targets for the stars won and the
 * targets for the next star. Both sets of targets come from MapScreen's last level and last star
 * count. If no requirements exist, the method returns before any label changes.
 */
using UnityEngine;
using Zenmetor.Localization;

public class StoryModeGameOverPage : MonoBehaviour {
	
	public UILabel gold;
	public UILabel crystals;
	public UILabel customers;
	public UILabel goldRequired;
	public UILabel crystalsRequired;
	public UILabel customersRequired;
	public UILabel nextStarHeader;
	public UILabel nextLevelGold;
	public UILabel nextLevelCrystals;
	public UILabel nextLevelCustomers;
	public GameObject nextGoalsGroup;
	
	public void DrawStuff(int nGold, int nCrystals, int nCustomers)
	{
		MapScreen.LevelRequirements requirements = MapScreen.GetLevelRequirements(MapScreen.lastLevelIndex);
		
		//temporary until we get some actual customers...
		if (requirements == null)
			return;
		
		gold.text = nGold.ToString();
		crystals.text = nCrystals.ToString();
		customers.text = nCustomers.ToString();
		
		// The "required" column shows the highest star reached, with at least the one-star
		// targets. The "next" column shows one star higher. With 1 star, that is one-star targets
		// and two-star next. Any star count outside 0 to 3 leaves those labels unchanged.
		switch (MapScreen.lastGameStars)
		{
		case 0:
			goldRequired.text = requirements.OneStar.Gold.ToString();
			crystalsRequired.text = requirements.OneStar.Crystals.ToString();
			customersRequired.text = requirements.OneStar.Customers.ToString();
			nextLevelGold.text = requirements.OneStar.Gold.ToString();
			nextLevelCrystals.text = requirements.OneStar.Crystals.ToString();
			nextLevelCustomers.text = requirements.OneStar.Customers.ToString();
			break;
		case 1:
			goldRequired.text = requirements.OneStar.Gold.ToString();
			crystalsRequired.text = requirements.OneStar.Crystals.ToString();
			customersRequired.text = requirements.OneStar.Customers.ToString();
			nextLevelGold.text = requirements.TwoStar.Gold.ToString();
			nextLevelCrystals.text = requirements.TwoStar.Crystals.ToString();
			nextLevelCustomers.text = requirements.TwoStar.Customers.ToString();
			break;
		case 2:
			goldRequired.text = requirements.TwoStar.Gold.ToString();
			crystalsRequired.text = requirements.TwoStar.Crystals.ToString();
			customersRequired.text = requirements.TwoStar.Customers.ToString();
			nextLevelGold.text = requirements.ThreeStar.Gold.ToString();
			nextLevelCrystals.text = requirements.ThreeStar.Crystals.ToString();
			nextLevelCustomers.text = requirements.ThreeStar.Customers.ToString();
			break;
		// At three stars the next-level labels are not written, and the group holding them is
		// hidden below.
		case 3:
			goldRequired.text = requirements.ThreeStar.Gold.ToString();
			crystalsRequired.text = requirements.ThreeStar.Crystals.ToString();
			customersRequired.text = requirements.ThreeStar.Customers.ToString();
			break;
		}
		
		// The header shows the next star's number, for example 2 after earning 1 star.
		nextStarHeader.text = string.Format(Language.Get("NEXT_STARS_REQUIREMENTS"), MapScreen.lastGameStars+1);
		nextGoalsGroup.SetActiveRecursively(MapScreen.lastGameStars < 3);
	}
}
