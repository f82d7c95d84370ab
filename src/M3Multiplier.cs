/*
 * When tapped with a shop set and a positive duration, doubles the shop's points for duration when
 * multiplier is 2. Any other multiplier value triples them instead.
 */
using UnityEngine;

public class M3Multiplier : TileData
{
	public M3Shop shop;
	public int multiplier = 2;
	public float duration = 15;

	protected override bool DoActivate(Match3 match3, int row, int col, GridSpace space)
	{
		if (clickTapActivate && (null != shop) && (0 < duration))
		{
            if (multiplier == 2)
                shop.DoublePoints(duration);
            else
                shop.TriplePoints(duration);
			return true;
		}
		return false;
	}
}
