/// <summary>
/// Integer-backed enums for game style, piece colour and tile state, with NoTile set to -1.
/// </summary>
public enum GameStyle {	Standard = 0, Marinas = 1, }
public enum PieceColour { Blue = 0, Green = 1, Orange = 2, Purple = 3, Red = 4, Yellow = 5, Special = 6 }
public enum TileType { NoTile = -1, Done = 0, TodoNormal = 1, TodoStrong = 2, TodoExtraStrong = 3, TodoSuperStrong = 4, BlockedTile = 5 }
