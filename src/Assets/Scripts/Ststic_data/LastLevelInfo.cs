/// <summary>
/// Records the last played level's id, back id, previous and new results and a flag; Reset restores
/// these defaults.
/// </summary>
public class LastLevelInfo
{
	public int m_levelId 	   = -1;
	public int m_mapBackId 	   = -1;
	public int m_prevResult    = 0;
	public int m_nowResult 	   = 0;
	public bool m_dragonLevel = false;
	
	public LastLevelInfo()
	{
	}
	
	public void Reset()
	{
		m_levelId     = -1;
		m_mapBackId   = -1;
		m_prevResult  = 0;
		m_nowResult   = 0;
		m_dragonLevel = false;
	}
}
