/*
 * Runs the game board's per-frame update and its one-time start-of-level setup, and carries out
 * the booster effects (rocket, bomb, peacock, joker placement) together with the card-overlap
 * searches they use. Update checks the transfer delay and transfer state, counts down the input
 * and undo timers, then calls each per-frame step in a fixed order. On the first frame that
 * qualifies, UpdateOpenUpperCardsOnStart builds card columns, applies the crown reward, attaches
 * boosters and opens the upper cards. Rocket and bomb actions gather upper cards that no locker
 * protects, take them out of m_cards and blow them away. Overlap is found as a transitive closure
 * over card and locker intersections, filtered by sibling index, which the board turns into draw
 * order.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using AssemblyCSharp;
using System;

public partial class GameBoard : BaseBoard
{
    /// <summary>
    /// The order of steps matters here. The skip-tip blink runs even while the post-transfer delay
    /// holds back the rest of the frame. m_updateCnt and base.Update run before the transfer check,
    /// so the counter that UpdateCheatsPassLevel reads keeps ticking during a transfer while the
    /// board's own steps do not.
    /// </summary>
    public override void Update()
    {
        if (!m_wasShownSkipTipText)
        {
            BlinkSkipTipText();
        }

        // While this delay is positive, nothing below runs, and m_updateCnt is not advanced
        // either.
        if (Globals.gGameApp.m_afterTransfertEndDelay > 0.0f)
        {
            return;
        }

	    m_updateCnt ++;
        base.Update();
	    if (Globals.gGameApp.IsTransfertTo())
	    {
            return;
	    }

        // Both timers stop decreasing once they are at or below zero, so the final value can land
        // a little under zero. For example, 0.01 minus a 0.016 frame gives -0.006, and the > 0
        // test treats that as expired.
        if (m_ignoreInputTimeLeft > 0.0f)
        {
            m_ignoreInputTimeLeft -= Time.deltaTime;
        }

        if (m_ignoreUndoTimeLeft > 0.0f)
        {
            m_ignoreUndoTimeLeft -= Time.deltaTime;
        }

        // Delayed button presses and mouse input are handled before UpdateLockers. Lockers flagged
        // for deletion are therefore still in m_cardLockers while this frame's input is processed,
        // and they are pruned afterwards.
        PlaysSoundFromFirstTimeUpperLockers();
        HandleDelayedButtonPress();
        UpdateMouseInput();
        UpdateOpenUpperCardsOnStart();
        UpdateCheatsPassLevel();
        UpdateLockers();
        UpdateHintPossibleMoves();
        // The deck is updated only when it exists, so this frame loop tolerates a board without a
        // deck.
        if (m_deck != null)
        {
            m_deck.Update();
        }

        // While a level chest is active (m_levelChestId is not -1), the parallax always uses
        // object id 1001 with zero shift. The flag is cleared after the shift is applied, so the
        // shift is recomputed only on frames that follow a gyro change.
        if (m_gyroCahnged)
        {
            int backObjId = m_mapBackObjId;
            float shift = Globals.gBackParralaxShift;
            if (m_levelChestId != -1)
            {
                backObjId = 1001;
                shift = 0.0f;
            }

            CommonFunctions.ApplayLevelButtonsShiftToBackParalax(m_mapBackObj, backObjId, shift, m_selectLevelButtonsMinShift, m_selectLevelButtonsMaxShift);
            m_gyroCahnged = false;
        }

        // The automatic level tester only plays once the unfold has finished and gameplay is not
        // over. It also needs no test board to be waiting for recreation, no barely-intersect
        // check in progress, and an empty LoadingScene.
        if (Globals.gLevelTesterInfo.m_active && !m_gameplayFinsihed && m_cardsUnfoldfinished && !m_waitRecreateTestBoard && !m_inCheckBarellyIntersectCards && Globals.gGameApp.LoadingScene.Length == 0)
        {
            // After a locker is removed, UpdateLockers sets m_needWaitMakeTestTurnTime to 10, and
            // the tester counts that down (clamped at 0) before it resumes. After that, a turn is
            // made once m_timeFromLastTurn exceeds 2 / gGamePlaySpeedMult: 2 seconds at multiplier
            // 1, or 0.02 at multiplier 100.
            if (m_needWaitMakeTestTurnTime <= 0.0f)
            {
                Globals.gLevelTesterInfo.m_timeFromLastTurn += Time.deltaTime;
                if (Globals.gLevelTesterInfo.m_timeFromLastTurn > 2.0f / Globals.gGamePlaySpeedMult)
                {
                    if (Globals.gLevelTesterInfo.m_superSpeed)
                    {
                        Globals.gGamePlaySpeedMult = 100.0f;
                    }

                    // Time.timeScale is set to 100 on every tester turn whether or not
                    // m_superSpeed is on; only the gameplay multiplier depends on that flag.
                    // Because timeScale scales Time.deltaTime, all countdowns here then run a
                    // hundred times faster.
                    Time.timeScale = 100.0f;
                    FindCardForLevelTester();
                }
            }
            else
            {
                m_needWaitMakeTestTurnTime -= Time.deltaTime;
                m_needWaitMakeTestTurnTime = CommonFunctions.ClampDown(m_needWaitMakeTestTurnTime,0.0f);
            }
        }
    }

    /// <summary>
    /// Unlike Update, this reads m_deck without a null check, so callers need the deck to exist.
    /// </summary>
    public int GetDeckSybling()
    {
        return m_deck.transform.GetSiblingIndex();
    }

    /// <summary>
    /// Returns the highest sibling index among all cards and lockers, starting from 0, so empty
    /// lists give 0. For example, cards at 3 and 7 with a locker at 5 give 7. Callers pass the
    /// result to SetSiblingIndex to lift a card to the top of its siblings. The card being lifted
    /// is itself counted.
    /// </summary>
    public int GetMaximalSyblingFromCardsAndLockers()
    {
        int maxSilbing = 0;
        for (int i = 0; i < m_cards.Count; i++)
        {
            int curSilbing = m_cards[i].gameObject.transform.GetSiblingIndex();
            if (curSilbing > maxSilbing)
            {
                maxSilbing = curSilbing;
            }
        }

        for (int i = 0; i < m_cardLockers.Count; i++)
        {
            int curSilbing = m_cardLockers[i].gameObject.transform.GetSiblingIndex();
            if (curSilbing > maxSilbing)
            {
                maxSilbing = curSilbing;
            }
        }

        return maxSilbing;
    }


    /// <summary>
    /// Prunes lockers that report they should be deleted. If any were pruned, it reopens upper
    /// cards, checks whether a locker should start moving to another locker, and pauses the level
    /// tester.
    /// </summary>
    private void UpdateLockers()
    {
        bool needCheckBarelyIntersect = false;
        for (int i = 0; i < m_cardLockers.Count; i++)
        {
            if (m_cardLockers[i].IsShouldBeDeleted())
            {
                needCheckBarelyIntersect = true;
                // Raycast physics is switched off before the locker leaves the list, so clicks
                // stop hitting its object.
                m_cardLockers[i].DisablePhisicsForRaycast();
                m_cardLockers.RemoveAt(i);
                // RemoveAt shifts the next locker into slot i, and stepping i back stops it from
                // being skipped. For example, flagged lockers at 2 and 3 are both removed.
                i--;
            }
        }

        if (needCheckBarelyIntersect)
        {
            OpenUpperCards(true, true);
            CheckIfLockerShouldStartMoveToOtherLocker();

            // This is set even when the tester is inactive; it is only read in the tester branch
            // of Update.
            m_needWaitMakeTestTurnTime = 10.0f;

            if (Globals.gLevelTesterInfo.m_active)
            {
                // In tester mode a second OpenUpperCards pass runs two seconds later through
                // LeanTween, measured in scaled time, so it comes much sooner once timeScale is
                // 100.
                LeanTween.delayedCall(2.0f, delegate()
                {
                    OpenUpperCards(true, true);
                });
            }

            
        }
    }

    //phoenix hide card when open, it cause bug, when some lockers stay on it
    //when we open on field one card (button acrion or enough cards from bubble with items)
    //we check all inactive lockers. And if they hided and belongs to single opened card, we unhide it.
    private void UnhidePhoenixOveredOneOpenedCard()
    {
        // Only free lockers (no attached card) whose m_name exactly matches one of the six listed
        // names become candidates.
        List<CardsLocker> hidedLockersToCheck = new List<CardsLocker>();
        for (int i = 0; i < m_cardLockers.Count; i++)
        {
            if (m_cardLockers[i].AttachedCard != null)
            {
                continue;
            }
            if (m_cardLockers[i].m_name == "phoenix_snowcard_remover" ||
            m_cardLockers[i].m_name == "broom_leaf_remover" ||
            m_cardLockers[i].m_name == "lizzard_food" ||
            m_cardLockers[i].m_name == "crystal_hammer" ||
            m_cardLockers[i].m_name == "coral_fish" ||
            m_cardLockers[i].m_name == "peacock_hammer")
            {
                hidedLockersToCheck.Add(m_cardLockers[i]);
            }
        }

        // A candidate is unhidden when it is hidden and its delete effect has not started,
        // provided the cards it overlaps are all open. With exactly one overlapped card, that card
        // must be opened or opening. With zero overlapped cards the flag stays true and the locker
        // is unhidden too. With two or more it stays hidden.
        for (int i = 0; i < hidedLockersToCheck.Count; i++)
        {
            if (!hidedLockersToCheck[i].m_hided)
            {
                continue;
            }
            if (hidedLockersToCheck[i].m_lockerDeleteEffectStarted)
            {
                continue;
            }
            // GetCardsListOverlappedLocker also pulls in cards chained to the directly covered
            // ones, so a single card in the list means nothing else is connected to it.
            List<Card> overlappedCards = GetCardsListOverlappedLocker(hidedLockersToCheck[i]);            
            bool allCardsLockersPassed = true;
            if (overlappedCards.Count == 1)
            {
                //we need all cards under the card lacker to make unhide part
                //because in other way process need this card halpath lacker to complete
                for (int j = 0; j < overlappedCards.Count; j++)
                {
                    if (!overlappedCards[j].IsOpened() && !overlappedCards[j].IsInOpendProccess())
                    {
                        allCardsLockersPassed = false;
                        break;
                    }
                }
            }
            else if (overlappedCards.Count > 1)
            {
                allCardsLockersPassed = false;
            }

            if (allCardsLockersPassed)
            {
                UnhideCardsLockerByShowCardsBooster(hidedLockersToCheck[i], true);
            }
        }
    }

    /// <summary>
    /// Does nothing until the initial unfold has finished, so card openings during the deal never
    /// trigger the unhide check.
    /// </summary>
    public void OpenCardAnimFinished()
    {
        if (!m_cardsUnfoldfinished)
        {
            return;
        }
        UnhidePhoenixOveredOneOpenedCard();
    }

    /// <summary>
    /// In cheat pass-level mode, every third frame (m_updateCnt 3, 6, 9 …) it plays one upper card.
    /// It turns the card's world position into a screen point and passes it to CheckClickOnCard,
    /// and the break limits this to one card per tick.
    /// </summary>
    private void UpdateCheatsPassLevel()
    {
        if (!m_inCheatsPassLevelMode)
        {
            return;
        }

        if (m_updateCnt % 3 == 0)
        {
            // The forge card state is toggled before the scan and again after a click, once per
            // click attempt.
            ChangeForgeCardOpenClosedState();
            for (int i = 0; i < m_cards.Count; i++)
            {
                // Cards that are neither opened nor opening are skipped unless they carry a bomb
                // or rocket, so closed cards with a booster can still be clicked.
                if (m_cards[i].AttachedBombOrRocket == null && !m_cards[i].IsOpened() && !m_cards[i].IsInOpendProccess())
                {
                    continue;
                }

                if (IsUpperCard(m_cards[i]))
                {
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(m_cards[i].gameObject.transform.position);
                    CheckClickOnCard(screenPos);
                    ChangeForgeCardOpenClosedState();
                    if (m_cards.Count == 0)
                    {
                        Globals.gGameBoardCheatsEnabled = false;
                    }
                    break;
                }
            }

            // On dragon levels the mode ends once the collected-star count for m_scores reaches
            // the number of star objects, and one deck click follows.
            if (m_dragonLevel)
            {
                if (m_starsPanel.GetCollectedStarsCount(m_scores) >= m_starsPanel.m_starsObjects.Count)
                {
                    m_inCheatsPassLevelMode = false;
                    MakeClickOnDeckAction();
                }
            }
        }
    }
    
    private void SetUpperCardsBiggestSyblingForBatching()
    {
    }

    /// <summary>
    /// Skipped in tester mode and for any chest id other than -1 or 1. First it records how many of
    /// the joker, bomb and rocket requests were already positive before the crown adds to them,
    /// giving 0 to 3.
    /// </summary>
    private void ApplayCrownEffect()
    {
        if (Globals.gLevelTesterInfo.m_active)
        {
            return;
        }
        if (m_levelChestId != -1 && m_levelChestId != 1)
        {
            return;
        }

        m_enabledBoosterInLevelStartDialogCount = 0;

        if (Globals.gNeedJockerCardsOnGameBoard > 0)
        {
            m_enabledBoosterInLevelStartDialogCount++;
        }

        if (Globals.gNeedBombCardsOnGameBoard > 0)
        {
            m_enabledBoosterInLevelStartDialogCount++;
        }

        if (Globals.gNeedRocketCardsOnGameBoard > 0)
        {
            m_enabledBoosterInLevelStartDialogCount++;
        }

        // The stored crown value is capped at 3, and each level adds one more booster kind. For
        // example, 2 adds a joker and a bomb, while 5 is capped to 3 and adds one of each. Values
        // of 0 or below add nothing. The flag is reset to "0" afterwards, so the reward applies to
        // one level start only.
        m_crownValueOnStartLevel = Globals.gGameApp.User.GetIntFlag("crown", 0);
        if (m_crownValueOnStartLevel > 3)
        {
            m_crownValueOnStartLevel = 3;
        }

        if (m_crownValueOnStartLevel >= 1)
        {
            Globals.gNeedJockerCardsOnGameBoard++;
        }

        if (m_crownValueOnStartLevel >= 2)
        {
            Globals.gNeedBombCardsOnGameBoard++;
        }

        if (m_crownValueOnStartLevel >= 3)
        {
            Globals.gNeedRocketCardsOnGameBoard++;
        }

        Globals.gGameApp.User.SetFlag("crown", "0");
    }

    /// <summary>
    /// Linear search through every column; BuildCardsColumns calls it once per card.
    /// </summary>
    private bool IsCardAlreadyAddedInColumns(Card card)
    {
        for (int i = 0; i < m_cardColumns.Count; i++)
        {
            if (m_cardColumns[i].Contains(card))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Groups cards into columns. Each card not yet placed takes its overlap closure in both
    /// sibling directions, ignoring lockers. The helper removes the card from that list, so it is
    /// added back before sorting. Cards reached by an earlier column are skipped, so a card belongs
    /// to the first column that reached it.
    /// </summary>
    private void BuildCardsColumns()
    {
        m_cardColumns.Clear();
        for (int i = 0; i < m_cards.Count; i++)
        {
            Card card = m_cards[i];
            if (IsCardAlreadyAddedInColumns(card))
            {
                continue;
            }

            List<Card> cardsInColumns = GetCardsListOverlappedCurrentCard(card, false, false);
            cardsInColumns.Add(card);
            // Sorted by ascending sibling index: siblings 12, 4 and 9 become 4, 9, 12.
            cardsInColumns.Sort(delegate(Card p1,Card p2) { return p1.transform.GetSiblingIndex().CompareTo(p2.transform.GetSiblingIndex()); });
            m_cardColumns.Add(cardsInColumns);
        }
    }

    /// <summary>
    /// Runs once, on the first frame after m_needSkipFixedUpdatesCnt is no longer positive.
    /// ApplayCrownEffect must come before the Generate calls, because those read and then zero the
    /// booster request counts it increments.
    /// </summary>
    private void UpdateOpenUpperCardsOnStart()
    {
        if (m_needSkipFixedUpdatesCnt > 0 || m_wasOpenUpperCardsOnStart)
        {
            return;
        }
  
        BuildCardsColumns();
        StartCardsFlyToField();
        ApplayCrownEffect();

        m_wasOpenUpperCardsOnStart = true;
        RemoveNotNeededCardLockersOnStart();
        FillCardLockerCountByNameOnStart();
        SetUpperCardsBiggestSyblingForBatching();
        // Order in layer is recomputed from siblings after unneeded lockers are removed, but
        // before boosters are attached. AttachBoosterToCard then recomputes it again for each
        // booster it places.
        SetCardsOrderInLayerFromSybling();        
        GenerateJockerCardsIfNeed();
        GenerateBombCardsIfNeed();
        GenerateRocketCardsIfNeed();  
        OpenUpperCards(false, false, true);

        // Playable moves are forced only for chest ids -1 and 1, the same ids ApplayCrownEffect
        // accepts.
        bool needForceMakePossibleMove = false;
        if (m_levelChestId == -1 || m_levelChestId == 1)
        {
            needForceMakePossibleMove = true;
        }

        if (needForceMakePossibleMove)
        {
            ForceMakePossibleMovesOnStart();
        }
    }

    /// <summary>
    /// Lizzard food and the broom leaf remover share the m_activeBroomLeafRemover slot. While
    /// either is pending, a newly opened one is marked as not first-time upper and ignored.
    /// </summary>
    public void WasOpenedLizzardFood(CardsLocker lizzardFood)
    {
        if (m_activeBroomLeafRemover != null)
        {
            lizzardFood.m_wasFirstTimeUpper = false;
            return;
        }
        m_activeBroomLeafRemover = lizzardFood;
        List<CardsLocker> lizzardLockers = GetAllCardLockersByName("lizzard", false);

        // Lizzards with health at or below zero are dropped, and i advances only when nothing is
        // removed. For example, healths [2,0,0,1] become [2,1].
        int i = 0;
        while (i < lizzardLockers.Count)
        {
            if (lizzardLockers[i].m_health <= 0)
            {
                lizzardLockers.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        // With a single living lizzard, or in tester mode (which takes the first one even when
        // several remain), the food is applied at once and the slot is cleared. Otherwise info
        // string 627 is shown, the layer is darkened, and the slot stays set after this method
        // returns.
        if (lizzardLockers.Count == 1 || Globals.gLevelTesterInfo.m_active)
        {
            WasClickOnLizzardWithLizzardFood(lizzardLockers[0], m_activeBroomLeafRemover);
            ChekIfNeedWinDialog();
            m_activeBroomLeafRemover = null;
        }
        else
        {
            CreateInfoString(627);
            SetBeforeCardsLayerDarkImageAlpha();
        }
    }

    /// <summary>
    /// Same slot handling as WasOpenedLizzardFood, but the targets are rows of cards carrying a
    /// "leaf_card" locker.
    /// </summary>
    public void WasOpenedBroomLeafRemover(CardsLocker broomLeafRemover)
    {
        if (m_activeBroomLeafRemover != null)
        {
            broomLeafRemover.m_wasFirstTimeUpper = false;
            return;
        }
        m_activeBroomLeafRemover = broomLeafRemover;
        List<List<Card>> cardRows = BuildCardsWithAttachedLockerRows("leaf_card", true);
        // With a single row, the random pick returns that row. In tester mode any row may be
        // picked, and the first card of the chosen row receives the remover.
        if (cardRows.Count == 1 || Globals.gLevelTesterInfo.m_active)
        {
            List<Card> cardRow = cardRows[UnityEngine.Random.Range(0,cardRows.Count)];
            WasClickOnCardWithBroomLeafRemover(cardRow[0], m_activeBroomLeafRemover);
            ChekIfNeedWinDialog();
            m_activeBroomLeafRemover = null;
        }
        else
        {
            CreateInfoString(617);
            SetBeforeCardsLayerDarkImageAlpha();
        }
    }

    /// <summary>
    /// Makes sure the level starts with at least one playable card. If the deck's upper card has no
    /// moves, the first deck card that does is swapped with it.
    /// </summary>
    private void ForceMakePossibleMovesOnStart()
    {
        //check deck
        List<Card> activeCards = GetPossibleTurnCards(m_deck.m_upperCardNameAnSuit);
        if (activeCards.Count > 0)
        {
            return;
        }
        for (int i = 0; i < m_deck.m_deckCardNames.Count; i++)
        {
            string deckCardName = m_deck.m_deckCardNames[i];
            activeCards = GetPossibleTurnCards(deckCardName);
            if (activeCards.Count > 0)
            {
                // The old upper card is written into slot i before SetUpperCardNameAndSuit
                // replaces it, which makes this an exchange. For example, upper A with deck [X, Y,
                // B] where only B can be played ends as upper B with deck [X, Y, A].
                m_deck.m_deckCardNames[i] = m_deck.m_upperCardNameAnSuit;
                m_deck.SetUpperCardNameAndSuit(deckCardName, false);
                return;
            }
        }
        // Reached only when neither the upper card nor any deck card has a possible turn.
        CommonFunctions.myassert(false);
    }

    /// <summary>
    /// The circle cast starts at rocketDownPos's x but at the bottom edge of the game area, and
    /// sweeps straight up by Screen.height. It only hits objects on the CardsLayer.
    /// </summary>
    public void MakeRocketCardAction(Vector3 rocketDownPos, Vector3 posUp, float moveSpeed)
    {
        float distanceBetweenPoints = (rocketDownPos - posUp).magnitude;
        // NameToLayer returns a layer index, and the shift turns it into a one-bit mask; layer 8
        // becomes 256.
        int layerMask = 1 << LayerMask.NameToLayer("CardsLayer");

        Vector3 rayCastScreenPos = rocketDownPos;
        rayCastScreenPos.y = -Globals.gGameHeight / 2;
        RaycastHit2D[] hits = Physics2D.CircleCastAll(rayCastScreenPos, m_cardsLayerScale * 160.0f, Vector2.up, (float)Screen.height, layerMask); //160 is eyeballed
        if (hits.Length == 0)
        {
            return;
        }

        List<Card> hittenCards = new List<Card>();

        for (int j = 0; j < hits.Length; j++)
        {
            GameObject go = hits[j].transform.gameObject;
            Card card = GetCardByGameObj(go);
            // A hit card joins the list only when it is upper and either has no locker or its
            // locker allows removal by bombs and rockets.
            if (card)
            {
                CardsLocker locker = card.AttachedLocker;
                if (locker != null)
                {
                    if (!locker.IsCardCanBeRemovedByBombAndRocket())
                    {
                        continue;
                    }
                }
                if (IsUpperCard(card))
                {
                    hittenCards.Add(card);
                }
            }
        }

        for (int j = 0; j < hittenCards.Count; j++)
        {
            Card card = hittenCards[j];
            if (card.m_name == "joker")
            {
                continue;
            }

            // Each card leaves when the rocket would reach it: its distance divided by moveSpeed.
            // For example, 600 units at speed 1200 gives 0.5 seconds.
            float distance = (hittenCards[j].transform.position - rocketDownPos).magnitude;
            float wait_time = distance / moveSpeed;            
            LeanTween.delayedCall(wait_time, delegate
            {
                // The card may already have left m_cards before its delay ends, so the removal is
                // guarded.
                if (m_cards.Contains(card))
                {
                    if (card.AttachedBombOrRocket)
                    {
                        RemoveBombOrRocketFromCard(card);
                    }
                    // The card is lifted to the top sibling among cards and lockers, and order in
                    // layer is recomputed from siblings before it flies off.
                    card.transform.SetSiblingIndex(GetMaximalSyblingFromCardsAndLockers());
                    SetCardsOrderInLayerFromSybling();
                    RemoveLockerWhenClickOnCard(card);

                    RemoveCardFromCardsList(card);
                    card.DisablePhisicsForRaycast();
                    card.BlowAwayFromRocket(rocketDownPos);
                    IncActiveCombo();

                }
            });            
        }

        // The win check runs when the rocket is launched, not after the delayed removals.
        ChekIfNeedWinDialog();
    }


    /// <summary>
    /// Every card the peacock overlaps, chained neighbours included, is removed at once. Unlike the
    /// rocket and bomb, there is no upper-card, locker-permission or joker filter, no combo
    /// increment and no win check here.
    /// </summary>
    public void RemoveCardsFromPeacock(CardsLocker peacock)
    {
        List<Card> cards = GetCardsListOverlappedLocker(peacock);
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].AttachedBombOrRocket)
            {
                RemoveBombOrRocketFromCard(cards[i]);
            }
            cards[i].transform.SetSiblingIndex(GetMaximalSyblingFromCardsAndLockers());
            SetCardsOrderInLayerFromSybling();
            RemoveLockerWhenClickOnCard(cards[i]);
            RemoveCardFromCardsList(cards[i]);
            cards[i].DisablePhisicsForRaycast();
            cards[i].BlowAwayFromRocket(peacock.transform.localPosition);
        }
    }

    /// <summary>
    /// The blast radius is 350 × m_cardsLayerScale in world distance, so a scale of 0.8 gives 280.
    /// Only upper cards whose locker, if any, allows bomb removal are caught.
    /// </summary>
    public void MakeBombCardAction(Vector3 bombPosition)
    {
        ShakeCards(bombPosition);
        List<Card> aroundCards = new List<Card>();
        for (int i = 0; i < m_cards.Count; i++)
        {
            if (!IsUpperCard(m_cards[i]))
            {
                continue;
            }
            CardsLocker locker = m_cards[i].AttachedLocker;
            if (locker != null)
            {
                if (!locker.IsCardCanBeRemovedByBombAndRocket())
                {
                    continue;
                }                
            }
            float distance = (m_cards[i].transform.position - bombPosition).magnitude;
            if (distance < 350.0f * m_cardsLayerScale)
            {
                aroundCards.Add(m_cards[i]);
            }
        }

        for (int i = 0; i < aroundCards.Count; i++)
        {
            Card card = aroundCards[i];

            // Jokers inside the radius are left on the field.
            if (card.m_name == "joker")
            {                
                continue;
            }

            if (card.AttachedBombOrRocket)
            {
                RemoveBombOrRocketFromCard(card);
            }

            card.transform.SetSiblingIndex(GetMaximalSyblingFromCardsAndLockers());
            SetCardsOrderInLayerFromSybling();
            RemoveCardFromCardsList(card);
            RemoveLockerWhenClickOnCard(card);
            card.DisablePhisicsForRaycast();
            card.BlowAwayFromRocket(bombPosition);
            // The combo increases once for each card removed.
            IncActiveCombo();
        }
        ChekIfNeedWinDialog();
    }
    
    /// <summary>
    /// The request count is read and zeroed first, so later starts do not apply these rockets
    /// again. Until the rocket tutorial flag is "yes", the rocket goes instead on the upper card
    /// nearest the bottom centre (0, -gGameHeight/2), closed cards included. A null card is
    /// skipped.
    /// </summary>
    private void GenerateRocketCardsIfNeed()
    {
        int cardsNeedToGenerateCnt = Globals.gNeedRocketCardsOnGameBoard;
        Globals.gNeedRocketCardsOnGameBoard = 0;
        while (cardsNeedToGenerateCnt > 0)
        {
            cardsNeedToGenerateCnt--;
            Card card = GetCardForMakeBoosterOnAStart(true);
            if (Globals.gGameApp.User.GetFlag("was_rocket_tutor") != "yes")
            {
               card =  GetRandomUpperCard(new Vector3(0.0f, -Globals.gGameHeight / 2.0f,0.0f),false);
            }

            if (card)
            {                
                AttachBoosterToCard("booster_rocket_fx", card);                
            }
        }
    }

    /// <summary>
    /// Instantiates the booster prefab from Resources, registers it as a CardsLocker in
    /// m_cardLockers, and places it on the card in the cards layer with unit scale and particle
    /// systems scaled to the layer. It stays inactive until the unfold finishes.
    /// </summary>
    private void AttachBoosterToCard(string boosterName, Card card)
    {
        GameObject cardBoosterObjPrefab = Resources.Load("prefabs/GameBoard/" + boosterName) as GameObject;
        GameObject boosterObj = GameObject.Instantiate(cardBoosterObjPrefab);
        // Copying the prefab name removes the "(Clone)" suffix Unity adds, so the object name
        // matches the prefab.
        boosterObj.name = cardBoosterObjPrefab.name;
        CardsLocker locker = boosterObj.GetComponent<CardsLocker>();
        locker.Init(this);
        m_cardLockers.Add(locker);
        boosterObj.transform.SetParent(m_cardsLayer.transform);
        boosterObj.transform.localPosition = card.transform.localPosition;
        boosterObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CommonFunctions.ApplayScaleToPSObjects(boosterObj, m_cardsLayerScale);
        Vector3 newEulerAngles = boosterObj.transform.localEulerAngles;
        // Rockets copy the card's z rotation; bombs keep the prefab's angles.
        if (boosterName == "booster_rocket_fx")
        {
            newEulerAngles.z = card.transform.localEulerAngles.z;
        }
        boosterObj.transform.localEulerAngles = newEulerAngles;
        card.AttachBombOrRocket(boosterObj.GetComponent<CardsLocker>());

        // The booster sits just above the card, or above the card's locker when the card has one.
        // For example, a card at 10 with a locker puts the booster at 12.
        int sybling = card.transform.GetSiblingIndex() + 1;
        if (card.AttachedLocker != null)
        {
            sybling++;
        }

        boosterObj.transform.SetSiblingIndex(sybling);
        SetCardsOrderInLayerFromSybling();
        boosterObj.SetActive(false);
        m_boosterLockersToEnableAfterUnfold.Add(locker);
    }

    /// <summary>
    /// Same flow as GenerateRocketCardsIfNeed, gated by the bomb tutorial flag.
    /// </summary>
    private void GenerateBombCardsIfNeed()
    {
        int cardsNeedToGenerateCnt = Globals.gNeedBombCardsOnGameBoard;
        Globals.gNeedBombCardsOnGameBoard = 0;
        while (cardsNeedToGenerateCnt > 0)
        {
            cardsNeedToGenerateCnt--;
            Card card = GetCardForMakeBoosterOnAStart(true);
            if (Globals.gGameApp.User.GetFlag("was_bomb_tutor") != "yes")
            {
                card = GetRandomUpperCard(new Vector3(0.0f, -Globals.gGameHeight / 2.0f, 0.0f), false);
            }

            if (card)
            {
                AttachBoosterToCard("booster_bomb_fx", card);
            }
        }
    }

    /// <summary>
    /// Jokers get no prefab here. The chosen card is opened if it is closed and queued in
    /// m_cardForMakeJockersAfterUnfold for later conversion.
    /// </summary>
    private void GenerateJockerCardsIfNeed()
    {
        int cardsNeedToGenerateCnt = Globals.gNeedJockerCardsOnGameBoard;
        Globals.gNeedJockerCardsOnGameBoard = 0;
        while (cardsNeedToGenerateCnt > 0)
        {
            cardsNeedToGenerateCnt--;
            Card card = GetCardForMakeBoosterOnAStart(false);
            if (Globals.gGameApp.User.GetFlag("was_joker_tutor") != "yes")
            {
                card = GetRandomUpperCard(new Vector3(0.0f, -Globals.gGameHeight / 2.0f, 0.0f), false);
            }

            if (card)
            {
                if (!card.IsOpened())
                {
                    card.Open(false);
                }
                m_cardForMakeJockersAfterUnfold.Add(card);
            }
        }
    }

    /// <summary>
    /// Collects cards on or above the locker's sibling index that intersect it, plus each such
    /// card's overlap closure with lockers applied and lower siblings skipped. Contains checks keep
    /// each card in the list once.
    /// </summary>
    private List<Card> GetCardsListOverlappedLocker(CardsLocker locker)
    {
        List<Card> overlappedCards = new List<Card>();
        int lockerSybling = locker.transform.GetSiblingIndex();
        for (int i = 0; i < m_cards.Count; i++)
        {
            int curSyblying = m_cards[i].transform.GetSiblingIndex();
            if (lockerSybling > curSyblying)
            {
                continue;
            }

            if (!locker.IsIntersect(m_cards[i]))
            {
                continue;
            }

            if (!overlappedCards.Contains(m_cards[i]))
            {
                overlappedCards.Add(m_cards[i]);
                List<Card> neighborCards = GetCardsListOverlappedCurrentCard(m_cards[i], true,true);
                for (int j = 0; j < neighborCards.Count; j++ )
                {
                    if (!overlappedCards.Contains(neighborCards[j]))
                    {
                        overlappedCards.Add(neighborCards[j]);
                    }
                }
            }
        }        
        return overlappedCards;
    }
    
    /// <summary>
    /// Starts from [card] and repeats passes until one adds nothing. Cards appended during a pass
    /// are visited in that same pass, because the loop rereads Count. With applayLockers, any free
    /// locker touching a member pulls in every card touching that locker. The member's direct card
    /// intersections are then added.
    /// </summary>
    private List<Card> GetCardsListOverlappedCurrentCard(Card card, bool skipDownSiblingCards = true, bool applayLockers = true, bool skipUpSiblingCards = false, string forceApplayCardOnlyWithLockerName = null)
    {
        List<Card> overlappedCards = new List<Card>();
        overlappedCards.Add(card);

        bool wasOverlappedCardAdded = true;
        while(wasOverlappedCardAdded)
        {
            wasOverlappedCardAdded = false;
            for (int j = 0; j < overlappedCards.Count; j++ )
            {
                int overlappedCardSybling = overlappedCards[j].gameObject.transform.GetSiblingIndex();

                // skipDownSiblingCards keeps only items whose sibling is at or above the
                // reference, and skipUpSiblingCards only those at or below it. For example, with
                // member 5 and locker 8, skipDown keeps the locker. Of the cards touching it at
                // siblings 7 and 9, only 9 is added.
                if (applayLockers)
                {
                    for (int i = 0; i < m_cardLockers.Count; i++)
                    {
                        if (m_cardLockers[i].AttachedCard) //for nose bomb it make testing on level 2 not so nice, end for duplumov amount of lockers in has cards
                        {
                            continue;
                        }

                        int lockerSybling = m_cardLockers[i].gameObject.transform.GetSiblingIndex();
                        if (skipDownSiblingCards && overlappedCardSybling > lockerSybling)
                        {
                            continue;
                        }

                        if (skipUpSiblingCards && overlappedCardSybling < lockerSybling)
                        {
                            continue;
                        }

                        if (m_cardLockers[i].IsIntersect(overlappedCards[j]))
                        {
                            for (int k = 0; k < m_cards.Count; k++)
                            {
                                // When forceApplayCardOnlyWithLockerName is given, only cards
                                // whose attached locker has that name can be added, both here and
                                // in the direct card pass.
                                if (forceApplayCardOnlyWithLockerName != null)
                                {
                                    CardsLocker locker = m_cards[k].AttachedLocker;
                                    if (!locker)
                                    {
                                        continue;
                                    }
                                    if (locker.m_name != forceApplayCardOnlyWithLockerName)
                                    {
                                        continue;
                                    }
                                }

                                if (skipDownSiblingCards)
                                {
                                    int cardSybling = m_cards[k].gameObject.transform.GetSiblingIndex();
                                    if (cardSybling < lockerSybling)
                                    {
                                        continue;
                                    }
                                }

                                if (skipUpSiblingCards)
                                {
                                    int cardSybling = m_cards[k].gameObject.transform.GetSiblingIndex();
                                    if (cardSybling > lockerSybling)
                                    {
                                        continue;
                                    }
                                }
                                if (m_cardLockers[i].IsIntersect(m_cards[k]) && !overlappedCards.Contains(m_cards[k]))
                                {
                                    overlappedCards.Add(m_cards[k]);
                                    wasOverlappedCardAdded = true;
                                }
                            }
                        }
                    }
                }

                for (int i = 0; i < m_cards.Count; i++)
                {
                    if (m_cards[i] == overlappedCards[j])
                    {
                        continue;
                    }                    
                    if (forceApplayCardOnlyWithLockerName != null)
                    {
                        CardsLocker locker = m_cards[i].AttachedLocker;
                        if (!locker)
                        {
                            continue;
                        }
                        if (locker.m_name != forceApplayCardOnlyWithLockerName)
                        {
                            continue;
                        }
                    }

                    if (skipDownSiblingCards)
                    {
                        int cardSybling = m_cards[i].gameObject.transform.GetSiblingIndex();
                        if (overlappedCardSybling > cardSybling)
                        {
                            continue;
                        }
                    }

                    if (skipUpSiblingCards)
                    {
                        int cardSybling = m_cards[i].gameObject.transform.GetSiblingIndex();
                        if (overlappedCardSybling < cardSybling)
                        {
                            continue;
                        }
                    }

                    if (m_cards[i].IsCardsIntersect(overlappedCards[j])  && !overlappedCards.Contains(m_cards[i]))
                    {
                        overlappedCards.Add(m_cards[i]);
                        wasOverlappedCardAdded = true;
                    }
                }
            }
        }

        // The start card is removed, so callers get only its neighbours. The assert checks that
        // the card was still in the list.
        bool wasRemoved = overlappedCards.Remove(card);
        CommonFunctions.myassert(wasRemoved);
        return overlappedCards;
    }

    /// <summary>
    /// By default, cards with an attached locker and closed cards are excluded; cards that are
    /// still opening count as opened.
    /// </summary>
    public List<Card> GetAllUpperOpenedCards(bool skipCardsWithAttachedLockers = true,bool onlyOpened = true)
    {
        List<Card> allUpperCards = new List<Card>();
        for (int i = 0; i < m_cards.Count; i++ )
        {
            if (skipCardsWithAttachedLockers && m_cards[i].AttachedLocker)
            {
                continue;
            }
            if (onlyOpened && !m_cards[i].IsOpened() && !m_cards[i].IsInOpendProccess())
            {
                continue;
            }
            if (IsUpperCard(m_cards[i]))
            {
                allUpperCards.Add(m_cards[i]);
            }
        }
        return allUpperCards;
    }

    /// <summary>
    /// Cards with an attached locker are never chosen. If no component of nearestToPoint is -1, it
    /// returns the upper card whose localPosition is closest, and the strict &lt; keeps the earlier
    /// card on ties. If any component is -1, the pick is random.
    /// </summary>
    private Card GetRandomUpperCard(Vector3 nearestToPoint, bool onlyOpened)
    {
        List<Card> allUpperCards = GetAllUpperOpenedCards(true, onlyOpened);
        if (allUpperCards.Count > 0)
        {
            if (nearestToPoint.x != -1.0f && nearestToPoint.y != -1.0f && nearestToPoint.z != -1)
            {
                float minDistance = Single.MaxValue;
                Card closestCard = null;
                for (int i = 0; i < allUpperCards.Count; i++)
                {
                    float distance = (nearestToPoint - allUpperCards[i].transform.localPosition).magnitude;
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        closestCard = allUpperCards[i];
                    }
                }
                return closestCard;
            }
            int ind = UnityEngine.Random.Range(0, allUpperCards.Count);
            return allUpperCards[ind];
        }
        // With no candidate it asserts and returns null. The Generate methods test the returned
        // card before using it.
        CommonFunctions.myassert(false);
        return null;
    }

    /// <summary>
    /// Magnet positions are the local positions of free lockers, leaving out
    /// "waterfall_card_locker".
    /// </summary>
    private List<Vector3> GetBoosterMagnetPositions()
    {
        List<Vector3> boosterMagnetPositions = new List<Vector3>();
        for (int i = 0; i < m_cardLockers.Count; i++)
        {
            if (m_cardLockers[i].AttachedCard != null)
            {
                continue;
            }
            if (m_cardLockers[i].m_name == "waterfall_card_locker")
            {
                continue;
            }            
            boosterMagnetPositions.Add(m_cardLockers[i].transform.localPosition);
        }
        return boosterMagnetPositions;
    }

    /// <summary>
    /// With no bomb or rocket on the field, it prefers cards near magnet positions, or picks at
    /// random when magnets are disallowed or absent. Otherwise it prefers cards far from the
    /// existing boosters.
    /// </summary>
    private Card GetCardForBoosterFromPossibleList(List<Card> possibleCards, bool needAllowMagnetPlaces)
    {
        List<Card> boostersOnField = new List<Card>();
        for (int i = 0; i < m_cards.Count; i++)
        {
            CardsLocker locker = m_cards[i].AttachedBombOrRocket;
            if (locker != null)
            {
                if (locker.m_name == "booster_bomb_fx" || locker.m_name == "booster_rocket_fx")
                {
                    boostersOnField.Add(m_cards[i]);
                }
            }
        }

        if (boostersOnField.Count == 0)
        {
            List<Vector3> magnetLockerPositons = new List<Vector3>();
            if (needAllowMagnetPlaces)
            {
                magnetLockerPositons = GetBoosterMagnetPositions();
            }

            if (magnetLockerPositons.Count == 0)
            {
                int ind = UnityEngine.Random.Range(0, possibleCards.Count);
                return possibleCards[ind];
            }

            Card closestCardToMagnetLockerLocalPoint = null; 
            float minDistanceToMagnetLocker = 9999999.0f; 
            Card secondClosestCardToMagnetLockerLocalPoint = null; 
            float  minDistanceToMagnetLockerSecondClosest = 9999999.0f; 

            for (int i = 0; i < possibleCards.Count; i++)
            {
                float distanceToNearestMagnetLocker = 999999.9f;
                for (int  m = 0; m < magnetLockerPositons.Count; m++ )
                {
                    float distanceToMagnetPosition = (magnetLockerPositons[m] - possibleCards[i].transform.localPosition).magnitude;
                    if (distanceToNearestMagnetLocker > distanceToMagnetPosition)
                    {
                        distanceToNearestMagnetLocker = distanceToMagnetPosition;
                    }
                }

                // When a new closest card appears, the previous closest becomes runner-up if there
                // is none yet or if it is closer than the current one. For example, distances 50
                // then 30 give closest = 30 and runner-up = 50.
                if (minDistanceToMagnetLocker > distanceToNearestMagnetLocker)
                {
                    if (secondClosestCardToMagnetLockerLocalPoint == null && closestCardToMagnetLockerLocalPoint != null)
                    {
                        secondClosestCardToMagnetLockerLocalPoint = closestCardToMagnetLockerLocalPoint;
                        minDistanceToMagnetLockerSecondClosest = minDistanceToMagnetLocker;
                    }
                    else if (secondClosestCardToMagnetLockerLocalPoint != null && closestCardToMagnetLockerLocalPoint != null &&  minDistanceToMagnetLockerSecondClosest > minDistanceToMagnetLocker)
                    {
                        secondClosestCardToMagnetLockerLocalPoint = closestCardToMagnetLockerLocalPoint;
                        minDistanceToMagnetLockerSecondClosest = minDistanceToMagnetLocker;
                    }
                    closestCardToMagnetLockerLocalPoint = possibleCards[i];
                    minDistanceToMagnetLocker = distanceToNearestMagnetLocker;
                }
                
            }

            if (secondClosestCardToMagnetLockerLocalPoint != null && closestCardToMagnetLockerLocalPoint != null)
            {
                // Random.Range(0,100) yields 0 to 99. Values 51 to 99 pick the runner-up (49%) and
                // 0 to 50 pick the closest (51%).
                int getFirstOrSecondRandomCase = UnityEngine.Random.Range(0,100);
                if (getFirstOrSecondRandomCase > 50)
                {
                    return secondClosestCardToMagnetLockerLocalPoint;
                }
                else
                {
                    return closestCardToMagnetLockerLocalPoint;
                }                
            }
            else if (closestCardToMagnetLockerLocalPoint != null)
            {
                return closestCardToMagnetLockerLocalPoint;
            }
        }
        else
        {
            Card farthestCardFromBoosters = null;
            // A candidate counts only if its distance to the nearest booster is greater than zero.
            // Cards sitting exactly on a booster never win, and if every card does, the method
            // falls through to the assert.
            float maxDistanceToClosestPoint = 0.0f;
            Card secondFarthestCardFromBoosters = null;
            float maxDistanceToSecondClosestPoint = 0.0f;

            for (int i = 0; i < possibleCards.Count; i++)
            {
                float distanceToNearestBooster = 999999.9f;
                for (int j = 0; j < boostersOnField.Count; j++)
                {
                    float distanceToPossibleBoosterPosition = (boostersOnField[j].transform.localPosition - possibleCards[i].transform.localPosition).magnitude;
                    if (distanceToNearestBooster > distanceToPossibleBoosterPosition)
                    {
                        distanceToNearestBooster = distanceToPossibleBoosterPosition;
                    }
                }

                // The runner-up is updated from the held farthest card before the current
                // candidate is compared. For example, distances 100 then 300 leave farthest = 300
                // and runner-up = 100, followed by the same 49/51 draw.
                if (secondFarthestCardFromBoosters == null && farthestCardFromBoosters != null)
                {
                    secondFarthestCardFromBoosters = farthestCardFromBoosters;
                    maxDistanceToSecondClosestPoint = maxDistanceToClosestPoint;
                }
                else if (secondFarthestCardFromBoosters != null && farthestCardFromBoosters != null && maxDistanceToSecondClosestPoint > maxDistanceToClosestPoint)
                {
                    secondFarthestCardFromBoosters = farthestCardFromBoosters;
                    maxDistanceToSecondClosestPoint = maxDistanceToClosestPoint;
                }

                if (maxDistanceToClosestPoint < distanceToNearestBooster)
                {
                    farthestCardFromBoosters = possibleCards[i];
                    maxDistanceToClosestPoint = distanceToNearestBooster;
                }
            }

            if (secondFarthestCardFromBoosters != null && farthestCardFromBoosters != null)
            {
                int getFirstOrSecondRandomCase = UnityEngine.Random.Range(0, 100);
                if (getFirstOrSecondRandomCase > 50)
                {
                    return secondFarthestCardFromBoosters;
                }
                else
                {
                    return farthestCardFromBoosters;
                }                
            }
            else if (farthestCardFromBoosters != null)
            {
                return farthestCardFromBoosters;
            }
        }
        // Reached when possibleCards is empty in either branch, or when no candidate had a
        // positive distance in the booster branch.
        CommonFunctions.myassert(false);
        return null;
    }
}
