/*
 * Accumulates results of automated level test runs: wins, losses, stars and cards left at finish
 * over m_iterationsCount plays of each board. IsNeedRestartBoard tells the caller to replay until
 * that count is reached. It then appends a summary line and rewrites the results file with every
 * line gathered so far. StartNext clears the counters and advances the board id, moving to the
 * next map location when past its range and stopping after the last one.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class LevelTesterInfo
{
	/// <summary>
	/// Static, so all tester instances share one iteration count.
	/// </summary>
	public static int m_iterationsCount = 200;

	public bool m_active = false;

	public bool m_superSpeed = false;

	public int m_loseCount = 0;
	public int m_winCount = 0;
	public int m_starsCount = 0;
	public int m_cardsOnFinishCount = 0;

	public float m_timeFromLastTurn = 0f;

	string m_fileName = "level_test_result.txt";
	List<string> m_testResultsInfo = new List<string>();

	public LevelTesterInfo()
	{
	}

	public bool IsNeedRestartBoard()
	{
		if (m_loseCount + m_winCount < m_iterationsCount)
		{
			return true;
		}
		else // game was ended
		{
			// A timestamp heads the results once per cleared list.
			if (m_testResultsInfo.Count == 0)
			{
				m_testResultsInfo.Add(DateTime.Now.ToString());
			}

			float cardsAverage = (float)m_cardsOnFinishCount / (m_winCount + m_loseCount);
			float starsAverage = (float)m_starsCount / (m_winCount + m_loseCount);

			string resultLine = "Level - " + Globals.gMapBackdId.ToString() + " " + Globals.gGameBoardId.ToString()
				+ " lose - " + m_loseCount.ToString() + " win - " + m_winCount.ToString()
					+ " " + cardsAverage.ToString("N1") + " stars - " + starsAverage.ToString("N1");

			m_testResultsInfo.Add(resultLine);
			SaveResults();

			// With a single iteration per level, only failed levels are logged.
			if (m_iterationsCount != 1)
			{
				Debug.Log(resultLine);
			}
			else if (m_loseCount > 0)
			{
				Debug.Log("Ahtung!!!!!!! Level was not passed - " + Globals.gMapBackdId.ToString() + " " + Globals.gGameBoardId.ToString());
			}

			return false;
		}
	}

	public void Reset(bool clearResultsInfo)
	{
		m_active = false;
		m_loseCount = 0;
		m_winCount = 0;
		m_starsCount = 0;
		m_cardsOnFinishCount = 0;
		m_timeFromLastTurn = 0f;

		if (clearResultsInfo == true)
		{
			m_testResultsInfo.Clear();
		}
	}

	/// <summary>
	/// CreateText overwrites the file, so it always holds the full accumulated list.
	/// </summary>
	void SaveResults()
	{
		StreamWriter writer = File.CreateText(m_fileName);

		for (int i = 0; i < m_testResultsInfo.Count; ++i)
		{
			writer.WriteLine(m_testResultsInfo[i]);
		}

		writer.Close();
	}

	public string GetInfoString()
	{
		// Math.Max keeps the averages at 0 before any iteration finishes.
		float cardsAverage = (float)m_cardsOnFinishCount / Math.Max(1, m_winCount + m_loseCount);
		float starsAverage = (float)m_starsCount / Math.Max(1, m_winCount + m_loseCount);
		return "iteration - " + (m_loseCount + m_winCount).ToString()
			+ " lose - " + m_loseCount.ToString() + " win - " + m_winCount.ToString() + " " + cardsAverage.ToString("N1") + " stars - " + starsAverage.ToString("N1");
	}

	public bool StartNext()
	{
		Reset(false);

		m_active = true;
		Globals.gGameBoardId++;

		// An id one past the location's level count stays in the current location; only a larger
		// id moves on. Example: with 15 levels, id 16 stays, while id 17 becomes board 1 of the
		// next map.
		if (Globals.gGameBoardId == CommonFunctions.GetLevelsInLocationCount(Globals.gMapBackdId) + 1)
		{
		}
		else if (Globals.gGameBoardId > CommonFunctions.GetLevelsInLocationCount(Globals.gMapBackdId) + 1)
		{
			Globals.gMapBackdId++;
			Globals.gGameBoardId = 1;
			if (Globals.gMapBackdId > Globals.gMapBacksCount)
			{
				// All levels was tested
				Debug.Log("All levels was tested");
				m_active = false;

				return false;
			}

			GameBoard board = Globals.gGameApp.m_board as GameBoard;
			board.SetActiveBackForTest(Globals.gMapBackdId);
		}

		return true;
	}
};
