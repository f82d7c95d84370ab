/*
 * Keeps the player's gold total for a game and shows it on a UILabel on the same object. Awake
 * subscribes to static events on Match3, M3Customer and AwardBonusArgs, and OnDestroy removes the
 * same handlers. GameSetup loads the saved total from prefHelper or starts at zero, and GameEnded
 * writes it back. Each award handler looks the amount up in the inspector tables, multiplies it by
 * shop.goldScale and, for matches and combos, by a chain multiplier, then adds it to both gold and
 * trackedGold and calls UpdateGold, which refreshes the label and raises GoldEarned. trackedGold
 * is a separate running sum that ReportGoldEarned reports in 50-gold bands and then resets.
 */
using UnityEngine;
using System.Globalization;
using System;
using System.Collections.Generic;

public class M3GoldKeeper : MonoBehaviour {
	public M3Shop shop;
    /// <summary>
    /// Raised by every UpdateGold call, including setup and awards whose amount works out to 0.
    /// </summary>
    public static event EventHandler GoldEarned;
	public int gold { get; set; }
	public int match3Gold = 0;
	public int match4Gold = 0;
	public int match5Gold = 0;
	public int match6Gold = 0;
	public int match7Gold = 0;
	public int combo2Gold = 0;
	public int combo3Gold = 0;
	public int combo4Gold = 0;
	/// <summary>
	/// Indexed by chain: 0 uses chain1Scale, 1 chain2Scale, 2 chain3Scale, and anything else,
	/// negatives included, chain4Scale.
	/// </summary>
	public int chain1Scale = 1;
	public int chain2Scale = 1;
	public int chain3Scale = 1;
	public int chain4Scale = 1;
	public int item1Heart = 1;
	public int item2Heart = 1;
	public int item3Heart = 1;
	public int item4Heart = 2;
	/// <summary>
	/// Used instead of the item*Heart values when shop.match3.storyMode is set.
	/// </summary>
	public int item1HeartStory = 1;
	public int item2HeartStory = 1;
	public int item3HeartStory = 1;
	public int item4HeartStory = 2;
	/// <summary>
	/// Wave bonuses, added without the shop.goldScale multiplier the other awards get.
	/// </summary>
	public int allItem1Heart = 0;
	public int allItem2Heart = 0;
	public int allItem3Heart = 0;
	public int allItem4Heart = 0;
	
	/// <summary>
	/// Gold earned since the last setup or report, kept apart from gold so that a loaded save is
	/// not counted.
	/// </summary>
	private int trackedGold = 0;
	
	public PrefHelper prefHelper;
	
	protected virtual void OnGoldEarned()
	{
	    if (null != GoldEarned) {
			GoldEarned(this, new EventArgs());
	    }
	}
	
	void Awake () {
		Match3.GameSetup += GameSetup;
		Match3.GameEnded += GameEnded;
		Match3.ComboMade += ComboMade;
		Match3.MatchMade += MatchMade;
		M3Customer.ItemDelivered += ItemDelivered;
		M3Customer.WaveEnded += WaveEnded;
		AwardBonusArgs.AwardBonus += AwardBonus;
		trackedGold = 0;
	}

	void OnDestroy () {
		Match3.GameSetup -= GameSetup;
		Match3.GameEnded -= GameEnded;
		Match3.ComboMade -= ComboMade;
		Match3.MatchMade -= MatchMade;
		M3Customer.ItemDelivered -= ItemDelivered;
		M3Customer.WaveEnded -= WaveEnded;
		AwardBonusArgs.AwardBonus -= AwardBonus;
	}
	
	public void ReportGoldEarned() {
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		// Integer division floors to a multiple of 50: 137 gives 137/50 = 2, times 50 = 100,
		// reported as "100-150".
		int rangeStart = trackedGold / 50 * 50;
		flurryParams.Add("Gold Earned", rangeStart.ToString() + "-" + (rangeStart + 50).ToString());
		FlurryManager.ReportEvent("EOG Gold Earned", flurryParams);
		trackedGold = 0;
	}
	
	private void GameSetup (object sender, EventArgs e) {
		// prefHelper must be assigned in the inspector or setup throws.
		if (prefHelper.saveExists)
		{
			gold = prefHelper.saveGold;
		}
		else
		{
			gold = 0;
		}
		
		trackedGold = 0;
        UpdateGold();
    }
	
	private void GameEnded (object sender, EventArgs e) {
		prefHelper.saveGold = gold;
    }
	
	/// <summary>
	/// Handles award of gold from combos.
	/// </summary>
	void ComboMade (object sender, EventArgs e)
	{
		int amount = 0;
		ComboMadeArgs args = e as ComboMadeArgs;
		if (null != args)
		{
			int chainScale = GetChainScale(args.chain);
			// Sizes below 2 leave amount at 0, but the label is still refreshed and GoldEarned
			// still fires. Example: size 3 at chain 1 with combo3Gold 5, chain2Scale 2 and
			// goldScale 1 gives 5 * 2 * 1 = 10.
			if (2 == args.size)
			{
				amount = combo2Gold * chainScale * shop.goldScale;
			}
			else if (3 == args.size)
			{
				amount = combo3Gold * chainScale * shop.goldScale;
			}
			else if (4 <= args.size)
			{
				amount = combo4Gold * chainScale * shop.goldScale;
			}
			
			trackedGold += amount;
			gold += amount;
			UpdateGold();
		}
	}
	
