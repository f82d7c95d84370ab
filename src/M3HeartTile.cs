using UnityEngine;

/// <summary>
/// A back tile which, whenever marked, awards a heart.
/// </summary>
public class M3HeartTile : M3BackTile
{
    public override void ProcessAllMarked(Match3 match3)
    {
        // Each time it is processed it grants one heart and 8 patience.
        AwardHeartArgs.GiveHeart(this, 1, 0f);
		AddPatienceArgs.GivePatience(this, 8);
    }
}
