/*
 * Describes one move: its type, board cell and direction.
 */
using UnityEngine;

public class M3Move
{
	public enum MoveType
	{
		None,
		Horizontal,
		Vertical,
		Select
	}
	
	public MoveType moveType = MoveType.None;
	public int row = 0;
	public int col = 0;
	public int direction = 0;
}
