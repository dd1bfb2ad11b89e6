/*
 * Runs one automated tester turn, records undo snapshots and replays them, announces combo
 * milestones, and drives the end-of-level flow for the board. Each player move pushes one UndoInfo
 * onto m_undoInfo through one of the three Fill methods. MakeUndoAction pops the newest entry,
 * restores combo, scores, the deck's under-card names and the additional task step, then animates
 * the move back along one of three branches. On the win side, ChekIfNeedWinDialog sets
 * m_gameplayFinsihed and either advances a chest step or starts the deck's final carousel.
 * DeckCardFinalCaruselAnimFinished then counts down m_flyFromDeckCardsCountLeft and opens the win
 * dialog through CreateWinDialog when it reaches zero. FindCardForLevelTester scores the playable
 * cards, clicks the best one, and records tester wins and losses in Globals.gLevelTesterInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#region Game board
//отвечает за управлением колодой, проверяет карту на правильность нажатия на нее и другие вещи
public partial class GameBoard : BaseBoard
{
    /// <summary>
    /// Returns true when it made a move or recorded a win, and false when it recorded a loss or
    /// found an inconsistent board. Steps: gather the open top cards, keep those adjacent to the
    /// deck's upper card, and draw from the deck or end the run when none fit. Otherwise it scores
    /// the candidates and clicks the best one.
    /// </summary>
    public bool FindCardForLevelTester()
    {
        // Resets the tester's idle timer, so the timer always measures time since the current
        // turn.
        Globals.gLevelTesterInfo.m_timeFromLastTurn = 0;
        List<Card> cards = GetAllUpperOpenedCards(false, true);

        // Cards left on the board with none open on top counts as an error unless a forge_card
        // locker exists. In the error case the upper cards are reopened and the turn returns false
        // without making a move.
        if ((m_cards.Count > 0) && (cards.Count == 0))
        {
            var forgeCardLockers = GetAllCardLockersByName("forge_card");
            if (forgeCardLockers.Count <= 0)
            {
                Debug.Log("ERROR! WRONG UPPER CARDS COUNT");
                OpenUpperCards(false, true);
                return false;
            }

        }

        // Candidates are the open top cards whose name CommonFunctions.IsNearCardsNames accepts
        // next to the deck's upper card name.
        List<Card> needCards = new List<Card>();
        for (int i = 0; i < cards.Count; ++i)
        {
            if (CommonFunctions.IsNearCardsNames(m_deck.m_upperCardName, cards[i].m_name))
            {
                needCards.Add(cards[i]);
            }
        }
        // No playable card: draw from the deck if it still has cards, otherwise record a loss.
        if (needCards.Count <= 0)
        {
            if (m_deck.m_deckCardNames.Count > 0)
            {
                // On a dragon level, having every star already counts as a win even with cards
                // left, so the tester records it instead of drawing another card.
                if (m_dragonLevel && (m_starsPanel.GetCollectedStarsCount(m_scores) >= m_starsPanel.m_starsObjects.Count))
                {
                    ++Globals.gLevelTesterInfo.m_winCount;
                    Globals.gLevelTesterInfo.m_starsCount += m_starsPanel.GetCollectedStarsCount(m_scores);


                    // IsNeedRestartBoard decides between replaying this board in place and moving
                    // on. StartNext returning false ends the run and restores normal time scale;
                    // returning true reloads the "game" scene for the next level.
                    if (Globals.gLevelTesterInfo.IsNeedRestartBoard())
                    {
                        Globals.gGameApp.KillAllDialogs();
                        RecreateBoard();
                    }
                    else if (!Globals.gLevelTesterInfo.StartNext())
                    {
                        Time.timeScale = 1.0f;
                    }
                    else
                    {
                        Globals.gGameApp.StartLoadScene("game");
                    }
                    return true;
                }
                else
                {
                    // Draws a deck card the same way a click on the deck does, then refreshes the
                    // forge locker state.
                    MakeClickOnDeckAction();
                    ChangeForgeCardOpenClosedState();
                    return true;
                }
            }
            else
            {
                // A loss adds to the lose count and also accumulates the stars reached and the
                // number of cards left on the board.
                ++Globals.gLevelTesterInfo.m_loseCount;
                Globals.gLevelTesterInfo.m_starsCount += m_starsPanel.GetCollectedStarsCount(m_scores);
                Globals.gLevelTesterInfo.m_cardsOnFinishCount += m_cards.Count;
                if (Globals.gLevelTesterInfo.IsNeedRestartBoard())
                {
                    // The flag stays set until the delayed recreate runs. The delay is 1.5 s plus
                    // m_needWaitMakeTestTurnTime, which the chest branch below raises to 20.
                    m_waitRecreateTestBoard = true;
                    LeanTween.delayedCall(1.5f + m_needWaitMakeTestTurnTime, () =>
                    {
                        m_waitRecreateTestBoard = false;
                        RecreateBoard();
                    });
                }
                else
                {
                    if (!Globals.gLevelTesterInfo.StartNext())
                    {
                        Time.timeScale = 1.0f;
                    }
                    else
                    {
                        Globals.gGameApp.StartLoadScene("game");
                    }
                }
                return false;
            }
        }

        // Each candidate's score is a weighted sum. Moves, depth and locker scores have weight 1;
        // overlapping an unattached locker has weight 5. Example: moves 2, depth 1, locker 0,
        // overlap 1 gives 2 + 1 + 0 + 5 = 8.
        Dictionary<Card, float> scores_all = new Dictionary<Card, float>();

        float koef_moveToOpenCard = 1.0f;
        float koef_deep = 1.0f;
        float koef_locker = 1.0f;

        float koef_overlap_unattach_locker = 5.0f;

        foreach (Card upperCard in needCards)
        {
            float score_moves = CalcCardScoreByMoves(upperCard, cards);
            float score_deep = CalcCardScoreByDeep(upperCard);
            float score_lokers = CalcCardScoreByLocker(upperCard);
            float score_overlap_unattach_locker = CalcCardScoresByOverlapUnattachedLocker(upperCard);

            float score = score_moves * koef_moveToOpenCard + score_deep * koef_deep + score_lokers * koef_locker;
            score += score_overlap_unattach_locker * koef_overlap_unattach_locker;

            scores_all.Add(upperCard, score);
        }

        // Starting at -1 lets any card scoring -1 or less lose to a card scoring above it. The
        // strict comparison keeps the first card enumerated on ties. If every score is -1 or
        // lower, no card is chosen and the assert branch below is reached.
        float bestScore = -1.0f;
        Card bestCard = null;
        foreach (Card card in scores_all.Keys)
        {
            if (scores_all[card] > bestScore)
            {
                bestCard = card;
                bestScore = scores_all[card];
            }
        }

        if (bestCard)
        {
            // Predicts whether this click ends the level. That holds when it is the last board
            // card, when the only key_card locker is attached to it, or, on a dragon level, when
            // the score after the click reaches every star.
            bool bestCardClickWinsLevel = false;
            if (m_cards.Count <= 1)
            {
                bestCardClickWinsLevel = true;
            }
            else
            {
                var keyCardLockers = GetAllCardLockersByName("key_card");
                if ((keyCardLockers.Count == 1) && (keyCardLockers[0].AttachedCard == bestCard))
                {
                    bestCardClickWinsLevel = true;
                }
                if (m_dragonLevel)
                {
                    // Projected gain for the click: m_cardNotInComboScores, unless the click
                    // brings the combo up to Globals.gComboStartCardsCount. For example, with a
                    // start count of 3 and an active combo of 2, 2 + 1 >= 3, so gCardInComboScores
                    // is used.
                    int calcBestScore = m_cardNotInComboScores;
                    if ((m_aciveComboLenght + 1) >= Globals.gComboStartCardsCount)
                    {
                        calcBestScore = Globals.gCardInComboScores;
                    }

                    if (m_starsPanel.GetCollectedStarsCount(m_scores + calcBestScore) >= m_starsPanel.m_starsObjects.Count)
                    {
                        bestCardClickWinsLevel = true;
                    }
                }
            }


            if (!bestCardClickWinsLevel)
            {
                List<GameObject> clickObjects = new List<GameObject>();
                clickObjects.Add(bestCard.gameObject);
                // The position (-1, -1, -1) together with an explicit object list makes
                // CheckClickOnCard treat bestCard as the clicked object, just as a player click
                // would.
                CheckClickOnCard(new Vector3(-1f, -1f, -1f), clickObjects);
                ChangeForgeCardOpenClosedState();
            }
            else
            {
                // With no chest (-1) or on the final chest step (3), the win is recorded directly
                // without clicking. On an intermediate chest step the click is made so the board
                // advances, and the test turn wait is raised to 20, which also lengthens the
                // delayed recreate used after a loss.
                if ((m_levelChestId == -1) || (m_levelChestId == 3))
                {
                    ++Globals.gLevelTesterInfo.m_winCount;
                    Globals.gLevelTesterInfo.m_starsCount += m_starsPanel.GetCollectedStarsCount(m_scores);
                    if (Globals.gLevelTesterInfo.IsNeedRestartBoard())
                    {
                        Globals.gGameApp.KillAllDialogs();
                        RecreateBoard();
                    }
                    else
                    {
                        if (!Globals.gLevelTesterInfo.StartNext())
                        {
                            Time.timeScale = 1.0f;
                        }
                        else
                        {
                            Globals.gGameApp.StartLoadScene("game");
                        }
                    }
                }
                else
                {
                    m_needWaitMakeTestTurnTime = 20.0f;
                    List<GameObject> clickObjects = new List<GameObject>();
                    clickObjects.Add(bestCard.gameObject);
                    CheckClickOnCard(new Vector3(-1f, -1f, -1f), clickObjects);
                    ChangeForgeCardOpenClosedState();
                }
            }

            return true;
        }
        else
        {
            // Reached only when no candidate scored above -1.
            CommonFunctions.myassert(false);
        }


        return false;
    }

    /// <summary>
    /// Appends, without clearing, every card that is open or still opening.
    /// CloseCardsAfterUndoCardEndFly skips these cards, so they stay open after an undo.
    /// </summary>
    private void FillNotCloseCardsAfterUndo()
    {
        for (int i = 0; i < m_cards.Count; ++i)
        {
            if (m_cards[i].IsOpened())
            {
                m_notCloseCardsOAfterUndo.Add(m_cards[i]);
            }
            else if (m_cards[i].IsInOpendProccess())
            {
                m_notCloseCardsOAfterUndo.Add(m_cards[i]);
            }
        }
    }
    //доброавление информации об андо
    private void FillUndoInfoFromFlyDeckCardToLockedCard(CardsLocker cardsLocker)
    {
        UndoInfo undoInfo = new UndoInfo();
        undoInfo.m_aciveComboLenght = m_aciveComboLenght;
        undoInfo.m_scores = m_scores;
        undoInfo.m_underUpperCardNames = new List<string>(m_deck.m_underUpperCardNames);

        undoInfo.SetDeckCardFlyToAttachedCardLocker(cardsLocker);
        undoInfo.m_flyToAttachedCardLockedCardNameAndSuit = m_deck.m_upperCardNameAnSuit;
        undoInfo.m_upperDeckCardNameAndSuit = m_deck.m_upperCardNameAnSuit;
        if (m_additionalTask != null)
        {
            undoInfo.m_levelAdditionalTaskStep = m_additionalTask.m_completeStep;
        }
        m_undoInfo.Add(undoInfo);
    }
    /// <summary>
    /// Snapshot for drawing a new deck card. It stores the card name that was on top before the
    /// draw, so undo can put it back.
    /// </summary>
    private void FillUndoInfoFromOpenNewDeckCard(string wasDeckUpperCardNameAndSuit)
    {
        UndoInfo undoInfo = new UndoInfo();
        undoInfo.m_wasOpenedCardFromDeck = true;

        undoInfo.m_aciveComboLenght = m_aciveComboLenght;
        undoInfo.m_scores = m_scores;
        if (m_additionalTask != null)
        {
            undoInfo.m_levelAdditionalTaskStep = m_additionalTask.m_completeStep;
        }
        undoInfo.m_underUpperCardNames = new List<string>(m_deck.m_underUpperCardNames);
        // The last name is dropped from the copied list. If the deck's under-upper list is empty,
        // RemoveAt(-1) throws ArgumentOutOfRangeException.
        undoInfo.m_underUpperCardNames.RemoveAt(undoInfo.m_underUpperCardNames.Count - 1);

        m_undoInfo.Add(undoInfo);

        undoInfo.m_upperDeckCardNameAndSuit = wasDeckUpperCardNameAndSuit;
    }
    /// <summary>
    /// Snapshot for a board card leaving for the deck. The object, its world position and its Euler
    /// angles are what MakeUndoAction uses to fly the card back into place.
    /// </summary>
    private void FillUndoInfoFromCardFromBoard(Card card)
    {
        UndoInfo undoInfo = new UndoInfo();
        undoInfo.m_cardObj = card.gameObject;

        undoInfo.m_aciveComboLenght = m_aciveComboLenght;
        undoInfo.m_scores = m_scores;

        undoInfo.m_cardPos = undoInfo.m_cardObj.transform.position;
        undoInfo.m_cardAngles = card.transform.eulerAngles;

        undoInfo.m_upperDeckCardNameAndSuit = m_deck.m_upperCardNameAnSuit;

        if (m_additionalTask != null)
        {
            undoInfo.m_levelAdditionalTaskStep = m_additionalTask.m_completeStep;
        }

        undoInfo.m_underUpperCardNames = new List<string>(m_deck.m_underUpperCardNames);

        m_undoInfo.Add(undoInfo);
    }

    /// <summary>
    /// The joker effect is parented to the card at its origin so that it follows the card, and it
    /// is destroyed after 4 s.
    /// </summary>
    private void SpawnJockerParticle(Card card)
    {
        GameObject jockerParticlePrefab = Resources.Load("Prefabs/particles/joker_particle") as GameObject;
        GameObject jockerParticleObj = GameObject.Instantiate(jockerParticlePrefab);
        jockerParticleObj.transform.SetParent(card.transform);
        jockerParticleObj.transform.localPosition = new Vector3(0, 0, 0);
        jockerParticleObj.transform.localScale = new Vector3(1, 1, 1);
        LeanTween.delayedCall(4.0f, () =>
        {
            GameObject.Destroy(jockerParticleObj);
        });
    }

    /// <summary>
    /// Reacts only once per change of m_aciveComboLenght. The start sound plays only at exactly
    /// gComboStartCardsCount.
    /// </summary>
    private void SpawnStarComboParticleIfNeed()
    {
        if (m_lastTimeProceedComboLenght == m_aciveComboLenght)
        {
            return;
        }
        m_lastTimeProceedComboLenght = m_aciveComboLenght;
        if (m_aciveComboLenght == Globals.gComboStartCardsCount)
        {
            SoundsManager.Instance.PlaySound("start_combo");
        }

        // A banner appears only at the start length and at +5, +10 and +15; any other length
        // returns after the length is stored. For example, with a start count of 3, banners show
        // at 3, 8, 13 and 18.
        string needText = string.Empty;
        if (m_aciveComboLenght == Globals.gComboStartCardsCount)
        {
            needText = Globals.gGameApp.GetGameText(450);
        }
        else if (m_aciveComboLenght == (Globals.gComboStartCardsCount + 5))
        {
            needText = Globals.gGameApp.GetGameText(451);
        }
        else if (m_aciveComboLenght == (Globals.gComboStartCardsCount + 10))
        {
            needText = Globals.gGameApp.GetGameText(452);
        }
        else if (m_aciveComboLenght == (Globals.gComboStartCardsCount + 15))
        {
            needText = Globals.gGameApp.GetGameText(453);
        }
        else
        {
            return;
        }
        // The banner fades in over 0.6 s, then fades out over 0.6 s after a 1 s delay and is
        // destroyed when the fade-out completes. It also moves toward the upper part of the screen
        // over 2 s.
        GameObject startComboPrefab = Resources.Load("Prefabs/start_combo_text") as GameObject;
        GameObject startComboObj = GameObject.Instantiate(startComboPrefab);
        startComboObj.transform.SetParent(m_overCardsAndHudLayer.transform);
        startComboObj.transform.position = new Vector3(0, 0, 0);
        startComboObj.transform.localScale = new Vector3(Globals.gNeedDlgLayerScale, Globals.gNeedDlgLayerScale, 1f);
        startComboObj.transform.Find("text").GetComponent<Text>().text = needText;

        CanvasGroup canvasGroup = startComboObj.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0.0f;

        LeanTween.alphaCanvas(canvasGroup, 1.0f, 0.6f);

        var textObj = startComboObj.transform.Find("text").gameObject;
        var textOutline = textObj.GetComponent<Bevel>();
        var textComponent = textObj.GetComponent<Text>();
        LeanTween.alphaCanvas(canvasGroup, 0.0f, 0.6f).setDelay(1.0f).setOnComplete(() =>
        {
            GameObject.Destroy(startComboObj);
        }).setOnUpdate((float progressVal) =>
        {
            Color tempColor = textOutline.highlightColor;
            tempColor.a = 1.0f - progressVal;
            textOutline.highlightColor = tempColor;

            tempColor = textOutline.shadowColor;
            tempColor.a = 1.0f - progressVal;
            textOutline.shadowColor = tempColor;

            tempColor = textComponent.color;
            tempColor.a = 1.0f - progressVal;
            textComponent.color = tempColor;
        });
        LeanTween.move(startComboObj, new Vector3(0, Globals.gGameHeight / 2 - 200.0f * Globals.gNeedDlgLayerScale, 0), 2.0f).setEase(LeanTweenType.easeInOutCubic);

        // The first-combo tutorial is shown only when no dialog is open. The "was_combo_tutor"
        // flag is saved so it is not shown again, and input is ignored for the same 0.5 s that the
        // dialog is delayed.
        if (m_needFirstComboTutor && (Globals.gGameApp.GetDialogsCount() == 0))
        {
            m_needFirstComboTutor = false;
            Globals.gGameApp.User.SetFlag("was_combo_tutor", "yes");
            m_wasTutorInThisLevel = true;
            m_ignoreInputTimeLeft = 0.5f;
            LeanTween.delayedCall(0.5f, () =>
            {
                Globals.gGameApp.CreateTutorialDialog("first_combo");
            });
        }
    }

    /// <summary>
    /// Runs once the returning card has landed. It closes every open card that was not opened by a
    /// booster, has no attached locker, is not an upper card and is not in
    /// m_notCloseCardsOAfterUndo.
    /// </summary>
    private void CloseCardsAfterUndoCardEndFly()
    {
        for (int i = 0; i < m_cards.Count; ++i)
        {
            if (m_cards[i].m_wasOpenedByBooster)
            {
                continue;
            }
            if (m_cards[i].AttachedLocker != null)
            {
                continue;
            }
            if (!m_cards[i].IsOpened())
            {
                continue;
            }
            if ((!IsUpperCardIgonreLockers(m_cards[i])) && (!m_notCloseCardsOAfterUndo.Contains(m_cards[i])))
            {
                m_cards[i].Close();
            }
        }
        // Lockers that are being deleted are skipped. A locker that had been on top before but is
        // no longer on top gets WasClosedAfterUndo.
        for (int i = 0; i < m_cardLockers.Count; ++i)
        {
            if (m_cardLockers[i].IsShouldBeDeleted())
            {
                continue;
            }
            if (m_cardLockers[i].m_lockerDeleteEffectShedulled)
            {
                continue;
            }
            if (m_cardLockers[i].m_lockerDeleteEffectStarted)
            {
                continue;
            }
            if (m_cardLockers[i].m_wasFirstTimeUpper && (!IsUpperCardLocker(m_cardLockers[i])))
            {
                m_cardLockers[i].WasClosedAfterUndo();
            }
        }
    }


    //сделать undo
    private void MakeUndoAction()
    {
        if (m_needUndoTutor)
        {
            Globals.gGameApp.User.SetFlag("was_undo_tutor", "yes");
            m_needUndoTutor = false;
        }
        UndoInfo undoInfo = m_undoInfo[m_undoInfo.Count - 1];
        m_undoInfo.RemoveAt(m_undoInfo.Count - 1);

        CommonFunctions.AddSpendInLevelResourcesForStat("undo", 1);


        if (m_additionalTask != null)
        {
            m_additionalTask.m_completeStep = undoInfo.m_levelAdditionalTaskStep;
        }
        UpdateAdditionalTaskInfo();

        // The undo button is hidden once the last snapshot has been used.
        if (m_undoInfo.Count == 0)
        {
            m_deck.HideUndoImage();
        }

        m_deck.WasMakedUndo();

        SoundsManager.Instance.PlaySound("use_undo");

        m_aciveComboLenght = undoInfo.m_aciveComboLenght;
        m_scores = undoInfo.m_scores;
        m_starsPanel.VizualizeCombo(m_aciveComboLenght, m_scores);

        m_deck.m_underUpperCardNames = new List<string>(undoInfo.m_underUpperCardNames);

        // The end-combo image is shown only when the restored combo is at least
        // gComboStartCardsCount.
        if (m_aciveComboLenght < Globals.gComboStartCardsCount)
        {
            m_deck.HideEndComboImage();
        }
        else
        {
            m_deck.ShowEndComboImage();
        }

        float moveTime = 0.5f;
        // Branch for a board card that went to the deck. The card is reactivated, placed just
        // above the deck in sibling order and flown back over 0.5 s. CloseCardsAfterUndoCardEndFly
        // is scheduled at 0.6 s, just after the landing.
        if ((!undoInfo.m_wasOpenedCardFromDeck) && (undoInfo.GetDeckCardFlyToAttachedCardLocker() == null))
        {
            LeanTween.delayedCall(moveTime + 0.1f, () =>
            {
                CloseCardsAfterUndoCardEndFly();
            });

            GameObject cardObj = undoInfo.m_cardObj;

            cardObj.SetActive(true);

            cardObj.transform.localScale = new Vector3(1, 1, 1);
            cardObj.transform.SetSiblingIndex(m_deck.transform.GetSiblingIndex() + 1);
            Card card = cardObj.GetComponent<Card>();
            card.SetOverrideSorting(true);
            card.SetRenderOrderBySybling();
            SetCardsOrderInLayerFromSybling();

            card.m_wasOpenCardFromDeckInFlyProcess = false;
            m_deck.SetUpperCardNameAndSuit(undoInfo.m_upperDeckCardNameAndSuit);
            LeanTween.move(cardObj, undoInfo.m_cardPos, moveTime).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
            {
                UndoCardEndFly(undoInfo);
            });

            // eulerAngles reports z in 0..360, so values above 180 are made negative and the
            // rotation takes the short way. Example: 350 becomes -10, so the card turns from 0 to
            // -10 instead of 0 to 350. The rotation tween runs for 0.45 s and finishes before the
            // move does.
            float needEndZAngle = undoInfo.m_cardAngles.z;
            if (needEndZAngle > 180.0f)
            {
                needEndZAngle = -(360.0f - needEndZAngle);
            }
            LeanTween.value(cardObj, 0.0f, 1.0f, moveTime * 0.9f).setEase(LeanTweenType.linear).setOnUpdate((float value) =>
            {
                cardObj.transform.eulerAngles = new Vector3(undoInfo.m_cardAngles.x, undoInfo.m_cardAngles.y, needEndZAngle * value);
            });

        }
        else if ((!undoInfo.m_wasOpenedCardFromDeck) && (undoInfo.GetDeckCardFlyToAttachedCardLocker() != null))
        {
            if (undoInfo.m_underUpperCardNames.Count == 0)
            {
                m_deck.MakeUndoTakeCardFromDeck(undoInfo.m_upperDeckCardNameAndSuit);
                m_deck.m_upperCardObj.SetActive(false);
            }
            GameObject cardLockerObj = undoInfo.GetDeckCardFlyToAttachedCardLocker().gameObject;

            CardsLocker cardsLocker = cardLockerObj.GetComponent<CardsLocker>();
            // Swamp and spices lockers are reactivated, faded in over 0.5 s and made raycastable
            // again. Spices also regains one health, capped at 2 with an assert, and its animator
            // is set to the matching health state.
            if (cardsLocker.m_name == "swamp_card")
            {
                cardLockerObj.SetActive(true);
                LeanTween.alphaCanvas(cardLockerObj.GetComponent<CanvasGroup>(), 1.0f, 0.5f);
                cardsLocker.EnablePhisicsForRaycast();
            }
            else if (cardsLocker.m_name == "spices_card")
            {
                cardLockerObj.SetActive(true);
                LeanTween.alphaCanvas(cardLockerObj.GetComponent<CanvasGroup>(), 1.0f, 0.5f);
                cardsLocker.EnablePhisicsForRaycast();
                ++cardsLocker.m_health;
                if (cardsLocker.m_health > 2)
                {
                    CommonFunctions.myassert(false, string.Empty);
                    cardsLocker.m_health = 2;
                }
                if (cardsLocker.m_health == 1)
                {
                    cardsLocker.GetComponent<Animator>().SetTrigger("stay_health_1");
                }
                else if (cardsLocker.m_health == 2)
                {
                    cardsLocker.GetComponent<Animator>().SetTrigger("stay_health_2");
                }
            }

            Card lockedCard = undoInfo.m_attachedCardLockerCard;
            bool needAttachLocker = false;
            // The locker is reattached to the locked card only when its health is 1 after the step
            // above, and only for the swamp or spices names. It is re-added to m_cardLockers
            // unless already listed, which asserts.
            if (undoInfo.GetDeckCardFlyToAttachedCardLocker().m_health == 1)
            {
                if ((cardsLocker.m_name == "spices_card") || (cardsLocker.m_name == "swamp_card"))
                {
                    needAttachLocker = true;
                }
            }
            if (needAttachLocker)
            {
                lockedCard.AttachLocker(undoInfo.GetDeckCardFlyToAttachedCardLocker());
                undoInfo.GetDeckCardFlyToAttachedCardLocker().transform.SetSiblingIndex(lockedCard.transform.GetSiblingIndex() + 1);
                if (!m_cardLockers.Contains(undoInfo.GetDeckCardFlyToAttachedCardLocker()))
                {
                    m_cardLockers.Add(undoInfo.GetDeckCardFlyToAttachedCardLocker());
                }
                else
                {
                    CommonFunctions.myassert(false, string.Empty);
                }
            }


            SetCardsOrderInLayerFromSybling();

            if (undoInfo.GetDeckCardFlyToAttachedCardLocker() != null)
            {
                if (undoInfo.GetDeckCardFlyToAttachedCardLocker().m_name == "swamp_card")
                {
                    undoInfo.GetDeckCardFlyToAttachedCardLocker().GetComponent<Animator>().SetTrigger("appearing");
                    CommonFunctions.PlayAllParticleSystems(undoInfo.GetDeckCardFlyToAttachedCardLocker().gameObject);
                }
            }

            // A copy of the attached card is used as a visual only. It takes the image of the deck
            // card that was spent, flies for 1 s from the locked card to the deck's upper card and
            // is then destroyed.
            GameObject flyToDeckCard = Instantiate(undoInfo.GetDeckCardFlyToAttachedCardLocker().AttachedCard.gameObject);
            flyToDeckCard.transform.Find("card_image").GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit(undoInfo.m_flyToAttachedCardLockedCardNameAndSuit);
            flyToDeckCard.transform.SetParent(m_cardsLayer.transform);
            flyToDeckCard.transform.position = lockedCard.transform.position;
            flyToDeckCard.transform.localScale = new Vector3(1, 1, 1);
            flyToDeckCard.GetComponent<Canvas>().sortingOrder = CommonFunctions.GetSortingOrderFromSybling(flyToDeckCard.transform.GetSiblingIndex());
            LeanTween.move(flyToDeckCard, m_deck.m_upperCardObj.transform.position, 1.0f).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
            {
                UndoCardFromLockerEndFly(flyToDeckCard, undoInfo);
            });
        }
        else if ((undoInfo.m_wasOpenedCardFromDeck) && (undoInfo.GetDeckCardFlyToAttachedCardLocker() == null))
        {
            // Branch for a deck draw: the deck itself takes back the drawn card and restores the
            // previous upper card.
            m_deck.MakeUndoTakeCardFromDeck(undoInfo.m_upperDeckCardNameAndSuit);
        }
        else
        {
            // Reached only when a snapshot has both a deck draw and a locker target.
            CommonFunctions.myassert(false, string.Empty);
        }

    }
    private void UndoCardFromLockerEndFly(GameObject flyObject, UndoInfo undoInfo)
    {
        GameObject.Destroy(flyObject);

        // The deck shows the spent card again once the flying copy is gone.
        m_deck.UndoCardFromLockerEndFly(undoInfo.m_flyToAttachedCardLockedCardNameAndSuit);
    }

    /// <summary>
    /// The card rejoins m_cards only here, after it has landed, so while it is flying it is not
    /// counted as a board card. Setting its sibling index to the deck's index places it just before
    /// the deck in the hierarchy.
    /// </summary>
    private void UndoCardEndFly(UndoInfo undoInfo)
    {
        undoInfo.m_cardObj.transform.SetParent(m_cardsLayer.transform);

        Card card = undoInfo.m_cardObj.GetComponent<Card>();

        m_cards.Add(card);

        card.EnablePhisicsForRaycast();

        undoInfo.m_cardObj.transform.SetSiblingIndex(m_deck.transform.GetSiblingIndex());

        SetCardsOrderInLayerFromSybling();
    }
    #region IsCanAddAdditionalCardFromStar(реализация дополнительного задания в левеле

    /**
     * @brief Проверяет, можно ли добавить дополнительную карту из звезды на панели уровня.
     *
     * После завершения игры карты не добавляются, если это обычный уровень
     * или последний шаг уровня с сундуком.
     *
     * @return True, если карту можно добавить, иначе false.
     */
    
    public bool IsCanAddAdditionalCardFromStar()
    {
        // Returns false only after gameplay has finished on a level with no chest or on the final
        // chest step. Intermediate chest steps and unfinished games always return true.
        bool needAddAdditionalCard = true;
        if (m_gameplayFinsihed)
        {
            if ((m_levelChestId == -1) || (m_levelChestId == 3))
            {
                needAddAdditionalCard = false;
            }
        }
        return needAddAdditionalCard;
    }
    #endregion

    /**
     * @brief Проверяет, завершен ли уровень победой.
     *
     * Уровень выигран, когда на доске не осталось карт (на уровне с драконом - когда собраны все звезды).
     * Если дополнительное задание не выполнено, через секунду предлагается докупить карты.
     * На уровне с сундуком запускается анимация карты, и если это не последний шаг, доска пересоздается.
     * Иначе запускается финальная карусель карт из колоды и приглушается музыка.
     *
     * @return True, если уровень завершен победой, иначе false.
     */
    
    public bool ChekIfNeedWinDialog(bool canCheckWinDialogInLevelChestLevel = false, bool canCheckWinDialogInDragonLevel = false)
    {
        // Dragon levels are checked only when the caller allows it, and they are won by collecting
        // every star. Other levels are won by clearing every card from the board.
        bool needWinDialog = false;
        if (m_dragonLevel)
        {
            if (!canCheckWinDialogInDragonLevel)
            {
                return false;
            }
            if (m_starsPanel.GetCollectedStarsCount(m_scores) >= m_starsPanel.m_starsObjects.Count)
            {
                needWinDialog = true;
            }
        }
        else
        {
            if (m_cards.Count == 0)
            {
                needWinDialog = true;
            }
        }
        if (!needWinDialog)
        {
            return false;
        }

        // Chest levels likewise need explicit permission from the caller.
        if ((!canCheckWinDialogInLevelChestLevel) && (m_levelChestId != -1))
        {
            return false;
        }
        // An unfinished additional task blocks the win: the buy-cards dialog opens after 1 s and
        // input is ignored for that second. m_gameplayFinsihed is not set, so a later check can
        // still win the level.
        if (m_additionalTask != null)
        {
            if (!m_additionalTask.IsTaskCompleted())
            {
                LeanTween.delayedCall(1.0f, () =>
                {
                    CreateBuyCardsDialog();
                });

                SetIgonreMouseInputTime(1.0f);
                return false;
            }
        }
        // Guards the finish sequence so it runs only once.
        if (m_gameplayFinsihed)
        {
            return false;
        }
        m_gameplayFinsihed = true;

        if (m_levelChestId != -1)
        {
            // The trigger name counts down from the chest step. Example: step 1 gives "move3" and
            // step 3 gives "move1".
            var needAnimName = "move" + (4 - m_levelChestId).ToString();
            var animator = m_mapBackObj.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger(needAnimName);
            }
            else
            {
                CommonFunctions.myassert(false);
            }

            // Intermediate steps advance m_levelChestId and rebuild the board from XML after 2 s,
            // adding the next step's deck cards. They return false, so no win dialog opens yet.
            if (m_levelChestId != 3)
            {
                m_levelChestId++;
                float delayTime = 0.0f;
                LeanTween.delayedCall(2.0f + delayTime, () =>
                {
                    RecreateBoardFromXml(true);
                    m_deck.AddCardsFromFromChestLevelNextStep();
                });
                return false;
            }
        }

        if (m_dragonLevel)
        {
            LeanTween.delayedCall(1.5f, () =>
            {
                HideAllCardsAndCardsLockerWhenKillDragonOrRemoveAllKeys();
            });
        }
        CheckIfWasCombo();
        m_starsPanel.HideAdditionalCardMarkersOnEndLevel();

        // Motion blur is enabled only if the deck actually started the final carousel. The music
        // volume multiplier is set to 0 in either case.
        if (m_deck.StartFinalCarusel())
        {
            EnableMotionBlur(0.4f);
        }
        MusicManager.Instance.m_needMusicVolumeMult2 = 0.0f;

        return true;
    }

    /// <summary>
    /// Skipped when crowns cannot be enabled and during tester runs. If m_wasStartedNotPassedLevel
    /// is false, the crown value from level start is simply written back. Otherwise the value goes
    /// up by one, capped at 3.
    /// </summary>
    private void IncCrownCountIfNeed()
    {
        if (!CommonFunctions.IsCrownCanBeEnabled())
        {
            return;
        }
        if (Globals.gLevelTesterInfo.m_active)
        {
            return;
        }
        if (!m_wasStartedNotPassedLevel)
        {
            Globals.gGameApp.User.SetFlag("crown", m_crownValueOnStartLevel.ToString());
        }
        else
        {
            // gCrownValueBefore keeps the old value for display. Example: a start value of 2
            // stores 3 and keeps 2. A start value of 3 stores 3 and sets gCrownValueBefore to -1.
            Globals.gCrownValueBefore = m_crownValueOnStartLevel;
            int needCrownValue = Globals.gCrownValueBefore + 1;
            if (needCrownValue > 3)
            {
                needCrownValue = 3;
            }
            if (Globals.gCrownValueBefore == needCrownValue)
            {
                // must not show anything
                Globals.gCrownValueBefore = -1;
            }
            Globals.gGameApp.User.SetFlag("crown", needCrownValue.ToString());
        }
    }

    /**
     * @brief Вызывается, когда карта из колоды закончила анимацию финальной карусели.
     *
     * Метод добавляет очки, уменьшает количество оставшихся карт карусели и после последней карты
     * создает диалоговое окно победы. Если уровень не с сундуком, на панели со звездами
     * создается частица.
     */
    
    public void DeckCardFinalCaruselAnimFinished()
    {
        // Each carousel card adds a third of gCardInComboScores, and the star panel redraws its
        // progress.
        m_scores += Globals.gCardInComboScores / 3;

        float progressVal = m_starsPanel.VizualizeCombo(m_aciveComboLenght, m_scores);

        --m_flyFromDeckCardsCountLeft;

        if (m_flyFromDeckCardsCountLeft < 0)
        {
            CommonFunctions.myassert(false, string.Empty);
        }

        // The win dialog opens once the counter reaches zero; going below zero asserts.
        if (m_flyFromDeckCardsCountLeft <= 0)
        {
            CreateWinDialog(0.5f);
            DisableMotionBlur();
        }
        // The star particle appears only on levels without a chest. The prefab is loaded once into
        // m_finaleCarouselParticleObj and reused. It is placed at x = -75 + 701 × progress (for
        // example, progress 0.5 gives 275.5) and destroyed after 2 s.
        if (m_levelChestId == -1)
        {
            if (m_finaleCarouselParticleObj == null)
            {
                m_finaleCarouselParticleObj = Resources.Load<GameObject>("Prefabs/particles/particle_progressbar_stars");
            }
            GameObject particleObj = GameObject.Instantiate(m_finaleCarouselParticleObj);
            particleObj.transform.SetParent(m_starsPanel.transform);
            particleObj.transform.localScale = new Vector3(1, 1, 1);
            particleObj.transform.localPosition = new Vector3(-75.0f + 701.0f * progressVal, 9.0f, 0.0f);

            CommonFunctions.PlayAllParticleSystems(particleObj);
            CommonFunctions.ApplayScaleToPSObjects(particleObj, Globals.gNeedHudScale);

            LeanTween.delayedCall(2.0f, () =>
            {
                GameObject.Destroy(particleObj);
            });
        }
    }

    /**
     * @brief Получает количество пересечений карты с другими картами и блокировщиками.
     *
     * Этот метод принимает карту в качестве аргумента и возвращает количество пересечений этой карты
     * с другими картами и блокировщиками на игровой доске. Он выполняет проверку на пересечение карты
     * с каждой другой картой в списке `m_cards` и с каждым блокировщиком в списке `m_cardLockers`.
     * Если карта пересекается с другой картой или блокировщиком, количество пересечений увеличивается.
     * Метод возвращает итоговое количество пересечений.
     *
     * @param card Карта, для которой необходимо получить количество пересечений.
     * @return Количество пересечений карты с другими картами и блокировщиками.
     */
    
    private int GetCardIntersectionsCount(Card card)
    {
        int result = 0;
        for (int i = 0; i < m_cards.Count; ++i)
        {
            if (m_cards[i] == card)
            {
                continue;
            }
            if (m_cards[i].IsCardsIntersect(card))
            {
                ++result;
            }
        }

        for (int i = 0; i < m_cardLockers.Count; ++i)
        {
            if (m_cardLockers[i].IsIntersect(card))
            {
                ++result;
            }
        }


        return result;
    }

    /**
     * @brief Создать диалоговое окно победы.
     *
     * Отправляет событие окончания прогресса в DevToDev, возвращает жизнь, сохраняет результат уровня,
     * создает диалоговое окно победы или сундука последнего уровня, обновляет корону
     * и воспроизводит звук победы.
     * @param delay Задержка перед созданием диалогового окна.
     */
    public void CreateWinDialog(float delay = 0)
    {
        // The chosen dialog depends on level type. A plain level gets win_dialog after the given
        // delay. A chest level gets the chest dialog immediately. A dragon level gets the chest
        // dialog after delay + 3 s, with input blocked for that time. Chest takes priority if a
        // level is both chest and dragon.
        m_wasCreateLevelWinDialog = true;
        SendEndProgressionEventToDevToDev(true);
        CommonFunctions.ReturnHeartAfterWinLevel();
        int starsCount = m_starsPanel.GetCollectedStarsCount(m_scores);
        Globals.gGameApp.User.LevelFinsihed(m_mapBackObjId, m_levelId, starsCount);

        if ((m_levelChestId == -1) && (!m_dragonLevel))
        {
            WinDialog winDialog = Globals.gGameApp.CreateDialog("win_dialog", delay).GetComponent<WinDialog>();
            winDialog.Init(starsCount, m_wasStartedNotPassedLevel, m_crownValueOnStartLevel);
        }
        else if (m_levelChestId != -1)
        {
            Globals.gGameApp.CreateLastLevelChestDialog(m_mapBackObjId);
        }
        else if (m_dragonLevel)
        {
            delay += 3.0f;
            LeanTween.delayedCall(delay, () =>
            {
                Globals.gGameApp.CreateLastLevelChestDialog(m_mapBackObjId);
            });
            SetIgonreMouseInputTime(delay);
        }
        else
        {
            CommonFunctions.myassert(false);
        }

        IncCrownCountIfNeed();

        // The sound uses the delay after the dragon branch may have added 3 s to it, so the sound
        // stays in step with the dialog.
        LeanTween.delayedCall(delay, () =>
        {
            SoundsManager.Instance.PlaySound("win_dialog");
        });
    }

    /**
     * @brief Получает все блокировщики карт с указанным именем.
     *
     * Метод проходит по всем блокировщикам карт и возвращает список тех,
     * у которых имя совпадает с заданным именем.
     *
     * @param lockerName Имя блокировщика.
     * @param returnCardLockerWithMakedRemoveLockerWhenClickOnCard Возвращать ли блокировщики, уже помеченные на удаление по клику на карту.
     * @return Список всех блокировщиков с указанным именем.
     */
    
    public List<CardsLocker> GetAllCardLockersByName(string lockerName, bool returnCardLockerWithMakedRemoveLockerWhenClickOnCard = false)
    {
        // Scans the lockers in list order and returns an empty list when none match. Lockers
        // flagged m_wasMakedRemoveLockerWhenClickOnCard are left out unless the second argument is
        // true.
        List<CardsLocker> result = new List<CardsLocker>();
        for (int i = 0; i < m_cardLockers.Count; ++i)
        {
            if (m_cardLockers[i].m_name == lockerName)
            {
                if ((!returnCardLockerWithMakedRemoveLockerWhenClickOnCard) && (m_cardLockers[i].m_wasMakedRemoveLockerWhenClickOnCard))
                {
                    continue;
                }
                result.Add(m_cardLockers[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Works the same way as RemoveLockerFromCard, but for the bomb or rocket slot. It asserts and
    /// returns when the card has nothing in that slot.
    /// </summary>
    private void RemoveBombOrRocketFromCard(Card lockedCard)
    {
        CardsLocker bombOrRocket = lockedCard.AttachedBombOrRocket;
        if (bombOrRocket == null)
        {
            CommonFunctions.myassert(false, string.Empty);
            return;
        }
        bombOrRocket.StartLockerDeleteEffect();
        lockedCard.RemoveAttachedBombOrRocket();
    }
    /**
     * @brief Запускает эффект удаления блокировщика и отсоединяет его от карты.
     *
     * Если к карте не прикреплен блокировщик, срабатывает проверка ошибки.
     *
     * @param lockedCard Заблокированная карта, с которой необходимо снять блокировщик.
     */
    
    public void RemoveLockerFromCard(Card lockedCard)
    {
        CardsLocker removedLocker = lockedCard.AttachedLocker;
        if (removedLocker == null)
        {
            CommonFunctions.myassert(false, string.Empty);
            return;
        }
        removedLocker.StartLockerDeleteEffect();
        lockedCard.RemoveAttachedLocker();
    }

    /**
     * @brief Метод, который вызывается при клике на заблокированную карту.
     *
     * Метод показывает кнопку отмены хода и запускает полет карты из колоды
     * до заблокированной карты.
     *
     * @param lockedCard Заблокированная карта, на которую был сделан клик.
     */
    
    private void ClickOnRightLockedCard(Card lockedCard)
    {
        m_deck.ShowUndoImage();
        m_deck.DeckCardStartFlyToCardWithAttachedLocker(lockedCard);
    }

    /**
     * @brief Метод, который вызывается при клике правильной карты.
     *
     * Обновляет задания, показывает кнопку отмены хода, увеличивает комбо,
     * убирает карту из списка карт доски и запускает ее полет в колоду.
     *
     * @param card Правильная карта, на которую был сделан клик.
     */
    
    private void ClickOnRightCard(Card card)
    {
        // Both tasks are notified before the card leaves m_cards.
        if (m_additionalTask != null)
        {
            m_additionalTask.WasClickOnRightCard(card);
        }
        if (Globals.gActiveTask != null)
        {
            Globals.gActiveTask.CardWasCollected(card.m_name, card.m_suit);
        }
        m_deck.ShowUndoImage();
        IncActiveCombo(true);

        // The card is removed from the board list before its flight, so win and upper-card checks
        // stop counting it at once.
        RemoveCardFromCardsList(card);
        // Each card flying to the deck goes one sibling above the ones already flying, so it draws
        // over them. Example: deck index 10 with 2 cards already flying gives 12.
        var needSibling = m_deck.transform.GetSiblingIndex() + m_deck.GetFlyedToDeckCardsCount();
        card.transform.SetSiblingIndex(needSibling);
        SetCardsOrderInLayerFromSybling();

        m_deck.CardStartFlyToDeck(card);

    }
}

#endregion
