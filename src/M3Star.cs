/*
 * When tapped, passes numMatches, 5 by default, to Match3.MakeMoves and reports activation.
 */
using UnityEngine;

public class M3Star : TileData
{
	public int numMatches = 5;

	protected override bool DoActivate(Match3 match3, int row, int col, GridSpace space)
	{
		if (clickTapActivate)
		{
            match3.MakeMoves(numMatches);
			return true;
		}
		return false;
	}
}
