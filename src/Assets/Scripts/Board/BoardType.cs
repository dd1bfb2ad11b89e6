/// <summary>
/// Names the three board kinds: loading, map and game.
/// </summary>
public enum BoardType
{
	LOADING_BOARD,
	MAP_BOARD,
	GAME_BOARD
}
