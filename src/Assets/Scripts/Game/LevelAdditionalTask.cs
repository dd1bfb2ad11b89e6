/*
 * Holds an optional side task: a sequence of 2 or more suits or card names that must be matched in
 * order by clicked cards. m_completeStep counts matched values, and completion can also be forced
 * by coins or a cheat. The task saves as a type letter ('s' or 'n') followed by the first
 * character of each value, and loads by matching those characters against the global suit and name
 * lists. Call Init or InitFromSaveString first, then SetVisualizationObject, which binds the icons
 * and the board whose atlas suit icons need. UpdateVisualization then shows checkers on matched
 * icons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using DevToDev;

public class LevelAdditionalTask
{
	private AdditionalTaskType m_type;

	public List<string> m_values = new List<string>();

	// Who knows compete time, whose mission completed for coins that length maybe not revelant
	public int m_completeStep = 0;
	private bool m_completeForCoins = false;

	private GameBoard m_gameBoard;
	private List<GameObject> m_visObjects = new List<GameObject>();
	private float m_visObjBaseScale = 1.0f;

	/// <summary>
	/// Step value last drawn; -1 forces the first UpdateVisualization call to redraw.
	/// </summary>
	public int m_completeStepPrevVis = -1;

	public LevelAdditionalTask()
	{
	}

	public void Init(int length, int taskId = -1)
	{
		m_values.Clear();

		m_completeStep = 0;
		m_type = GenerateRandomType(taskId);
		GenerateValues(length);
	}

	public void InitVisualizationTaskIcon(int id, GameObject obj)
	{
		if (id >= m_values.Count)
		{
			CommonFunctions.myassert(false, string.Empty);
			return;
		}

		// Suit icons read sprites from m_gameBoard's atlas, so SetVisualizationObject must have
		// run before this branch is reached.
		if (m_type == AdditionalTaskType.COLLECT_SUITS)
		{
			obj.transform.Find("text_label").gameObject.SetActive(false);
			
			GameObject suitImage = obj.transform.Find("suit_image").gameObject;
			suitImage.GetComponent<Image>().sprite = m_gameBoard.m_gameboardAtlasedImages["task_" + m_values[id]];
			suitImage.GetComponent<Image>().SetNativeSize();
		}
		else if (m_type == AdditionalTaskType.COLLECT_NAMES)
		{
			obj.transform.Find("suit_image").gameObject.SetActive(false);

			// Face and ace names are shortened to one letter; any other name is shown as stored.
			string labelText = m_values[id];
			if (labelText == "jack")
			{
				labelText = "J";
			}
			else if (labelText == "queen")
			{
				labelText = "Q";
			}
			else if (labelText == "king")
			{
				labelText = "K";
			}
			else if (labelText == "ace")
			{
				labelText = "A";
			}

			obj.transform.Find("text_label").gameObject.GetComponent<Text>().text = labelText;
		}
	}

	public void SetVisualizationInDialog(GameObject dialogRootObj)
	{
		GameObject back2 = dialogRootObj.transform.Find("task_back_2").gameObject;
		GameObject back3 = dialogRootObj.transform.Find("task_back_3").gameObject;

		GameObject back = null;
		if (m_values.Count == 2)
		{
			back = back2;
			back3.SetActive(false);
		}
		else if (m_values.Count == 3)
		{
			back = back3;
			back2.SetActive(false);
		}

		// Child names are 1-based, so "back_1" shows m_values[0].
		for (int i = 1; i <= m_values.Count; ++i)
		{
			GameObject iconObject = back.transform.Find("back_" + i.ToString()).gameObject;
			InitVisualizationTaskIcon(i - 1, iconObject);
		}
	}

	/// <summary>
	/// Icons are appended, not replaced, and the base scale comes from the last icon found.
	/// UpdateVisualization requires one icon per value.
	/// </summary>
	public void SetVisualizationObject(GameBoard gameBoard, GameObject visObject)
	{
		m_gameBoard = gameBoard;
		for (int i = 1; i <= m_values.Count; ++i)
		{
			GameObject iconObject = visObject.transform.Find("symbol_" + i.ToString()).gameObject;
			m_visObjects.Add(iconObject);
			m_visObjBaseScale = iconObject.transform.localScale.x;

			// Init checkers
			iconObject.transform.Find("checker").gameObject.SetActive(false);

			InitVisualizationTaskIcon(i - 1, iconObject);
		}
	}

	AdditionalTaskType GenerateRandomType(int taskId)
	{
		List<AdditionalTaskType> posibleType = new List<AdditionalTaskType>();
		posibleType.Add(AdditionalTaskType.COLLECT_SUITS);
		posibleType.Add(AdditionalTaskType.COLLECT_NAMES);

		int typeId = 0;
		if (taskId == -1)
		{
			typeId = UnityEngine.Random.Range(0, posibleType.Count);
		}
		else
		{
			// to preset is valid thru all version
			typeId = taskId % posibleType.Count;
		}

		return posibleType[typeId];
	}
	
	public void InitFromSaveString(string saveString)
	{
		m_completeStep = 0;
		m_values.Clear();
		
		// An empty string or an unknown type letter falls back to a random two-value task.
		if (saveString.Length > 0)
		{
			if (saveString[0] == 's')
			{
				m_type = AdditionalTaskType.COLLECT_SUITS;
			}
			else if (saveString[0] == 'n')
			{
				m_type = AdditionalTaskType.COLLECT_NAMES;
			}
			else
			{
				CommonFunctions.myassert(false, string.Empty);
				Init(2, -1);
				return;
			}
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
			Init(2, -1);
			return;
		}
		
		saveString = saveString.Remove(0, 1);
		
		// Each remaining character becomes one value. An unknown character discards the partial
		// parse and falls back to a random two-value task.
		while (saveString.Length > 0)
		{
			if (m_type == AdditionalTaskType.COLLECT_SUITS)
			{
				string suit = GetSuitFromLetter(saveString[0]);

				if (suit.Length > 0)
				{
					m_values.Add(suit);
				}
				else
				{
					CommonFunctions.myassert(false, string.Empty);
					Init(2, -1);
					return;
				}
			}
			else if (m_type == AdditionalTaskType.COLLECT_NAMES)
			{
				string cardName = GetCardNameFromLetter(saveString[0]);

				if (cardName.Length > 0)
				{
					m_values.Add(cardName);
				}
				else
				{
					CommonFunctions.myassert(false, string.Empty);
					Init(2, -1);
					return;
				}
			}
			else
			{
				CommonFunctions.myassert(false, string.Empty);
			}

			saveString = saveString.Remove(0, 1);
		}
	}

	string GetCardNameFromLetter(char symbol)
	{
		// The first entry whose first character matches wins, so loading depends on
		// BuildSaveString writing first characters.
		for (int i = 0; i < Globals.gAvailableCardNames.Count; ++i)
		{
			if (Globals.gAvailableCardNames[i][0] == symbol)
			{
				return Globals.gAvailableCardNames[i];
			}
		}
		
		CommonFunctions.myassert(false, string.Empty);
		return string.Empty;
	}

	string GetSuitFromLetter(char symbol)
	{
		for (int i = 0; i < Globals.gAvailableSuits.Count; ++i)
		{
			if (Globals.gAvailableSuits[i][0] == symbol)
			{
				return Globals.gAvailableSuits[i];
			}
		}
		
		CommonFunctions.myassert(false, string.Empty);
		return string.Empty;
	}

	public string BuildSaveString()
	{
		string saveString = string.Empty;

		if (m_type == AdditionalTaskType.COLLECT_SUITS)
		{
			saveString += "s";
		}
		else if (m_type == AdditionalTaskType.COLLECT_NAMES)
		{
			saveString += "n";
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}

		for (int i = 0; i < m_values.Count; ++i)
		{
			// Only the first character of each value is written, mirroring what InitFromSaveString
			// reads back.
			saveString += m_values[i][0];
		}

		return saveString;
	}

	void GenerateValues(int length)
	{
		if (m_type == AdditionalTaskType.COLLECT_SUITS)
		{
			// A draw equal to the previous value is removed and redrawn, so no two neighbouring
			// suits are equal.
			while (m_values.Count < length)
			{
				int suitId = UnityEngine.Random.Range(0, Globals.gAvailableSuits.Count);
				
				m_values.Add(Globals.gAvailableSuits[suitId]);
				
				if (m_values.Count >= 2 && m_values[m_values.Count - 1] == m_values[m_values.Count - 2])
				{
					m_values.RemoveAt(m_values.Count - 1);
				}
			}
		}
		else if (m_type == AdditionalTaskType.COLLECT_NAMES)
		{
			// A random start, then consecutive names with wrap-around. Example: starting at the
			// last index, the next value is index 0.
			int nameId = UnityEngine.Random.Range(0, Globals.gAvailableCardNames.Count);

			while (m_values.Count < length)
			{
				m_values.Add(Globals.gAvailableCardNames[nameId]);

				nameId++;
				if (nameId >= Globals.gAvailableCardNames.Count)
				{
					nameId = 0;
				}
			}
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
	}

	public void PassByCheat()
	{
		m_completeStep = m_values.Count;
	}
	
	public bool IsTaskCompleted()
	{
		if (m_completeForCoins == true)
		{
			return true;
		}
		
		if (m_completeStep >= m_values.Count)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// The flag makes IsTaskCompleted true at once, while checkers fill in one by one. Example:
	/// with step 1 of 3, callbacks at 1.0 s and 1.25 s raise the step to 2 and then 3, and each
	/// callback refreshes the visuals.
	/// </summary>
	public void CompleteForCoins()
	{
		m_completeForCoins = true;
		int complStepLocal = m_completeStep;
		int i = 0;
		for (; complStepLocal < m_values.Count; ++complStepLocal, ++i)
		{
			LeanTween.delayedCall(1.0f + (i) * 0.25f, () =>	{
				m_completeStep++;
				UpdateVisualization();
			});
		}
	}
	
	public void WasClickOnRightCard(Card card)
	{
		// The early return also keeps m_completeStep a valid index into m_values below.
		if (IsTaskCompleted())
			return;
		
		if (m_type == AdditionalTaskType.COLLECT_NAMES)
		{
			if (card.m_name == m_values[m_completeStep] || card.m_name == "joker")
			{
				m_completeStep++;
			}
			else
			{
				// After a mismatch, the same card is tested against the first value so it can
				// start a new run. Example: values [x, y, z] with step 2 and a click on x resets
				// to 0, then matches x, giving step 1.
				ResetProgress();
				
				if (card.m_name == m_values[m_completeStep])
					m_completeStep++;
			}
		}
		else if (m_type == AdditionalTaskType.COLLECT_SUITS)
		{
			if (card.m_suit == m_values[m_completeStep] || card.m_name == "joker")
			{
				m_completeStep++;
			}
			else
			{
				ResetProgress();

				if (card.m_suit == m_values[m_completeStep])
					m_completeStep++;
			}
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
	}
	
	public void ResetProgress()
	{
		// Progress that is already complete is never cleared.
		if (IsTaskCompleted())
			return;
		
		m_completeStep = 0;
	}

	public void UpdateVisualization()
	{
		if (m_values.Count != m_visObjects.Count)
		{
			CommonFunctions.myassert(false, string.Empty);
			return;
		}

		// Nothing changes, and no animation replays, when the step has not moved since the last
		// draw.
		if (m_completeStepPrevVis == m_completeStep)
		{
			return;
		}

		for (int i = 0; i< m_values.Count; ++i)
		{
			if (m_completeStep > i)
			{
				m_visObjects[i].transform.Find("checker").gameObject.SetActive(true);

				// Only the icon at the previous step index pops. Example: going from step 1 to 2
				// animates icon 1. It scales up to 1.2x over 0.2 s, then back after a 0.2 s delay.
				if (i == m_completeStepPrevVis)
				{
					// it can be tricky, if we will add something fast next time we lost this animation
					LeanTween.scale(m_visObjects[i], new Vector3(m_visObjBaseScale * 1.2f, m_visObjBaseScale * 1.2f, 1.0f), 0.2f).setEase(LeanTweenType.easeOutQuad);
					LeanTween.scale(m_visObjects[i], new Vector3(m_visObjBaseScale, m_visObjBaseScale, 1.0f), 0.2f).setEase(LeanTweenType.easeOutBack).setDelay(0.2f);
				}
			}
			else
			{
				m_visObjects[i].transform.Find("checker").gameObject.SetActive(false);
			}
		}

		m_completeStepPrevVis = m_completeStep;
	}
};
