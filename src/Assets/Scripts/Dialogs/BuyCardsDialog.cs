/*
 * Drives one dialog object through two modes. Init wires the buttons, writes the level header and
 * enters lose mode. SwitchToLoseDialogMode(false), called after giving up or from outside, turns
 * the same object into the level-start dialog. Every button shares the ButtonPress listener, and
 * HandleButtonPress tells them apart by object identity, so Init must run before any press.
 * Booster choices live in the static Globals.gNeed*CardsOnGameBoard counters rather than in the
 * dialog: the play button takes them from the user's stock before loading the level, and close
 * resets them to zero.
 */
using UnityEngine;
using UnityEngine.UI;

// The level-start dialog (from the map: level, fairy phrase, pre-level boosters, play) and the lose dialog
// (empty deck in a level: buy 5 cards, or complete the extra task for coins, or give the level up; after
// giving up it turns into the level-start dialog again, to restart the level or go back to the map).
public class BuyCardsDialog : Dialog
{
	/// <summary>
	/// The order ties each name to m_boosterButtons by index. A name is also the child's name under
	/// "boosters", a key of the user's ability counts, and the key that GetSelectedBoosters maps to
	/// a global.
	/// </summary>
	readonly string[] m_boosterNames = { "booster_jokers", "booster_bomb", "booster_rocket" };

	GameObject m_playButton;
	GameObject m_closeButton;
	GameObject m_adButton;
	GameObject m_buyButton;
	GameObject m_giveUpButton;
	GameObject m_skipTaskButton;
	GameObject[] m_boosterButtons = new GameObject[3];

	GameObject m_fairyObj;
	Text m_bubbleText;

	int m_buyCardsUseId;
	/// <summary>
	/// null means the level has no extra task, so lose mode shows the buy button; otherwise it
	/// shows the skip-task button.
	/// </summary>
	LevelAdditionalTask m_additionalTask;
	bool m_buy5CardsTutor = false;

	void Awake()
	{
		m_dialogType = DialogTypes.BUY_CARDS_DIALOG;
	}

	/// <summary>
	/// The bubble appears 0.2 s after the show animation ends: with the defaults (time 1, delay 0)
	/// that is at 1.2 s.
	/// </summary>
	public override void Show(float time = 1.0f, float delay = 0.0f, string specialMarker = "")
	{
		base.Show(time, delay);

		ShowBubble(delay + time + 0.2f);
	}

	public override void Close(float time = 1.0f, float delay = 0.0f)
	{
		m_onClose = true;

		HideBubble(delay);

		// The base close starts 0.2 s later and still applies its own delay: Close() hides the
		// bubble at 0 and starts closing at 0.2 s.
		LeanTween.delayedCall(0.2f, () =>
		{
			base.Close(time, delay);
		});
	}

	public void Init(int buyCardsUseId, LevelAdditionalTask additionalTask)
	{
		m_buyCardsUseId = buyCardsUseId;
		m_additionalTask = additionalTask;

		InitButtons();

		m_bubbleText = transform.Find("bubble_root").Find("bubble_text").GetComponent<Text>();
		// The raw board id is shown for the adventure map (1000) or for a board beyond the
		// location's level count. In a 20-level location, board 25 shows "25", while board 5 gets
		// the linear id string from DevToDevRealization.
		bool ownNumber = Globals.gMapBackdId == 1000 || Globals.gGameBoardId > CommonFunctions.GetLevelsInLocationCount(Globals.gMapBackdId);
		string levelNumber = ownNumber ? Globals.gGameBoardId.ToString() : DevToDevRealization.GetLevelLinearStrIdForProgresionEvent(Globals.gMapBackdId, Globals.gGameBoardId);
		transform.Find("header").GetComponent<Text>().text = string.Format(Globals.gGameApp.GetGameText(1100), levelNumber);

		SwitchToLoseDialogMode(true);
	}

	void InitButtons()
	{
		m_playButton = InitButton("button_play", 1101);
		m_closeButton = InitButton("button_close", -1);
		m_adButton = InitButton("button_ad", 1106);
		m_buyButton = InitButton("button_buy", 1102);
		m_giveUpButton = InitButton("button_give_up", 1104);
		m_skipTaskButton = InitButton("button_skip_task", 1105);

		for (int i = 0; i < m_boosterNames.Length; i++)
		{
			m_boosterButtons[i] = InitButton("boosters/" + m_boosterNames[i], -1);
		}

		CreateNewYearImageOnButton(m_playButton);
	}

