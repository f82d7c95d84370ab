/*
 * A tile whose drop limit grows as the player makes matches and combos. Setup subscribes to
 * Match3's static MatchMade and ComboMade events, and each handler adds the count configured for
 * the event's size to limit. OnDestroy unsubscribes only if Setup has run.
 */
using UnityEngine;

public class M3MatchItem : TileData
{
	public int match3Items;
	public int match4Items;
	public int match5Items;
	public int match6Items;
	public int match7Items;
	public int combo2Items;
	public int combo3Items;
	public int combo4Items;
	
	private bool m_hasListeners;

	public override void Setup(Match3 m3)
	{
		m_hasListeners = true;
		Match3.ComboMade += ComboMade;
		Match3.MatchMade += MatchMade;
	}
	
	private void OnDestroy()
	{
		if (m_hasListeners)
		{
			Match3.ComboMade -= ComboMade;
			Match3.MatchMade -= MatchMade;
		}
	}
	
	
	private void ComboMade(object sender, System.EventArgs e)
	{
		ComboMadeArgs cma = e as ComboMadeArgs;
		// Combos of size 4 or more all add combo4Items. Sizes below 2, and event args of any other
		// type, add nothing.
		if ((null != cma) && (2 <= cma.size))
		{
			if (cma.size == 2)
				limit += combo2Items;
			else if (cma.size == 3)
				limit += combo3Items;
			else
				limit += combo4Items;
		}
	}
	
	private void MatchMade(object sender, System.EventArgs e)
	{
		MatchMadeArgs mma = e as MatchMadeArgs;
		// Matches of 7 or more all add match7Items. Sizes below 3 add nothing.
		if ((null != mma) && (3 <= mma.size))
		{
			if (mma.size == 3)
				limit += match3Items;
			else if (mma.size == 4)
				limit += match4Items;
			else if (mma.size == 5)
				limit += match5Items;
			else if (mma.size == 6)
				limit += match6Items;
			else
				limit += match7Items;
		}
	}
}
