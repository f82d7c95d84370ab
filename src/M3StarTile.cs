using UnityEngine;

/// <summary>
/// A back tile which, whenever marked, causes all tiles to blow up,
/// and all customers to be completed.
/// </summary>
public class M3StarTile : M3BackTile
{
    public override void ProcessAllMarked(Match3 match3)
    {
        // Every cell in the grid is destroyed before all customer items are completed.
        for (int row = 0; row < match3.rows; row++)
        {
            for (int col = 0; col < match3.cols; col++)
            {
                match3.DestroyTile(row, col, TileDestroyedArgs.DestroyType.OtherDestroyed);
            }
        }
        
        M3Customer.DoCompleteAllItems(this);
    }
}
