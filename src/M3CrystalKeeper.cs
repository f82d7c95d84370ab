/*
 * Keeps the player's crystal count by listening to static game events (setup, end, matches,
 * combos, deliveries, wave ends, bonuses), which Awake registers and OnDestroy removes. Each award
 * adds to both crystals and trackedCrystals, then UpdateCrystals refreshes an optional UILabel and
 * raises CrystalEarned. GameSetup loads the saved count from prefHelper, GameEnded writes it back,
 * and ReportCrystalsEarned sends the tracked total through FlurryManager and clears it.
 */
using UnityEngine;
using System.Globalization;
using System.Collections.Generic;

public class M3CrystalKeeper : MonoBehaviour
{
	
	
	public M3Shop shop;
	
	public int chain1Scale = 1;
	public int chain2Scale = 1;
	public int chain3Scale = 1;
	public int chain4Scale = 1;
	
	public static event System.EventHandler CrystalEarned;
	
	public int crystals
	{
		get;
		set;
	}
	
	protected virtual void OnCrystalEarned ()
	{
		if(null != CrystalEarned)
		{
			CrystalEarned (this, new System.EventArgs());
		}
	}
	
	public int match3Crystals;
	public int match4Crystals;
	public int match5Crystals;
	public int match6Crystals;
	public int match7Crystals;

	public int combo2Crystals;
	public int combo3Crystals;
	public int combo4Crystals;

	public int item1Heart = 1;
	public int item2Heart = 1;
	public int item3Heart = 1;
	public int item4Heart = 2;

	public int allItem1Heart;
	public int allItem2Heart;
	public int allItem3Heart;
	public int allItem4Heart;

	public PrefHelper prefHelper;

	/// <summary>
	/// Crystals gained since the last setup or report; unlike crystals it is never loaded from the
	/// save, so it counts only what was earned since that reset.
	/// </summary>
	private int trackedCrystals;

	void Awake()
	{
		Match3.GameSetup += GameSetup;
		Match3.GameEnded += GameEnded;
		Match3.ComboMade += ComboMade;
		Match3.MatchMade += MatchMade;
		M3Customer.ItemDelivered += ItemDelivered;
		M3Customer.WaveEnded += WaveEnded;
		AwardBonusArgs.AwardBonus += AwardBonus;

		trackedCrystals = 0;
	}

	void OnDestroy()
	{
		Match3.GameSetup -= GameSetup;
		Match3.GameEnded -= GameEnded;
		Match3.ComboMade -= ComboMade;
		Match3.MatchMade -= MatchMade;
		M3Customer.ItemDelivered -= ItemDelivered;
		M3Customer.WaveEnded -= WaveEnded;
		AwardBonusArgs.AwardBonus -= AwardBonus;
	}

	public void ReportCrystalsEarned()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("Crystals Earned", trackedCrystals.ToString());

		FlurryManager.ReportEvent("EOG Crystals Earned", parameters);

