/*
 * Handles taps on the board's cards and their lockers, the fly-in of cards when a level starts,
 * and the scores used to rank cards. CheckClickOnCard raycasts the tap and keeps the topmost hit.
 * It resolves that hit to a locker or a card, then branches in turn: lockers that are matched
 * against the deck's upper card, the lizzard food and broom boosters, delete-card mode, bombs or
 * rockets, and finally the ordinary match against m_deck.m_upperCardName. After a successful
 * match, RemoveLockerWhenClickOnCard reacts according to the locker's m_name, and removing the
 * last locker of a kind can start a board-wide effect. Almost every visual step is timed with
 * LeanTween delayed calls, and the outcome is reflected in the shared m_cards and m_cardLockers
 * lists and in the booster and mode fields.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public partial class GameBoard : BaseBoard
{
    /// <summary>
    /// Runs the remove-card booster against one card. The effect object is turned toward the card
    /// and flown to it, and the card is only changed in the delayed call at timeBroomMudEffect, so
    /// it stays in m_cards until the effect lands.
    /// </summary>
    void WasClickOnCardInDeleteCardsMode(Card card)
    {
        IncActiveCombo(false);

        // The direction from the card to the booster button is compared against (-1, 1).
        // Vector3.Angle is unsigned (0 to 180), so a button up-left of the card gives 0 and one
        // down-right gives 180. Mirrored directions give the same rotation. z is zeroed so a depth
        // offset does not skew the angle.
        Vector3 broomCardRemoverPos = m_boosterRemoveCardsButton.transform.position - card.transform.position;
        broomCardRemoverPos.z = 0.0f;
        Vector3 vectorZeroAngle = new Vector3(-1.0f, 1.0f, 0.0f);
        float angleBetweenVectors = Vector3.Angle(broomCardRemoverPos, vectorZeroAngle);

        SoundsManager.Instance.PlaySound("use_remove_card");
        // This default only survives when the effect object is missing; otherwise the flight time
        // is derived from distance below.
        float timeBroomMudEffect = 1.0f;
        {
            Transform objToFlyTransform = m_overCardsAndHudLayer.transform.Find("boosterRemoveCards_fx");
            if(objToFlyTransform)
            {
                LeanTween.rotateLocal(objToFlyTransform.gameObject, new Vector3(0.0f, 0.0f, angleBetweenVectors), timeBroomMudEffect/3.0f);
                // Renaming the flying instance means a later Find for the original name does not
                // pick up this one.
                objToFlyTransform.gameObject.name = "boosterRemoveCards_fx_delete_mode";

                float distBetweenObjToFlyFinalEffectObj = (objToFlyTransform.position - card.transform.position).magnitude;
                // Flight time scales with distance relative to the game height: half the height
                // gives 1.5 * 0.5 = 0.75 s, while a tenth of it gives 0.15 s, which is raised to
                // the 0.4 s floor.
                timeBroomMudEffect = 1.5f*(distBetweenObjToFlyFinalEffectObj/Globals.gGameHeight);
                if (timeBroomMudEffect < 0.4f)
                {
                    timeBroomMudEffect = 0.4f;
                }

                Transform broomFlyObjTransform = objToFlyTransform.Find("meteor");
                if (broomFlyObjTransform)
                {
                    // The meteor part starts fading over 0.3 s exactly when the flight ends.
                    LeanTween.alphaCanvas(broomFlyObjTransform.GetComponent<CanvasGroup>(), 0.0f, 0.3f).setDelay(timeBroomMudEffect);
                }
                else
                {
                    CommonFunctions.myassert(false);
                }

                Vector3[] cardsFlyCurve = CommonFunctions.BuildFlyCurve(objToFlyTransform.position, card.transform.position, -90.0f, 0.3f, 2.0f);
                LeanTween.move(objToFlyTransform.gameObject, cardsFlyCurve, timeBroomMudEffect).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => 
                    {
                        SetBeforeCardsLayerDarkImageAlpha(0.0f);
                        CommonFunctions.StopAllParticleSystems(objToFlyTransform.gameObject, 1.0f);
                    });

                // Destroyed 2 s after arrival, which leaves the 1 s particle stop started on
                // completion time to finish.
                LeanTween.delayedCall(timeBroomMudEffect + 2.0f, () =>
                    {
                        Destroy(objToFlyTransform.gameObject);
                    });
            }
            else
            {
                CommonFunctions.myassert(false);
            }
        }
        // Taps are ignored until 0.1 s after the effect reaches the card, so no second click can
        // land during the flight.
        SetIgonreMouseInputTime(timeBroomMudEffect + 0.1f);

        // The explosion is spawned 0.7 s before impact, so with a 1.2 s flight it appears at 0.5 s
        // and is already going when the broom hits.
        LeanTween.delayedCall(timeBroomMudEffect-0.7f, () =>
            {
                GameObject originalRemoveCardExplosionObj = Resources.Load<GameObject>("Prefabs/GameBoard/booster_remove_card_explosion");
                GameObject removeCardExplosionObj = Instantiate(originalRemoveCardExplosionObj);
                removeCardExplosionObj.transform.SetParent(m_cardsLayer.transform);
                removeCardExplosionObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                removeCardExplosionObj.transform.localPosition = card.transform.localPosition;

                // The particle systems are rescaled to the cards layer scale so the explosion
                // matches the size of the cards.
                CommonFunctions.ApplayScaleToPSObjects(removeCardExplosionObj, m_cardsLayerScale);

                LeanTween.delayedCall(3.0f, () => 
                    {
                        Destroy(removeCardExplosionObj);
                    });
            });

        // At impact: a sound, a quick 2% pulse of the map background (0.05 s up, 0.05 s back) and
        // a shake of the cards around this one.
        LeanTween.delayedCall(timeBroomMudEffect, () =>
            {
                SoundsManager.Instance.PlaySound("use_remove_card_expl");
                LeanTween.scale(m_mapBackObj, new Vector3(1.02f, 1.02f, 1.0f), 0.05f).setOnComplete(() => 
                    {
                        LeanTween.scale(m_mapBackObj, new Vector3(1.0f, 1.0f, 1.0f), 0.05f);
                    });
                ShakeCards(card.transform.position);

                // The locker is handled while the card is still linked to it; only then is the
                // card taken out of m_cards.
                RemoveLockerWhenClickOnCard(card);
                RemoveCardFromCardsList(card);
                int deckSiblingIndex = m_deck.transform.GetSiblingIndex();
                // Moves the card just after the deck and the cards already flown to it in sibling
                // order, then rebuilds sorting orders from siblings so the shrinking card draws in
                // that position.
                card.transform.SetSiblingIndex(deckSiblingIndex + m_deck.GetFlyedToDeckCardsCount());
                SetCardsOrderInLayerFromSybling();

                // Raycasts are turned off so the card cannot be hit again while it scales to zero
                // over 0.5 s.
                card.DisablePhisicsForRaycast();
                LeanTween.scale(card.gameObject, new Vector3(0.0f, 0.0f, 0.0f), 0.5f).setOnComplete(() => 
                    {
                        card.gameObject.SetActive(false);
                    });

                ChekIfNeedWinDialog();//может прервать пополнение комбы
            });
    }

    /// <summary>
    /// Tests the click against an axis-aligned rectangle centred on the button's world position,
    /// sized by sizeDelta with no scale applied; the edges are exclusive. For a button at (0,0)
    /// sized (2,1), (0.9,0.4) hits and (1,0) misses.
    /// </summary>
    public bool IsClickPositionHitOnButton(Vector3 clickPos, GameObject buttonObj)
    {
        Vector3 clickPosInWorldSpace = Camera.main.ScreenToWorldPoint(clickPos);
        Vector3 buttonObjPos = buttonObj.transform.position;
        Vector3 buttonObjSize = buttonObj.GetComponent<RectTransform>().sizeDelta;

        if(clickPosInWorldSpace.x > buttonObjPos.x - buttonObjSize.x/2.0f && 
            clickPosInWorldSpace.x < buttonObjPos.x + buttonObjSize.x/2.0f &&
            clickPosInWorldSpace.y > buttonObjPos.y - buttonObjSize.y/2.0f &&
            clickPosInWorldSpace.y < buttonObjPos.y + buttonObjSize.y/2.0f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the card's 2D box collider, so only x and y of the converted point matter. A null card
    /// asserts and counts as a miss.
    /// </summary>
    public bool IsClickPositionHitOnCard(Vector3 clickPos, Card card)
    {
        if (card == null)
        {
            CommonFunctions.myassert(false);
            return false;
        }

        Vector3 clickPosInWorldSpace = Camera.main.ScreenToWorldPoint(clickPos);
        bool result = card.m_boxCollider.OverlapPoint(clickPosInWorldSpace);
        if (result == true)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears the board at level end. Each card plays an end animation staggered by 0.05 s per
    /// index and is destroyed 2 s after its trigger. Lockers fade and are destroyed after 5 s. Both
    /// lists are emptied at once, so the rest of the class sees an empty board immediately.
    /// </summary>
    void HideAllCardsAndCardsLockerWhenKillDragonOrRemoveAllKeys(CardsLocker lastKeyLocker = null)
    {
        for (int iCard = 0; iCard < m_cards.Count; iCard++)
        {
            Card cardToRemove = m_cards[iCard];
            cardToRemove.DisablePhisicsForRaycast();

            bool inOpendedProccess = cardToRemove.IsInOpendProccess();
            string triggerName = "";
            // An opened card gets its trigger now. A card still opening stores the trigger to play
            // after its open animation, leaving triggerName empty so nothing fires here. A closed
            // card gets the closed-chest trigger.
            if (cardToRemove.IsOpened() || inOpendedProccess == true)
            {
                if (inOpendedProccess == false)
                {
                    triggerName = "openedChestLevelEnd";
                }
                else
                {
                    cardToRemove.m_needAnimTriggerAfterOpenAnim = "openedChestLevelEnd";
                }
            }
            else
            {
                triggerName = "closedChestLevelEnd";
            }

            if (triggerName != "")
            {
                // cardToRemove and triggerName are declared inside the loop, so each lambda keeps
                // its own card. For example, card 10 triggers at 0.5 s and is destroyed at 2.5 s.
                LeanTween.delayedCall(iCard * 0.05f, () =>
                    {
                        cardToRemove.GetComponent<Animator>().SetTrigger(triggerName);
                    });
            }

            LeanTween.delayedCall(2.0f + iCard * 0.05f, () =>
                {
                    // Unity's null check skips cards that were already destroyed elsewhere before
                    // the delay ran.
                    if (cardToRemove != null)
                    {
                        Destroy(cardToRemove.gameObject);
                    }
                });
        }
        m_cards.Clear(); //удаляем чтобы пользователь не мог ничего сделать

        for(int iLocker=0; iLocker < m_cardLockers.Count; iLocker++)
        {
            CardsLocker cardLockerToRemove = m_cardLockers[iLocker];
            // The key locker that caused the clear is left out of the fade and destroy, though it
            // is still dropped from m_cardLockers below.
            if(cardLockerToRemove == lastKeyLocker)
            {
                continue;
            }
            cardLockerToRemove.StopLockerLoopedSound();
            cardLockerToRemove.DisablePhisicsForRaycast();
            CommonFunctions.StopAllParticleSystems(cardLockerToRemove.gameObject, 1.0f);
            LeanTween.alphaCanvas(cardLockerToRemove.GetComponent<CanvasGroup>(), 0.0f, 1.0f);

            LeanTween.delayedCall(5.0f, () =>
                {
                    if (cardLockerToRemove != null)
                    {
                        Destroy(cardLockerToRemove.gameObject);
                    }
                });
        }
        m_cardLockers.Clear(); //удаляем чтобы пользователь не мог ничего сделать
    }
    /// <summary>
    /// Called after a card leaves the board by a match or by the remove booster. It marks the
    /// card's locker and reacts according to the locker's m_name. A card without a locker only goes
    /// through the null checks.
    /// </summary>
    void RemoveLockerWhenClickOnCard(Card card)
    {
        if (!card)
        {
            CommonFunctions.myassert(false);
            return;
        }

        CardsLocker cardLocker = card.AttachedLocker;
        if(cardLocker)
        {
            cardLocker.m_wasMakedRemoveLockerWhenClickOnCard = true;
        }

        {
            // Waterfall locker: raycasts are turned off and it is moved just after the deck with
            // raised sorting offsets. It then fades over 0.5 s and is detached from whatever card
            // it holds when the fade ends.
            if (cardLocker && cardLocker.m_name == "waterfall_card")
            {
                cardLocker.DisablePhisicsForRaycast();
                cardLocker.transform.SetSiblingIndex(m_deck.transform.GetSiblingIndex() + 1);

                cardLocker.m_sortingOrderAddValue = 2;
                cardLocker.m_sortingOrderParticlesAddValue = 3;
                cardLocker.SetRenderOrderBySybling();


                CanvasGroup cardLockerCanvas = cardLocker.GetComponent<CanvasGroup>();
                LeanTween.alphaCanvas(cardLockerCanvas, 0.0f, 0.5f);

                LeanTween.delayedCall(0.5f, () =>
                    {
                        RemoveLockerFromCard(cardLocker.AttachedCard);
                    });

                // When no waterfall_card lockers are reported, exactly one waterfall_card_locker
                // is expected after 0.5 s, and its delete effect is started; any other count
                // asserts.
                List<CardsLocker> cardsLockerList = GetAllCardLockersByName("waterfall_card", false);
                if (cardsLockerList.Count == 0)
                {
                    m_needWaitMakeTestTurnTime = 10.0f;

                    LeanTween.delayedCall(0.5f, () =>
                        {
                            List<CardsLocker> waterfall_card_list = GetAllCardLockersByName("waterfall_card_locker", false);
                            if (waterfall_card_list.Count == 1)
                            {
                                waterfall_card_list[0].StartLockerDeleteEffect();
                            }
                            else
                            {
                                CommonFunctions.myassert(false);
                            }
                        });
                }
            }
            else if (cardLocker && cardLocker.m_name == "forge_card")
            {
                cardLocker.DisablePhisicsForRaycast();
                cardLocker.transform.SetSiblingIndex(m_deck.transform.GetSiblingIndex() + 1);

                cardLocker.m_sortingOrderAddValue = 2;
                cardLocker.m_sortingOrderParticlesAddValue = 3;
                cardLocker.SetRenderOrderBySybling();

                CanvasGroup cardLockerCanvas = cardLocker.GetComponent<CanvasGroup>();
                LeanTween.alphaCanvas(cardLockerCanvas, 0.0f, 0.5f);

                LeanTween.delayedCall(0.5f, () =>
                    {
                        RemoveLockerFromCard(cardLocker.AttachedCard);
                    });
            }
            else if (cardLocker && cardLocker.m_name == "exploding_barrel")
            {
                cardLocker.DisablePhisicsForRaycast();
                cardLocker.transform.SetSiblingIndex(m_deck.transform.GetSiblingIndex() + 1);
                cardLocker.SetRenderOrderBySybling();

                CommonFunctions.StopAllParticleSystems(cardLocker.gameObject, 0.5f);

                RemoveLockerFromCard(card);
            }
            else if (cardLocker && cardLocker.m_name == "wineskin_card")
            {
                cardLocker.DisablePhisicsForRaycast();
                cardLocker.transform.SetSiblingIndex(m_deck.transform.GetSiblingIndex() + 1);

                cardLocker.m_sortingOrderAddValue = 2;
                cardLocker.m_sortingOrderParticlesAddValue = 3;
                cardLocker.SetRenderOrderBySybling();

                cardLocker.GetComponent<Animator>().SetTrigger("action");

                CommonFunctions.StopAllParticleSystems(cardLocker.gameObject, 0.5f);

                RemoveLockerFromCard(card);
            }
            else if (cardLocker && cardLocker.m_name == "candle_card")
            {
                cardLocker.DisablePhisicsForRaycast();
                cardLocker.transform.SetSiblingIndex(m_deck.transform.GetSiblingIndex() + 1);

                cardLocker.m_sortingOrderAddValue = 2;
                cardLocker.m_sortingOrderParticlesAddValue = 3;
                cardLocker.SetRenderOrderBySybling();

                CanvasGroup cardLockerCanvas = cardLocker.GetComponent<CanvasGroup>();
                LeanTween.alphaCanvas(cardLockerCanvas, 0.0f, 0.5f);

                CommonFunctions.StopAllParticleSystems(cardLocker.gameObject, 0.5f);

                cardLocker.m_lockerDeleteEffectShedulled = true;
                LeanTween.delayedCall(0.5f, () =>
                    {
                        RemoveLockerFromCard(cardLocker.AttachedCard);
                    });

                // The remaining candle count drives how many flashlight lockers light up, and once
                // none are reported the flashlights are removed from the cards.
                List<CardsLocker> cardLockerList = GetAllCardLockersByName("candle_card", false);
                ActivateFlashlightLockers(cardLockerList.Count);

                if (cardLockerList.Count == 0)
                {
                    m_needWaitMakeTestTurnTime = 10.0f;
                    RemoveFlashlightsFromCards();
                }
            }
            else if (cardLocker && cardLocker.m_name == "key_card")
            {
                RemoveLockerFromCard(cardLocker.AttachedCard);

                if (m_levelChestId == 1)
                {
                    LeanTween.delayedCall(1.5f, () =>
                        {
                            m_mapBackObj.GetComponent<Animator>().SetTrigger("shake3");
                        });
                }
                else if (m_levelChestId == 2)
                {
                    LeanTween.delayedCall(1.5f, () =>
                        {
                            m_mapBackObj.GetComponent<Animator>().SetTrigger("shake2");
                        });
                }
                else
                {
                    LeanTween.delayedCall(1.5f, () =>
                        {
                            m_mapBackObj.GetComponent<Animator>().SetTrigger("shake1");
                        });
                }

                List<CardsLocker> cardLockerList = GetAllCardLockersByName("key_card", false);
                // Last key: the dark overlay fades, the board is cleared while keeping this key's
                // locker, input is blocked for 3 s, and the win check runs at 2.5 s, inside that
                // block.
                if (cardLockerList.Count == 0)
                {
                    LeanTween.alphaCanvas(m_mapDarkFade.GetComponent<CanvasGroup>(), 0.0f, 0.8f);

                    m_needWaitMakeTestTurnTime = 10.0f;
                    HideAllCardsAndCardsLockerWhenKillDragonOrRemoveAllKeys(cardLocker);

                    m_ignoreInputTimeLeft = 3.0f;
                    LeanTween.delayedCall(2.5f, () =>
                        {
                            ChekIfNeedWinDialog(true);
                        });
                }
            }
        }
    }

    /// <summary>
    /// Lights up flashlight lockers in proportion to the candles already gone. With 4 candles at
    /// start and 1 left, the fraction is 0.25, so 6 flashlights * 0.75 = 4.5 truncates to the first
    /// 4 in list order. With none left, all are lit. A missing start count asserts and does
    /// nothing.
    /// </summary>
    void ActivateFlashlightLockers(int candleCountLeft)
    {
        if (!m_lockerCountByNameOnStart.ContainsKey("candle_card"))
        {
            CommonFunctions.myassert(false);
            return;
        }
        int maxCandleCount = m_lockerCountByNameOnStart["candle_card"];
        float candleCountKoef = (float)candleCountLeft / (float)maxCandleCount;

        List<CardsLocker> cardLockerList = GetAllCardLockersByName("flashlight_card", false);
        for (int activeLockersCount = (int)(cardLockerList.Count * (1.0f - candleCountKoef)), iLocker = 0; iLocker < activeLockersCount && iLocker < cardLockerList.Count; iLocker++)
        {
            cardLockerList[iLocker].ActivateLockerVisual();
        }
    }

    /// <summary>
    /// Strips flashlight lockers from every card that has one.
    /// </summary>
    void RemoveFlashlightsFromCards()
    {
        for (int iCard = 0; iCard < m_cards.Count; iCard++)
        {
            CardsLocker locker = m_cards[iCard].AttachedLocker;
            if (locker == null)
            {
                continue;
            }
            if(locker.m_name == "flashlight_card")
            {
                RemoveLockerFromCard(m_cards[iCard]);
                // The card is held as not-upper for at least 0.8 s, and the upper cards are
                // recomputed at 0.9 s, just after that window ends; a card already held longer
                // schedules nothing.
                if(m_cards[iCard].m_forceNotUpperCardTimeLeft < 0.8f)
                {
                    m_cards[iCard].m_forceNotUpperCardTimeLeft = 0.8f;
                    LeanTween.delayedCall(0.9f, () =>
                        {
                            OpenUpperCards(true, true, false);
                        }); //надо убрать перекрытие
                }
            }
        }
    }

    /// <summary>
    /// Decides from the lose count on this unpassed level. True when losses - 2 &gt;= starId, so 4
    /// losses cover stars 0, 1 and 2. Always false while the level tester is active.
    /// </summary>
    public bool IsNeedJockerForStarCard(int starId)
    {
        if (Globals.gLevelTesterInfo.m_active)
        {
            return false;
        }

        int curLoseCount = Globals.gGameApp.User.GetUnpassedLevelLoseCount(m_mapBackObjId, m_levelId);
        if (curLoseCount - 3 + 1 >= starId)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Returns false when the tap reached nothing clickable and true when it was consumed,
    /// including wrong-card taps and taps on covered cards. A clickPos with any component equal to
    /// -1 selects the forced path, which needs a one-element forcePossibleObjectsForClick.
    /// </summary>
    public bool CheckClickOnCard(Vector3 clickPos, List<GameObject> forcePossibleObjectsForClick = null)
    {
        GameObject touchObj = null;
        string lastCardsLockerName = "";
		// With lizzard food active, the raycast keeps only lockers named lizzard, so cards and
		// other lockers above a lizard cannot block it.
		if (m_activeBroomLeafRemover != null && m_activeBroomLeafRemover.m_name == "lizzard_food")
		{
			lastCardsLockerName = "lizzard";
		}

		if (clickPos.x != -1 && clickPos.y != -1 && clickPos.z != -1)
        {
            // A short upward 2D raycast from the tap on the CardsLayer layer. Among the hits, the
            // one with the highest sibling index is taken as the topmost object.
            int layerMask = 1 << LayerMask.NameToLayer("CardsLayer");
            Vector3 clickPosInWorldSpace = Camera.main.ScreenToWorldPoint(clickPos);
            RaycastHit2D[] allFindObj = Physics2D.RaycastAll(clickPosInWorldSpace, Vector2.up, 1.0f, layerMask);

            if (allFindObj.Length == 0)
            {
                return false;
            }

            int topCardLockerSiblingIndex = -1;
            for (int iObj = 0; iObj < allFindObj.Length; iObj++)
            {
                if (lastCardsLockerName.Length > 0)
                {
                    CardsLocker otherLocker = allFindObj[iObj].transform.gameObject.GetComponent<CardsLocker>();
                    if (otherLocker == null)
                    {
                        continue;
                    }
                    if (otherLocker.m_name != lastCardsLockerName)
                    {
                        continue;
                    }
                }

                int cardLockerSiblingIndex = allFindObj[iObj].transform.GetSiblingIndex();
                if (cardLockerSiblingIndex > topCardLockerSiblingIndex)
                {
                    topCardLockerSiblingIndex = cardLockerSiblingIndex;
                    touchObj = allFindObj[iObj].transform.gameObject;
                }
            }
        }
        else if (forcePossibleObjectsForClick != null && forcePossibleObjectsForClick.Count == 1)
        {
            // The forced object is assumed to carry a Card; if that card has a locker, the locker
            // becomes the target, as a real tap on top of it would.
            touchObj = forcePossibleObjectsForClick[0];
            Card touchObjAsCard = touchObj.GetComponent<Card>();
            if (touchObjAsCard.AttachedLocker != null)
            {
                touchObj = touchObjAsCard.AttachedLocker.gameObject;
            }
        }
        else
        {
            CommonFunctions.myassert(false);
        }

        // For real taps, a supplied filter list limits what may be clicked. A top object outside
        // the list, or no hit at all, returns false.
        if (clickPos.x != -1 && clickPos.y != -1 && clickPos.z != -1 && forcePossibleObjectsForClick != null && forcePossibleObjectsForClick.Contains(touchObj) == false)
        {
            return false;
        }

        if (touchObj == null)
        {
            return false;
        }

        // Normalises the hit to a locker: either the hit itself or the locker attached to a hit
        // card.
        CardsLocker cardLocker = touchObj.GetComponent<CardsLocker>();
        if (cardLocker == null)
        {
            Card cardAsTouchObj = touchObj.GetComponent<Card>();
            if (cardAsTouchObj != null)
            {
                CardsLocker lockerOnCard = cardAsTouchObj.AttachedLocker;
                if (lockerOnCard != null)
                {
                    cardLocker = lockerOnCard;
                }
            }
        }

        // Lockers whose card cannot fly to the deck but can be cleared by the deck's upper card
        // are played against the locked card. The tap is consumed even when the locker is
        // mid-delete or its card is covered.
        if (cardLocker && cardLocker.IsLockedCardCanFlyToDeck() == false && cardLocker.IsCanBeRemovedByUpperCardFromDeck())
        {
            Card lockedCard = cardLocker.AttachedCard;
            bool lockerNotInDelete = cardLocker.m_lockerDeleteEffectStarted == false;
            if (lockerNotInDelete && lockedCard && IsUpperCard(lockedCard))
            {
                if (CommonFunctions.IsNearCardsNames(m_deck.m_upperCardName, lockedCard.m_name))
                {
                    m_needWaitMakeTestTurnTime = 10.0f;
                    WasRemovedCardByClickOrChnagedCardInDeck(lockedCard);
                    // Undo info is recorded before ClickOnRightLockedCard changes the board.
                    FillUndoInfoFromFlyDeckCardToLockedCard(cardLocker);
                    ClickOnRightLockedCard(lockedCard);
                    m_noPossibleMovesTurnCount = 0;
                    // The end-combo image appears only when the combo has just reached exactly the
                    // start count and the deck still has cards.
                    if (m_aciveComboLenght == Globals.gComboStartCardsCount && m_deck.GetCardsInDeckLeftCount() > 0)
                    {
                        m_deck.ShowEndComboImage();
                    }
                    SpawnStarComboParticleIfNeed();
                }
                else
                {
                    SoundsManager.Instance.PlaySound("click_on_wrong_card");
                    lockedCard.StartPlayWrongCardClickAnim();
                }
            }

            return true;
        }

        // When the locker allows removal by the card remover, the card under it becomes the target
        // instead of the hit object.
        bool cardsRemoverIsActive = cardLocker && cardLocker.IsCardsCanBeRemovedByCardRemover();
        Card card = GetCardByGameObj(touchObj);
        if (cardsRemoverIsActive)
        {
            card = cardLocker.AttachedCard;
        }

		if (m_activeBroomLeafRemover != null && m_activeBroomLeafRemover.m_name == "lizzard_food")
		{
			// Only a lizard with health above zero uses up the food. Any other tap under this
			// booster is consumed and leaves the booster active.
			if (cardLocker != null && cardLocker.m_name == "lizzard" && cardLocker.m_health > 0)
			{
				WasClickOnLizzardWithLizzardFood(cardLocker, m_activeBroomLeafRemover);
                HideInfoString();
                m_activeBroomLeafRemover = null;
				SetBeforeCardsLayerDarkImageAlpha(0.0f);

                ChekIfNeedWinDialog();//может прервать пополнение комбы
			}

			return true;
		}
        else if (m_activeBroomLeafRemover != null && cardLocker != null && cardLocker.m_name == "leaf_card")
        {
            card = cardLocker.AttachedCard;
        }
        if (card == null)
        {
            return false;
        }

		// The broom is used up only when a leafy card is found for this tap; otherwise the tap is
		// swallowed and the broom stays active.
		if (m_activeBroomLeafRemover != null && m_activeBroomLeafRemover.m_name == "broom_leaf_remover")
		{
			Card cardForBroomLeafRemover = GetCardWithLeavesByClickOnCardWithActiveBroom(card);
			if (cardForBroomLeafRemover != null)
			{
				WasClickOnCardWithBroomLeafRemover(card, m_activeBroomLeafRemover);
                HideInfoString();
                m_activeBroomLeafRemover = null;
				SetBeforeCardsLayerDarkImageAlpha(0.0f);

                ChekIfNeedWinDialog();//может прервать пополнение комбы
			}

			return true;
		}

        // Covered cards swallow the tap.
        if (IsUpperCard(card) == false)
        {
            return true;
        }

        // Delete mode applies to any upper card, open or closed, and runs before the bomb check;
        // the mode is cleared at once although the removal itself lands later.
        if (m_inDeleteCardMode)
        {
            WasClickOnCardInDeleteCardsMode(card);
            HideInfoString();
            m_inDeleteCardMode = false;

            ChekIfNeedWinDialog();//может прервать пополнение комбы

            if (card != null && card.AttachedBombOrRocket != null)
            {
                RemoveBombOrRocketFromCard(card);
            }
            return true;
        }

        // A bomb or rocket on the card is removed instead of matching the card.
        if (card.AttachedBombOrRocket != null)
        {
            RemoveBombOrRocketFromCard(card);
            return true;
        }

        // A closed card that is not opening ignores the tap.
        if (card.IsOpened() == false && card.IsInOpendProccess() == false)
        {
            return true;
        }

        // The card matches the deck's upper card. The hint timer and the no-move counter are
        // reset, the undo info is taken before ClickOnRightCard, and locker reactions run after
        // the win check.
        if (CommonFunctions.IsNearCardsNames(m_deck.m_upperCardName, card.m_name))
        {
            WasRemovedCardByClickOrChnagedCardInDeck(card);
            m_timeFromHintPossibleMoves = 0.0f;
            m_noPossibleMovesTurnCount = 0;

            // The combo sound starts once the combo length reaches Globals.gComboStartCardsCount.
            if (m_aciveComboLenght < Globals.gComboStartCardsCount)
            {
                PlayClickOnRightCardSound();
            }
            else
            {
                SoundsManager.Instance.PlaySound("click_on_right_card_combo");
            }

            FillUndoInfoFromCardFromBoard(card);
            ClickOnRightCard(card);
            ChekIfNeedWinDialog();//может прервать пополнение комбы

            RemoveLockerWhenClickOnCard(card);

            if (m_aciveComboLenght == Globals.gComboStartCardsCount)
            {
                // On dragon levels the end-combo image is shown even when the deck is empty.
                if (m_deck.GetCardsInDeckLeftCount() > 0 || m_dragonLevel == true)
                {
                    m_deck.ShowEndComboImage();
                }
            }
            SpawnStarComboParticleIfNeed();
            return true;
        }

        // A mismatch plays the wrong-card sound and animation but still counts as handled.
        SoundsManager.Instance.PlaySound("click_on_wrong_card");
        card.StartPlayWrongCardClickAnim();
        return true;
    }





    void StartFlyCardsTmpEffect()
    {
    }

    /// <summary>
    /// Makes every locker transparent and hides card images before the fly-in; a locker without a
    /// CanvasGroup asserts.
    /// </summary>
    void HideCardsOnStartGameBoard()
    {
        for(int iCardLocker=0; iCardLocker< m_cardLockers.Count; iCardLocker++)
        {
            CanvasGroup cardLockerCavnas = m_cardLockers[iCardLocker].gameObject.GetComponent<CanvasGroup>();
            if(cardLockerCavnas)
            {
                cardLockerCavnas.alpha = 0.0f;
            }
            else
            {
                CommonFunctions.myassert(false);
            }
        }

        for(int iCard=0; iCard < m_cards.Count; iCard++)
        {
            m_cards[iCard].HideCardImages();
        }
    }

    /// <summary>
    /// Starts the fly-in. Card i starts at (1 + 0.05 * i) / speed, so card 10 at speed 1 starts at
    /// 1.5 s. On chest level 1 with m_levelChestPrevTimeId of -1, the sound, each card and the end
    /// call all shift by 2.5 s.
    /// </summary>
    void StartCardsFlyToField()
    {
        float addToSoundDelay = 0.0f;
        if (m_levelChestId == 1 && m_levelChestPrevTimeId == -1)
        {
            addToSoundDelay = 2.5f;
        }
        SoundsManager.Instance.PlaySound("start_board", 1.0f + addToSoundDelay);

        StartFlyCardsTmpEffect();

        for (int iCard = 0; iCard < m_cards.Count; iCard++)
        {
            m_cards[iCard].NeedChangeCardImageToOpened();

            float timeToStart = (1.0f + iCard * 0.05f) / Globals.gGamePlaySpeedMult;
            if (m_levelChestId == 1 && m_levelChestPrevTimeId == -1)
            {
                timeToStart += 2.5f / Globals.gGamePlaySpeedMult;
            }
            m_cards[iCard].StartPlayFlyToFieldAnim(timeToStart);
        }

        // The end time depends on the deck size at start, not on the board cards: 24 deck cards at
        // speed 1 give 2.2 + 3.0 = 5.2 s.
        float timeToAllCardsEndFly = (2.2f + m_deckCardsCountOnStart * 0.125f) / Globals.gGamePlaySpeedMult;
        if (m_levelChestId == 1 && m_levelChestPrevTimeId == -1)
        {
            timeToAllCardsEndFly += 2.5f / Globals.gGamePlaySpeedMult;
        }
        LeanTween.delayedCall(timeToAllCardsEndFly, () =>
            {
                AllCardsOnStartEndFly();
            });
    }

    /// <summary>
    /// After the fly-in, lockers are told first, then opened cards unfold 0.05 s apart, counted
    /// among opened cards only. With 8 opened at speed 1, the last starts at 0.35 s and the finish
    /// call runs at 0.9 s.
    /// </summary>
    void AllCardsOnStartEndFly()
    {
        for (int iLocker = 0; iLocker < m_cardLockers.Count; iLocker++)
        {
            m_cardLockers[iLocker].AllCardsEndFlyOnStartBoard();
        }

        int upperCardsCount = 0;
        for (int iCard = 0; iCard < m_cards.Count; iCard++)
        {
            if (m_cards[iCard].IsOpened())
            {
                m_cards[iCard].OpenByStartBoard(upperCardsCount * 0.05f / Globals.gGamePlaySpeedMult);
                upperCardsCount++;
            }
        }

        LeanTween.delayedCall((upperCardsCount * 0.05f + 0.5f) / Globals.gGamePlaySpeedMult, () =>
            {
                CardsUnfoldingOnStartFinished();
            });
    }

    /// <summary>
    /// Counts the chain of follow-up matches reachable from the card, up to depthLeft levels.
    /// ignoreCards is shared through the recursion and extended in place, so each card is counted
    /// once. If A matches B and C and B matches D, the first level counts B and C, B's branch adds
    /// D, and the total is 3. A depth of 1 counts direct matches only.
    /// </summary>
    int CalcCardScoreByMoves(Card card, List<Card> availbaleCards, List<Card> ignoreCards = null, int depthLeft = 5)
    {
        if (ignoreCards == null)
        {
            ignoreCards = new List<Card>();
        }
        ignoreCards.Add(card);

        int cardScore = 0;
        List<Card> nearCardsForRecCheck = new List<Card>();
        foreach (Card checkCard in availbaleCards)
        {
            if (ignoreCards.Contains(checkCard))
            {
                continue;
            }

            if (CommonFunctions.IsNearCardsNames(card.m_name, checkCard.m_name))
            {
                cardScore++;
                ignoreCards.Add(checkCard);
                nearCardsForRecCheck.Add(checkCard);
            }
        }

        if (depthLeft > 1)
        {
            foreach (Card checkCard in nearCardsForRecCheck)
            {
                cardScore += CalcCardScoreByMoves(checkCard, availbaleCards, ignoreCards, depthLeft-1);
            }
        }

        return cardScore;
    }

    /// <summary>
    /// Counts pairs of a free locker and a card from the set of this card plus the cards
    /// overlapping it, where the locker has a lower sibling index and intersects the card. A free
    /// locker has no card, is not a waterfall_card_locker and is not hidden. One such locker under
    /// two cards of the set scores 2.
    /// </summary>
    int CalcCardScoresByOverlapUnattachedLocker(Card card)
    {
        int cardScore = 0;

        List<CardsLocker> unlockedLockerList = new List<CardsLocker>();
        for(int iLocker=0; iLocker < m_cardLockers.Count; iLocker++)
        {
            if(m_cardLockers[iLocker].AttachedCard != null)
            {
                continue;
            }
            if(m_cardLockers[iLocker].m_name == "waterfall_card_locker")
            {
                continue;
            }
            if (m_cardLockers[iLocker].m_hided)
            {
                continue;
            }
            unlockedLockerList.Add(m_cardLockers[iLocker]);
        }
        List<Card> overlapCardsList = GetCardsListOverlappedCurrentCard(card, false, true);
        overlapCardsList.Add(card);

        for(int iCard=0; iCard < overlapCardsList.Count; iCard++)
        {
            int iCardSibling = overlapCardsList[iCard].transform.GetSiblingIndex();
            for(int iLocker=0; iLocker < unlockedLockerList.Count; iLocker++)
            {
                int iLockerSibling = unlockedLockerList[iLocker].transform.GetSiblingIndex();
                if(iLockerSibling >= iCardSibling)
                {
                    continue;
                }
                
                if (unlockedLockerList[iLocker].IsIntersect(overlapCardsList[iCard]) == false)
                {
                    continue;
                }

                cardScore++;
            }
        }
        
        return cardScore;
    }
    /// <summary>
    /// 1 when a locker is attached, otherwise 0.
    /// </summary>
    int CalcCardScoreByLocker(Card card)
    {
        int cardScore = 0;
        if (card.AttachedLocker != null)
        {
            cardScore = 1;
        }

        return cardScore;
    }
    /// <summary>
    /// Weights each overlapped card by how freely it can be played: 1 with no locker, 2 when the
    /// locked card can fly to the deck, 1 when the deck's upper card can clear the locker, and 0.1
    /// otherwise. A free card, a flyable one and a stuck one sum to 3.1. A null list asserts and
    /// gives 0.
    /// </summary>
    float CalcCardScoreByDeep(Card card)
    {
        float cardScore = 0;
        List<Card> allOverlapedCardList = GetCardsListOverlappedCurrentCard(card, false, true, true);
        if (allOverlapedCardList != null)
        {
            //разные критерии у карт по важности
            for (int iOverlapedCard = 0; iOverlapedCard < allOverlapedCardList.Count; iOverlapedCard++)
            {
                CardsLocker attachedLocker = allOverlapedCardList[iOverlapedCard].AttachedLocker;
                if (attachedLocker == null)
                {
                    cardScore += 1.0f;
                }
                else if (attachedLocker.IsLockedCardCanFlyToDeck() || attachedLocker.IsCanBeRemovedByUpperCardFromDeck())
                {
                    if (attachedLocker.IsLockedCardCanFlyToDeck())
                    {
                        cardScore += 2.0f;
                    }
                    else
                    {
                        cardScore += 1.0f;
                    }
                }
                else
                {
                    cardScore += 0.1f;
                }
            }

            return cardScore;
        }
        CommonFunctions.myassert(false);
        return cardScore;
    }
}