	/// <summary>
	/// textId -1 leaves the button's own text, as for the close and booster buttons. The named
	/// child must exist, or Find returns null and the next line throws.
	/// </summary>
	GameObject InitButton(string name, int textId)
	{
		GameObject buttonObj = transform.Find(name).gameObject;
		Button button = buttonObj.GetComponent<Button>();
		button.onClick.AddListener(ButtonPress);
		CommonFunctions.DisableButtonOverDownColors(button);
		if (textId != -1)
		{
			CommonFunctions.SetButtonText(buttonObj, Globals.gGameApp.GetGameText(textId));
		}
		return buttonObj;
	}

	/// <summary>
	/// Lose mode shows give-up, plus either buy or skip-task. Start mode shows play, close and the
	/// boosters, and the ad button only on the map when GameApp asks for it. The lose branch
	/// returns before any fairy or booster work.
	/// </summary>
	public void SwitchToLoseDialogMode(bool loseMode)
	{
		bool onMap = Globals.gGameApp.m_board.GetBoardType() == BoardType.MAP_BOARD;

		m_playButton.SetActive(!loseMode);
		m_closeButton.SetActive(!loseMode);
		m_adButton.SetActive(!loseMode && onMap && Globals.gGameApp.IsShowAdShouldBeShownInLevelStartDialog());
		m_buyButton.SetActive(loseMode && m_additionalTask == null);
		m_giveUpButton.SetActive(loseMode);
		m_skipTaskButton.SetActive(loseMode && m_additionalTask != null);
		transform.Find("boosters").gameObject.SetActive(!loseMode);

		if (loseMode)
		{
			int cost = CommonFunctions.GetBuyCardsCostByUseId(m_buyCardsUseId);
			// A cost of 0 or less shows text 1103 in place of a number, and a buy press then takes
			// no coins.
			SetCostText(m_buyButton, cost > 0 ? cost.ToString() : Globals.gGameApp.GetGameText(1103));
			if (m_additionalTask != null)
			{
				SetCostText(m_skipTaskButton, CommonFunctions.GetSkipTaskCost(m_additionalTask.m_values.Count).ToString());
			}
			m_bubbleText.text = CommonFunctions.AddSpacesForJapanesLangStr(FairyPhrases.GetPhraseText(
				m_additionalTask != null ? FairyPhrasesTypes.BUY_5_CARDS_NOT_COMPLETE_TASK : FairyPhrasesTypes.BUY_5_CARDS), 2);
			return;
		}

		// Created only once; if CreateFairyLoseObj already made the lose fairy, no start fairy is
		// added.
		if (m_fairyObj == null)
		{
			m_fairyObj = CreateFairy(Globals.gGameApp.m_fairyStartObj, new Vector3(-12, 43, 10));
		}

		// LEVEL_RESTART stays when not on the map, that is after giving up in a level. On the map
		// the stars choose: 3 or more means passed with 3 stars, 1 or 2 means passed without, and
		// 0 or less means unopened.
		FairyPhrasesTypes phrase = FairyPhrasesTypes.LEVEL_RESTART;
		if (onMap)
		{
			int levelResult = Globals.gGameApp.User.GetLevelResult(Globals.gMapBackdId, Globals.gGameBoardId);
			phrase = levelResult >= 3 ? FairyPhrasesTypes.LEVEL_START_PASSED_3_STAR_LEVEL :
				levelResult > 0 ? FairyPhrasesTypes.LEVEL_START_PASSED_NOT_3_STAR_LEVEL : FairyPhrasesTypes.LEVEL_START_UNOPENED_LEVEL;
		}
		m_bubbleText.text = CommonFunctions.AddSpacesForJapanesLangStr(FairyPhrases.GetPhraseText(phrase), 2);

		// A booster whose tutorial is due is topped up to 1 when the user has none, and it is
		// preselected. This repeats each time start mode is entered.
		for (int i = 0; i < m_boosterNames.Length; i++)
		{
			if (CommonFunctions.IsNeedBoosterTutorialOnLevelStartDialog(m_boosterNames[i], Globals.gMapBackdId, Globals.gGameBoardId))
			{
				if (Globals.gGameApp.User.GetAbilitiesCount(m_boosterNames[i]) <= 0)
				{
					Globals.gGameApp.User.ChangeAbilitiesCount(m_boosterNames[i], 1);
				}
				SetSelectedBoosters(m_boosterNames[i], 1);
			}
		}
		UpdateBoostersCountText();
	}