		// Reset so the next report counts only crystals earned after this one.
		trackedCrystals = 0;
	}

	private void GameSetup(object sender, System.EventArgs e)
	{
		// Without a save the count starts at zero; the following UpdateCrystals raises
		// CrystalEarned even though nothing was earned, so listeners see the loaded value.
		if (prefHelper.saveExists)
			crystals = prefHelper.saveCrystals;
		else
			crystals = 0;

		UpdateCrystals();

		trackedCrystals = 0;
	}

	private void GameEnded(object sender, System.EventArgs e)
	{
		// save state
		prefHelper.saveCrystals = crystals;
	}

	private void ComboMade(object sender, System.EventArgs e)
	{
		// Other argument types are ignored; a size below 2 leaves newCrystals at 0 but still
		// refreshes the label and raises the event.
		ComboMadeArgs args = e as ComboMadeArgs;
		
		int newCrystals = 0;
		if (args != null)
		{
			int chainScale = GetChainScale(args.chain);
			
			if (args.size == 2)
			{
				// Example: combo2Crystals 5, chain 1 (chain2Scale 2) and goldScale 3 give 5 * 2 *
				// 3 = 30 crystals.
				newCrystals = combo2Crystals * chainScale * shop.goldScale;
			}
			else if (args.size == 3)
			{
				newCrystals = combo3Crystals * chainScale * shop.goldScale;
			}
			else if (4 <= args.size)
			{
				newCrystals = combo4Crystals * chainScale * shop.goldScale;
			}

			trackedCrystals += newCrystals;
			crystals += newCrystals;
			UpdateCrystals();
		}
	}
	
	private void MatchMade(object sender, System.EventArgs e)
	{
		MatchMadeArgs args = e as MatchMadeArgs;
		
		int newCrystals = 0;
		// Matches under size 3 award nothing and skip the refresh entirely, unlike combos.
		if (args != null && 3 <= args.size)
		{
			int chainScale = GetChainScale(args.chain);

			if (args.size == 3)
			{
				newCrystals = match3Crystals * chainScale * shop.goldScale;
			}
			else if (args.size == 4)
			{
				newCrystals = match4Crystals * chainScale * shop.goldScale;
			}
			else if (args.size == 5)
			{
				newCrystals = match5Crystals * chainScale * shop.goldScale;
			}
			else if (args.size == 6)
			{
				newCrystals = match6Crystals * chainScale * shop.goldScale;
			}
			else if (7 <= args.size)
			{
				newCrystals = match7Crystals * chainScale * shop.goldScale;
			}

			trackedCrystals += newCrystals;
			crystals += newCrystals;
			UpdateCrystals();
		}
	}
	
	private void ItemDelivered(object sender, System.EventArgs e)
	{
		// don't award score, let exp system do that
		ItemDeliveredArgs args = e as ItemDeliveredArgs;

		int newCrystals = 0;
		if (args != null )
		{
			// Customers that do not pay with crystals give nothing; the early return also skips
			// tracking and the refresh.
			if(!args.customer.paysWithCrystals) return;
			
			if (args.numHearts == 1)
			{
				newCrystals = item1Heart * shop.goldScale;
			}
			else if (args.numHearts == 2)
			{
				newCrystals = item2Heart * shop.goldScale;
			}
			else if (args.numHearts == 3)
			{
				newCrystals = item3Heart * shop.goldScale;
			}
			else if (4 <= args.numHearts)
			{
				newCrystals = item4Heart * shop.goldScale;
			}

			trackedCrystals += newCrystals;
			crystals += newCrystals;
			UpdateCrystals();
		}
	}

	private void WaveEnded(object sender, System.EventArgs e)
	{
		WaveEndedArgs args = e as WaveEndedArgs;
		
		int newCrystals = 0;
		// Wave bonuses are chosen by minHearts and, unlike the other awards, are not multiplied by
		// shop.goldScale; any value of 4 or more uses allItem4Heart.
		if (args != null && 1 <= args.minHearts)
		{
			if (args.minHearts == 1)
			{
				newCrystals = allItem1Heart;
			}
			else if (args.minHearts == 2)
			{
				newCrystals = allItem2Heart;
			}
			else if (args.minHearts == 3)
			{
				newCrystals = allItem3Heart;
			}
			else
			{
				newCrystals = allItem4Heart;
			}

			trackedCrystals += newCrystals;
			crystals += newCrystals;
			UpdateCrystals();
		}
	}

	private void AwardBonus(object sender, System.EventArgs e)
	{
		AwardBonusArgs args = e as AwardBonusArgs;
		// Negative bonuses are applied too, so the count can drop; only zero is skipped.
		if(args != null && args.crystals != 0)
		{
			crystals += args.crystals;
			trackedCrystals += args.crystals;
			UpdateCrystals();
		}
	}

	private void UpdateCrystals ()
	{
		UILabel crystalsLabel = GetComponent<UILabel>();
		if (null != crystalsLabel)
		{
			// N0 uses current-culture group separators and no decimals, e.g. 12345 shows as 12,345
			// in en-US.
			crystalsLabel.text = crystals.ToString("N0", CultureInfo.CurrentCulture);
		}
		OnCrystalEarned();
	}

	/// <summary>
	/// Chain 0 maps to chain1Scale; any chain of 3 or more, and any negative chain, falls through
	/// to chain4Scale.
	/// </summary>
	private int GetChainScale(int chain)
	{
		if (chain == 0)
		{
			return chain1Scale;
		}
		else if (chain == 1)
		{
			return chain2Scale;
		}
		else if (chain == 2)
		{
			return chain3Scale;
		}

		// chain of >= 3
		return chain4Scale;
	}
}