	/// <summary>
	/// Handles award of gold from matches.
	/// </summary>
	void MatchMade (object sender, EventArgs e)
	{
		int amount = 0;
		MatchMadeArgs args = e as MatchMadeArgs;
		// Unlike ComboMade, sizes below 3 return without refreshing or raising GoldEarned.
		if ((null != args) && (3 <= args.size))
		{
			int chainScale = GetChainScale(args.chain);
			if (3 == args.size)
			{
				amount = match3Gold * chainScale * shop.goldScale;
			}
			else if (4 == args.size)
			{
				amount = match4Gold * chainScale * shop.goldScale;
			}
			else if (5 == args.size)
			{
				amount = match5Gold * chainScale * shop.goldScale;
			}
			else if (6 == args.size)
			{
				amount = match6Gold * chainScale * shop.goldScale;
			}
			else if (7 <= args.size)
			{
				amount = match7Gold * chainScale * shop.goldScale;
			}
			
			trackedGold += amount;
			gold += amount;
			UpdateGold();
		}
	}
	
	/// <summary>
	/// Handles award of gold from served customers.
	/// </summary>
	void ItemDelivered (object sender, EventArgs e)
	{
		int amount = 0;
		ItemDeliveredArgs args = e as ItemDeliveredArgs;
		if (null != args)
		{
			// Customers paying with crystals add nothing to gold or trackedGold and skip
			// UpdateGold.
			if (args.customer.paysWithCrystals)
			{
				return;
			}
			
			if (shop.match3.storyMode)
			{
				// A heart count of 0 or less matches no branch and awards 0.
				if (1 == args.numHearts)
				{
					amount = item1HeartStory * shop.goldScale;
				}
				else if (2 == args.numHearts)
				{
					amount = item2HeartStory * shop.goldScale;
				}
				else if (3 == args.numHearts)
				{
					amount = item3HeartStory * shop.goldScale;
				}
				else if (4 <= args.numHearts)
				{
					amount = item4HeartStory * shop.goldScale;
				}
			}
			else
			{
				if (1 == args.numHearts)
				{
					amount = item1Heart * shop.goldScale;
				}
				else if (2 == args.numHearts)
				{
					amount = item2Heart * shop.goldScale;
				}
				else if (3 == args.numHearts)
				{
					amount = item3Heart * shop.goldScale;
				}
				else if (4 <= args.numHearts)
				{
					amount = item4Heart * shop.goldScale;
				}
			}
			
			trackedGold += amount;
			gold += amount;
			UpdateGold();
		}
	}
	
	/// <summary>
	/// Handles award of gold from ending a wave.
	/// </summary>
	void WaveEnded (object sender, EventArgs e)
	{
		int amount = 0;
		WaveEndedArgs args = e as WaveEndedArgs;
		// A minHearts of 0 or less exits early; 4 or more falls to the final else.
		if ((null != args) && (1 <= args.minHearts))
		{
			if (1 == args.minHearts)
			{
				amount = allItem1Heart;
			}
			else if (2 == args.minHearts)
			{
				amount = allItem2Heart;
			}
			else if (3 == args.minHearts)
			{
				amount = allItem3Heart;
			}
			else
			{
				amount = allItem4Heart;
			}
			
			trackedGold += amount;
			gold += amount;
			UpdateGold();
		}
	}
	
	/// <summary>
	/// Handles award of gold from other bonus awards.
	/// </summary>
	private void AwardBonus (object sender, EventArgs e)
	{
		AwardBonusArgs args = e as AwardBonusArgs;
		// Zero is ignored, but negative gold passes the check and lowers the total.
		if ((null != args) && (0 != args.gold))
		{
			gold += args.gold;
			trackedGold += args.gold;
			UpdateGold();
		}
	}
	
	private void UpdateGold()
	{
		// The label is optional; without it only the event fires.
		UILabel goldLabel = GetComponent("UILabel") as UILabel;
		if (null != goldLabel)
		{
			goldLabel.text = gold.ToString("N0", CultureInfo.CurrentCulture.NumberFormat);
		}
        OnGoldEarned();
	}
	
	/// <summary>
	/// Maps a chain index to its inspector multiplier; the table is shown at chain1Scale.
	/// </summary>
	private int GetChainScale(int chain)
	{
		if (0 == chain)
		{
			return chain1Scale;
		}
		if (1 == chain)
		{
			return chain2Scale;
		}
		if (2 == chain)
		{
			return chain3Scale;
		}
		return chain4Scale;
	}
}
