using UnityEngine;

/// <summary>
/// A back tile which, whenever marked, will freeze the shop for
/// a short time.
/// </summary>
public class M3SnowTile : M3BackTile
{
    public M3Shop shop = null;
    public float duration = 30.0f;

    public override void ProcessAllMarked(Match3 match3)
    {
        // Without an assigned shop, marking has no effect.
        if (null != shop)
        {
            shop.Freeze(duration);
        }
    }
}
