using UnityEngine;

/// <summary>
/// Holds data about what the user is currently dragging with a pointer / go piece into account (edges, etc).
/// </summary>
public class M3DragData 
{
  public float x = 0;
  public float y = 0;
  
  public int row = 0;
  public int col = 0;
  
  public bool leftEdge = false;
  public bool rightEdge = false;
  public bool topEdge = false;
  public bool bottomEdge = false;

  /// <summary>
  /// Row and column before any clamping to the board.
  /// </summary>
  public int unclampedRow = 0;
  public int unclampedCol = 0;

  /// <summary>
  /// True only when none of the four edge flags is set.
  /// </summary>
  public bool center
  {
    get {
      return !leftEdge && !rightEdge && !topEdge && !bottomEdge;
    }
  }
}
