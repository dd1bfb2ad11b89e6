/*
 * Tracks one timed collection task: its type, target count, progress, coin reward and remaining
 * time. Init picks a random type that IsTaskTypeAvailable allows, then sets the target, reward and
 * time from the difficulty tier. After that, CardWasCollected and WasEarnedStars add progress as
 * long as the task is neither expired nor complete. The settings and progress round-trip through
 * an underscore-separated string via GetSerializeStr and LoadFromSerializedString. Both use the
 * short type codes of GetTaskTypeStrByType and GetTaskTypeByStr, and the same codes name the icon
 * sprites in ApplayTaskToIcon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameTask
{
	public GameTaskType m_type 						 = GameTaskType.COLLECT_SUIT_HEARTS;
	/// <summary>
	/// Remaining time. The task counts as expired once this reaches zero or below (see IsTimeLeft).
	/// Init replaces this default with 7200, 14400 or 28800 depending on difficulty, and
	/// serialization stores only its whole part.
	/// </summary>
	public float m_activeTimeLeft 					 = 3600;
	public int m_need 								 = 0;
	public int m_have 								 = 0;
	public int m_difficulty 						 = 1;
	/// <summary>
	/// Increased together with m_have for every counted item. GetProgress subtracts it, so the
	/// displayed progress leaves out these recent additions. It is not part of the serialized
	/// string.
	/// </summary>
	public int m_collectedLastTime 					 = 0;
	public int m_coinsReward 						 = 1;
	
	public bool m_buttonWasCreatedDownOfOfferButton  = false;
	
	
	public GameTask()
	{
	}
	
	
	/// <summary>
	/// Complete once m_have reaches m_need, so a task with m_need of 0 is complete from the start.
	/// </summary>
	public bool IsTaskComplete()
	{
		if (m_have >= m_need)
		{
			return true;
		}
		return false;
	}
	
	
	/// <summary>
	/// Returns true when the time has run out (zero or negative), not while time remains. Both
	/// progress methods stop counting in that case.
	/// </summary>
	public bool IsTimeLeft()
	{
		if (m_activeTimeLeft <= 0.0f)
		{
			return true;
		}
		return false;
	}
	

	/// <summary>
	/// Counts stars only for COLLECT_STARS tasks. Completion is checked before adding, so the last
	/// call can overshoot: with need 10 and have 8, earning 3 gives 11.
	/// </summary>
	public void WasEarnedStars(int starsCount)
	{
		if (IsTimeLeft())
		{
			return;
		}
		
		if (IsTaskComplete())
		{
			return;
		}
		
		if (m_type == GameTaskType.COLLECT_STARS)
		{
			m_have += starsCount;
			m_collectedLastTime += starsCount;
		}
	}

	
	/// <summary>
	/// Expects exactly six fields, in the order GetSerializeStr writes them. Any other count passes
	/// false to myassert and returns false without changing any field. A field that fails to parse
	/// is passed to myassert the same way, and TryParse leaves its target at 0, yet the method
	/// still returns true.
	/// </summary>
	public bool LoadFromSerializedString(string str)
	{
		string[] splitedStr = str.Split('_');
		if (splitedStr.Length == 6)
		{
			m_type 			= GetTaskTypeByStr(splitedStr[0]);
			CommonFunctions.myassert(int.TryParse(splitedStr[1], out m_difficulty), string.Empty);
			CommonFunctions.myassert(int.TryParse(splitedStr[2],  out m_have), string.Empty);
			CommonFunctions.myassert(int.TryParse(splitedStr[3],  out m_need), string.Empty);
			CommonFunctions.myassert(int.TryParse(splitedStr[4],  out m_coinsReward), string.Empty);
			// The time is stored as a whole number, so it is parsed into an int and then widened
			// to the float field.
			int activeTimeLeft = 0;
			CommonFunctions.myassert(int.TryParse(splitedStr[5],  out activeTimeLeft), string.Empty);
			m_activeTimeLeft = activeTimeLeft;
			return true;
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
			return false;
		}
	}
	
	
	/// <summary>
	/// Example: a COLLECT_STARS task of difficulty 1, with 3 of 10 collected, reward 5 and 7199.6
	/// time left, gives "cs_1_3_10_5_7199". The int cast drops the fraction.
	/// </summary>
	public string GetSerializeStr()
	{
		return GetTaskTypeStrByType(m_type) + "_" + m_difficulty.ToString() + "_" + m_have.ToString() + "_" + 
				m_need.ToString() + "_" + m_coinsReward.ToString() + "_" + ((int)m_activeTimeLeft).ToString();
	}


	/// <summary>
	/// Compares the suit and card-name strings exactly, using the spellings in
	/// Globals.gAvailableSuits and gAvailableCardNames. Each matching card adds one, and the
	/// two-suit types accept either suit. Stars tasks ignore cards, and a type with no branch
	/// passes false to myassert.
	/// </summary>
	public void CardWasCollected(string cardName , string cardSuit)
	{
		if (IsTimeLeft())
		{
			return;
		}
		
		if (IsTaskComplete())
		{
			return;
		}
		
		if (m_type == GameTaskType.COLLECT_SUIT_CLUBS)
		{
			if (cardSuit == "clubs")
			{
				m_have++;
				m_collectedLastTime++;
			}
		}
		else if (m_type == GameTaskType.COLLECT_SUIT_DIAMONDS)
		{
			if (cardSuit == "diamonds")
			{
				m_have++;
				m_collectedLastTime++;
			}
		}
		else if (m_type == GameTaskType.COLLECT_SUIT_HEARTS)
		{
			if (cardSuit == "hearts")
			{
				m_have++;
				m_collectedLastTime++;
			}
		}
		else if (m_type == GameTaskType.COLLECT_SUIT_SPADES)
		{
			if (cardSuit == "spades")
			{
				m_have++;
				m_collectedLastTime++;
			}
		}
		else if (m_type == GameTaskType.COLLECT_SUIT_SPADES_CLUBS)
		{
			if ((cardSuit == "spades") || (cardSuit == "clubs"))
			{
				m_have++;
				m_collectedLastTime++;
			}
		}
		else if (m_type == GameTaskType.COLLECT_SUIT_HEARTS_DIAMONDS)
		{
			if ((cardSuit == "hearts") || (cardSuit == "diamonds"))
			{
				m_have++;
				m_collectedLastTime++;
			}
		} 
		else if (m_type == GameTaskType.COLLECT_STARS)
		{
			return;
		}
		else if (m_type == GameTaskType.COLLECT_HIGHT_CARDS)
		{
			// Jack, queen, king and ace count as high cards; 2 through 10 count as low cards in
			// the next branch.
			if ( (cardName == "jack") ||
					(cardName == "queen") ||
					(cardName == "king") ||
					(cardName == "ace") )
				{
					m_have++;
					m_collectedLastTime++;
				}
		}
		else if (m_type == GameTaskType.COLLECT_LOW_CARDS)
		{
			if ( (cardName == "2") ||
				(cardName == "3") ||
				(cardName == "4") ||
				(cardName == "5") ||
				(cardName == "6") ||
				(cardName == "7") ||
				(cardName == "8") ||
				(cardName == "9") ||
				(cardName == "10") )
			{
				m_have++;
				m_collectedLastTime++;
			}
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
	}

# region initializations

	/// <summary>
	/// Picks a random type other than typeToSkip from those IsTaskTypeAvailable allows, then sets
	/// target, time and reward for the tier. Only COLLECT_STARS can be filtered out, so at least
	/// seven of the nine types remain and the random index is always valid. Progress fields are not
	/// reset here.
	/// </summary>
	public void Init(GameTaskType typeToSkip , int difficulty)
	{
		List<GameTaskType> availableTypes = new List<GameTaskType>()
		{
			GameTaskType.COLLECT_SUIT_CLUBS,
			GameTaskType.COLLECT_SUIT_DIAMONDS,
			GameTaskType.COLLECT_SUIT_HEARTS,
			GameTaskType.COLLECT_SUIT_SPADES,
			GameTaskType.COLLECT_SUIT_HEARTS_DIAMONDS,
			GameTaskType.COLLECT_SUIT_SPADES_CLUBS,
			GameTaskType.COLLECT_STARS,
			GameTaskType.COLLECT_LOW_CARDS,
			GameTaskType.COLLECT_HIGHT_CARDS
		};
		
		if (availableTypes.Contains(typeToSkip))
		{
			availableTypes.Remove(typeToSkip);
		}
		
		// The index advances only when the item stays, because RemoveAt shifts the next item into
		// position i.
		for (int i = 0; i < availableTypes.Count; )
		{
			if (IsTaskTypeAvailable(availableTypes[i]))
			{
				++i;
			}
			else
			{
				availableTypes.RemoveAt(i);
			}
		}
		
		// The integer overload of Random.Range excludes its upper bound, so the result is an index
		// from 0 to Count-1.
		m_type = availableTypes[UnityEngine.Random.Range(0, availableTypes.Count)];
		
		m_difficulty = difficulty;
		// Tier 1 uses time 7200 and reward 5, with targets of 50 for one suit, 100 for two suits,
		// 70 low cards, 30 high cards and 10 stars. Tier 2 doubles the card targets and uses 15
		// stars. The last tier doubles them again and uses 25 stars.
		if (m_difficulty == 1)
		{
			m_activeTimeLeft = 7200;
			m_coinsReward = 5;
			if ( (m_type == GameTaskType.COLLECT_SUIT_CLUBS) ||
				(m_type == GameTaskType.COLLECT_SUIT_DIAMONDS) ||
				(m_type == GameTaskType.COLLECT_SUIT_HEARTS) ||
				(m_type == GameTaskType.COLLECT_SUIT_SPADES) )
			{
				m_need = 50;
			}
			else if ( (m_type == GameTaskType.COLLECT_SUIT_HEARTS_DIAMONDS) ||
				     (m_type == GameTaskType.COLLECT_SUIT_SPADES_CLUBS) )
			{
				m_need = 100;
			}
			else if (m_type == GameTaskType.COLLECT_LOW_CARDS)
			{
				m_need = 70;
			}
			else if (m_type == GameTaskType.COLLECT_HIGHT_CARDS)
			{
				m_need = 30;
			} 
			else if (m_type == GameTaskType.COLLECT_STARS)
			{
				m_need = 10;
			}
			else
			{
				CommonFunctions.myassert(false, string.Empty);
			}
		}
		else if (m_difficulty == 2)
		{
			m_activeTimeLeft = 14400;
			m_coinsReward = 10;
			if ( (m_type == GameTaskType.COLLECT_SUIT_CLUBS) ||
				(m_type == GameTaskType.COLLECT_SUIT_DIAMONDS) ||
				(m_type == GameTaskType.COLLECT_SUIT_HEARTS) ||
				(m_type == GameTaskType.COLLECT_SUIT_SPADES) )
			{
				m_need = 100;
			}
			else if ( (m_type == GameTaskType.COLLECT_SUIT_HEARTS_DIAMONDS) ||
					 (m_type == GameTaskType.COLLECT_SUIT_SPADES_CLUBS) )
			{
				m_need = 200;
			}	
			else if (m_type == GameTaskType.COLLECT_LOW_CARDS)
			{
				m_need = 140;
			}
			else if (m_type == GameTaskType.COLLECT_HIGHT_CARDS)
			{
				m_need = 60;
			}
			else if (m_type == GameTaskType.COLLECT_STARS)
			{
				m_need = 15;
			}
			else
			{
				CommonFunctions.myassert(false, string.Empty);
			}
		}
		else
		{
			// Any difficulty other than 1 or 2, including 0 or a negative value, lands in this top
			// tier.
			m_activeTimeLeft = 28800;
			m_coinsReward = 20;
			if ( (m_type == GameTaskType.COLLECT_SUIT_CLUBS) ||
				(m_type == GameTaskType.COLLECT_SUIT_DIAMONDS) ||
				(m_type == GameTaskType.COLLECT_SUIT_HEARTS) ||
				(m_type == GameTaskType.COLLECT_SUIT_SPADES) )
			{
				m_need = 200;
			}
			else if ( (m_type == GameTaskType.COLLECT_SUIT_HEARTS_DIAMONDS) ||
					 (m_type == GameTaskType.COLLECT_SUIT_SPADES_CLUBS) )
			{
				m_need = 400;
			}
			else if (m_type == GameTaskType.COLLECT_LOW_CARDS)
			{
				m_need = 280;
			}
			else if (m_type == GameTaskType.COLLECT_HIGHT_CARDS)
			{
				m_need = 120;
			}
			else if (m_type == GameTaskType.COLLECT_STARS)
			{
				m_need = 25;
			}
			else
			{
				CommonFunctions.myassert(false, string.Empty);
			}
		}
	}
	
	
	/// <summary>
	/// Only COLLECT_STARS can be unavailable. That happens when the highest available back id is at
	/// least gMapBacksCount and its highest available level is past half the back's level count.
	/// With 30 levels, level 16 makes it unavailable (16 &gt; 30/2 = 15), while level 15 does not.
	/// </summary>
	public bool IsTaskTypeAvailable(GameTaskType type)
	{
		if (type == GameTaskType.COLLECT_STARS)
		{
			int maxAvailableBack = CommonFunctions.GetMaxAvailableBackId();
			int levelsInBackMax = CommonFunctions.GetLevelsInLocationCount(maxAvailableBack);
			if (maxAvailableBack >= Globals.gMapBacksCount)
			{
				int maxAvailableLevel = CommonFunctions.GetMaxAvailableLevelOnBack(maxAvailableBack);
				if (maxAvailableLevel > levelsInBackMax / 2)
				{
					return false;
				}
			}
		}
		
		return true;
	}
	
	
	public void ApplayTaskToIcon(GameObject taskButton)
	{
		// Sprites are keyed by the same short codes used in serialization. The button needs a
		// child named icon that has an Image component.
		Dictionary<string, Sprite> images = Globals.gGameApp.GetAtlasedImagesFromPrefab("task_dialog_atlased_images");
		string type = GetTaskTypeStrByType(m_type);
		if (images.ContainsKey(type))
		{
			taskButton.transform.Find("icon").gameObject.GetComponent<Image>().sprite = images[type];
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
	}
	
	
	/// <summary>
	/// Inverse of GetTaskTypeStrByType. An unknown code passes false to myassert and falls back to
	/// COLLECT_SUIT_HEARTS.
	/// </summary>
	public static GameTaskType GetTaskTypeByStr(string type)
	{
		if (type == "csh")
		{
			return GameTaskType.COLLECT_SUIT_HEARTS;
		}
		else if (type == "css")
		{
			return GameTaskType.COLLECT_SUIT_SPADES;
		}
		else if (type == "csc")
		{
			return GameTaskType.COLLECT_SUIT_CLUBS;
		}
		else if (type == "csd")
		{
			return GameTaskType.COLLECT_SUIT_DIAMONDS;
		}
		else if (type == "cshd")
		{
			return GameTaskType.COLLECT_SUIT_HEARTS_DIAMONDS;
		}
		else if (type == "cssc")
		{
			return GameTaskType.COLLECT_SUIT_SPADES_CLUBS;
		}
		else if (type == "cs")
		{
			return GameTaskType.COLLECT_STARS;
		}
		else if (type == "cl")
		{
			return GameTaskType.COLLECT_LOW_CARDS;
		}
		else if (type == "ch")
		{
			return GameTaskType.COLLECT_HIGHT_CARDS;
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
			return GameTaskType.COLLECT_SUIT_HEARTS;
		}	
	}

	
	/// <summary>
	/// An unlisted value yields "unknown", which GetTaskTypeByStr in turn maps to
	/// COLLECT_SUIT_HEARTS.
	/// </summary>
	public static string GetTaskTypeStrByType(GameTaskType type)
	{
		if (type == GameTaskType.COLLECT_SUIT_HEARTS)
		{
			return "csh";
		}
		else if (type == GameTaskType.COLLECT_SUIT_SPADES)
		{
			return "css";
		}
		else if (type == GameTaskType.COLLECT_SUIT_CLUBS)
		{
			return "csc";
		}
		else if (type == GameTaskType.COLLECT_SUIT_DIAMONDS)
		{
			return "csd";
		}
		else if (type == GameTaskType.COLLECT_SUIT_HEARTS_DIAMONDS)
		{
			return "cshd";
		}
		else if (type == GameTaskType.COLLECT_SUIT_SPADES_CLUBS)
		{
			return "cssc";
		}
		else if (type == GameTaskType.COLLECT_STARS)
		{
			return "cs";
		}
		else if (type == GameTaskType.COLLECT_LOW_CARDS)
		{
			return "cl";
		}
		else if (type == GameTaskType.COLLECT_HIGHT_CARDS)
		{
			return "ch";
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
			return "unknown";
		}	
	}
	
	
	/// <summary>
	/// True only when the user's result from GetLevelResult(2, 10) is positive.
	/// </summary>
	public static bool IsGameTaskShouldBeEnabled()
	{
		if (Globals.gGameApp.User.GetLevelResult(2, 10) > 0)
		{
			return true;
		}
		return false;
	}

# endregion


# region Draw
	/// <summary>
	/// Leaves out the recent m_collectedLastTime count and clamps at 1, but not at 0. Example: need
	/// 50, have 30 and last time 5 give 25/50 = 0.5.
	/// </summary>
	public float GetProgress()
	{
		float progress = (float)(m_have - m_collectedLastTime) / (float)m_need;
		if (progress > 1.0f)
		{
			progress = 1.0f;
		}
		return progress;
	}
#endregion
}
