/*
 * A tap-activated tile that asks Match3 to speed up its animation rate by multiplier for duration,
 * 1.25 times for 10 by default.
 */
using UnityEngine;

public class M3LightningBolt : TileData
{
	public float duration = 10;
	public float multiplier = 1.25f;

	protected override bool DoActivate(Match3 match3, int row, int col, GridSpace space)
	{
        if (clickTapActivate)
        {
            match3.AccelerateAnimationRate(duration, multiplier);
			return true;
        }
		return false;
	}
}
