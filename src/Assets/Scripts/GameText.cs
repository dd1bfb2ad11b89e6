// Text ids (data/game_texts) of the deck's bubbles.
public static class GameText
{
	public const int GT_CreateMultipliedTaskAction = 900;
	public const int GT_CreateMultipliedTaskActionFor20 = 901;
	public const int GT_CreateTaskAction = 902;
}
