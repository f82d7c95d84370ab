/*
 * A tile that, when set to activate on click or tap, destroys the eight tiles around its own cell
 * and reports success. Otherwise it does nothing and returns false.
 */
using UnityEngine;

public class M3Bomb : TileData
{
	protected override bool DoActivate(Match3 match3, int row, int col, GridSpace space)
	{
		if (clickTapActivate)
		{
			// The bomb's own cell is left alone. Coordinates are not clamped, so at an edge or
			// corner some of these fall outside the grid and go to DestroyTile unchanged.
			match3.DestroyTile(row-1, col-1, TileDestroyedArgs.DestroyType.OtherDestroyed);
			match3.DestroyTile(row-1, col, TileDestroyedArgs.DestroyType.OtherDestroyed);
			match3.DestroyTile(row-1, col+1, TileDestroyedArgs.DestroyType.OtherDestroyed);
			match3.DestroyTile(row, col-1, TileDestroyedArgs.DestroyType.OtherDestroyed);
			match3.DestroyTile(row, col+1, TileDestroyedArgs.DestroyType.OtherDestroyed);
			match3.DestroyTile(row+1, col-1, TileDestroyedArgs.DestroyType.OtherDestroyed);
			match3.DestroyTile(row+1, col, TileDestroyedArgs.DestroyType.OtherDestroyed);
			match3.DestroyTile(row+1, col+1, TileDestroyedArgs.DestroyType.OtherDestroyed);
			return true;
		}
		return false;
	}
}
