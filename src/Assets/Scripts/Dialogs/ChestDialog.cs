/*
 * Init parses a generated prize string into m_prize and shows the child of prize_root for each
 * prize name. OK then gives every prize and closes. By mapBackId it then either spends the chest
 * stars, or records the location chest or ends the adventure, before the map is updated or loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The star chest (mapBackId -1: opened on the map for Globals.gChestOpenStarsCount stars) and the chest after
// a location's last chest level or an adventure (mapBackId: that location, or 1000): shows the prize, gives
// it on OK and tells the map.
public class ChestDialog : Dialog
{
	GameObject m_okButton;

	int m_mapBackId;
	Dictionary<string, int> m_prize = new Dictionary<string, int>();

	void Awake()
	{
		m_dialogType = DialogTypes.CHEST_DIALOG;
	}

	public void Init(int mapBackId)
	{
		m_mapBackId = mapBackId;

		m_okButton = transform.Find("button_ok").gameObject;
		Button okButton = m_okButton.GetComponent<Button>();
		okButton.onClick.AddListener(ButtonPress);
		CommonFunctions.DisableButtonOverDownColors(okButton);
		CommonFunctions.SetButtonText(m_okButton, Globals.gGameApp.GetGameText(8));

		transform.Find("header").GetComponent<Text>().text = Globals.gGameApp.GetGameText(39);

		// The string alternates names and counts: "coins 100 booster_bomb 2" gives coins 100 and
		// booster_bomb 2. A lone last word is skipped, a repeated name keeps its last count, and a
		// count that is not a number throws.
		string[] prizeWords = CommonFunctions.GenerateChestPrizeStr(mapBackId != -1).Split(' ');
		for (int i = 0; i + 1 < prizeWords.Length; i += 2)
		{
			m_prize[prizeWords[i]] = int.Parse(prizeWords[i + 1]);
		}

		foreach (Transform prizeItem in transform.Find("prize_root"))
		{
			bool inPrize = m_prize.ContainsKey(prizeItem.name);
			prizeItem.gameObject.SetActive(inPrize);
			if (inPrize)
			{
				prizeItem.Find("text_label").GetComponent<Text>().text = "+" + m_prize[prizeItem.name];
			}
		}
	}

	void GivePrize()
	{
		User user = Globals.gGameApp.User;
		foreach (KeyValuePair<string, int> item in m_prize)
		{
			// "coins" adds coins; every other name changes an ability count.
			if (item.Key == "coins")
			{
				user.AddCoins(item.Value);
			}
			else
			{
				user.ChangeAbilitiesCount(item.Key, item.Value);
			}
		}
	}

	public override void HandleButtonPress(GameObject gameObj)
	{
		if (gameObj != m_okButton)
		{
			CommonFunctions.myassert(false, string.Empty);
			return;
		}

		GivePrize();
		Close();

		MapBoard mapBoard = Globals.gGameApp.m_board as MapBoard;
		if (m_mapBackId == -1)
		{
			Globals.gGameApp.User.ChangeChestStarsCount(-Globals.gChestOpenStarsCount);
			if (mapBoard != null)
			{
				mapBoard.UpdateChestButtonText();
			}
			return;
		}

		if (m_mapBackId == 1000)
		{
			Globals.gActiveAdventure = null;
			Globals.gGameApp.User.DeleteAdventureInfo(true);
		}
		else
		{
			Globals.gGameApp.User.SetFlag("level_chest", m_mapBackId.ToString());
		}

		// Away from the map, the map scene is loaded 0.8 s later with the dark image kept; on the
		// map it is updated in place.
		if (mapBoard == null)
		{
			Globals.gGameApp.m_board.m_needHideDialogDarkImageOnCloseAllDialogs = false;
			LeanTween.delayedCall(0.8f, () =>
			{
				Globals.gGameApp.StartLoadScene("map");
			});
		}
		else if (m_mapBackId == 1000)
		{
			mapBoard.AdventureChestPrizeTaken();
		}
		else
		{
			mapBoard.HideLastLevelChestButton(1.0f);
		}
	}
}
