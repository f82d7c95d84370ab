/*
 * A TileData that only adds a reference to another tile, baseTile.
 */
using UnityEngine;

public class M3GoldBottle : TileData
{
	public TileData baseTile;
}
