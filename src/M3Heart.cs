/*
 * When tapped, awards heartValue and heartPercent through AwardHeartArgs. The result simply
 * mirrors clickTapActivate.
 */
using UnityEngine;

public class M3Heart : TileData
{
	public int heartValue = 1;
	public float heartPercent = -1;

	protected override bool DoActivate(Match3 match3, int row, int col, GridSpace space)
	{
		if (clickTapActivate)
		{
			AwardHeartArgs.GiveHeart(this, heartValue, heartPercent);
		}
		return clickTapActivate;
	}
}
