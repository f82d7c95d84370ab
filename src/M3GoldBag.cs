/*
 * When tapped, awards a bonus drawn from low to high inclusive. The +1 is needed because
 * Random.Range's int form excludes its maximum.
 */
using UnityEngine;

public class M3GoldBag : TileData
{
	public int low = 20;
	public int high = 50;

	protected override bool DoActivate(Match3 match3, int row, int col, GridSpace space)
	{
		if (clickTapActivate)
		{
			AwardBonusArgs.GiveBonus(this, 0, Random.Range(low, high+1), 0, null);
			return true;
		}
		return false;
	}
}
