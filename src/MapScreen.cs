/*
 * Keeps the story map's level progress and page display in step with the saved preferences held in
 * prefs, and exposes it to other code through static accessors that read the one live instance and
 * return 0, false, null or an empty string when no instance exists. When preferences load,
 * OnPrefsLoaded clamps the saved level, picks the starting page and refreshes every level item's
 * lock, completion and star state. At game over, StoryModeGameOver scores the result against the
 * level's star thresholds and, if at least one star was earned, SaveCompletedLevel advances the
 * save and redraws the page. SetupLevelRequirements configures a Match3 game's timer and
 * difficulty from the selected level and its stage.
 */
using UnityEngine;
using System;
using System.Collections;

[ExecuteInEditMode]
public class MapScreen : MonoBehaviour
{
	private static MapScreen	_instance	= null;

	int							currentPage = 0;

	/// <summary>
	/// Starts at 12 and is replaced in Start by the level count of the first page, so every stage
	/// is assumed to hold that many levels.
	/// </summary>
	static int					s_levelsPerStage = 12;

	public StoryPage[]			pages;
	public GameObject[]			pageDots;
	
	public UILabel				starCountText;
	public UILabel				mapHeaderText;
	
	public PrefHelper			prefs;

	public GameObject			storeBackground;

	public GameObject			LeftScrollArrow;
	public GameObject			RightScrollArrow;

	public GameObject			LevelRequirementsRoot;
	public GameObject			MapContentRoot;

	public UILabel				TextBox;
	public GameObject			textRoot;

	/// <summary>
	/// Set by SaveCompletedLevel to the level that pushed the saved progress forward, or -1 when a
	/// replay did not; EarnedAwardOnLastLevel compares it with lastLevelIndex.
	/// </summary>
	static int					s_nLastAdvancedLevelIndex = -1;
	static int					s_nLastGameStars = 0;
	public static int			lastLevelIndex = 0;

	public bool					LoadLevelData;

	[System.Serializable]
	public class PerStar
	{
		public int Customers;
		public int Gold;
		public int Crystals;
	}

	[System.Serializable]
	public class Award
	{
		public int					count;
		public M3Pet.PetType		pet;
		public TileData.TileType	tile;
		public UISprite				sprite;
	}
	
	[System.Serializable]
	public class LevelRequirements
	{
		public	float			time;

		public PerStar			OneStar;
		public PerStar			TwoStar;
		public PerStar			ThreeStar;

		public Award			award;
		/// <summary>
		/// Relies on enum order: a pet after Invalid or a tile after FireCrystal counts as special.
		/// </summary>
		public bool SpecialItem { get { return award.pet > M3Pet.PetType.Invalid || award.tile > TileData.TileType.FireCrystal; } }
		
		public string			LevelDescriptionKey;
	}
	
	public LevelRequirements[]		levels = new LevelRequirements[48];

	public static MapScreen Get()
	{
		return _instance;
	}

	public static int CurrentPage
	{
		get { return null != _instance ? _instance.currentPage : 0; }
	}
	
	public static int lastGameStars
	{
		get { return s_nLastGameStars; }
	}
	
	public static LevelRequirements GetLevelRequirements(int nLevel)
	{
		if (null != _instance)
		{
			return _instance.levels[nLevel];
		}

		return null;
	}
	
	// Prototype for story mode check..
	public static bool IsStoryPageUnlocked(int nStoryPage)
	{
		bool retVal = false;
		
		if (null != _instance)
		{
			// Whole-number division maps the highest unlocked level to a stage; with 12 levels per
			// stage, a saved level of 13 gives 1, so pages 0 and 1 are unlocked.
			retVal = (_instance.prefs.saveStoryLevel / s_levelsPerStage) >= nStoryPage;
		}

		return retVal;
	}
	
	public static int GetSelectedStore()
	{
		return StoryLevelItem.selectedLevel / s_levelsPerStage;
	}
	
	public static int GetMaxCompletedStoryLevel()
	{
		int retVal = 0;
		
		if (null != _instance)
		{
			retVal = _instance.prefs.saveStoryLevel;
		}

		return retVal;
	}
		
