/*
 * Builds the game board's heads-up display and handles its per-frame click input, combo scoring
 * and a blinking tip. Layout is done in the HUD layer's local space, centred on the origin, so
 * -gGameHeight/2 is the bottom edge; every HUD piece is scaled by gNeedHudScale. Input checks run
 * in a fixed order: cards first, then the deck, then undo, and the first one that handles a click
 * ends it. Combo methods share m_aciveComboLenght, m_scores and m_starsPanel, and m_starsPanel is
 * only assigned in CreateHudButtons, so that method must run before any combo update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class GameBoard : BaseBoard
{

	/// <summary>
	/// Creates every HUD object in one pass. The cheat blocks chain off each other's positions, so
	/// their order matters. All buttons are wired to the same ButtonPress handler.
	/// </summary>
	private void CreateHudButtons()
	{
		GameObject buttonPref = Resources.Load("prefabs/button_with_text") as GameObject;
		// The panel width is the game width divided by the HUD scale, so it spans the full screen
		// after the scale set below. For example, a width of 1080 at scale 0.5 builds a 2160-wide
		// panel that renders 1080 wide.
		GameObject hud = Globals.gGameApp.CreatePanelFromLeftMiddlRightParts(m_mapAtlasedImages, "hud_bottom_left_part", "hud_bottom_middle_part", "hud_bottom_right_part",
			(int)Math.Ceiling((Globals.gGameWidth / Globals.gNeedHudScale)));
		hud.name = "hud_bottom_panel";
		hud.transform.SetParent(m_hudLayer.transform);
		Vector2 size = hud.GetComponent<RectTransform>().sizeDelta;
		// Raises the panel by half its scaled height so its bottom edge sits on the screen's
		// bottom edge.
		hud.transform.localPosition = new Vector3(0f, -Globals.gGameHeight / 2 + size.y * Globals.gNeedHudScale / 2f, 0f);
		hud.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1f);

		GameObject bottomHudElement = new GameObject("hud_bottom_element");
		var bottomHudElementImage = bottomHudElement.AddComponent<UnityEngine.UI.Image>();
		bottomHudElementImage.sprite = m_mapAtlasedImages["hud_bottom_element"];
		bottomHudElementImage.SetNativeSize();
		bottomHudElement.transform.SetParent(hud.transform);
		// This is a child of the scaled panel, so its offsets are in unscaled panel units: 20
		// units below the panel's top edge.
		bottomHudElement.transform.localPosition = new Vector3(0f, size.y / 2f - 20f, 0f);
		bottomHudElement.transform.localScale = new Vector3(1f, 1f, 1f);

		m_optionsButton = Instantiate(buttonPref);
		m_optionsButton.transform.SetParent(m_hudLayer.transform);
		m_optionsButton.GetComponent<Image>().sprite = m_gameboardAtlasedImages["options"];
		m_optionsButton.GetComponent<Image>().SetNativeSize();
		Vector2 optSize = m_optionsButton.GetComponent<RectTransform>().sizeDelta;
		// Left edge plus half the scaled button width plus a scaled margin of 46, and 258 scaled
		// units above the bottom. CalcGameDeckPosition uses the same 258 offset.
		m_optionsButton.transform.localPosition = new Vector3(-Globals.gGameWidth / 2 + optSize.x * Globals.gNeedHudScale / 2f + 46f * Globals.gNeedHudScale,
			-Globals.gGameHeight / 2 + optSize.y * Globals.gNeedHudScale / 2f + 258f * Globals.gNeedHudScale, 0f);
		m_optionsButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1f);

		// A single space is written so the prefab's label shows no visible text.
		CommonFunctions.SetButtonText(m_optionsButton, " ");
		Button button = m_optionsButton.GetComponent<Button>();
		button.onClick.AddListener(ButtonPress);
		CommonFunctions.DisableButtonOverDownColors(button);
		if (Globals.gNeedCheatButtons)
		{
			// Each cheat button is stacked one button height plus 30 above the previous one. The
			// first is also shifted 200 left of the options button.
			Vector3 pos = m_optionsButton.transform.position;
			m_cheatsButton = Instantiate(buttonPref);
			m_cheatsButton.transform.SetParent(m_overCardsAndHudLayer.transform);
			m_cheatsButton.GetComponent<Image>().sprite = null;
			m_cheatsButton.GetComponent<RectTransform>().sizeDelta = new Vector3(200 * Globals.gNeedHudScale, 80 * Globals.gNeedHudScale, 1f);
			Vector2 buttonSize = m_cheatsButton.GetComponent<RectTransform>().sizeDelta;
			m_cheatsButton.transform.localPosition = new Vector3(pos.x - 200, pos.y + buttonSize.y + 30, 0);
			m_cheatsButton.transform.Find("text_label").GetComponent<Text>().color = new Color(1, 0, 0);
			m_cheatsButton.transform.Find("text_label").GetComponent<RectTransform>().sizeDelta = new Vector3(200, 80, 1);
			m_cheatsButton.GetComponent<Button>().onClick.AddListener(ButtonPress);
			UpdateCheatButtonText();
		}

		// Reads m_cheatsButton from the block above, so this block cannot be moved ahead of it.
		if (Globals.gNeedCheatButtons)
		{
			Vector3 pos = m_cheatsButton.transform.position;
			m_cheatsPassLevelButton = Instantiate(buttonPref);
			m_cheatsPassLevelButton.transform.SetParent(m_overCardsAndHudLayer.transform);
			m_cheatsPassLevelButton.GetComponent<Image>().sprite = null;
			m_cheatsPassLevelButton.GetComponent<RectTransform>().sizeDelta = new Vector3(200 * Globals.gNeedHudScale, 80 * Globals.gNeedHudScale, 1f);
			Vector2 buttonSize = m_cheatsPassLevelButton.GetComponent<RectTransform>().sizeDelta;
			m_cheatsPassLevelButton.transform.localPosition = new Vector3(pos.x, pos.y + buttonSize.y + 30, 0);
			m_cheatsPassLevelButton.transform.Find("text_label").GetComponent<Text>().color = new Color(1, 0, 0);
			m_cheatsPassLevelButton.transform.Find("text_label").GetComponent<RectTransform>().sizeDelta = new Vector3(200, 80, 1);
			m_cheatsPassLevelButton.GetComponent<Button>().onClick.AddListener(ButtonPress);
			CommonFunctions.SetButtonText(m_cheatsPassLevelButton, "Pass Level", 35);
		}
		if (Globals.gNeedCheatButtons)
		{
			Vector3 pos = m_cheatsPassLevelButton.transform.position;
			m_cheatsLoseLevelButton = Instantiate(buttonPref);
			m_cheatsLoseLevelButton.transform.SetParent(m_overCardsAndHudLayer.transform);
			m_cheatsLoseLevelButton.GetComponent<Image>().sprite = null;
			m_cheatsLoseLevelButton.GetComponent<RectTransform>().sizeDelta = new Vector3(200 * Globals.gNeedHudScale, 80 * Globals.gNeedHudScale, 1f);
			Vector2 buttonSize = m_cheatsLoseLevelButton.GetComponent<RectTransform>().sizeDelta;
			m_cheatsLoseLevelButton.transform.localPosition = new Vector3(pos.x, pos.y + buttonSize.y + 30, 0);
			m_cheatsLoseLevelButton.transform.Find("text_label").GetComponent<Text>().color = new Color(1, 0, 0);
			m_cheatsLoseLevelButton.transform.Find("text_label").GetComponent<RectTransform>().sizeDelta = new Vector3(200, 80, 1);
			m_cheatsLoseLevelButton.GetComponent<Button>().onClick.AddListener(ButtonPress);
			CommonFunctions.SetButtonText(m_cheatsLoseLevelButton, "Lose Level", 35);
		}
		if (Globals.gNeedCheatButtons)
		{
			Vector3 pos = m_cheatsLoseLevelButton.transform.position;
			m_testLevelButton = Instantiate(buttonPref);
			m_testLevelButton.transform.SetParent(m_overCardsAndHudLayer.transform);
			m_testLevelButton.GetComponent<Image>().sprite = null;
			m_testLevelButton.GetComponent<RectTransform>().sizeDelta = new Vector3(200 * Globals.gNeedHudScale, 80 * Globals.gNeedHudScale, 1f);
			Vector2 buttonSize = m_testLevelButton.GetComponent<RectTransform>().sizeDelta;
			m_testLevelButton.transform.localPosition = new Vector3(pos.x, pos.y + buttonSize.y + 30, 0);
			m_testLevelButton.transform.Find("text_label").GetComponent<Text>().color = new Color(1, 0, 0);
			m_testLevelButton.transform.Find("text_label").GetComponent<RectTransform>().sizeDelta = new Vector3(200, 80, 1);
			m_testLevelButton.GetComponent<Button>().onClick.AddListener(ButtonPress);
			CommonFunctions.SetButtonText(m_testLevelButton, "test Level", 35);

			m_testLevelSuperSpeedButton = Instantiate(buttonPref);
			m_testLevelSuperSpeedButton.transform.SetParent(m_overCardsAndHudLayer.transform);
			m_testLevelSuperSpeedButton.GetComponent<Image>().sprite = null;
			m_testLevelSuperSpeedButton.GetComponent<RectTransform>().sizeDelta = new Vector3(200 * Globals.gNeedHudScale, 80 * Globals.gNeedHudScale, 1f);
			// Reuses the lose-level position with twice the step, which places this button
			// directly above the test-level button.
			m_testLevelSuperSpeedButton.transform.localPosition = new Vector3(pos.x, pos.y + 2 * buttonSize.y + 60, 0);
			m_testLevelSuperSpeedButton.transform.Find("text_label").GetComponent<Text>().color = new Color(1, 0, 0);
			m_testLevelSuperSpeedButton.transform.Find("text_label").GetComponent<RectTransform>().sizeDelta = new Vector3(200, 80, 1);
			m_testLevelSuperSpeedButton.GetComponent<Button>().onClick.AddListener(ButtonPress);
			CommonFunctions.SetButtonText(m_testLevelSuperSpeedButton, "test Level super speed", 31);
		}
		HideOptionsButtons(false);

		// The booster row is the screen width minus a scaled margin on each side, split into four
		// equal integer slots. Slot k is centred at leftEdge + k*dist - dist/2. At width 1080 and
		// scale 1: offset 100, dist 880/4 = 220, slot 1 at -330, slot 4 at 330.
		int buttonsDistOffset = (int)(100 * Globals.gNeedHudScale);
		int buttonsDist = (Globals.gGameWidth - buttonsDistOffset * 2) / 4;
		m_boosterShowCardsButton = Instantiate(buttonPref);
		m_boosterShowCardsButton.transform.SetParent(m_hudLayer.transform);
		m_boosterShowCardsButton.GetComponent<Image>().sprite = m_gameboardAtlasedImages["booster_show_cards"];
		m_boosterShowCardsButton.GetComponent<Image>().SetNativeSize();
		// Show-cards takes the fourth, rightmost slot even though it is created first.
		m_boosterShowCardsButton.transform.localPosition = new Vector3(-(Globals.gGameWidth - buttonsDistOffset * 2) / 2 + 4 * buttonsDist - buttonsDist / 2, -Globals.gGameHeight / 2 + 100f * Globals.gNeedHudScale,
			0f);
		m_boosterShowCardsButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1f);


		CommonFunctions.SetButtonText(m_boosterShowCardsButton, " ");
		button = m_boosterShowCardsButton.GetComponent<Button>();
		button.onClick.AddListener(ButtonPress);
		CommonFunctions.DisableButtonOverDownColors(button);
		// The returned counter Text is kept in a field so the count can be changed later.
		m_boosterShowCardsText = AddCounterToAbilityBtn(m_boosterShowCardsButton);
		// Only the unavailable case writes the availability flag, clearing it. When the booster is
		// available the flag keeps whatever value it already had.
		if (!CommonFunctions.IsBoosterAvailableOnLevelStartDialog("show_cards", m_mapBackObjId, m_levelId))
		{
			CommonFunctions.SetButtonBoosterLockedState(m_boosterShowCardsButton, true);
			m_boosterShowCardsAvailable = false;
		}
		else
		{
			CommonFunctions.SetButtonBoosterLockedState(m_boosterShowCardsButton, false);
		}


		//---------- replace cards
		m_boosterReplaceCardsButton = Instantiate(buttonPref);
		m_boosterReplaceCardsButton.transform.SetParent(m_hudLayer.transform);
		m_boosterReplaceCardsButton.GetComponent<Image>().sprite = m_gameboardAtlasedImages["booster_replace_cards"];
		m_boosterReplaceCardsButton.GetComponent<Image>().SetNativeSize();
		// Replace-cards takes slot 1, the leftmost.
		m_boosterReplaceCardsButton.transform.localPosition = new Vector3(-(Globals.gGameWidth - buttonsDistOffset * 2) / 2 + buttonsDist - buttonsDist / 2, -Globals.gGameHeight / 2 + 100f * Globals.gNeedHudScale,
			0f);
		m_boosterReplaceCardsButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1f);


		CommonFunctions.SetButtonText(m_boosterReplaceCardsButton, " ");
		button = m_boosterReplaceCardsButton.GetComponent<Button>();
		button.onClick.AddListener(ButtonPress);
		CommonFunctions.DisableButtonOverDownColors(button);
		m_boosterReplaceCardsText = AddCounterToAbilityBtn(m_boosterReplaceCardsButton);
		if (!CommonFunctions.IsBoosterAvailableOnLevelStartDialog("replace_cards", m_mapBackObjId, m_levelId))
		{
			CommonFunctions.SetButtonBoosterLockedState(m_boosterReplaceCardsButton, true);
			m_boosterReplaceCardsAvailable = false;
		}
		else
		{
			CommonFunctions.SetButtonBoosterLockedState(m_boosterReplaceCardsButton, false);
		}


		//-------------- remove cards

		m_boosterRemoveCardsButton = Instantiate(buttonPref);
		m_boosterRemoveCardsButton.transform.SetParent(m_hudLayer.transform);
		m_boosterRemoveCardsButton.GetComponent<Image>().sprite = m_gameboardAtlasedImages["booster_remove_cards"];
		m_boosterRemoveCardsButton.GetComponent<Image>().SetNativeSize();
		// Remove-cards takes slot 2.
		m_boosterRemoveCardsButton.transform.localPosition = new Vector3(-(Globals.gGameWidth - buttonsDistOffset * 2) / 2 + 2 * buttonsDist - buttonsDist / 2, -Globals.gGameHeight / 2 + 100f * Globals.gNeedHudScale,
			0f);
		m_boosterRemoveCardsButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1f);


		CommonFunctions.SetButtonText(m_boosterRemoveCardsButton, " ");
		button = m_boosterRemoveCardsButton.GetComponent<Button>();
		button.onClick.AddListener(ButtonPress);
		CommonFunctions.DisableButtonOverDownColors(button);
		m_boosterRemoveCardsText = AddCounterToAbilityBtn(m_boosterRemoveCardsButton);
		if (!CommonFunctions.IsBoosterAvailableOnLevelStartDialog("remove_cards", m_mapBackObjId, m_levelId))
		{
			CommonFunctions.SetButtonBoosterLockedState(m_boosterRemoveCardsButton, true);
			m_boosterRemoveCardsAvailable = false;
		}
		else
		{
			CommonFunctions.SetButtonBoosterLockedState(m_boosterRemoveCardsButton, false);
		}

		//-------------- mix cards
		m_boosterMixCardsButton = Instantiate(buttonPref);
		m_boosterMixCardsButton.transform.SetParent(m_hudLayer.transform);
		m_boosterMixCardsButton.GetComponent<Image>().sprite = m_gameboardAtlasedImages["booster_mix_cards"];
		m_boosterMixCardsButton.GetComponent<Image>().SetNativeSize();
		// Mix-cards takes slot 3.
		m_boosterMixCardsButton.transform.localPosition = new Vector3(-(Globals.gGameWidth - buttonsDistOffset * 2) / 2 + 3 * buttonsDist - buttonsDist / 2, -Globals.gGameHeight / 2 + 100f * Globals.gNeedHudScale,
			0f);
		m_boosterMixCardsButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1f);

		CommonFunctions.SetButtonText(m_boosterMixCardsButton, " ");
		button = m_boosterMixCardsButton.GetComponent<Button>();
		button.onClick.AddListener(ButtonPress);
		CommonFunctions.DisableButtonOverDownColors(button);
		m_boosterMixCardsText = AddCounterToAbilityBtn(m_boosterMixCardsButton);
		if (!CommonFunctions.IsBoosterAvailableOnLevelStartDialog("mix_cards", m_mapBackObjId, m_levelId))
		{
			CommonFunctions.SetButtonBoosterLockedState(m_boosterMixCardsButton, true);
			m_boosterMixCardsAvailable = false;
		}
		else
		{
			CommonFunctions.SetButtonBoosterLockedState(m_boosterMixCardsButton, false);
		}

		m_deckBack = new GameObject("deck_back");
		var deckBackImage = m_deckBack.AddComponent<UnityEngine.UI.Image>();
		deckBackImage.sprite = m_gameboardAtlasedImages["deck_frame"];
		deckBackImage.GetComponent<Image>().SetNativeSize();
		m_deckBack.transform.SetParent(m_hudLayer.transform);
		// Unlike the buttons, the deck frame is placed by world position, 80 card-scale units left
		// of the deck. Z is zeroed so it stays in the HUD plane.
		Vector3 curDeckPos = CalcGameDeckPosition();
		curDeckPos.z = 0;
		curDeckPos.x -= 80 * m_cardsLayerScale;
		m_deckBack.transform.position = curDeckPos;
		// Moving it to sibling index 0 makes the UI draw it first, behind the other HUD-layer
		// children.
		m_deckBack.transform.SetSiblingIndex(0);

		#region create top hud back
		// Uses the same full-width trick as the bottom panel, then lowers the panel by half its
		// scaled height so its top edge meets the screen's top.
		m_hudTopBack = Globals.gGameApp.CreatePanelFromLeftMiddlRightParts(m_gameboardAtlasedImages, "hud_top_left", "hud_top_middle", "hud_top_right",
			(int)Math.Ceiling((Globals.gGameWidth / Globals.gNeedHudScale)));
		m_hudTopBack.name = "hud_top";
		m_hudTopBack.transform.SetParent(m_hudLayer.transform);
		Vector2 topBackSize = m_hudTopBack.GetComponent<RectTransform>().sizeDelta;
		m_hudTopBack.transform.localPosition = new Vector3(0f, Globals.gGameHeight / 2 - topBackSize.y * Globals.gNeedHudScale / 2f, 0f);
		m_hudTopBack.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1f);

		GameObject starPanel = null;
		// Dragon levels load a different star panel prefab. Both are expected to carry a
		// GameStarPanel component.
		if (m_dragonLevel)
		{
			starPanel = Instantiate(Resources.Load("Prefabs/GameBoard/star_panel_dragon") as GameObject);
		}
		else
		{
			starPanel = Instantiate(Resources.Load("Prefabs/GameBoard/star_panel") as GameObject);
		}
		starPanel.transform.SetParent(m_hudLayer.transform);
		starPanel.transform.localPosition = new Vector3(-Globals.gGameWidth / 2 + 320f * Globals.gNeedHudScale, Globals.gGameHeight / 2 - 80 * Globals.gNeedHudScale, 0f);
		starPanel.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1f);
		// Combo scoring draws through this reference, so IncActiveCombo or CheckIfWasCombo would
		// fail if called before this point.
		m_starsPanel = starPanel.GetComponent<GameStarPanel>();

		// When both conditions hold, the method returns before adding the top decorative element.
		// Everything else in the HUD is already built by then.
		if ((m_mapBackObjId == 1000) && (Globals.gNeedAdditionalTaskInAdventureLevels))
		{
			return;
		}
		GameObject topHudElement = new GameObject("hud_top_element");
		var topHudElementImage = topHudElement.AddComponent<UnityEngine.UI.Image>();
		topHudElementImage.sprite = m_gameboardAtlasedImages["hud_top_element"];
		topHudElementImage.SetNativeSize();
		topHudElement.transform.SetParent(m_hudTopBack.transform);
		// Sits 10 units above the top panel's bottom edge, in panel units, truncated to a whole
		// number.
		topHudElement.transform.localPosition = new Vector3(0f, (int)(-topBackSize.y / 2f + 10f), 0f);
		topHudElement.transform.localScale = new Vector3(1f, 1f, 1f);
		#endregion
	}

	/// <summary>
	/// Mixes two scales: x is 45 card-scale units, and y is 258 HUD-scaled units above the bottom
	/// plus 113 card-scale units. Changing either scale moves the deck.
	/// </summary>
	private Vector3 CalcGameDeckPosition()
	{
		return new Vector3(45 * m_cardsLayerScale, -Globals.gGameHeight / 2 + 258 * Globals.gNeedHudScale + 113 * m_cardsLayerScale, 0);
	}


	/// <summary>
	/// Adds three children to a booster button, in this order: the counter background, the count
	/// text and the lock icon. Later children draw on top, so the lock covers the digits. Only the
	/// Text is returned.
	/// </summary>
	private Text AddCounterToAbilityBtn(GameObject btnObj)
	{
		GameObject countBack = new GameObject("count_back");
		var countBackImage = countBack.AddComponent<UnityEngine.UI.Image>();
		countBackImage.sprite = m_gameboardAtlasedImages["hud_bottom_counter"];
		countBackImage.SetNativeSize();
		countBack.transform.SetParent(btnObj.transform);
		countBack.transform.localPosition = new Vector3(54, -48, 0);
		countBack.transform.localScale = new Vector3(1f, 1f, 1f);


		GameObject countText = new GameObject("count_text");
		var cText = countText.AddComponent<Text>();
		// A starting value. Callers change it through the returned Text.
		cText.text = "10";
		cText.fontSize = 40;
		cText.transform.SetParent(btnObj.transform);
		cText.transform.localPosition = new Vector3(50, -53, 0);
		cText.font = Globals.gDigitsFont;
		cText.color = new Color(123f / 255f, 71f / 255f, 31f / 255f);
		cText.alignment = TextAnchor.MiddleCenter;
		countText.transform.localScale = new Vector3(1f, 1f, 1f);

		GameObject lockObj = new GameObject("lock");
		var lockImage = lockObj.AddComponent<UnityEngine.UI.Image>();
		lockImage.sprite = m_dialogsAtlasedImages["booster_lock"];
		lockImage.SetNativeSize();
		lockObj.transform.SetParent(btnObj.transform);
		lockObj.transform.localPosition = new Vector3(50, -48, 0);
		lockObj.transform.localScale = new Vector3(1f, 1f, 1f);
		return cText;
	}

	/// <summary>
	/// Does nothing when cheat buttons were never created. The label follows the global cheats
	/// flag.
	/// </summary>
	private void UpdateCheatButtonText()
	{
		if (m_cheatsButton != null)
		{
			if (Globals.gGameBoardCheatsEnabled == true)
				CommonFunctions.SetButtonText(m_cheatsButton, "cheats on", 30);
			else
				CommonFunctions.SetButtonText(m_cheatsButton, "cheats off", 30);
		}
	}

	/// <summary>
	/// Checks only the five cheat and test buttons, not m_optionsButton itself. It returns true if
	/// the click lands within 200 world units of any of them that exist. The mouse position is
	/// turned into world space by the main camera, and z is zeroed on both points so the distance
	/// is measured in 2D.
	/// </summary>
	private bool IsMouseClickNearOptionsButton()
	{
		Vector3 clickPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		clickPos.z = 0;

		if (m_cheatsButton != null)
		{
			Vector3 buttonPos = m_cheatsButton.transform.position;
			buttonPos.z = 0;
			float dist = (buttonPos - clickPos).magnitude;
			if (dist < 200)
				return true;
		}
		if (m_cheatsPassLevelButton != null)
		{
			Vector3 buttonPos = m_cheatsPassLevelButton.transform.position;
			buttonPos.z = 0;
			float dist = (buttonPos - clickPos).magnitude;
			if (dist < 200)
				return true;
		}
		if (m_cheatsLoseLevelButton != null)
		{
			Vector3 buttonPos = m_cheatsLoseLevelButton.transform.position;
			buttonPos.z = 0;
			float dist = (buttonPos - clickPos).magnitude;
			if (dist < 200)
				return true;
		}
		if (m_testLevelButton != null)
		{
			Vector3 buttonPos = m_testLevelButton.transform.position;
			buttonPos.z = 0;
			float dist = (buttonPos - clickPos).magnitude;
			if (dist < 200)
				return true;
		}
		if (m_testLevelSuperSpeedButton != null)
		{
			Vector3 buttonPos = m_testLevelSuperSpeedButton.transform.position;
			buttonPos.z = 0;
			float dist = (buttonPos - clickPos).magnitude;
			if (dist < 200)
				return true;
		}
		return false;
	}


	/// <summary>
	/// Runs per frame and acts only on the frame the left button goes down. A click is dropped
	/// while the input-ignore timer is positive, after gameplay has finished, before the cards have
	/// unfolded, or while any dialog is open.
	/// </summary>
	private void UpdateMouseInput()
	{
		if (!Input.GetMouseButtonDown(0))
			return;
		if (m_ignoreInputTimeLeft > 0)
			return;
		if (m_gameplayFinsihed)
			return;
		if (!m_cardsUnfoldfinished)
			return;
		if (Globals.gGameApp.GetDialogsCount() != 0)
			return;

		// Hiding the options buttons does not consume the click, so the same click still goes on
		// to the card and deck checks.
		if (m_optionsButtonsShown && !IsMouseClickNearOptionsButton())
			HideOptionsButtons();

		// The count is captured before the card check, so comparing afterwards shows whether the
		// click removed a card. A click on a card that removes nothing still returns without being
		// counted as a turn.
		int curCardsCount = m_cards.Count;

		if (CheckClickOnCard(Input.mousePosition))
		{
			if (curCardsCount != m_cards.Count) /// if card was removed
			{
				WasMakedTurn();
				ChangeForgeCardOpenClosedState(); // forge cards states updates
			}
			return; // if user remove card from deck - he can't do something else in the same click
		}
		int deckElCount = m_deck.m_deckCardNames.Count;
		// A handled deck click always counts as a turn. Forge states are refreshed only when the
		// deck's name list changed size.
		if (CheckClickOnDeck())
		{
			if (m_deck.m_deckCardNames.Count != deckElCount) /// if card was removed
				ChangeForgeCardOpenClosedState(); // forge cards states updates
			WasMakedTurn();
			WasRemovedCardByClickOrChnagedCardInDeck();

			return;
		}
		// The undo check is reached only when neither cards nor deck handled the click. Its result
		// just ends the method.
		if (CheckClickOnUndo())
		{
			return;
		}
	}


	/// <summary>
	/// Ends the current run. A length at or above the threshold is reported as a combo; otherwise
	/// the length is reset to 0 and the display refreshed either way. With a threshold of 3, a
	/// length of 4 calls ComboFinished(4), while a length of 2 is simply reset.
	/// </summary>
	void CheckIfWasCombo()
	{
		if (m_aciveComboLenght >= Globals.gComboStartCardsCount)
			ComboFinished(m_aciveComboLenght);
		m_aciveComboLenght = 0;
		m_starsPanel.VizualizeCombo(m_aciveComboLenght, m_scores);
	}

	public int GetCardLockerIndexInList(CardsLocker locker, string lockersName = "")
	{
		// An empty name searches every locker. A non-empty name searches only the lockers with
		// that name, so the index returned is a position within that filtered list.
		List<CardsLocker> lockers = m_cardLockers;
		if (lockersName.Length > 0)
		{
			lockers = GetAllCardLockersByName(lockersName);
		}
		for (int i = 0; i < lockers.Count; i++)
		{
			if (lockers[i] == locker)
				return i;
		}
		// When the locker is not found, the code asserts and returns 0, which looks the same as a
		// match at the first position.
		CommonFunctions.myassert(false);
		return 0;
	}



	/* ------------- combos -------------*/

	void IncActiveCombo(bool needIncCardsInComboCount=true)
	{
		// Passing false scores the current length again without extending it. Lengths up to
		// threshold-1 earn m_cardNotInComboScores, and longer runs earn gCardInComboScores. With a
		// threshold of 3, the first and second cards get the plain score and the third onward get
		// the combo score.
		if (needIncCardsInComboCount)
			m_aciveComboLenght++;
		if (m_aciveComboLenght <= (Globals.gComboStartCardsCount - 1))
			m_scores += m_cardNotInComboScores;
		else
			m_scores += Globals.gCardInComboScores;
		m_starsPanel.VizualizeCombo(m_aciveComboLenght, m_scores);
	}

	void ComboFinished(int comboLength)
	{
		// Only the end-combo image is hidden here. Nothing in this method uses the length it is
		// given.
		m_deck.HideEndComboImage();
	}

	void PlaysSoundFromFirstTimeUpperLockers()
	{
		// Clears the first-open flag on every locker that has it set, but only lockers named
		// "swamp_mushroom" play a sound. Any other flagged locker loses its flag silently.
		for (int i = 0; i < m_cardLockers.Count; ++i)
		{
			if (!m_cardLockers[i].m_needPlaySoundAfterFirstOpen)
				continue;
			if (m_cardLockers[i].m_name == "swamp_mushroom")
				SoundsManager.Instance.PlaySound("holder_card_falling");
			m_cardLockers[i].m_needPlaySoundAfterFirstOpen = false;
		}
	}

	void BlinkSkipTipText()
	{
		// The blink loop stops itself once the app's post-transfer delay reaches zero or less.
		// That check is the only thing that ends the chain.
		if (Globals.gGameApp.m_afterTransfertEndDelay <= 0)
			return;
		var txt = Globals.gGameApp.m_globalFade.transform.Find("tap_text");
		// The first call fades the tip in over 0.5 s. Later calls fade it out over 0.2 s, then
		// fade it back in over 0.2 s after a 0.3 s delay. Only alpha changes; the colour stays
		// fixed.
		if (m_wasShownSkipTipText == false)
		{
			m_wasShownSkipTipText = true;
			if (txt != null)
			{
				var txtComp = txt.gameObject.GetComponent<Text>();
				LeanTween.value(0f, 1f, 0.5f).setOnUpdate((float value) =>
				{
					// The component is re-checked inside the callback because the tween can
					// outlive the text object, and Unity's null comparison reports destroyed
					// objects as null.
					if (txtComp != null)
						txtComp.color = new Color(96f / 255, 52f / 255, 12f / 255, value);
				});
			}
		}
		else
		{
			if (txt != null)
			{
				var txtComp = txt.gameObject.GetComponent<Text>();
				LeanTween.value(0f, 1f, 0.2f).setOnUpdate((float value) =>
				{
					if (txtComp != null)
						txtComp.color = new Color(96f / 255, 52f / 255, 12f / 255, 1f - value);
				});
				LeanTween.value(0f, 1f, 0.2f).setDelay(0.3f).setOnUpdate((float value) =>
				{
					if (txtComp != null)
						txtComp.color = new Color(96f / 255, 52f / 255, 12f / 255, value);
				});
			}
		}
		// Reschedules itself every 1.2 s even if the text object was not found, so the loop keeps
		// polling until the delay check ends it.
		LeanTween.delayedCall(1.2f, () =>
		{
			BlinkSkipTipText();
		});
	}
}
