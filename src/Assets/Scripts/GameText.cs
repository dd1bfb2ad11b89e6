// Text ids (data/game_texts) of the deck's bubbles.
public static class GameText
{
	/// <summary>
	/// Each id must match an entry in data/game_texts, or the bubble shows a different text.
	/// </summary>
	public const int GT_EndComboDragonBubble = 900;
	public const int GT_EndComboBubble = 901;
	public const int GT_EndHandBubble = 902;
}