	public static bool LastLevelSelected()
	{
		if (null != _instance)
		{
			return (lastLevelIndex == (_instance.levels.Length - 1));
		}

		return false;
	}

	public static string GetCurrentLevelDescription()
	{
		string descString = string.Empty;
		
		if (null != _instance)
		{
			LevelRequirements reqInfo = _instance.levels[StoryLevelItem.selectedLevel];

			string rewardsInfo = string.Empty;
	
			// A localized description replaces the built text entirely but is still formatted
			// below, so it can use the same {0} to {8} placeholders.
			if (true == Language.KeyExists(reqInfo.LevelDescriptionKey))
			{
				rewardsInfo = Language.Get(reqInfo.LevelDescriptionKey);
			}
			else
			{
				rewardsInfo = "[f7c327]One Star Requirements[-]\n";
	
				// Only nonzero requirements get a line, but string.Format always receives all nine
				// values, so skipped placeholders simply never appear.
				if (reqInfo.OneStar.Customers > 0) rewardsInfo += "Customers: {0}\n";
				if (reqInfo.OneStar.Gold > 0) 	  rewardsInfo += "Gold: {1}\n";
				if (reqInfo.OneStar.Crystals > 0) rewardsInfo += "Crystals: {2}\n";
				
				rewardsInfo += "\n\n[f7c327]Two Star Requirements[-]\n";
				
				if (reqInfo.TwoStar.Customers > 0) rewardsInfo += "Customers: {3}\n";
				if (reqInfo.TwoStar.Gold > 0) 	   rewardsInfo += "Gold: {4}\n";
				if (reqInfo.TwoStar.Crystals > 0)  rewardsInfo += "Crystals: {5}\n";
				
				rewardsInfo += "\n\n[f7c327]Three Star Requirements[-]\n";
				
				if (reqInfo.ThreeStar.Customers > 0) rewardsInfo += "Customers: {6}\n";
				if (reqInfo.ThreeStar.Gold > 0) 	 rewardsInfo += "Gold: {7}\n";
				if (reqInfo.ThreeStar.Crystals > 0)  rewardsInfo += "Crystals: {8}\n";
			}
	
			descString = string.Format(rewardsInfo, reqInfo.OneStar.Customers,
													reqInfo.OneStar.Gold,
													reqInfo.OneStar.Crystals,
													reqInfo.TwoStar.Customers,
													reqInfo.TwoStar.Gold,
													reqInfo.TwoStar.Crystals,
													reqInfo.ThreeStar.Customers,
													reqInfo.ThreeStar.Gold,
													reqInfo.ThreeStar.Crystals);
		}

		return descString;
	}
	
	public static void SetupInGamePopupRequirements(InGameDropDownPopup dialog)
	{
		if (null == _instance) return;

		LevelRequirements reqInfo = _instance.levels[StoryLevelItem.selectedLevel];
		
		dialog.textLabel.text = string.Empty;
		dialog.rootStoryInfo.SetActiveRecursively(true);
		
		// First row of 3 label
		dialog.requirements[0].text = reqInfo.OneStar.Gold.ToString();
		// Each row is filled gold, crystals, customers, which differs from the customers, gold,
		// crystals order of the description text.
		dialog.requirements[1].text = reqInfo.OneStar.Crystals.ToString();
		dialog.requirements[2].text = reqInfo.OneStar.Customers.ToString();
		// 2nd row of 3 lables
		dialog.requirements[3].text = reqInfo.TwoStar.Gold.ToString();
		dialog.requirements[4].text = reqInfo.TwoStar.Crystals.ToString();
		dialog.requirements[5].text = reqInfo.TwoStar.Customers.ToString();
		// 3rd row of 3 labels
		dialog.requirements[6].text = reqInfo.ThreeStar.Gold.ToString();
		dialog.requirements[7].text = reqInfo.ThreeStar.Crystals.ToString();
		dialog.requirements[8].text = reqInfo.ThreeStar.Customers.ToString();
	}
	
