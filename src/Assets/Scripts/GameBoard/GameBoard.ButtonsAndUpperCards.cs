/*
 * Handles clicks on the game board: it hit-tests the mouse against the undo and deck colliders for
 * tutorial steps, slides the cheat and test buttons in and out with LeanTween, and decides whether
 * a card is uncovered. A card is uncovered when nothing stacked above it overlaps it. Stacking
 * order is each object's transform sibling index, and a higher index counts as drawn on top.
 * ButtonPress checks several timers and flags, then stores the selected object and starts
 * m_timeToHandleDelayedButtonPress. While that timer is positive, further presses are refused.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public partial class GameBoard : BaseBoard
{
    //handle tutor
    public bool CheckClickOnUndoButtonForTutor()
    {
        // Only x and y of the converted point are compared below, so its depth never affects the
        // hit test.
        Vector3 worldClick = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Bounds undoButtonBounds = m_deck.m_boxColliderUndo.bounds;

        // The comparisons are strict, so a click exactly on the collider's edge misses, and z is
        // ignored.
        if (worldClick.x > undoButtonBounds.center.x - undoButtonBounds.size.x / 2.0f
            && worldClick.x < undoButtonBounds.center.x + undoButtonBounds.size.x / 2.0f
            && worldClick.y > undoButtonBounds.center.y - undoButtonBounds.size.y / 2.0f
            && worldClick.y < undoButtonBounds.center.y + undoButtonBounds.size.y / 2.0f)
        {
            // Returns true after running the undo so the tutorial caller can tell the click was
            // used.
            MakeUndoAction();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same strict 2D box test as the undo check, but against the deck collider, and runs
    /// the deck click action on a hit.
    /// </summary>
    public bool CheckClickOnEndComboButtonForTutor()
    {
        Vector3 worldClick = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Bounds deckBounds = m_deck.m_boxColliderDeck.bounds;
        
        if (worldClick.x > deckBounds.center.x - deckBounds.size.x / 2.0f
            && worldClick.x < deckBounds.center.x + deckBounds.size.x / 2.0f
            && worldClick.y > deckBounds.center.y - deckBounds.size.y / 2.0f
            && worldClick.y < deckBounds.center.y + deckBounds.size.y / 2.0f)
        {
            MakeClickOnDeckAction();
            return true;
        }

        return false;
    }


    //handle cards
    void ShowOptionButtons()
    {
        // The flag is set at once, before the tweens finish, so it reflects the target state
        // rather than the on-screen state.
        m_optionsButtonsShown = true;

        Vector3 showButtonPos = m_optionsButton.transform.position;

        if (m_cheatsButton != null)
        {
            Vector3 buttonPos = m_cheatsButton.transform.position;
            // Only x changes: each button goes 60 units right of the options button's world
            // position and keeps its own y and z.
            buttonPos.x = showButtonPos.x + 60;
            // Uses world space, while hiding uses local space, so the shown and hidden x values
            // use different coordinate frames.
            LeanTween.move(m_cheatsButton, buttonPos, 0.7f).setEase(LeanTweenType.easeInOutCubic);
        }

        if (m_cheatsPassLevelButton != null)
        {
            Vector3 buttonPos = m_cheatsPassLevelButton.transform.position;
            buttonPos.x = showButtonPos.x + 60;
            LeanTween.move(m_cheatsPassLevelButton, buttonPos, 0.7f).setEase(LeanTweenType.easeInOutCubic);
        }

        if (m_cheatsLoseLevelButton != null)
        {
            Vector3 buttonPos = m_cheatsLoseLevelButton.transform.position;
            buttonPos.x = showButtonPos.x + 60;
            LeanTween.move(m_cheatsLoseLevelButton, buttonPos, 0.7f).setEase(LeanTweenType.easeInOutCubic);
        }

        if (m_testLevelButton != null)
        {
            Vector3 buttonPos = m_testLevelButton.transform.position;
            buttonPos.x = showButtonPos.x + 60;
            LeanTween.move(m_testLevelButton, buttonPos, 0.7f).setEase(LeanTweenType.easeInOutCubic);
        }

        if (m_testLevelSuperSpeedButton != null)
        {
            Vector3 buttonPos = m_testLevelSuperSpeedButton.transform.position;
            buttonPos.x = showButtonPos.x + 60;
            LeanTween.move(m_testLevelSuperSpeedButton, buttonPos, 0.7f).setEase(LeanTweenType.easeInOutCubic);
        }
    }

    void HideOptionsButtons(bool smooth = true)
    {
        m_optionsButtonsShown = false;

        if (m_cheatsButton != null)
        {
            Vector3 buttonPos = m_cheatsButton.transform.localPosition;
            // Parks the button off the left edge. For example, if gGameWidth is 720, x becomes
            // -360 - 120 = -480.
            buttonPos.x = -Globals.gGameWidth / 2 - 120;
            // With smooth false the button snaps into place immediately, with no 0.7 second tween.
            if (smooth)
            {
                LeanTween.moveLocal(m_cheatsButton, buttonPos, 0.7f).setEase(LeanTweenType.easeInOutCubic);
            }
            else
            {
                m_cheatsButton.transform.localPosition = buttonPos;
            }
        }

        if (m_cheatsPassLevelButton != null)
        {
            Vector3 buttonPos = m_cheatsPassLevelButton.transform.localPosition;
            buttonPos.x = -Globals.gGameWidth / 2 - 120;
            if (smooth)
            {
                LeanTween.moveLocal(m_cheatsPassLevelButton, buttonPos, 0.7f).setEase(LeanTweenType.easeInOutCubic);
            }
            else
            {
                m_cheatsPassLevelButton.transform.localPosition = buttonPos;
            }
        }

        if (m_cheatsLoseLevelButton != null)
        {
            Vector3 buttonPos = m_cheatsLoseLevelButton.transform.localPosition;
            buttonPos.x = -Globals.gGameWidth / 2 - 120;
            if (smooth)
            {
                LeanTween.moveLocal(m_cheatsLoseLevelButton, buttonPos, 0.7f).setEase(LeanTweenType.easeInOutCubic);
            }
            else
            {
                m_cheatsLoseLevelButton.transform.localPosition = buttonPos;
            }
        }

        if (m_testLevelButton != null)
        {
            Vector3 buttonPos = m_testLevelButton.transform.localPosition;
            buttonPos.x = -Globals.gGameWidth / 2 - 120;
            if (smooth)
            {
                LeanTween.moveLocal(m_testLevelButton, buttonPos, 0.7f).setEase(LeanTweenType.easeInOutCubic);
            }
            else
            {
                m_testLevelButton.transform.localPosition = buttonPos;
            }
        }

        if (m_testLevelSuperSpeedButton != null)
        {
            Vector3 buttonPos = m_testLevelSuperSpeedButton.transform.localPosition;
            buttonPos.x = -Globals.gGameWidth / 2 - 120;
            if (smooth)
            {
                LeanTween.moveLocal(m_testLevelSuperSpeedButton, buttonPos, 0.7f).setEase(LeanTweenType.easeInOutCubic);
            }
            else
            {
                m_testLevelSuperSpeedButton.transform.localPosition = buttonPos;
            }
        }
    }


    /// <summary>
    /// Same as the card pass of IsUpperCard, but lockers and an exclusion list are not considered
    /// at all.
    /// </summary>
    public bool IsUpperCardIgonreLockers(Card card)
    {
        // While this timer is positive the card is treated as covered, whatever lies above it.
        if (card.m_forceNotUpperCardTimeLeft > 0.0f)
        {
            return false;
        }

        int curCardSiblingIndex = card.gameObject.transform.GetSiblingIndex();

        for (int i = m_cards.Count - 1; i >= 0; i--)
        {
            if (m_cards[i] == card)
            {
                continue;
            }

            int siblingIndex = m_cards[i].gameObject.transform.GetSiblingIndex();
            // Cards with a lower sibling index are under this card and cannot cover it.
            if (curCardSiblingIndex > siblingIndex)
            {
                continue;
            }

            if (m_cards[i].IsCardsIntersect(card))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A card is upper only if no empty locker and no other card above it overlaps it. Cards in
    /// cantCoverCards are ignored, so a caller can ask whether the card would be free once those
    /// cards are gone.
    /// </summary>
    public bool IsUpperCard(Card card, List<Card> cantCoverCards = null)
    {
        if (card.m_forceNotUpperCardTimeLeft > 0.0f)
        {
            return false;
        }

        int curCardSiblingIndex = card.gameObject.transform.GetSiblingIndex();

        for (int i = m_cardLockers.Count - 1; i >= 0; i--)
        {
            int siblingIndex = m_cardLockers[i].gameObject.transform.GetSiblingIndex();
            if (curCardSiblingIndex > siblingIndex)
            {
                continue;
            }

            // The card's own locker never counts as covering it.
            if (m_cardLockers[i] == card.AttachedLocker)
            {
                continue;
            }

            // Only empty lockers block here; a locker holding a card is skipped in this pass.
            if (m_cardLockers[i].AttachedCard != null)
            {
                continue;
            }

            if (m_cardLockers[i].IsIntersect(card))
            {
                return false;
            }
        }

        for (int i = m_cards.Count - 1; i >= 0; i--)
        {
            if (m_cards[i] == card)
            {
                continue;
            }

            if (cantCoverCards != null)
            {
                if (cantCoverCards.Contains(m_cards[i]))
                {
                    continue;
                }
            }

            // Skipping by sibling index happens after the exclusion check, so excluded cards are
            // ignored whether they sit above or below.
            int siblingIndex = m_cards[i].gameObject.transform.GetSiblingIndex();
            if (curCardSiblingIndex > siblingIndex)
            {
                continue;
            }

            if (m_cards[i].IsCardsIntersect(card))
            {
                return false;
            }
        }

        return true;
    }

    //handle input
    public void SetIgonreMouseInputTime(float time)
    {
        // The ignore window can only be extended, never shortened. If 0.5 is left and 0.2 is
        // requested, it stays 0.5.
        if (m_ignoreInputTimeLeft < time)
        {
            m_ignoreInputTimeLeft = time;
        }
    }

    void ButtonPress()
    {
        // Each guard returns silently. A press is dropped during input lockout, after gameplay
        // ends, before cards finish unfolding, or while an earlier press is still pending.
        if (m_ignoreInputTimeLeft > 0.0f)
        {
            return;
        }

        if (m_gameplayFinsihed)
        {
            return;
        }

        if (!m_cardsUnfoldfinished)
        {
            return;
        }

        if (m_timeToHandleDelayedButtonPress > 0.0f)
        {
            return;
        }

        // In delete-card mode the remove-cards booster button is the only one that is accepted.
        if (m_inDeleteCardMode)
        {
            if (EventSystem.current.currentSelectedGameObject != m_boosterRemoveCardsButton)
            {
                return;
            }
        }

        // Blocks mouse input for at least 0.2 seconds so one tap is not taken twice.
        SetIgonreMouseInputTime(0.2f);

        m_timeToHandleDelayedButtonPress = Globals.gHandleDelayedButtonPressTime;
        // The pressed object is captured now, because the currently selected object may change
        // before the delay runs out.
        m_delayedButtonPressObject = EventSystem.current.currentSelectedGameObject;

        CommonFunctions.PlayButtonPressAnim(m_delayedButtonPressObject);
    }
}
