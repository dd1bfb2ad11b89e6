// Ids of the level chests (GameBoard.m_levelChestId); the first step of a chest level is TYPE_IVAN.
public enum WeeklyEventTypes
{
	TYPE_IVAN = 1
}