	public static LevelRequirements GetCurrentLevelRequirements()
	{
		if (null != _instance)
		{
			return _instance.levels[StoryLevelItem.selectedLevel];
		}
		return null;
	}

	// Use this for initialization
	void Start () 
	{
		_instance = this;
		// Reading pages[0] needs the array to have at least one page, not just to be non-null.
		if( pages != null )
			s_levelsPerStage = pages[0].levels.Length;
		
		PrefHelper.PrefsLoaded += new System.EventHandler(OnPrefsLoaded);
		LevelRequirementsRoot.SetActiveRecursively(true);
	}

	void OnDestroy()
	{
		PrefHelper.PrefsLoaded -= new System.EventHandler(OnPrefsLoaded);
		return;
	}

	public static int GetMaxLevels()
	{
		if (null == _instance)
		{
			return 0;
		}
		return _instance.levels.Length;
	}

	public void SetActive(bool bActive)
	{
		gameObject.active = true;

		StartCoroutine(_SetActive(bActive));
		
		// Make sure we are Always shown when calling this method... ( bActive = true )
		gameObject.active = bActive;
		
		TextBox.text = string.Empty;
		textRoot.SetActiveRecursively(false);
		LevelRequirementsRoot.SetActiveRecursively(true);
	}
	
	IEnumerator _SetActive(bool bActive)
	{			
		gameObject.SetActiveRecursively(bActive);
		gameObject.GetComponent<UIPanel>().enabled = bActive;
		
		foreach (StoryPage pg in pages)
		{
			pg.SetActive(bActive);
		}	
		
		if (true == bActive)
		{
			// The page is set one frame after the intro animation starts, once the activation
			// above has taken effect.
			gameObject.GetComponent<Animation>().Play("mapscreen_in");
			yield return null;
			
			SetPage(currentPage);
		}
	}
	
	void NextPage()
	{
		currentPage++;
		
		if (currentPage >= pages.Length)
		{
			currentPage = pages.Length - 1;
		}
		
		SetPage(currentPage);
	}
	
	void PrevPage()
	{
		currentPage--;
		
		if (currentPage < 0)
		{
			currentPage = 0;
		}
		
		SetPage(currentPage);
	}
	
	public void SetPage(int nPage)
	{
		// Only the upper bound is clamped here; NextPage and PrevPage keep the index at or above
		// 0.
		if(nPage >= pageDots.Length)
			nPage = pageDots.Length - 1;
		
		// All dots are reset before the current one is filled, so exactly one dot shows as filled.
		foreach (GameObject go in pageDots)
		{
			go.GetComponent<UISprite>().spriteName = "story_pagedots_empty";
		}
		
		currentPage = nPage;
		pageDots[currentPage].GetComponent<UISprite>().spriteName = "story_pagedots_filled";

		foreach (StoryPage pg in pages)
		{
			pg.SetActive(false);
		}
		

		pages[currentPage].SetActive(true);
		pages[currentPage].DisplayLevelStage();
		
		starCountText.text = pages[currentPage].nStars + "/" + pages[currentPage].nMaxStars;
		mapHeaderText.text = pages[currentPage].MapName;
		
		LeftScrollArrow.active = (currentPage != 0);
		// The right arrow hides only on page index 3, independent of the actual page count.
		RightScrollArrow.active = (currentPage != 3);

		// Indices outside 0 to 3 leave the background sprite as it was.
		switch (currentPage)
		{
			case 0:
				storeBackground.GetComponent<UISprite>().spriteName	= "map_bgrd_village";
				break;

			case 1:
				storeBackground.GetComponent<UISprite>().spriteName = "map_bgrd_farm";
				break;

			case 2:
				storeBackground.GetComponent<UISprite>().spriteName = "map_bgrd_forest";
				break;

			case 3:
				storeBackground.GetComponent<UISprite>().spriteName = "map_bgrd_castle";
				break;
			
			default:
				break;
		}
		
		SetStoreBackgroundAlpha(1);
		
		if(storeBackground.active)
			MainMenuManager.Get().RemapNextRetryForMapscreen();
	}
	
