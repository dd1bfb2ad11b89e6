/*
 * Runs an in-game tutorial overlay. Init turns a tutorial name into an ordered list of phrases,
 * each with a text id, a marker string and display flags, and ShowNextPhrase steps through that
 * list. For each phrase the marker chooses which board objects to lift above the board's dark fade
 * image, either as clones or by reparenting the originals, and the dialog's fairy, back and text
 * canvases are sorted just above them. Update blinks the lifted objects and the tap prompt on
 * timers, and uses the marker to decide whether a click just advances, must hit a given card or
 * button, or is passed on to the board. Lifted objects are put back before each advance, and after
 * the last phrase the dialog closes and hides the fade image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Phrase state lives in m_phrases, indexed by m_phraseId. m_phraseId is -1 until Init shows the
/// first phrase, and it equals m_phrases.Count once the last phrase is passed, which stops all
/// per-phrase work in Update.
/// </summary>
public class TutorialDialog : Dialog
{
  /// <summary>
  /// Call once after creation, with a tutorial name. It takes the shared fade image from the
  /// current board, prepares both text labels, builds the phrase list for that name and shows
  /// phrase 0 at once. An unknown name reaches the assert with an empty list; if execution
  /// continues, ShowNextPhrase finds no phrase 0 and closes the dialog straight away.
  /// </summary>
  public void Init(string dialogName)
  {
    // The fade image belongs to the board, not to this dialog. Lifted objects and clones are
    // parented under it, so it must exist before any phrase is shown.
    m_overDlgFadeImage = Globals.gGameApp.m_board.m_overDlgFadeImage;
    if (m_overDlgFadeImage != null)
    {
      m_overDlgFadeImage.SetActive(true);
    }
    else
    {
      CommonFunctions.myassert(false);
    }
    // Both labels are found by child name, so text_label and text_label_tap must exist directly
    // under this dialog's transform.
    m_textObj = transform.Find("text_label").gameObject;
    m_textObjTap = transform.Find("text_label_tap").gameObject;
    // The tap prompt starts invisible. BlinkTapText fades it in later, the first time when
    // m_timeToBlinkTapText (3 s) runs out.
    m_textObjTap.GetComponent<CanvasGroup>().alpha = 0;
    // The default prompt uses id 15. A phrase with its own m_tapToContinuTextId overrides it while
    // that phrase is shown.
    m_textObjTap.GetComponent<Text>().text = Globals.gGameApp.GetGameText(m_tapToContinuTextId);

    m_tutorialName = dialogName;

    // Each branch appends phrases in display order. Every phrase is built from a text id, two
    // flags and a marker string. The marker picks the highlight branch in ShowNextPhrase and the
    // click rule in Update, and several tutorials share markers.
    if (m_tutorialName == "level_1")
    {
      // Possible-move hints stay allowed until no_possible_moves raises this flag; finish_level
      // lowers it again.
      m_dontShowPossibleMovesInGame = false;
      m_phrases.Add(new TutorialDialogPhrase(300, true, "show_all_cards", true));
      m_phrases.Add(new TutorialDialogPhrase(301, true, "hightlight_upper_deck_card", true));
      m_phrases.Add(new TutorialDialogPhrase(302, false, "hightlight_possible_turns", true));
      m_phrases.Add(new TutorialDialogPhrase(304, false, "no_possible_moves", false));
      m_phrases.Add(new TutorialDialogPhrase(305, false, "finish_level", false));
      // With smooth off, the clones of phrase 0 appear at full alpha at once and, on return, are
      // destroyed without a fade.
      m_phrases[0].m_smoothMoveUpDownHightlitedObjects = false;
      // Phrase 2 shows prompt text 16 instead of the default 15. When phrase 3 starts,
      // ShowNextPhrase sees the previous override and switches back to 15.
      m_phrases[2].m_tapToContinuTextId = 16;
    }
    else if (m_tutorialName == "task_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(800, false, "task_tutor", false));
    }
    else if (m_tutorialName == "adventure_tutor")
    {
      // When every level is done, the tutorial gets two phrases; otherwise only the
      // adventure-button phrase with text 363 is shown.
      if (CommonFunctions.IsAllLevelsCompleted())
      {
        m_phrases.Add(new TutorialDialogPhrase(308, true, "adventure_tutor_1", true));
        m_phrases.Add(new TutorialDialogPhrase(309, false, "adventure_tutor_2", false));
      }
      else
      {
        m_phrases.Add(new TutorialDialogPhrase(363, false, "adventure_tutor_2", false));
        m_updateDialogsFadeDarkColorDelayOnRemove = 2.5f;
      }
    }
    else if (m_tutorialName == "undo")
    {
      m_phrases.Add(new TutorialDialogPhrase(310, false, "hightlight_undo", false));
    }
    else if (m_tutorialName == "first_combo")
    {
      m_phrases.Add(new TutorialDialogPhrase(320, false, "first_combo", true));
      // With cloning off, first_combo moves the real stars panel and hud_top under the fade image.
      // ReturnHighlitedObjects later puts them back by parent, sibling index and layer.
      m_phrases[0].m_needCloneObjectsForHighlite = false;
    }
    else if (m_tutorialName == "add_star_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(335, false, "add_star", true));
      m_phrases[0].m_needCloneObjectsForHighlite = false;
    }
    else if (m_tutorialName == "buy_5_cards")
    {
      m_phrases.Add(new TutorialDialogPhrase(330, false, "buy_5_cards", false));
    }
    else if (m_tutorialName == "key_card_tutor_2")
    {
      m_phrases.Add(new TutorialDialogPhrase(624, true, "key_card_tutor_2", true));
    }
    else if (m_tutorialName == "key_card_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(625, true, "key_card_tutor_text", true));
      m_phrases.Add(new TutorialDialogPhrase(623, true, "key_card_tutor", true));
      // Only the second phrase copies the original Animator state onto its clones, so they keep
      // playing the same animation from the same point.
      m_phrases[1].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "holder_card_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(340, false, "holder_card_tutor", true));
      m_phrases[0].m_needCloneObjectsForHighlite = false;
    }
    else if (m_tutorialName == "spice_card_tutor")
    {
      // Uses the swamp_card_tutor marker, so it gets that branch's highlights and click rule.
      m_phrases.Add(new TutorialDialogPhrase(626, false, "swamp_card_tutor", false));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "swamp_card_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(350, false, "swamp_card_tutor", false));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "flashlight_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(621, true, "flashlight_tutor_1", true));
      m_phrases.Add(new TutorialDialogPhrase(622, true, "flashlight_tutor_2", true));
      m_phrases[0].m_setAnimFrames = true;
      m_phrases[1].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "flower_bee_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(619, true, "flower_bee_tutor_1", true));
      m_phrases.Add(new TutorialDialogPhrase(620, true, "flower_bee_tutor_2", true));
      m_phrases[0].m_setAnimFrames = true;
      m_phrases[1].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "waterfall_card_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(357, true, "waterfall_card_tutor_1", true));
      m_phrases.Add(new TutorialDialogPhrase(358, true, "waterfall_card_tutor_2", true));
      // Only the first waterfall phrase is left out of the 3-second blink; the second phrase still
      // blinks.
      m_phrases[0].m_needBlinkHighlitedObjects = false;
    }
    else if (m_tutorialName == "snow_card_remover_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(555, false, "snow_card_remover_tutor", false));
    }
    else if (m_tutorialName == "broom_leaf_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(618, true, "broom_leaf_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "snow_card_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(550, true, "snow_card_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "runa_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(612, true, "runa_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "lizzard_big_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(629, true, "lizzard_big_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "geyser_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(637, true, "geyser_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "peacock_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(638, true, "peacock_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
      // Phrase 0 keeps its lifted objects when the player moves on. ShowNextPhrase skips returning
      // them and hands the same list to phrase 1, whose peacock_tutor_2 marker has no highlight
      // branch and so collects nothing of its own.
      m_phrases[0].m_needMoveHighlitedObjectsToNextPhrase = true;
      m_phrases.Add(new TutorialDialogPhrase(639, true, "peacock_tutor_2", true));
    }
    else if (m_tutorialName == "coral_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(636, true, "coral_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "barrel_tutor_1")
    {
      m_phrases.Add(new TutorialDialogPhrase(634, true, "barrel_tutor_1", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "barrel_tutor_2")
    {
      m_phrases.Add(new TutorialDialogPhrase(635, true, "barrel_tutor_2", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "dragon_tutor_1")
    {
      m_phrases.Add(new TutorialDialogPhrase(371, true, "dragon_tutor_1", true));
      m_phrases[0].m_setAnimFrames = true;
      // This tutorial starts without the dark fade, and the shared fade is refreshed right away so
      // the change shows.
      m_needDarkAlpha = false;
      Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();
    }
    else if (m_tutorialName == "dragon_tutor_2")
    {
      m_phrases.Add(new TutorialDialogPhrase(372, true, "dragon_tutor_2", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "crystal_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(632, true, "crystal_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "crab_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(633, true, "crab_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "wineskin_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(631, true, "wineskin_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "lizzard_small_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(630, true, "lizzard_small_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "portal_tutor")
    {
      // Shares the runa_tutor marker, so it is highlighted the same way as runa_tutor.
      m_phrases.Add(new TutorialDialogPhrase(628, true, "runa_tutor", true));
      m_phrases[0].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "liana_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(613, true, "liana_tutor_1", true));
      m_phrases.Add(new TutorialDialogPhrase(614, true, "liana_tutor_2", true));
      m_phrases[0].m_setAnimFrames = true;
      m_phrases[1].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "swamp_slug_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(615, true, "swamp_slug_tutor_1", true));
      m_phrases.Add(new TutorialDialogPhrase(616, true, "swamp_slug_tutor_2", true));
      m_phrases[0].m_setAnimFrames = true;
      m_phrases[1].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "lava_card_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(610, true, "lava_card_tutor_1", true));
      m_phrases.Add(new TutorialDialogPhrase(611, true, "lava_card_tutor_2", true));
      m_phrases[0].m_setAnimFrames = true;
      m_phrases[1].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "stone_card_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(355, true, "stone_card_tutor_1", true));
      m_phrases.Add(new TutorialDialogPhrase(356, true, "stone_card_tutor_2", true));
      m_phrases[0].m_setAnimFrames = true;
      m_phrases[1].m_setAnimFrames = true;
    }
    else if (m_tutorialName == "joker_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(380, false, "joker_tutor_step_1", false));
      m_phrases.Add(new TutorialDialogPhrase(381, false, "joker_tutor_step_2", false));
    }
    else if (m_tutorialName == "bomb_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(390, false, "bomb_tutor", false));
      m_phrases[0].m_needCloneObjectsForHighlite = false;
    }
    else if (m_tutorialName == "rocket_tutor")
    {
      m_phrases.Add(new TutorialDialogPhrase(400, false, "rocket_tutor", false));
      m_phrases[0].m_needCloneObjectsForHighlite = false;
    }
    else if (m_tutorialName == "replace_cards_booster")
    {
      m_phrases.Add(new TutorialDialogPhrase(410, false, "replace_cards_booster_tutor", false));
    }
    else if (m_tutorialName == "remove_cards_booster")
    {
      m_phrases.Add(new TutorialDialogPhrase(420, false, "remove_cards_booster_tutor", false));
    }
    else if (m_tutorialName == "mix_cards_booster")
    {
      m_phrases.Add(new TutorialDialogPhrase(430, false, "mix_cards_booster_tutor", false));
    }
    else if (m_tutorialName == "show_cards_booster")
    {
      m_phrases.Add(new TutorialDialogPhrase(440, false, "show_cards_booster_tutor", false));
    }
    else
    {
      CommonFunctions.myassert(false);
    }

    // Moves m_phraseId from -1 to 0. No previous phrase is returned, the text appears without the
    // 0.25 s fade, and phrase 0's objects are lifted.
    ShowNextPhrase();
  }

  /// <summary>
  /// Only passes the same arguments on to the base Dialog.Show.
  /// </summary>
  public override void Show(float time = 1, float delay = 0, string specialMarker = "")
  {
    base.Show(time, delay, specialMarker);
  }

  /// <summary>
  /// Marks this dialog as the tutorial type and asks for the dark fade by default. Individual
  /// tutorials and click handlers switch m_needDarkAlpha off and then call
  /// UpdateDialogsFadeNeedDarkColor.
  /// </summary>
  void Awake()
  {
    m_dialogType = DialogTypes.TUTORIAL_DIALOG;
    m_needDarkAlpha = true;
  }

  /// <summary>
  /// The fade image is hidden only after delay + time seconds, for example 1 s for the Close(1, 0)
  /// issued after the last phrase. The overlay therefore stays up for the same timing that is
  /// passed to the base Close.
  /// </summary>
  public override void Close(float time = 1, float delay = 0)
  {
    LeanTween.delayedCall(delay + time, () =>
    {
      m_overDlgFadeImage.SetActive(false);
    });
    base.Close(time, delay);
  }

  /// <summary>
  /// Advances one phrase. It returns the current phrase's lifted objects unless that phrase asked
  /// to hand them on, and closes the dialog after the last phrase. Otherwise it swaps the text,
  /// collects objects for the new phrase's marker, lifts them above the fade and updates the tap
  /// prompt. It is called from Init, from Update's click handlers and from delayed LeanTween
  /// callbacks.
  /// </summary>
  void ShowNextPhrase()
  {
    bool needMoveHighlitedObjectsToNextPhrase = false;
    // The first blink of the new phrase comes 0.5 s after it starts; each blink then resets the
    // timer to 3 s.
    m_timeToBlinkHighliteObjects = 0.5f;
    // The range check skips the return on the very first call, when m_phraseId is still -1.
    if (m_phraseId >= 0 && m_phraseId < m_phrases.Count)
    {
      needMoveHighlitedObjectsToNextPhrase = m_phrases[m_phraseId].m_needMoveHighlitedObjectsToNextPhrase;
      if(!needMoveHighlitedObjectsToNextPhrase)
      {
        ReturnHighlitedObjects(m_phrases[m_phraseId].m_highlitedObjects, m_phrases[m_phraseId].m_smoothMoveUpDownHightlitedObjects, m_phrases[m_phraseId].m_specialMarker);
      }
    }
    // Restarting this timer makes Update ignore any click that comes within 0.3 s of the phrase
    // change.
    m_timeFromChangePhrase = 0;
    m_phraseId++;
    // Passing the last phrase closes the dialog. m_phraseId is left equal to m_phrases.Count,
    // which every per-phrase method treats as out of range.
    if (m_phraseId >= m_phrases.Count)
    {
      Close(1, 0);
      return;
    }

    float hidePrevTextTime = 0;
    // From the second phrase on, the old text shrinks to 90 % and fades out over 0.25 s. For
    // phrase 0 the delay stays 0, so the new text appears at once.
    if (m_phraseId >= 1)
    {
      hidePrevTextTime = 0.25f;
      LeanTween.alphaCanvas(m_textObj.GetComponent<CanvasGroup>(), 0, hidePrevTextTime);
      LeanTween.scale(m_textObj, new Vector3(0.9f, 0.9f, 1), hidePrevTextTime);
    }

    // The text is set inside the callback, after the fade-out. The lambda reads m_phraseId when it
    // runs, so it shows whichever phrase is current at that moment.
    LeanTween.delayedCall(hidePrevTextTime, () =>
    {
      LeanTween.scale(m_textObj, new Vector3(1, 1, 1), hidePrevTextTime);
      LeanTween.alphaCanvas(m_textObj.GetComponent<CanvasGroup>(), 1, hidePrevTextTime);
      m_textObj.GetComponent<Text>().text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(m_phrases[m_phraseId].m_textId), 4, 12);
    });

    // The marker chain only appends to this phrase's m_highlitedObjects. Lifting happens once,
    // after the chain, in MoveUpHighlitedObjects.
    if (m_phrases[m_phraseId].m_specialMarker == "show_all_cards")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        for (int i = 0; i < gameBoard.m_cards.Count; ++i)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(gameBoard.m_cards[i].gameObject));
        }
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "hightlight_upper_deck_card")
    {
      // The card is found by object names along CardsLayer, deck(Clone) and UpperCard.
      // GameObject.Find and Transform.Find return null when a name is missing, and the chained
      // access then throws.
      GameObject upperCardObj = GameObject.Find("CardsLayer").transform.Find("deck(Clone)").Find("UpperCard").gameObject;
      m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(upperCardObj));
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "hightlight_possible_turns")
    {
      GameObject upperCardObj = GameObject.Find("CardsLayer").transform.Find("deck(Clone)").Find("UpperCard").gameObject;
      m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(upperCardObj));

      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // The level_1 layout is expected to give exactly two playable cards. They are kept as
        // m_tutorialCard1 and m_tutorialCard2 so Update can require a click on one of them.
        List<Card> possibleCards = gameBoard.GetPossibleTurnCards(gameBoard.m_deck.m_upperCardNameAnSuit);
        for (int i = 0; i < possibleCards.Count; ++i)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(possibleCards[i].gameObject));
        }
        if (possibleCards.Count == 2)
        {
          m_phrases[m_phraseId].m_tutorialCard1 = possibleCards[0];
          m_phrases[m_phraseId].m_tutorialCard2 = possibleCards[1];
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "no_possible_moves")
    {
      GameObject endComboObj = GameObject.Find("CardsLayer").transform.Find("deck(Clone)").Find("EndCombo").gameObject;
      m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(endComboObj));
      // Hints are switched off and the dark fade is turned back on, because the click that ended
      // hightlight_possible_turns cleared m_needDarkAlpha.
      m_dontShowPossibleMovesInGame = true;
      m_needDarkAlpha = true;
      Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "finish_level")
    {
      // Lowers the flag that no_possible_moves raised, for the free play that ends the level.
      m_dontShowPossibleMovesInGame = false;
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "hightlight_undo")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(gameBoard.m_deck.m_undoObj));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "task_tutor")
    {
      MapBoard mapBoard = Globals.gGameApp.m_board as MapBoard;
      // A missing task button only asserts, and the phrase then has nothing to lift.
      if (mapBoard && mapBoard.m_taskButton != null)
      {
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(mapBoard.m_taskButton));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "adventure_tutor_2")
    {
      MapBoard mapBoard = Globals.gGameApp.m_board as MapBoard;
      if (mapBoard)
      {
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(mapBoard.m_adventureButton));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "first_combo")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(gameBoard.m_starsPanel.gameObject));
        // hud_top is found by name across the whole scene and lifted together with the stars
        // panel.
        GameObject hudTopObj = GameObject.Find("hud_top");
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(hudTopObj));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "add_star")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // Only the first star object of the panel is lifted.
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(gameBoard.m_starsPanel.m_starsObjects[0]));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "barrel_tutor_1" || m_phrases[m_phraseId].m_specialMarker == "barrel_tutor_2")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // Both barrel markers use the same lookup, with the exploding_barrel name.
        List<GameObject> matchedElements = gameBoard.GetLockerAndUpperIntersectedCardsForTutor("exploding_barrel");
        for (int i = 0; i < matchedElements.Count; ++i)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(matchedElements[i]));
        }
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "holder_card_tutor" || 
      m_phrases[m_phraseId].m_specialMarker == "lava_card_tutor_2" || 
      m_phrases[m_phraseId].m_specialMarker == "swamp_slug_tutor_1" ||
      m_phrases[m_phraseId].m_specialMarker == "flower_bee_tutor_1" ||
      m_phrases[m_phraseId].m_specialMarker == "flashlight_tutor_1" ||
      m_phrases[m_phraseId].m_specialMarker == "flashlight_tutor_2")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // holder_card_tutor, lava_card_tutor_2 and swamp_slug_tutor_1 use these defaults. The
        // other three markers change the name, and the flashlight pair also allows attached
        // lockers and raises the count from 1 to 100.
        string skipLockerName = "swamp_mushroom";
        bool skipAttachedLockers = true;
        int lockersCount = 1;

        if (m_phrases[m_phraseId].m_specialMarker == "flower_bee_tutor_1")
        {
          skipLockerName = "flower_bee_card";
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "flashlight_tutor_1")
        {
          skipAttachedLockers = false;
          skipLockerName = "candle_card";
          lockersCount = 100;
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "flashlight_tutor_2")
        {
          skipAttachedLockers = false;
          skipLockerName = "flashlight_card";
          lockersCount = 100;
        }
        List<GameObject> matchedElements = gameBoard.GetLockerAndOverlapedCardObjectsForTutor(lockersCount, skipLockerName, skipAttachedLockers);
        for (int i = 0; i < matchedElements.Count; ++i)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(matchedElements[i]));
        }
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "stone_card_tutor_1" ||
      m_phrases[m_phraseId].m_specialMarker == "waterfall_card_tutor_2" ||
      m_phrases[m_phraseId].m_specialMarker == "snow_card_tutor" ||
      m_phrases[m_phraseId].m_specialMarker == "lava_card_tutor_1" ||
      m_phrases[m_phraseId].m_specialMarker == "broom_leaf_tutor" ||
      m_phrases[m_phraseId].m_specialMarker == "flower_bee_tutor_2" ||
      m_phrases[m_phraseId].m_specialMarker == "crab_tutor" ||
      m_phrases[m_phraseId].m_specialMarker == "key_card_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // Only flower_bee_tutor_2, stone_card_tutor_1 and crab_tutor also ask for overlapped
        // cards; the other five markers in this group pass false.
        bool addOverlappedCards = false;
        if (m_phrases[m_phraseId].m_specialMarker == "flower_bee_tutor_2")
        {
          addOverlappedCards = true;
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "stone_card_tutor_1")
        {
          addOverlappedCards = true;
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "crab_tutor")
        {
          addOverlappedCards = true;
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "key_card_tutor")
        {
          addOverlappedCards = false;
        }

        List<GameObject> matchedElements = gameBoard.GetLockedAllCardObjectForTutor(addOverlappedCards);
        for (int i = 0; i < matchedElements.Count; ++i)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(matchedElements[i]));
        }
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "runa_tutor" || 
      m_phrases[m_phraseId].m_specialMarker == "portal_tutor" ||
      m_phrases[m_phraseId].m_specialMarker == "wineskin_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // runa_tutor and portal_tutor pass true. wineskin_tutor passes false and also fills
        // m_objectsForBlink.
        bool skipAttachedLockers = true;
        if (m_phrases[m_phraseId].m_specialMarker == "wineskin_tutor")
        {
          skipAttachedLockers = false;
          // A non-null m_objectsForBlink makes BlinkHighliteObjects skip every lifted object that
          // is not in it. Only lockers and cards with an attached locker pulse; the rest stay
          // lifted but still.
          m_phrases[m_phraseId].m_objectsForBlink = new List<GameObject>();
        }
        List<GameObject> matchedElements = gameBoard.GetLockerAndOverlapedCardObjectsForTutor(10, string.Empty, skipAttachedLockers);
        for (int i = 0; i < matchedElements.Count; ++i)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(matchedElements[i]));
          if (m_phrases[m_phraseId].m_specialMarker == "wineskin_tutor" && gameBoard.IsGameObjectCardWithAttachedLockerOrLocker(matchedElements[i]))
          {
            m_phrases[m_phraseId].m_objectsForBlink.Add(matchedElements[i]);
          }
        }
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "stone_card_tutor_2" ||
      m_phrases[m_phraseId].m_specialMarker == "waterfall_card_tutor_1" ||
      m_phrases[m_phraseId].m_specialMarker == "liana_tutor_1" ||
      m_phrases[m_phraseId].m_specialMarker == "liana_tutor_2" ||
      m_phrases[m_phraseId].m_specialMarker == "swamp_slug_tutor_2" ||
      m_phrases[m_phraseId].m_specialMarker == "lizzard_big_tutor" ||
      m_phrases[m_phraseId].m_specialMarker == "lizzard_small_tutor" ||
      m_phrases[m_phraseId].m_specialMarker == "crystal_tutor" ||
      m_phrases[m_phraseId].m_specialMarker == "coral_tutor" ||
      m_phrases[m_phraseId].m_specialMarker == "geyser_tutor" ||
      m_phrases[m_phraseId].m_specialMarker == "peacock_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // Empty names leave the lookup unfiltered. Each marker below sets one name,
        // lizzard_small_tutor sets two, and stone_card_tutor_2 and waterfall_card_tutor_1 keep
        // both empty.
        string skipLockerName = string.Empty;
        string skipLockerName2 = string.Empty;
        if (m_phrases[m_phraseId].m_specialMarker == "liana_tutor_1")
        {
          skipLockerName = "liana_sword";
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "liana_tutor_2")
        {
          skipLockerName = "liana";
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "swamp_slug_tutor_2")
        {
          skipLockerName = "swamp_slug";
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "lizzard_big_tutor")
        {
          skipLockerName = "lizzard_food";
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "crystal_tutor")
        {
          skipLockerName = "crystal_hammer";
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "coral_tutor")
        {
          skipLockerName = "coral_fish";
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "geyser_tutor")
        {
          skipLockerName = "geyser";
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "lizzard_small_tutor")
        {
          skipLockerName = "lizzard_food";
          skipLockerName2 = "hammer";
        }
        else if (m_phrases[m_phraseId].m_specialMarker == "peacock_tutor")
        {
          skipLockerName = "peacock_hammer";
        }

        List<GameObject> matchedElements = gameBoard.GetAllNotAttachedToCardLockers(true, false, skipLockerName, skipLockerName2);
        for (int i = 0; i < matchedElements.Count; ++i)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(matchedElements[i]));
        }
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "swamp_card_tutor" ||
      m_phrases[m_phraseId].m_specialMarker == "spice_card_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // Lifts the locked cards plus the upper deck card. Update accepts a click only on one of
        // these original objects.
        List<GameObject> matchedElements = gameBoard.GetLockedCardObjectForTutor();
        for (int i = 0; i < matchedElements.Count; ++i)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(matchedElements[i]));
        }
        GameObject upperCardObj = GameObject.Find("CardsLayer").transform.Find("deck(Clone)").Find("UpperCard").gameObject;
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(upperCardObj));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "joker_tutor_step_1")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // The joker card is stored so Update can require the click to land on it.
        Card foundCard = gameBoard.GetCardByNameAndSuit("joker_wild");
        if(foundCard != null)
        {
          m_phrases[m_phraseId].m_tutorialCard1 = foundCard;
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(foundCard.gameObject));
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "joker_tutor_step_2")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // All open top cards and the upper deck card are lifted. Any card click the board accepts
        // then advances the phrase.
        List<Card> openedCards = gameBoard.GetAllUpperOpenedCards(true, true);
        for (int i = 0; i < openedCards.Count; ++i)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(openedCards[i].gameObject));
        }
        GameObject upperCardObj = GameObject.Find("CardsLayer").transform.Find("deck(Clone)").Find("UpperCard").gameObject;
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(upperCardObj));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "bomb_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // The booster locker itself is lifted, but the click target stored for Update is the card
        // it is attached to.
        CardsLocker foundLocker = gameBoard.GetCardLockerByName("booster_bomb_fx", true);
        if(foundLocker != null)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(foundLocker.gameObject));
          m_phrases[m_phraseId].m_tutorialCard1 = foundLocker.AttachedCard;
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "rocket_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        CardsLocker foundLocker = gameBoard.GetCardLockerByName("booster_rocket_fx", true);
        if(foundLocker != null)
        {
          m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(foundLocker.gameObject));
          m_phrases[m_phraseId].m_tutorialCard1 = foundLocker.AttachedCard;
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "replace_cards_booster_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // The upper deck card is lifted beside the button. When the button is pressed, Update
        // returns both after 0.8 s.
        GameObject upperCardObj = GameObject.Find("CardsLayer").transform.Find("deck(Clone)").Find("UpperCard").gameObject;
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(upperCardObj));
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(gameBoard.m_boosterReplaceCardsButton));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "mix_cards_booster_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(gameBoard.m_boosterMixCardsButton));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "snow_card_remover_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        // Uses the show-cards booster button, the same one as show_cards_booster_tutor, and Update
        // handles both markers in one branch.
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(gameBoard.m_boosterShowCardsButton));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "show_cards_booster_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(gameBoard.m_boosterShowCardsButton));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }
    else if (m_phrases[m_phraseId].m_specialMarker == "remove_cards_booster_tutor")
    {
      GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
      if (gameBoard)
      {
        m_phrases[m_phraseId].m_highlitedObjects.Add(new HighlitedObjectsInfo(gameBoard.m_boosterRemoveCardsButton));
      }
      else
      {
        CommonFunctions.myassert(false);
      }
    }

    // An empty list still runs this step: no objects move, and the dialog's own canvases are
    // sorted from the default base of 5.
    MoveUpHighlitedObjects(m_phrases[m_phraseId].m_highlitedObjects, m_phrases[m_phraseId].m_smoothMoveUpDownHightlitedObjects, 
      m_phrases[m_phraseId].m_needCloneObjectsForHighlite, m_phrases[m_phraseId].m_setAnimFrames);

    // The previous phrase asked to keep its objects lifted. This phrase must not have collected
    // any, and it takes over the previous list so that its later return restores the carried
    // objects.
    if (needMoveHighlitedObjectsToNextPhrase)
    {
      if (m_phrases[m_phraseId].m_highlitedObjects.Count > 0)
      {
        CommonFunctions.myassert(false);
      }
      m_phrases[m_phraseId].m_highlitedObjects = m_phrases[m_phraseId - 1].m_highlitedObjects;
    }

    // For the prompt text, a phrase override wins. Otherwise, if the previous phrase (index 1 or
    // later) had an override, the default id 15 is restored. For example, leaving level_1 phrase 2
    // (id 16) for phrase 3 switches back to 15.
    if (m_phrases[m_phraseId].m_tapToContinuTextId != -1)
    {
      m_textObjTap.GetComponent<Text>().text = Globals.gGameApp.GetGameText(m_phrases[m_phraseId].m_tapToContinuTextId);
    }
    else if(m_phraseId-1 > 0 && m_phrases[m_phraseId - 1].m_tapToContinuTextId != -1)
    {
      m_textObjTap.GetComponent<Text>().text = Globals.gGameApp.GetGameText(m_tapToContinuTextId);
    }
  }

  /// <summary>
  /// Undoes MoveUpHighlitedObjects for one list. MoveUpHighlitedObjects either clones every entry
  /// or none, so the first entry's m_clonedObject decides the mode for the whole list. The list is
  /// not cleared here; callers that return objects early clear it themselves, so the later return
  /// in ShowNextPhrase finds nothing.
  /// </summary>
  void ReturnHighlitedObjects(List<HighlitedObjectsInfo> objectsInfo, bool smooth, string phraseSpecialMarker)
  {
    if (objectsInfo.Count == 0)
    {
      return;
    }

    bool clonedObjects = false;
    if(objectsInfo[0].m_clonedObject != null)
    {
      clonedObjects = true;
    }

    if(clonedObjects)
    {
      for (int i = 0; i < objectsInfo.Count; ++i)
      {
        GameObject clonedObj = objectsInfo[i].m_clonedObject;
        // Particle systems on waterfall clones are stopped before the clone is faded or destroyed.
        if (phraseSpecialMarker == "waterfall_card_tutor_1")
        {
          CommonFunctions.StopAllParticleSystems(clonedObj, 1, false);
        }
        if(smooth)
        {
          // A smooth return fades the clone over 0.3 s and destroys it at 1.1 s, after the fade
          // has finished. Each lambda captures its own clonedObj, because the variable is declared
          // inside the loop.
          LeanTween.alphaCanvas(clonedObj.GetComponent<CanvasGroup>(), 0, 0.3f);
          LeanTween.delayedCall(1.1f, () =>
          {
            GameObject.Destroy(clonedObj);
          });
        }
        else
        {
          GameObject.Destroy(clonedObj);
        }
      }
    }
    else
    {
      // Originals are first put back under their recorded parents, and only then given their
      // recorded sibling indexes. Each index is therefore applied once every returned object is
      // back under its parent.
      for (int i = 0; i < objectsInfo.Count; ++i)
      {
        objectsInfo[i].m_gameObject.transform.SetParent(objectsInfo[i].m_wasParent);
      }

      for (int i = 0; i < objectsInfo.Count; ++i)
      {
        objectsInfo[i].m_gameObject.transform.SetSiblingIndex(objectsInfo[i].m_wasSyblingIndex);
        // Only canvases that had override sorting got a saved layer name when lifted. For the rest
        // the name stays empty and nothing is restored.
        if (objectsInfo[i].m_wasCanvasSortingLayerName != string.Empty)
        {
          objectsInfo[i].m_gameObject.GetComponent<Canvas>().sortingLayerName = objectsInfo[i].m_wasCanvasSortingLayerName;
        }
        // For first_combo and add_star, the panel subtree that was moved to DialogsLayer goes back
        // to HudLayer. The marker is read from m_phrases[m_phraseId]; when called from
        // ShowNextPhrase this is the phrase being returned, because the index has not moved on
        // yet.
        if (m_phrases[m_phraseId].m_specialMarker == "first_combo")
        {
          MakeUnicalActionOnClonedStarPanel(objectsInfo[i].m_gameObject, "HudLayer");
        }
        if (m_phrases[m_phraseId].m_specialMarker == "add_star")
        {
          MakeUnicalActionOnClonedStarPanel(objectsInfo[i].m_gameObject, "HudLayer");
        }
      }
    }
  }

  /// <summary>
  /// Returns true when obj is an original in the previous phrase's list, which is still filled
  /// because returning does not clear it. For the first phrase there is no previous index, and the
  /// answer is false.
  /// </summary>
  bool IsHighlitedObjWasInPreviousPhrase(GameObject obj)
  {
    if (m_phraseId - 1 < 0 || m_phraseId - 1 >= m_phrases.Count)
    {
      return false;
    }
    for(int i = 0; i < m_phrases[m_phraseId - 1].m_highlitedObjects.Count; ++i)
    {
      if(m_phrases[m_phraseId - 1].m_highlitedObjects[i].m_gameObject == obj)
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Recursively moves a subtree to the named layer. The root gets only its GameObject layer. Every
  /// descendant gets the layer too, and its particle renderer and Canvas, if any, get the sorting
  /// layer name. It is used both to lift objects into DialogsLayer and to send star panels back to
  /// HudLayer.
  /// </summary>
  void MakeUnicalActionOnClonedStarPanel(GameObject clonedStarsPanel, string needLayerName)
  {
    int needLayer = LayerMask.NameToLayer(needLayerName);
    clonedStarsPanel.layer = needLayer;
    foreach (Transform trans in clonedStarsPanel.transform)
    {
      trans.gameObject.layer = needLayer;
      ParticleSystem curPS = trans.gameObject.GetComponent<ParticleSystem>();
      if (curPS)
      {
        Renderer curPSRender = curPS.GetComponent<Renderer>();
        if (curPSRender)
        {
          curPSRender.sortingLayerName = needLayerName;
        }
      }
      Canvas canvas = trans.gameObject.GetComponent<Canvas>();
      if (canvas)
      {
        canvas.sortingLayerName = needLayerName;
      }

      MakeUnicalActionOnClonedStarPanel(trans.gameObject, needLayerName);
    }
  }

  /// <summary>
  /// Lifts one phrase's objects above the fade image. First it records each entry's parent and
  /// sibling index for ReturnHighlitedObjects. With cloneObjects, copies are parented under the
  /// fade image and the originals stay where they are; without it, the originals themselves are
  /// reparented. Finally the dialog's sorting order is set above the highest override-sorting
  /// canvas among the originals.
  /// </summary>
  void MoveUpHighlitedObjects(List<HighlitedObjectsInfo> objectsInfo, bool smooth, bool cloneObjects, bool setAnimFrames)
  {
    for (int i = 0; i < objectsInfo.Count; ++i)
    {
      // A null object asserts and is skipped while its place is recorded.
      if (objectsInfo[i].m_gameObject == null)
      {
        CommonFunctions.myassert(false);
        continue;
      }
      objectsInfo[i].m_wasSyblingIndex = objectsInfo[i].m_gameObject.transform.GetSiblingIndex();
      objectsInfo[i].m_wasParent = objectsInfo[i].m_gameObject.transform.parent;
    }

    if (cloneObjects)
    {
      for (int i = 0; i < objectsInfo.Count; ++i)
      {
        objectsInfo[i].m_clonedObject = GameObject.Instantiate(objectsInfo[i].m_gameObject);
        objectsInfo[i].m_clonedObject.transform.SetParent(m_overDlgFadeImage.transform);
        objectsInfo[i].m_clonedObject.transform.position = objectsInfo[i].m_gameObject.transform.position;
        objectsInfo[i].m_clonedObject.transform.localScale = objectsInfo[i].m_gameObject.transform.localScale;

        float xScale = 1;
        float yScale = 1;
        Vector3 lossyScale = objectsInfo[i].m_gameObject.transform.lossyScale;
        // The clone keeps the original's world position. Its local scale becomes the original's
        // lossy scale divided by Globals.gNeedDlgLayerScale; for example, a lossy scale of 0.5
        // with a layer scale of 0.5 gives a local scale of 1. z is set to 1.
        xScale = lossyScale.x / Globals.gNeedDlgLayerScale;
        yScale = lossyScale.y / Globals.gNeedDlgLayerScale;
        objectsInfo[i].m_clonedObject.transform.localScale = new Vector3(xScale, yScale, 1);

        // Kept as the rest scale that BlinkObj pulses around.
        objectsInfo[i].m_clonedObjectInitialScale = objectsInfo[i].m_clonedObject.transform.localScale;

        CanvasGroup cloneCG = objectsInfo[i].m_clonedObject.GetComponent<CanvasGroup>();
        // A CanvasGroup is added when missing, so the clone's alpha can be faded in here and faded
        // out on return.
        if (!cloneCG)
        {
          cloneCG = objectsInfo[i].m_clonedObject.AddComponent<CanvasGroup>();
        }

        Canvas curCanvasOfCloned = objectsInfo[i].m_clonedObject.GetComponent<Canvas>();
        if (curCanvasOfCloned && curCanvasOfCloned.overrideSorting == true)
        {
          // Only canvases with override sorting are moved. The clone is destroyed on return, so
          // its old layer name is not saved.
          curCanvasOfCloned.sortingLayerName = "DialogsLayer";
        }

        if (m_phrases[m_phraseId].m_specialMarker == "hightlight_undo")
        {
          //undo button
          objectsInfo[i].m_clonedObject.GetComponent<Image>().color = new Color32(255, 255, 255, 255);
        }

        // An object that was also lifted in the previous phrase gets a clone at full alpha at
        // once. Otherwise a smooth phrase fades the clone in over 0.3 s, and a non-smooth one
        // shows it immediately.
        if (IsHighlitedObjWasInPreviousPhrase(objectsInfo[i].m_gameObject))
        {
          cloneCG.alpha = 1;
        }
        else if (smooth)
        {
          cloneCG.alpha = 0;
          LeanTween.alphaCanvas(cloneCG, 1, 0.3f);
        }
        else
        {
          cloneCG.alpha = 1;
        }

        // Copies layer 0's current state hash and normalized time from the original Animator, so
        // the clone continues the same animation from the same point rather than from its start.
        if (setAnimFrames)
        {
          Animator curObjAnim = objectsInfo[i].m_gameObject.GetComponent<Animator>();
          if (curObjAnim != null)
          {
            float curPlayPos = curObjAnim.GetCurrentAnimatorStateInfo(0).normalizedTime;
            int curAnim = curObjAnim.GetCurrentAnimatorStateInfo(0).shortNameHash;

            Animator clonedObjAnim = objectsInfo[i].m_clonedObject.GetComponent<Animator>();
            if (clonedObjAnim != null)
            {
              clonedObjAnim.Play(curAnim, 0, curPlayPos);
            }
            else
            {
              CommonFunctions.myassert(false);
            }
          }
        }
      }

      // For these two markers the whole clone subtree, including particle renderers and nested
      // canvases, is moved to DialogsLayer.
      if (m_phrases[m_phraseId].m_specialMarker == "waterfall_card_tutor_1" || m_phrases[m_phraseId].m_specialMarker == "flashlight_tutor_2")
      {
        for (int i = 0; i < objectsInfo.Count; ++i)
        {
          MakeUnicalActionOnClonedStarPanel(objectsInfo[i].m_clonedObject, "DialogsLayer");
        }
      }
    }
    else
    {
      for (int i = 0; i < objectsInfo.Count; ++i)
      {
        // In this mode the original itself blinks, so its current local scale is the rest scale.
        objectsInfo[i].m_clonedObjectInitialScale = objectsInfo[i].m_gameObject.transform.localScale;

        // SetParent keeps the world position by default, so the object stays in place while it now
        // sits under the fade image.
        objectsInfo[i].m_gameObject.transform.SetParent(m_overDlgFadeImage.transform);
        if (m_phrases[m_phraseId].m_specialMarker == "first_combo" || m_phrases[m_phraseId].m_specialMarker == "add_star")
        {
          MakeUnicalActionOnClonedStarPanel(objectsInfo[i].m_gameObject, "DialogsLayer");
        }
        if (m_phrases[m_phraseId].m_specialMarker == "bomb_tutor" || m_phrases[m_phraseId].m_specialMarker == "rocket_tutor")
        {
          MakeUnicalActionOnClonedStarPanel(objectsInfo[i].m_gameObject, "DialogsLayer");
        }
      }
    }

    // Override-sorting canvases of lifted originals are moved to DialogsLayer. Their old layer
    // name is saved so ReturnHighlitedObjects can restore it.
    if (!cloneObjects)
    {
      for (int i = 0; i < objectsInfo.Count; ++i)
      {
        Canvas curCanvas = objectsInfo[i].m_gameObject.GetComponent<Canvas>();
        if (curCanvas && curCanvas.overrideSorting == true)
        {
          objectsInfo[i].m_wasCanvasSortingLayerName = curCanvas.sortingLayerName;
          curCanvas.sortingLayerName = "DialogsLayer";
        }
      }
    }

    // The base order starts at 4 and rises to the highest sortingOrder of any override canvas
    // among the originals. For example, orders 2 and 7 give 7, and the dialog is sorted from 8;
    // with no such canvas it is sorted from 5.
    int maxOrder = 4;
    for (int i = 0; i < objectsInfo.Count; ++i)
    {
      Canvas curCanvas = objectsInfo[i].m_gameObject.GetComponent<Canvas>();
      if (curCanvas && curCanvas.overrideSorting == true && curCanvas.sortingOrder > maxOrder)
      {
        maxOrder = curCanvas.sortingOrder;
      }
    }
    SetTutorialDialogSortingOrder(maxOrder + 1);
  }

  /// <summary>
  /// Stacks the dialog's own parts above needOrder: the fairy meshes, then the back, then the text,
  /// then the tap text.
  /// </summary>
  void SetTutorialDialogSortingOrder(int needOrder)
  {
    GameObject fairy = transform.Find("fairy").gameObject;
    CommonFunctions.ApplayScaleToPSObjects(fairy, Globals.gNeedDlgLayerScale);

    foreach (Transform trans in fairy.transform)
    {
      SkinnedMeshRenderer curSkinnedMesh = trans.gameObject.GetComponent<SkinnedMeshRenderer>();
      if (curSkinnedMesh != null)
      {
        int initialOrder = curSkinnedMesh.sortingOrder;
        // Each fairy mesh's own sortingOrder is cached on first use, and the new order is always
        // built from the cached value, so repeated calls do not stack. A mesh starting at 2 gets 7
        // for needOrder 5, and 10 rather than 15 for a later needOrder of 8.
        if (m_initialFairySortingOrder.ContainsKey(curSkinnedMesh))
        {
          initialOrder = m_initialFairySortingOrder[curSkinnedMesh];
        }
        else
        {
          m_initialFairySortingOrder.Add(curSkinnedMesh, initialOrder);
        }
        curSkinnedMesh.sortingOrder = needOrder + initialOrder;
      }
    }

    //Back
    GameObject tutorBack = transform.Find("back").gameObject;
    Canvas curTutorBackCanvas = tutorBack.GetComponent<Canvas>();
    // The back, text and tap text sit at needOrder + 9, + 10 and + 11, for example 14, 15 and 16
    // for the default needOrder of 5.
    curTutorBackCanvas.sortingOrder = needOrder + 9;

    //Text
    GameObject tutorText = transform.Find("text_label").gameObject;
    Canvas curTutorTextCanvas = tutorText.GetComponent<Canvas>();
    curTutorTextCanvas.sortingOrder = needOrder + 10;

    //Text Tap
    GameObject tutorTextTap = transform.Find("text_label_tap").gameObject;
    Canvas curTutorTextTapCanvas = tutorTextTap.GetComponent<Canvas>();
    curTutorTextTapCanvas.sortingOrder = needOrder + 11;
  }

  /// <summary>
  /// Runs when Update's blink timer expires and re-arms it for 3 s even when nothing blinks, so
  /// blinking repeats every 3 s for the current phrase.
  /// </summary>
  void BlinkHighliteObjects()
  {
    m_timeToBlinkHighliteObjects = 3;
    if (m_phraseId < 0 || m_phraseId >= m_phrases.Count)
    {
      return;
    }
    if (!m_phrases[m_phraseId].m_needBlinkHighlitedObjects)
    {
      return;
    }

    // first_combo blinks only the star_1 to star_3 children of the lifted stars panel, at scale 1,
    // and nothing else.
    if(m_phrases[m_phraseId].m_specialMarker == "first_combo")
    {
      for(int i = 0; i < m_phrases[m_phraseId].m_highlitedObjects.Count; ++i)
      {
        // The panel is recognised by its object name among the lifted originals.
        if (m_phrases[m_phraseId].m_highlitedObjects[i].m_gameObject.name == "star_panel(Clone)")
        {
          GameObject starPanel = m_phrases[m_phraseId].m_highlitedObjects[i].m_gameObject;
          for (int k = 1; k <= 3; ++k)
          {
            Transform starTrans = starPanel.transform.Find("star_" + k);
            if(starTrans != null)
            {
              BlinkObj(starTrans.gameObject, new Vector3(1, 1, 1));
            }
            else
            {
              CommonFunctions.myassert(false);
            }
          }
        }
      }
      return;
    }

    for (int i = 0; i < m_phrases[m_phraseId].m_highlitedObjects.Count; ++i)
    {
      // When the phrase defines m_objectsForBlink, only the objects in it blink.
      if(m_phrases[m_phraseId].m_objectsForBlink != null && !m_phrases[m_phraseId].m_objectsForBlink.Contains(m_phrases[m_phraseId].m_highlitedObjects[i].m_gameObject))
      {
        continue;
      }
      Vector3 curObjInitialScale = m_phrases[m_phraseId].m_highlitedObjects[i].m_clonedObjectInitialScale;

      // The clone blinks when there is one, otherwise the lifted original; both use the scale
      // recorded when the object was lifted.
      if(m_phrases[m_phraseId].m_highlitedObjects[i].m_clonedObject != null)
      {
        BlinkObj(m_phrases[m_phraseId].m_highlitedObjects[i].m_clonedObject, curObjInitialScale);
      }
      else
      {
        BlinkObj(m_phrases[m_phraseId].m_highlitedObjects[i].m_gameObject, curObjInitialScale);
      }
    }
  }
  
  /// <summary>
  /// Gives two 10 % pulses within one second: up over 0.2 s, back by 0.4 s, up again from 0.6 s and
  /// back by 1.0 s. For an initial scale of (2, 2, 1) the peaks are (2.2, 2.2, 1); z is set to 1.
  /// </summary>
  void BlinkObj(GameObject obj, Vector3 initialScale)
  {
    LeanTween.scale(obj,
      new Vector3(initialScale.x * 1.1f, initialScale.y * 1.1f, 1), 0.2f);
    LeanTween.scale(obj, initialScale, 0.2f).setDelay(0.2f);

    LeanTween.scale(obj,
      new Vector3(initialScale.x * 1.1f, initialScale.y * 1.1f, 1), 0.2f).setDelay(0.6f);
    LeanTween.scale(obj, initialScale, 0.2f).setDelay(0.8f);
  }

  /// <summary>
  /// Runs every 1.4 s while a phrase is current. For a phrase without the tap prompt, it fades the
  /// prompt out if it is visible. For a phrase with it, it fades the prompt to 0 and back to 1 over
  /// 0.3 s each, giving a pulse.
  /// </summary>
  void BlinkTapText()
  {
    if (m_phraseId < 0 || m_phraseId >= m_phrases.Count)
    {
      return;
    }
    m_timeToBlinkTapText = 1.4f;

    CanvasGroup tapTextCG = m_textObjTap.GetComponent<CanvasGroup>();
    float curAlpha = tapTextCG.alpha;
    if (!m_phrases[m_phraseId].m_needTapToContinueText)
    {
      if (curAlpha > 0)
      {
        LeanTween.alphaCanvas(tapTextCG, 0, 0.3f);
      }
    }
    else
    {
      LeanTween.alphaCanvas(tapTextCG, 0, 0.3f).setOnComplete(() =>
      {
        LeanTween.alphaCanvas(tapTextCG, 1, 0.3f);
      });
    }
  }

  /// <summary>
  /// While m_needMoveClonedHighliteObjectsForParent is set, copies each original's position, local
  /// scale and local rotation onto its clone every frame. The joker_tutor_step_1 click sets the
  /// flag for one second.
  /// </summary>
  void MoveClonedHighliteObjectsForParent()
  {
    if (m_phraseId < 0 || m_phraseId >= m_phrases.Count)
    {
      return;
    }
    for (int i = 0; i < m_phrases[m_phraseId].m_highlitedObjects.Count; ++i)
    {
      GameObject clonedObj = m_phrases[m_phraseId].m_highlitedObjects[i].m_clonedObject;
      GameObject origObj = m_phrases[m_phraseId].m_highlitedObjects[i].m_gameObject;
      clonedObj.transform.position = origObj.transform.position;
      clonedObj.transform.localScale = origObj.transform.localScale;
      clonedObj.transform.localEulerAngles = origObj.transform.localEulerAngles;
    }
  }

  /// <summary>
  /// Every frame, advances the timers and then, unless the base dialog is showing or closing, runs
  /// the blink timers and handles a left click. A click counts only after 0.3 s in the phrase, once
  /// m_ignoreMouseInputTime has run out, and while a phrase is current. The marker then decides
  /// whether the click advances, must hit a given card or button, or is passed on to the board.
  /// </summary>
  public override void Update()
  {
    base.Update();
    m_timeFromChangePhrase += Time.deltaTime;
    if (m_inShowProccess || m_onClose)
    {
      return;
    }
    m_timeToBlinkHighliteObjects -= Time.deltaTime;
    // While clones follow their originals, no blink starts, though the timer keeps counting down.
    if (m_timeToBlinkHighliteObjects <= 0 && !m_needMoveClonedHighliteObjectsForParent)
    {
      BlinkHighliteObjects();
    }

    if(m_needMoveClonedHighliteObjectsForParent)
    {
      MoveClonedHighliteObjectsForParent();
    }

    m_timeToBlinkTapText -= Time.deltaTime;
    if (m_timeToBlinkTapText <= 0)
    {
      BlinkTapText();
    }

    m_ignoreMouseInputTime -= Time.deltaTime;
    if (Input.GetMouseButtonDown(0) && m_timeFromChangePhrase>0.3f && m_ignoreMouseInputTime <= 0f && m_phrases.Count > m_phraseId)
    {
      // Phrases marked skip-by-click advance on any click.
      if (m_phrases[m_phraseId].m_skipByClick)
      {
        ShowNextPhrase();
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "hightlight_possible_turns")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          // First stage: the click must hit one of the two stored cards and be accepted by the
          // board. Then the fade is lifted, the prompt is hidden, the lifted objects are returned
          // and cleared, and the board is asked to hint moves.
          if (m_needDarkAlpha)
          {
            if (gameBoard.IsClickPositionHitOnCard(Input.mousePosition, m_phrases[m_phraseId].m_tutorialCard1)
            || gameBoard.IsClickPositionHitOnCard(Input.mousePosition, m_phrases[m_phraseId].m_tutorialCard2))
            {
              if (gameBoard.CheckClickOnCard(Input.mousePosition))
              {
                m_needDarkAlpha = false;
                m_phrases[m_phraseId].m_needTapToContinueText = false;
                Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();
                ReturnHighlitedObjects(m_phrases[m_phraseId].m_highlitedObjects, m_phrases[m_phraseId].m_smoothMoveUpDownHightlitedObjects, m_phrases[m_phraseId].m_specialMarker);
                // Clearing the list keeps the later ShowNextPhrase from returning these objects a
                // second time.
                m_phrases[m_phraseId].m_highlitedObjects.Clear();
                gameBoard.m_needHintPossibleMoves = true;
              }
            }
          }
          else
          {
            // Second stage: each card click is passed to the board, and the phrase ends once no
            // possible turn remains for the upper deck card.
            if (gameBoard.CheckClickOnCard(Input.mousePosition))
            {
              List<Card> possibleCards = gameBoard.GetPossibleTurnCards(gameBoard.m_deck.m_upperCardNameAnSuit);
              if (possibleCards.Count == 0)
              {
                ShowNextPhrase();
              }
            }
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "holder_card_tutor")
      {
        // holder_card_tutor, add_star and first_combo each take any click. Input is then blocked
        // for 1.5 s, the fade is lifted, and the next phrase starts after 1 s.
        m_ignoreMouseInputTime = 1.5f;
        m_needDarkAlpha = false;
        Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();
        LeanTween.delayedCall(1, () =>
        {
          ShowNextPhrase();
        });
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "add_star")
      {
        m_ignoreMouseInputTime = 1.5f;
        m_needDarkAlpha = false;
        Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        LeanTween.delayedCall(1, () =>
        {
          ShowNextPhrase();
        });
        if (gameBoard)
        {
          // The star flight starts at 1.2 s, 0.2 s after the phrase has advanced and the lifted
          // star has been returned.
          LeanTween.delayedCall(1.2f, () =>
          {
            gameBoard.m_starsPanel.StartFlyAdditionalCardFromStarIfNeed(1);
          });
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "first_combo")
      {
        m_ignoreMouseInputTime = 1.5f;
        m_needDarkAlpha = false;
        Globals.gGameApp.UpdateDialogsFadeNeedDarkColor(0.6f);
        LeanTween.delayedCall(1, () =>
        {
          ShowNextPhrase();
        });
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "swamp_card_tutor" ||
        m_phrases[m_phraseId].m_specialMarker == "spice_card_tutor")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          List<GameObject> needObjects = new List<GameObject>();
          for(int i = 0; i < m_phrases[m_phraseId].m_highlitedObjects.Count; ++i)
          {
            needObjects.Add(m_phrases[m_phraseId].m_highlitedObjects[i].m_gameObject);
          }

          // Only a click on one of the phrase's lifted originals (the locked cards or the upper
          // deck card) is passed on and advances the phrase.
          if (gameBoard.CheckClickOnCard(Input.mousePosition, needObjects))
          {
            ShowNextPhrase();
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "task_tutor")
      {
        MapBoard mapBoard = Globals.gGameApp.m_board as MapBoard;
        if (mapBoard)
        {
          if (mapBoard.CheckClickOnTaskButtonForTutor())
          {
            // task_tutor and adventure_tutor_2 are the last phrases of their tutorials, so
            // ShowNextPhrase closes the dialog before the fade is refreshed.
            ShowNextPhrase();
            m_needDarkAlpha = false;
            Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "adventure_tutor_2")
      {
        MapBoard mapBoard = Globals.gGameApp.m_board as MapBoard;
        if (mapBoard)
        {
          if (mapBoard.CheckClickOnAdventureButtonForTutor())
          {
            ShowNextPhrase();
            m_needDarkAlpha = false;
            Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "no_possible_moves")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          // Moves on to finish_level, the last phrase of level_1, once the end-combo press is
          // accepted.
          if (gameBoard.CheckClickOnEndComboButtonForTutor())
          {
            ShowNextPhrase();
            m_needDarkAlpha = false;
            Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "finish_level")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        // While a turn is possible, each click goes to the board, and the tutorial ends once the
        // board has no cards left.
        if (gameBoard.GetPossibleTurnCards(gameBoard.m_deck.m_upperCardNameAnSuit).Count > 0)
        {
          gameBoard.CheckClickOnCard(Input.mousePosition);
          if (gameBoard.m_cards.Count == 0)
          {
            ShowNextPhrase();
          }
        }
        else
        {
          //если нету, тогда обезательно нужно проэмитировать нажатие, т.к. это единсвенная возможность завершить обучени.
          gameBoard.CheckClickOnEndComboButtonForTutor();
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "hightlight_undo")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          if (gameBoard.CheckClickOnUndoButtonForTutor())
          {
            ShowNextPhrase();
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "joker_tutor_step_1")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          // The click must hit the joker card and be accepted. For the next second, clones track
          // their originals and input is blocked; the delayed call then stops the tracking and
          // shows step 2.
          if (gameBoard.IsClickPositionHitOnCard(Input.mousePosition, m_phrases[m_phraseId].m_tutorialCard1)
            && gameBoard.CheckClickOnCard(Input.mousePosition))
          {
            LeanTween.delayedCall(1, () =>
            {
              m_needMoveClonedHighliteObjectsForParent = false;
              ShowNextPhrase();
            });
            m_ignoreMouseInputTime = 1;
            m_needMoveClonedHighliteObjectsForParent = true;
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "joker_tutor_step_2")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          if (gameBoard.CheckClickOnCard(Input.mousePosition))
          {
            ShowNextPhrase();
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "bomb_tutor")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          // The hit test here does not pass the click on. After 0.5 s the phrase advances, which
          // returns the lifted locker and closes this single-phrase tutorial, and only then is the
          // saved position given to the board. Input.mousePosition is read now because the board
          // gets the click half a second later, and input stays blocked for 5 s.
          if (gameBoard.IsClickPositionHitOnCard(Input.mousePosition, m_phrases[m_phraseId].m_tutorialCard1))
          {
            m_needDarkAlpha = false;
            Globals.gGameApp.UpdateDialogsFadeNeedDarkColor(0.5f);
            m_ignoreMouseInputTime = 5;
            Vector3 clickPos = Input.mousePosition;
            LeanTween.delayedCall(0.5f, () =>
            {
              ShowNextPhrase();
              gameBoard.CheckClickOnCard(clickPos);
            });
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "rocket_tutor")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          if (gameBoard.IsClickPositionHitOnCard(Input.mousePosition, m_phrases[m_phraseId].m_tutorialCard1))
          {
            m_needDarkAlpha = false;
            Globals.gGameApp.UpdateDialogsFadeNeedDarkColor(0.5f);
            m_ignoreMouseInputTime = 5;
            Vector3 clickPos = Input.mousePosition;
            LeanTween.delayedCall(0.5f, () =>
            {
              ShowNextPhrase();
              gameBoard.CheckClickOnCard(clickPos);
            });

          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "show_cards_booster_tutor" || m_phrases[m_phraseId].m_specialMarker == "snow_card_remover_tutor")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          // These are single-phrase tutorials: a hit on the button closes the dialog at once, and
          // 0.8 s later the booster action and the button press animation run.
          if (gameBoard.IsClickPositionHitOnButton(Input.mousePosition, gameBoard.m_boosterShowCardsButton))
          {
            ShowNextPhrase();
            LeanTween.delayedCall(0.8f, () =>
            {
              gameBoard.StartMakeBooserAction(gameBoard.m_boosterShowCardsButton);
              CommonFunctions.PlayButtonPressAnim(gameBoard.m_boosterShowCardsButton);
            });
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "mix_cards_booster_tutor")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          if (gameBoard.IsClickPositionHitOnButton(Input.mousePosition, gameBoard.m_boosterMixCardsButton))
          {
            ShowNextPhrase();
            LeanTween.delayedCall(0.8f, () =>
            {
              gameBoard.StartMakeBooserAction(gameBoard.m_boosterMixCardsButton);
              CommonFunctions.PlayButtonPressAnim(gameBoard.m_boosterMixCardsButton);
            });
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "remove_cards_booster_tutor")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          if (gameBoard.IsClickPositionHitOnButton(Input.mousePosition, gameBoard.m_boosterRemoveCardsButton))
          {
            ShowNextPhrase();
            LeanTween.delayedCall(0.8f, () =>
            {
              gameBoard.StartMakeBooserAction(gameBoard.m_boosterRemoveCardsButton);
              CommonFunctions.PlayButtonPressAnim(gameBoard.m_boosterRemoveCardsButton);
            });
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      else if (m_phrases[m_phraseId].m_specialMarker == "replace_cards_booster_tutor")
      {
        GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
        if (gameBoard)
        {
          if (gameBoard.IsClickPositionHitOnButton(Input.mousePosition, gameBoard.m_boosterReplaceCardsButton))
          {
            // Here the phrase stays open. At 0.8 s the lifted objects are returned and cleared,
            // then the booster runs. At 2.5 s ShowNextPhrase closes the dialog and finds an empty
            // list to return. Input is blocked for 4 s.
            m_ignoreMouseInputTime = 4;
            m_needDarkAlpha = false;
            Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();

            LeanTween.delayedCall(0.8f, () =>
            {
              ReturnHighlitedObjects(m_phrases[m_phraseId].m_highlitedObjects, m_phrases[m_phraseId].m_smoothMoveUpDownHightlitedObjects, m_phrases[m_phraseId].m_specialMarker);
              m_phrases[m_phraseId].m_highlitedObjects.Clear();

              gameBoard.StartMakeBooserAction(gameBoard.m_boosterReplaceCardsButton);
              CommonFunctions.PlayButtonPressAnim(gameBoard.m_boosterReplaceCardsButton);
            });

            LeanTween.delayedCall(2.5f, () =>
            {
              ShowNextPhrase();
            });
          }
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
    }
  }


  /// <summary>
  /// Empty: this dialog reacts to input only through the click handling in Update.
  /// </summary>
  public override void HandleButtonPress(GameObject gameObj)
  {
  }

  /// <summary>
  /// Phrase text label; its CanvasGroup alpha and its scale are tweened between phrases.
  /// </summary>
  private GameObject m_textObj;
  /// <summary>
  /// Tap-to-continue prompt, pulsed by BlinkTapText.
  /// </summary>
  private GameObject m_textObjTap;

  private string m_tutorialName = string.Empty;
  /// <summary>
  /// -1 before the first phrase; equals m_phrases.Count after the last one.
  /// </summary>
  private int m_phraseId = -1;

  /// <summary>
  /// Default prompt text id, used at start and whenever a phrase with its own prompt id is left.
  /// </summary>
  private int m_tapToContinuTextId = 15;
  private List<TutorialDialogPhrase> m_phrases = new List<TutorialDialogPhrase>();

  /// <summary>
  /// Set for one second after the joker click. While set, Update copies the originals' transforms
  /// onto their clones and holds back blinking.
  /// </summary>
  private bool m_needMoveClonedHighliteObjectsForParent = false;

  /// <summary>
  /// Seconds since the current phrase started; clicks count only after 0.3.
  /// </summary>
  private float m_timeFromChangePhrase = 0;

  /// <summary>
  /// Each fairy mesh's sortingOrder before the first SetTutorialDialogSortingOrder call, used as a
  /// fixed offset by later calls.
  /// </summary>
  private Dictionary<SkinnedMeshRenderer, int> m_initialFairySortingOrder = new Dictionary<SkinnedMeshRenderer, int>();
  /// <summary>
  /// Countdown to the next blink: 0.5 after each phrase change, 3 after each blink.
  /// </summary>
  private float m_timeToBlinkHighliteObjects = 0;
  /// <summary>
  /// Countdown to the next prompt pulse: 3 at start, then 1.4.
  /// </summary>
  private float m_timeToBlinkTapText = 3;

  /// <summary>
  /// While above zero, clicks are ignored; the handlers set it to 1, 1.5, 4 or 5 seconds.
  /// </summary>
  private float m_ignoreMouseInputTime = 0;

  /// <summary>
  /// Board-owned overlay that parents lifted objects and clones; it is activated in Init and
  /// deactivated after Close.
  /// </summary>
  private GameObject m_overDlgFadeImage;
}
