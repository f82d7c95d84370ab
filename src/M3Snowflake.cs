/*
 * When tapped with a shop set and a positive duration, freezes the shop for that duration.
 * Otherwise it reports no activation.
 */
using UnityEngine;

public class M3Snowflake : TileData
{
	public M3Shop shop;
	public float duration = 5;

	protected override bool DoActivate(Match3 match3, int row, int col, GridSpace space)
	{
		if (clickTapActivate && (null != shop) && (0 < duration))
		{
			shop.Freeze(duration);
			return true;
		}
		return false;
	}
}