	public void SetStoreBackgroundAlpha(float alpha)
	{
		Color c = Color.white;
		c.a = alpha;
		storeBackground.GetComponent<UISprite>().color = c;
	}
	
	// Prototype for story mode save file for the Player..
	void OnPrefsLoaded(object sender, EventArgs args)
	{
		// Clamping keeps the saved level a valid index into levels, which later lookups by this
		// value depend on.
		if (prefs.saveStoryLevel >= levels.Length)
		{
			prefs.saveStoryLevel = levels.Length - 1;
		}

		lastLevelIndex = prefs.currentStoryLevel;
		// With 12 levels per stage and a saved level of 30, this opens page 2, never past the last
		// page.
		currentPage = Math.Min(prefs.saveStoryLevel / s_levelsPerStage, pages.Length - 1);
		UpdateLevelItemsFromSavedPrefs();
	}	
	
	public static bool StoryModeGameLastLevelPlayed()
	{
		if (null == _instance) return false;
		return (lastGameStars > 0) && (lastLevelIndex == (_instance.levels.Length - 1));
	}

	void UpdateLevelItemsFromSavedPrefs()
	{
		int nLevel  = 0;

		int nMax = GetMaxLevels();

		//Check the sizs
		if (nMax > prefs.saveStoryStars.Length)
		{
			// Growing the saved star array first keeps prefs.saveStoryStars[nLevel] in range in
			// the loop below.
			ResizeStorySaveGame();
		}

		foreach (StoryPage page in pages)
		{
			int _nstars = 0;
			int _maxstars = 0;
			
			// nLevel keeps counting across pages, so each item's level index is its position
			// across all pages in order; items past the level count keep their old state and add
			// no stars.
			foreach (StoryLevelItem item in page.levels)
			{
				if (nLevel < nMax)
				{			
					// A level is unlocked up to and including the saved level and complete only
					// below it; with a saved level of 5, level 5 is playable but not complete.
					item.bUnlocked = (prefs.saveStoryLevel >= nLevel);
					item.bComplete = (prefs.saveStoryLevel > nLevel);
					item.nStars = prefs.saveStoryStars[nLevel];
					item.nRealLevel = nLevel;
					
					_nstars += item.nStars;
					_maxstars += 3;
				}
				nLevel++;
			}

			page.nStars = _nstars;
			page.nMaxStars = _maxstars;
		}
		
		if(prefs.saveExists == true && prefs.saveStoryModeActive == true)
			StoryLevelItem.SetNextLevel(prefs.currentStoryLevel);
		else
			StoryLevelItem.SetNextLevel(prefs.saveStoryLevel);
	}
	
	bool ResizeStorySaveGame()
	{
		int nMax = GetMaxLevels();
		// The array only grows: old star counts are copied and the new entries start at 0.
		if (nMax == 0 || nMax <= prefs.saveStoryStars.Length)
		{
			return false;
		}
		
		int[] temp = new int[nMax];
		
		//restore
		for (int i = 0; i < prefs.saveStoryStars.Length; ++i)
		{
			temp[i] = prefs.saveStoryStars[i];
		}

		prefs.saveStoryStars = temp;

		return true;
	}
	
	public static bool EarnedAwardOnLastLevel()
	{
		LevelRequirements reqInfo = GetLevelRequirements(lastLevelIndex);
		// An award counts only if the last game earned stars, the level has a special item, and
		// that same game moved progress forward from this level.
		if(s_nLastGameStars == 0 || reqInfo == null || !reqInfo.SpecialItem){return false;}
		return (s_nLastAdvancedLevelIndex == lastLevelIndex);
	}

