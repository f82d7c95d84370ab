/*
 * A tap-activated tile that gives numHearts of patience through AddPatienceArgs, then reports
 * activation.
 */
using UnityEngine;

public class M3Candy : TileData
{
	public int numHearts = 1;

	protected override bool DoActivate(Match3 match3, int row, int col, GridSpace space)
	{
        if (clickTapActivate)
        {
            AddPatienceArgs.GivePatience(this, numHearts);
            return true;
        }
		return false;
	}
}