	void SetCostText(GameObject buttonObj, string text)
	{
		buttonObj.transform.Find("text_label_2").GetComponent<Text>().text = text;
	}

	GameObject CreateFairy(GameObject prefab, Vector3 pos)
	{
		GameObject fairyObj = Instantiate(prefab);
		fairyObj.transform.SetParent(gameObject.transform, false);
		fairyObj.transform.localPosition = pos;
		fairyObj.transform.localScale = new Vector3(1, 1, 1);
		CommonFunctions.ApplayScaleToPSObjects(fairyObj, Globals.gNeedDlgLayerScale);
		return fairyObj;
	}

	public void CreateFairyLoseObj()
	{
		m_fairyObj = CreateFairy(Globals.gGameApp.m_fairyLoseObj, new Vector3(-15, -10, 10));
		CommonFunctions.EnableNeedCrownImageOnLoseExitFairy(m_fairyObj, CommonFunctions.GetCrownValueOnStartLevel());
	}

	public void MakeBuy5CardsTutorAction()
	{
		m_buy5CardsTutor = true;
		m_giveUpButton.SetActive(false);
		Globals.gGameApp.CreateTutorialDialog("buy_5_cards", 1.0f);
	}

	/// <summary>
	/// Smooth mode fades the text's CanvasGroup out over 0.25 s, swaps the text while it is
	/// invisible and fades it back in, 0.5 s in all.
	/// </summary>
	public void ChangeBubbleTextForTip(string text, bool smooth)
	{
		if (m_onClose)
		{
			return;
		}

		if (!smooth)
		{
			m_bubbleText.text = CommonFunctions.AddSpacesForJapanesLangStr(text, 2);
			return;
		}

		float hideTextTime = 0.25f;
		LeanTween.alphaCanvas(m_bubbleText.GetComponent<CanvasGroup>(), 0, hideTextTime);
		LeanTween.delayedCall(hideTextTime, () =>
		{
			LeanTween.alphaCanvas(m_bubbleText.GetComponent<CanvasGroup>(), 1, hideTextTime);
			m_bubbleText.text = CommonFunctions.AddSpacesForJapanesLangStr(text, 2);
		});
	}

	/// <summary>
	/// The label shows how many the user owns, not how many are selected; the "selected" child
	/// shows the selection.
	/// </summary>
	public void UpdateBoostersCountText()
	{
		for (int i = 0; i < m_boosterNames.Length; i++)
		{
			GameObject buttonObj = m_boosterButtons[i];
			bool available = CommonFunctions.IsBoosterAvailableOnLevelStartDialog(m_boosterNames[i], Globals.gMapBackdId, Globals.gGameBoardId);
			CommonFunctions.SetButtonText(buttonObj, Globals.gGameApp.User.GetAbilitiesCount(m_boosterNames[i]).ToString());
			CommonFunctions.SetButtonBoosterLockedState(buttonObj, !available);
			buttonObj.transform.Find("selected").gameObject.SetActive(GetSelectedBoosters(m_boosterNames[i]) > 0);
		}
	}

	static int GetSelectedBoosters(string boosterName)
	{
		if (boosterName == "booster_jokers")
		{
			return Globals.gNeedJockerCardsOnGameBoard;
		}
		if (boosterName == "booster_bomb")
		{
			return Globals.gNeedBombCardsOnGameBoard;
		}
		return Globals.gNeedRocketCardsOnGameBoard;
	}

	static void SetSelectedBoosters(string boosterName, int count)
	{
		if (boosterName == "booster_jokers")
		{
			Globals.gNeedJockerCardsOnGameBoard = count;
		}
		else if (boosterName == "booster_bomb")
		{
			Globals.gNeedBombCardsOnGameBoard = count;
		}
		else
		{
			Globals.gNeedRocketCardsOnGameBoard = count;
		}
	}

	void ClearSelectedBoosters()
	{
		foreach (string boosterName in m_boosterNames)
		{
			SetSelectedBoosters(boosterName, 0);
		}
	}

