/*
 * A pet whose drop destroys tiles around the cell it lands on, with the pattern picked by its
 * Level from 1 to 10. Every case calls Match3.DestroyTile with PetDestroyed and calls
 * IncreaseEffectDelay between groups, so each group forms its own wave. ProcessDrop returns true
 * when the level is handled. It returns false for level 7 on an unusable origin and for any level
 * outside 1 to 10. Most patterns pass coordinates that may lie off the grid straight to
 * DestroyTile.
 */
using UnityEngine;

public class M3Dragon : M3Pet 
{
	// Pet specific functionality, destroy tiles around the placed tile
	
	protected override bool ProcessDrop(int row, int col)
	{
		// Only the level 7 guard and the default case clear this.
		bool handled = true;
		switch (Level)
		{
			case 1:
				match3.DestroyTile(row, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				break;
			case 2:
				// Level 2 destroys a 2x2 block. On the last row or column the block extends back
				// instead of forward. For example, with rows = 8 and row = 7, rowPlusOne becomes
				// 6.
				int rowPlusOne = (row + 1 >= match3.rows) ? row - 1 : row + 1;
				int colPlusOne = (col + 1 >= match3.cols) ? col - 1 : col + 1;

				match3.DestroyTile(row, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				IncreaseEffectDelay();
				
				match3.DestroyTile(row, colPlusOne, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(rowPlusOne, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				IncreaseEffectDelay();
				
				match3.DestroyTile(rowPlusOne, colPlusOne, TileDestroyedArgs.DestroyType.PetDestroyed);
				break;
			// Level 3 destroys a plus shape: the centre, then its four orthogonal neighbours in
			// one wave.
			case 3:
				match3.DestroyTile(row, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				IncreaseEffectDelay();
				
				match3.DestroyTile(row-1, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(row, col-1, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(row+1, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(row, col+1, TileDestroyedArgs.DestroyType.PetDestroyed);
				break;
			// Level 4 destroys a full 3x3 block in three waves: the centre, then the orthogonal
			// neighbours, then the diagonals.
			case 4:
				match3.DestroyTile(row, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				IncreaseEffectDelay();
				
				match3.DestroyTile(row-1, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(row, col-1, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(row+1, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(row, col+1, TileDestroyedArgs.DestroyType.PetDestroyed);
				IncreaseEffectDelay();

				match3.DestroyTile(row-1, col-1, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(row+1, col-1, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(row+1, col+1, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(row-1, col+1, TileDestroyedArgs.DestroyType.PetDestroyed);
				break;
			case 5:
				// Level 5 clears the whole row. Running c up to cols - 1 in both directions
				// reaches both ends from any column. For example, with cols = 8 and col = 0, col +
				// c reaches 7 while every col - c is negative.
				match3.DestroyTile(row, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				for (int c = 1; c < match3.cols; c++)
				{
					IncreaseEffectDelay();
					match3.DestroyTile(row, col-c, TileDestroyedArgs.DestroyType.PetDestroyed);
					match3.DestroyTile(row, col+c, TileDestroyedArgs.DestroyType.PetDestroyed);
				}
				break;
			case 6: 
				// Level 6 does the same as level 5, but along the column.
				match3.DestroyTile(row, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				for (int r = 1; r < match3.rows; r++)
				{
					IncreaseEffectDelay();
					match3.DestroyTile(row-r, col, TileDestroyedArgs.DestroyType.PetDestroyed);
					match3.DestroyTile(row+r, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				}
				break;
			case 7:
				// Level 7 destroys only tiles whose TileType matches the origin's, in growing
				// square rings, then fills the matching customer orders.
				GridSpace originSpace = match3.GetGridSpace(row, col);
				// An empty origin, or one holding a tap-activated tile, leaves the drop unhandled.
				if (	((null == originSpace) || (null == originSpace.Tile)) || 
						((null == originSpace.TileType) || 
						  originSpace.TileType.clickTapActivate))			// Don't allow attach as oven is active
				{
					handled = false;
					break;
				}

				// This is read before the origin is destroyed below. It is compared by reference
				// against each space's TileType.
				TileData originTile = originSpace.TileType;
				// The larger grid dimension lets the rings reach every cell from any origin. For
				// example, with rows = 8 and cols = 6, radius is 8 and r runs from 1 to 7.
				int radius = (match3.rows > match3.cols) ? match3.rows : match3.cols;
				match3.DestroyTile(row, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				// Each ring r walks the square's perimeter as four sides of 2r cells each, giving
				// 8r cells, with each corner visited once. For r = 1 this is the top pair
				// (row-1,col-1) and (row-1,col), then the right pair, then the bottom pair, then
				// the left pair, covering all eight neighbours.
				for (int r = 1; r < radius; r++)
				{
					IncreaseEffectDelay();
					int radRow = row-r;

					GridSpace space;
					// A side is skipped when its row or column is off the grid. Cells along a kept
					// side that GetGridSpace returns as null are skipped by the null check.
					if (0 <= radRow)
					{
						for (int c = col-r; c < col+r; c++)
						{
							space = match3.GetGridSpace(radRow, c);
							if ((null != space) && (space.TileType == originTile))
								match3.DestroyTile(radRow, c, TileDestroyedArgs.DestroyType.PetDestroyed);
						}
					}

					int radCol = col+r;
					if (radCol < match3.cols)
					{
						for (int rr = row-r; rr < row+r; rr++)
						{
							space = match3.GetGridSpace(rr, radCol);
							if ((null != space) && (space.TileType == originTile))
								match3.DestroyTile(rr, radCol, TileDestroyedArgs.DestroyType.PetDestroyed);
						}
					}

					radRow = row+r;
					if (radRow < match3.rows)
					{
						for (int c = col+r; c > col-r; c--)
						{
							space = match3.GetGridSpace(radRow, c);
							if ((null != space) && (space.TileType == originTile))
								match3.DestroyTile(radRow, c, TileDestroyedArgs.DestroyType.PetDestroyed);
						}
					}

					radCol = col-r;
					if (0 <= radCol)
					{
						for (int rr = row+r; rr > row-r; rr--)
						{
							space = match3.GetGridSpace(rr, radCol);
							if ((null != space) && (space.TileType == originTile))
								match3.DestroyTile(rr, radCol, TileDestroyedArgs.DestroyType.PetDestroyed);
						}
					}
				}

				// Every customer whose selected item type equals the origin tile's type is filled
				// at once.
				foreach (M3Customer it in match3.customers)
				{
                    if (it.selected.type == originTile.type)
						it.ImmediateFill();
				}
				
				break;
			case 8:
				// Level 8 destroys a cross along the origin's row and column. radius is the
				// variable declared in case 7, which shares the switch's scope.
				radius = (match3.rows > match3.cols) ? match3.rows : match3.cols;

				match3.DestroyTile(row, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				for (int r = 1; r < radius; r++)
				{
					IncreaseEffectDelay();
					match3.DestroyTile(row-r, col, TileDestroyedArgs.DestroyType.PetDestroyed);
					match3.DestroyTile(row, col+r, TileDestroyedArgs.DestroyType.PetDestroyed);
					match3.DestroyTile(row+r, col, TileDestroyedArgs.DestroyType.PetDestroyed);
					match3.DestroyTile(row, col-r, TileDestroyedArgs.DestroyType.PetDestroyed);
				}
				break;
			case 9:
				int insideRow = row, insideCol = col;       // determine 3x3 block origin and we'll destroy around it
				
				// The block's origin is clamped so the whole block fits in the grid. For example,
				// with rows = 8 and row = 6, 6 + 2 >= 8, so insideRow becomes 5 and the block
				// covers rows 4 to 7. With row = 0, insideRow becomes 1 and the block covers rows
				// 0 to 3.
				if (1 >= insideRow)                         // origin at least one row and column away from edge
					insideRow = 1;
				else if ((insideRow + 2) >= match3.rows)    // at least two rows and columns to cover block
					insideRow = match3.rows - 3;
				
				if (1 >= insideCol)
					insideCol = 1;
				else if ((insideCol + 2) >= match3.cols)
					insideCol = match3.cols - 3;
				
				// inside 3x3
				match3.DestroyTile(insideRow, insideCol, TileDestroyedArgs.DestroyType.PetDestroyed);
				IncreaseEffectDelay();
				match3.DestroyTile(insideRow-1, insideCol, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(insideRow, insideCol+1, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(insideRow+1, insideCol, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(insideRow, insideCol-1, TileDestroyedArgs.DestroyType.PetDestroyed);
				IncreaseEffectDelay();
				match3.DestroyTile(insideRow-1, insideCol-1, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(insideRow-1, insideCol+1, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(insideRow+1, insideCol+1, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(insideRow+1, insideCol-1, TileDestroyedArgs.DestroyType.PetDestroyed);
				// and sides
				IncreaseEffectDelay();
				// These seven cells add a column at +2 and a row at +2 to the 3x3 block. Together
				// they destroy a 4x4 block from (insideRow-1, insideCol-1) to (insideRow+2,
				// insideCol+2).
				match3.DestroyTile(insideRow, insideCol+2, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(insideRow+2, insideCol, TileDestroyedArgs.DestroyType.PetDestroyed);
				IncreaseEffectDelay();
				match3.DestroyTile(insideRow-1, insideCol+2, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(insideRow+1, insideCol+2, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(insideRow+2, insideCol+1, TileDestroyedArgs.DestroyType.PetDestroyed);
				match3.DestroyTile(insideRow+2, insideCol-1, TileDestroyedArgs.DestroyType.PetDestroyed);
				IncreaseEffectDelay();
				match3.DestroyTile(insideRow+2, insideCol+2, TileDestroyedArgs.DestroyType.PetDestroyed);
				break;
			case 10:
				// Destroy every tile in the level 7 square pattern, then complete all orders
				radius = (match3.rows > match3.cols) ? match3.rows : match3.cols;

				match3.DestroyTile(row, col, TileDestroyedArgs.DestroyType.PetDestroyed);
				// The ring walk is the same as in level 7, but without the type filter or null
				// check. Every cell along a kept side goes to DestroyTile, even where it lies off
				// the grid.
				for (int r = 1; r < radius; r++)
				{
					IncreaseEffectDelay();
					int radRow = row-r;
					
					if (0 <= radRow)
					{
						for (int c = col-r; c < col+r; c++)
							match3.DestroyTile(radRow, c, TileDestroyedArgs.DestroyType.PetDestroyed);
					}
					
					int radCol = col+r;
					if (radCol < match3.cols)
					{
						for (int rr = row-r; rr < row+r; rr++)
							match3.DestroyTile(rr, radCol, TileDestroyedArgs.DestroyType.PetDestroyed);
					}
					
					radRow = row+r;
					if (radRow < match3.rows)
					{
						for (int c = col+r; c > col-r; c--)
							match3.DestroyTile(radRow, c, TileDestroyedArgs.DestroyType.PetDestroyed);
					}
					
					radCol = col-r;
					if (0 <= radCol)
					{
						for (int rr = row+r; rr > row-r; rr--)
							match3.DestroyTile(rr, radCol, TileDestroyedArgs.DestroyType.PetDestroyed);
					}
				}
				// This runs once, after every ring has been destroyed.
				M3Customer.DoCompleteAllItems(this);
				break;
			// Any level outside 1 to 10 leaves the drop unhandled.
			default:
				handled = false;
				break;
		}
		
		return handled;
	}
}