	// Prototype for story mode save file for the Player..
	public void SaveCompletedLevel(int nLevel, int nStars)
	{
		if (prefs.saveStoryStars.Length < nLevel)
		{
			ResizeStorySaveGame();
		}
		
		// Progress moves forward only when the finished level is at or beyond the saved frontier;
		// replaying an earlier level leaves it and records -1.
		if (prefs.saveStoryLevel <= nLevel)
		{
			s_nLastAdvancedLevelIndex = nLevel;
			prefs.saveStoryLevel = nLevel + 1;
		}
		else s_nLastAdvancedLevelIndex = -1;

		// Stars are only ever raised, so a weaker replay never lowers a level's best result.
		if (prefs.saveStoryStars[nLevel] < nStars)
		{
			prefs.saveStoryStars[nLevel] = nStars;
		}

		UpdateLevelItemsFromSavedPrefs();
		SetPage(currentPage);
	}

	public static void StoryModeGameOver(Match3 m3, int goldEarned, int crystalsEarned, int customers)
	{
		// The star count is stored even when it is 0, so lastGameStars reflects the latest game
		// either way.
		s_nLastGameStars = GetLevelStars(StoryLevelItem.selectedLevel, goldEarned, crystalsEarned, customers);

		if ((s_nLastGameStars > 0) && null != _instance)
		{
			_instance.SaveCompletedLevel(StoryLevelItem.selectedLevel, s_nLastGameStars);
		}
	}

	public static int GetLevelStars(int nLevel, int gold, int crystals, int customers)
	{
		if(null == _instance || nLevel >= _instance.levels.Length)
			return 0;
		
		// Tiers are tested from highest to lowest and a tier needs all three values met; with
		// three-star thresholds of 500 gold, 10 crystals and 20 customers, a result of 600, 5 and
		// 25 misses three stars on crystals and falls through to the two-star test.
		if (_instance.levels[nLevel].ThreeStar.Gold <= gold &&
			_instance.levels[nLevel].ThreeStar.Crystals <= crystals &&
			_instance.levels[nLevel].ThreeStar.Customers <= customers)
		{
			return 3;
		}
		else
		if (_instance.levels[nLevel].TwoStar.Gold <= gold &&
			_instance.levels[nLevel].TwoStar.Crystals <= crystals &&
			_instance.levels[nLevel].TwoStar.Customers <= customers)
		{
			return 2;
		}

		if (_instance.levels[nLevel].OneStar.Gold <= gold &&
			_instance.levels[nLevel].OneStar.Crystals <= crystals &&
			_instance.levels[nLevel].OneStar.Customers <= customers)
		{
			return 1;
		}
		
		
		return 0;
	}

	public static void SetupLevelRequirements(Match3 m3)
	{
		int level = StoryLevelItem.selectedLevel;
		// A missing instance or out-of-range level falls back to a 120-second time limit.
		if (null != _instance && level < _instance.levels.Length)
		{
			m3.timeKeeper.SetupValues(_instance.levels[level].time, 20f, 0);
		}
		else
		{
			// invalid level, get default (120sec)
			m3.timeKeeper.SetupValues(120, 20f, 0);
		}

		// The stage is the level divided by levels per stage; with 12 per stage, level 25 is stage
		// 2, giving animation speed 1.4, patience 1.5, hint 0.8 and 10 base tiles per customer.
		switch(level / s_levelsPerStage)
		{
		case 0:
			m3.animSpeedModifier = 1.2f;
			m3.patienceModifier = 0.8f;
			m3.hintModifier = 1f;
			M3Customer.s_baseTilesToCollect = 6;
			break;
		case 1:
			m3.animSpeedModifier = 1.3f;
			m3.patienceModifier = 1.2f;
			m3.hintModifier = 0.9f;
			M3Customer.s_baseTilesToCollect = 8;
			break;
		case 2:
			m3.animSpeedModifier = 1.4f;
			m3.patienceModifier = 1.5f;
			m3.hintModifier = 0.8f;
			M3Customer.s_baseTilesToCollect = 10;
			break;
		case 3:
		// Stage 3 and any later stage share the fastest animation, highest patience modifier and
		// largest tile count.
		default:
			m3.animSpeedModifier = 1.5f;
			m3.patienceModifier = 1.8f;
			m3.hintModifier = 0.7f;
			M3Customer.s_baseTilesToCollect = 12;
			break;
		}
	}
}