	/// <summary>
	/// Checks run in this order: locked shows info dialog 17, selected is cleared, owned is
	/// selected once, and none owned opens the store. A selection is at most 1, and stock is not
	/// touched until play.
	/// </summary>
	void PressBooster(string boosterName)
	{
		if (!CommonFunctions.IsBoosterAvailableOnLevelStartDialog(boosterName, Globals.gMapBackdId, Globals.gGameBoardId))
		{
			Globals.gGameApp.CreateInfoDialog(17);
		}
		else if (GetSelectedBoosters(boosterName) > 0)
		{
			SetSelectedBoosters(boosterName, 0);
		}
		else if (Globals.gGameApp.User.GetAbilitiesCount(boosterName) > 0)
		{
			SetSelectedBoosters(boosterName, 1);
		}
		else
		{
			Globals.gGameApp.CreateStoreDialog();
		}
		UpdateBoostersCountText();
	}

	void LeaveLevel(string sceneName)
	{
		Close();
		MusicManager.Instance.m_needMusicVolumeMult2 = 1.0f;
		Globals.gGameApp.m_board.m_needHideDialogDarkImageOnCloseAllDialogs = false;
		LeanTween.delayedCall(0.8f, () =>
		{
			Globals.gGameApp.StartLoadScene(sceneName);
		});
	}

	public override void HandleButtonPress(GameObject gameObj)
	{
		User user = Globals.gGameApp.User;
		int boosterId = System.Array.IndexOf(m_boosterButtons, gameObj);

		if (gameObj == m_playButton)
		{
			// Without a heart the press does nothing and the selections stay.
			if (!user.IsHaveHeart())
			{
				return;
			}

			foreach (string boosterName in m_boosterNames)
			{
				if (GetSelectedBoosters(boosterName) > 0)
				{
					user.ChangeAbilitiesCount(boosterName, -GetSelectedBoosters(boosterName));
				}
			}
			LeaveLevel("game");
		}
		else if (gameObj == m_closeButton)
		{
			// Selections are dropped so they do not stay in the globals. On the map the dialog
			// just closes; in a level (start mode after giving up) it leaves for the map.
			ClearSelectedBoosters();
			if (Globals.gGameApp.m_board.GetBoardType() == BoardType.MAP_BOARD)
			{
				Close();
			}
			else
			{
				LeaveLevel("map");
			}
		}
		else if (gameObj == m_adButton)
		{
			m_adButton.SetActive(false);
			Globals.gGameApp.StartShowAd(false);
		}
		else if (boosterId >= 0)
		{
			PressBooster(m_boosterNames[boosterId]);
		}
		else if (gameObj == m_buyButton)
		{
			int cost = CommonFunctions.GetBuyCardsCostByUseId(m_buyCardsUseId);
			if (cost > 0)
			{
				if (!user.IsHaveCoins(cost))
				{
					return;
				}
				user.DecCoins(cost, "buy_5_cards");
			}

			if (m_buy5CardsTutor)
			{
				user.SetFlag("was_buy_5_card_tutor", "yes");
				Dialog tutorDialog = Globals.gGameApp.GetDialog(DialogTypes.TUTORIAL_DIALOG);
				if (tutorDialog != null)
				{
					tutorDialog.Close();
				}
			}

			// The cast needs the current board to be a GameBoard, or this call throws.
			Close();
			(Globals.gGameApp.m_board as GameBoard).AddCardsFromBuyDialog(Globals.gBuyCardsOnEndCount, true);
		}
		else if (gameObj == m_skipTaskButton)
		{
			// m_additionalTask is non-null here, since the skip button is shown only when a task
			// exists; the cost is computed from its count of values.
			int cost = CommonFunctions.GetSkipTaskCost(m_additionalTask.m_values.Count);
			if (!user.IsHaveCoins(cost))
			{
				return;
			}
			user.DecCoins(cost, "skip_task");

			Close();
			MusicManager.Instance.m_needMusicVolumeMult2 = 1.0f;
			(Globals.gGameApp.m_board as GameBoard).SkipTask();
		}
		else if (gameObj == m_giveUpButton)
		{
			SoundsManager.Instance.PlaySound("level_failed");
			user.LevelLoss(Globals.gMapBackdId, Globals.gGameBoardId);
			// Records the loss, then turns this same dialog into start mode: the phrase becomes
			// LEVEL_RESTART and close leads to the map.
			SwitchToLoseDialogMode(false);
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
	}
}
