/*
 * Handles the board's special lockers, card render ordering, the pool of random card names and the
 * booster count labels. Lockers are found in m_cardLockers by their m_name. Portal and runa groups
 * are cleared only when every locker of that group is uppermost: they fly to their shared centre,
 * and LeanTween delayed calls then remove nearby cards, play sounds, set flags and run the win
 * check. Random cards are drawn without replacement from m_randomCardNames, a pool of "name_suit"
 * strings built from the Globals name and suit lists and refilled when empty. The booster labels
 * show the user's ability counts, or "+" when a count is not positive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.Purchasing;

using Facebook.Unity;

public partial class GameBoard : BaseBoard 
{
    #region Lockers Actions
    /// <summary>
    /// Sets the geyser locker's starting health to the number of "geyser_stone" lockers, so three
    /// stones give a health of 3. Nothing happens when no "geyser" locker is returned.
    /// </summary>
    void MakeActionAfterCardsAndLockersWasCreated()
    {
        CardsLocker geyserMotherLocker = GetCardLockerByName("geyser", false);

        if (geyserMotherLocker != null)
        {
            List<CardsLocker> stoneBubbles = GetAllCardLockersByName("geyser_stone", false);
            geyserMotherLocker.SetGeyserStartHealth(stoneBubbles.Count);
        }        
    }

    void ChangePortalLockersScaleOnStart()
    {
        // Stays true only while every portal lies within 1 unit of x = 0. Any portal further out
        // clears it.
        bool allLockersOnOneSide = true;

        List<CardsLocker> allPortalLockers = new List<CardsLocker>();
        for (int i = 0; i < m_cardLockers.Count; i++)
        {
            if (m_cardLockers[i].m_name == "portal")
            {
                allPortalLockers.Add(m_cardLockers[i]);

                float locLocalPosX = m_cardLockers[i].transform.localPosition.x;

                // Portals left of centre are mirrored horizontally, and those right of centre keep
                // their scale. For portals at x = -200 and x = 200, only the left one flips and no
                // random flip follows.
                if (Math.Abs(locLocalPosX) > 1)
                {
                    allLockersOnOneSide = false;
                    if (locLocalPosX < 0)
                    {
                        // The stored XML scale is negated as well as the transform, so later code
                        // that rebuilds the scale from m_scaleFromXml keeps the flip.
                        m_cardLockers[i].m_scaleFromXml.x = -m_cardLockers[i].m_scaleFromXml.x;
                        m_cardLockers[i].transform.localScale = new UnityEngine.Vector3(m_cardLockers[i].m_scaleFromXml.x, m_cardLockers[i].m_scaleFromXml.y, 1.0f);
                    }
                }                
            }
        }

        // When every portal sits near the centre line, one random portal is mirrored instead, so
        // at least one portal is always flipped.
        if (allLockersOnOneSide && allPortalLockers.Count > 0)
        {
            CardsLocker randomLocker = allPortalLockers[UnityEngine.Random.Range(0, allPortalLockers.Count)];

            randomLocker.m_scaleFromXml.x = -randomLocker.m_scaleFromXml.x;
            randomLocker.transform.localScale = new UnityEngine.Vector3(randomLocker.m_scaleFromXml.x, randomLocker.m_scaleFromXml.y, 1.0f);
        }
    }


    /// <summary>
    /// A true result from Damage starts the delete effect with no delay, duration or fly event, and
    /// sets the test-turn wait to 10 seconds. A false result leaves the locker as it is.
    /// </summary>
    public void DamageWineskin(CardsLocker wineskinLocker)
    {
        bool res = wineskinLocker.Damage();

        if (res == true)
        {
            wineskinLocker.StartLockerDeleteEffect(0, 0, string.Empty);
            m_needWaitMakeTestTurnTime = 10.0f;            
        }
    }

    public void DamageLiana(CardsLocker lianaLocker)
    {
        bool res = lianaLocker.Damage();

        if (res == true)
        {
            lianaLocker.StartLockerDeleteEffect(0, 0, string.Empty);
            m_needWaitMakeTestTurnTime = 10.0f;
        }
    }

    /// <summary>
    /// Returns the card whose local position is closest to pos, or null for an empty list. Setting
    /// z equal to pos.z makes only the XY distance count. The first card is always taken whatever
    /// the 10000 start value, and on ties the earlier card wins.
    /// </summary>
    Card GetNearestCard(List<Card> cardList, Vector3 pos)
    {
        Card nearestCard = null;
        float nearestDist = 10000;

        for(int i = 0; i < cardList.Count; i++)
        {
            Vector3 cardPos = cardList[i].transform.localPosition;
            cardPos.z = pos.z;

            float dist = (pos - cardPos).magnitude;
            if (nearestCard == null)
            {
                nearestCard = cardList[i];
                nearestDist = dist;
            }
            else if (nearestDist > dist)
            {
                nearestCard = cardList[i];
                nearestDist = dist;
            }
        }

        return nearestCard;
    }

    public void DeletePortalLockersIfNeed()
    {
        // 1. find all portal lockers on layer
        List<CardsLocker> allPortalLockers = new List<CardsLocker>();
        // Returns at once if any portal is still covered, so nothing is deleted until every portal
        // is uppermost.
        for(int i = 0; i < m_cardLockers.Count; i++)
        {
            if (m_cardLockers[i].m_name == "portal")
            {
                allPortalLockers.Add(m_cardLockers[i]);
                if (!IsUpperCardLocker(m_cardLockers[i]))
                {
                    return;
                }
            }
        }

        // 2. calculate center of all portals
        Vector3 allPortalsCenterPos = new Vector3(0,0,0);
        for (int i = 0; i < allPortalLockers.Count; i++)
        {
            Vector3 portalPos = allPortalLockers[i].transform.localPosition;            
            portalPos.z = 0;
            // Averages the positions by adding each one divided by the count. Portals at (-100, 0)
            // and (100, 50) give a centre of (0, 25).
            allPortalsCenterPos = allPortalsCenterPos + portalPos / allPortalLockers.Count;
        }

        // 3. delete portals
        bool needDeletePortals = false;
        // The effect lasts longer as portals are added: two portals give 1.5 + 2 × 0.35 = 2.2
        // seconds.
        float durationToDeletePortals = 1.5f + allPortalLockers.Count * 0.35f;
        for (int i = 0; i < allPortalLockers.Count; i++)
        {
            // Portals whose effect has already started are skipped, so a repeated call does not
            // restart them. needDeletePortals becomes true only if at least one new effect begins.
            if (!allPortalLockers[i].m_lockerDeleteEffectStarted)
            {
                string flyEventName = string.Empty;
                if (i == (allPortalLockers.Count - 1))
                {
                    flyEventName = "last";
                }

                allPortalLockers[i].m_lockerOnDeleteEffectFlyToPos = allPortalsCenterPos;
                allPortalLockers[i].StartLockerDeleteEffect(0.35f, durationToDeletePortals, flyEventName);
                needDeletePortals = true;
            }
        }

        // 4. remove cards near portals and check win dialog after all
        if (needDeletePortals)
        {
            // The delay is a fixed 3.1 seconds, whatever the number of portals. Card removal runs
            // before the win check, so removed cards already count when it runs.
            LeanTween.delayedCall(3.1f, () =>
            {                
                MakePortalRemoveCardsAction(allPortalsCenterPos);
                ChekIfNeedWinDialog(false, false);
            });
        }
    }

    /// <summary>
    /// True only when exactly one crystal locker exists and its local y lies strictly between 0 and
    /// 320.
    /// </summary>
    public bool IsHaveOnlyOneCrystallOnCenter()
    {
        List<CardsLocker> crystalLockers = GetAllCardLockersByName("crystal", false);

        if (crystalLockers.Count == 1)
        {
            float locY = crystalLockers[0].transform.localPosition.y;

            if (locY > 0 && locY < 320)
            {
                return true;
            }
        }
        return false;
    }

    public void MakePeacockHammerAction(GameObject gameObject)
    {
        List<CardsLocker> peacockwLockers = GetAllCardLockersByName("peacock", false);

        CardsLocker peacockUp = null;
        // Starts from the first peacock and replaces it with each later one that is uppermost. The
        // result is the last uppermost peacock, or the first peacock when none is uppermost.
        for (int i = 0; i < peacockwLockers.Count; i++)
        {
            if (peacockUp == null)
            {
                peacockUp = peacockwLockers[i];
            }                
            else if (IsUpperCardLocker(peacockwLockers[i]))
            {
                peacockUp = peacockwLockers[i];
            }
        }

        if (peacockUp != null)
        {
            peacockUp.StartLockerDeleteEffect(0, 0, string.Empty);
        }        
    }

    public void MakeCrystallHammerAction(GameObject gameObject)
    {
        List<CardsLocker> crystalLockers = GetAllCardLockersByName("crystal", false);

        // With no crystals the code asserts and returns before loading the prefab.
        if (crystalLockers.Count == 0)
        {
            CommonFunctions.myassert(false, string.Empty);
            return;
        }

        GameObject prefab = (GameObject)Resources.Load("Prefabs/Cards/crystal_hammer_lightning");
        // Creates one lightning particle per crystal, placed 130 units above the origin of the
        // given object.
        for (int i = 0; i < crystalLockers.Count; i++)
        {
            GameObject crystalHammerParticle = Instantiate(prefab);

            crystalHammerParticle.transform.SetParent(gameObject.transform);
            crystalHammerParticle.transform.localScale = new UnityEngine.Vector3(m_cardsLayerScale, m_cardsLayerScale, 1);            
            crystalHammerParticle.transform.localPosition = new Vector3(0, 130, 0);

            Vector3 dir = (crystalLockers[i].transform.localPosition - gameObject.transform.localPosition).normalized;
            // Vector3.Angle gives an unsigned angle from 0 to 180. It is negated for targets on
            // the right because a positive z rotation turns counter-clockwise. A crystal straight
            // to the right gives dir (1, 0, 0), an angle of 90, and then -90.
            float angle = Vector3.Angle(dir, new Vector3(0, 1, 0));

            if (dir.x > 0)
            {
                angle = -angle;
            }

            crystalHammerParticle.transform.eulerAngles = new Vector3(0, 0, angle);

            // Uppermost crystals are deleted. Covered crystals stay in place with zero health and
            // play the destroyed pose.
            if (IsUpperCardLocker(crystalLockers[i]))
            {
                crystalLockers[i].StartLockerDeleteEffect(0, 0, string.Empty);
            }
            else
            {
                crystalLockers[i].m_health = 0;
                crystalLockers[i].GetComponent<Animator>().SetTrigger("stay_destroyed");
            }                  
        }
    }

    void MakePortalRemoveCardsAction(Vector2 portalPos)
    {
        // Candidates are cards with no attached locker that are opened and uppermost.
        List<Card> openedUpCards = new List<Card>();

        for (int i = 0; i < m_cards.Count; i++)
        {
            if (m_cards[i].AttachedLocker != null)
            {
                continue;
            }
            if (!m_cards[i].IsOpened())
            {
                continue;
            }
            if (!IsUpperCard(m_cards[i], null))
            {
                continue;
            }

            openedUpCards.Add(m_cards[i]);
        }


        // Removes at most two cards, each time the candidate nearest the portal centre. Fewer are
        // removed when fewer candidates exist.
        int numRandomCards = 2;
        while(numRandomCards > 0 && openedUpCards.Count > 0)
        {
            numRandomCards--;

            Card card = GetNearestCard(openedUpCards, portalPos);

            // Taking the chosen card out of the candidates makes the second pass pick a different
            // card.
            openedUpCards.Remove(card);
            
            int deckSybling = m_deck.transform.GetSiblingIndex();

            // Moves the card in the hierarchy to just after the deck and the cards already flown
            // to it, so it draws above them.
            card.transform.SetSiblingIndex(deckSybling + m_deck.GetFlyedToDeckCardsCount());

            LeanTween.moveLocal(card.gameObject, portalPos, 1f);
            LeanTween.rotateZ(card.gameObject, card.gameObject.transform.eulerAngles.z + 720, 3f);
            // The card moves for 1 s and spins 720 degrees over 3 s. It shrinks to zero between 1
            // s and 1.5 s and is then deactivated, even though the spin is still running.
            LeanTween.scale(card.gameObject, new Vector3(0, 0, 0), 0.5f).setDelay(1.0f).setOnComplete(() =>
            {
                card.gameObject.SetActive(false);
            });            

            // The sibling index changed above, so render orders are recomputed before the card
            // leaves the list. Each removed card also raises the combo.
            SetCardsOrderInLayerFromSybling();
            RemoveCardFromCardsList(card);
            IncActiveCombo(false);
        }            
    }

    public void DeleteRunaLockersIfNeed()
    {
        // 1. find all runa lockers on layer
        List<CardsLocker> allRunaLockers = new List<CardsLocker>();
        for (int i = 0; i < m_cardLockers.Count; i++)
        {
            if (m_cardLockers[i].m_name == "runa")
            {
                allRunaLockers.Add(m_cardLockers[i]);
                // As with portals, one covered runa stops the whole group.
                if (!IsUpperCardLocker(m_cardLockers[i]))
                {
                    return;
                }
            }
        }

        // 2. calculate center of all runas
        Vector3 allRunasCenterPos = new Vector3(0, 0, 0);
        for (int i = 0; i < allRunaLockers.Count; i++)
        {
            // Unlike the portal centre, z is kept here, so the centre also carries the average
            // depth.
            Vector3 runaPos = allRunaLockers[i].transform.localPosition;
            allRunasCenterPos = allRunasCenterPos + runaPos / allRunaLockers.Count;
        }     

        // 3. delete them one by one
        float runaDurationDeleting = 1.0f / allRunaLockers.Count;
        // Each runa is offset by 1 / count, so the whole group starts within one second. With 4
        // runas, runa i starts at 0.5 + 0.25i, and its second value is 1.0 later.
        bool needDeleteRunas = false;
        for (int i = 0; i < allRunaLockers.Count; i++)
        {
            if (!allRunaLockers[i].m_lockerDeleteEffectStarted)
            {
                // Copying into a local lets each delayed call flag its own locker. A lambda using
                // i would read the loop variable after the loop ends.
                CardsLocker locker = allRunaLockers[i];
                allRunaLockers[i].m_lockerOnDeleteEffectFlyToPos = allRunasCenterPos;
                allRunaLockers[i].StartLockerDeleteEffect(0.5f + i * runaDurationDeleting, 0.5f + i * runaDurationDeleting + 1.0f, string.Empty);

                // count × (1 / count) is 1, so runa i is flagged for deletion at 3.2 + 0.1i
                // seconds.
                LeanTween.delayedCall(2.2f + allRunaLockers.Count * (runaDurationDeleting) + i * 0.1f, () =>
                {
                    locker.m_shouldBeDeleted = true;
                });

                needDeleteRunas = true;

                bool soundNeed = false;
                // The start sound plays for runas 0 to 3, then only for even indices (4, 6, 8 and
                // so on), which thins the sound when there are many runas.
                if (i <= 3)
                {
                    soundNeed = true;
                }
                else
                {
                    if ((i % 2) == 0)
                    {
                        soundNeed = true;
                    }
                }

                if (soundNeed)
                {
                    LeanTween.delayedCall(0.5f + i * runaDurationDeleting, () =>
                    {
                        SoundsManager.Instance.PlaySound("runa_start_fly", 0, false);                        
                    });                    
                }                
            }            
        }

        // 4. add runa_additive and delete them after runas deleted
        if (needDeleteRunas)
        {
            // The additive effect is created inactive at the runa centre on the overlay layer. It
            // is shown at 0.5 + 1 + 0.9 = 2.4 s and destroyed at 10 s.
            UnityEngine.Object runa_additive_prefab = Resources.Load("prefabs/Cards/runa_additive") as GameObject;
            GameObject runaAdditive = (GameObject)Instantiate(runa_additive_prefab);

            runaAdditive.transform.SetParent(m_overCardsAndHudLayer.transform);
            runaAdditive.transform.localScale = new UnityEngine.Vector3(m_cardsLayerScale, m_cardsLayerScale, 1);            
            runaAdditive.transform.localPosition = allRunasCenterPos;
            runaAdditive.SetActive(false);

            LeanTween.delayedCall(0.5f + allRunaLockers.Count * (runaDurationDeleting) + 0.9f, () =>
            {
                SoundsManager.Instance.PlaySound("runa_additive_fly", 0, false);
                runaAdditive.SetActive(true);
            });

            LeanTween.delayedCall(10.0f, () =>
            {
                Destroy(runaAdditive);
            });
        }        
    }


    #endregion    

    #region Card Orders In Layer
    public void SetCardsOrderInLayerFromSybling()
    {
        // Refreshes the render order of every card, locker and the deck from their sibling order.
        // The deck is skipped when it is null.
        for (int i = 0; i < m_cards.Count; i++)
            m_cards[i].SetRenderOrderBySybling();

        for (int i = 0; i < m_cardLockers.Count; i++)
            m_cardLockers[i].SetRenderOrderBySybling();

        if (m_deck != null)
            m_deck.SetRenderOrderBySybling();
    }
    #endregion

    #region Random Cards Methods
    public string GetForceNeedCardNameAndSuit()
    {
        // Names are added once per card, so a name held by several up cards is more likely to be
        // picked.
        List<string> allUpCards = new List<string>();
        for (int i = 0; i < m_cards.Count; i++)
        {
            if (!m_cards[i].IsOpened())
            {
                continue;
            }
            if (!IsUpperCard(m_cards[i], null))
            {
                continue;
            }            
            allUpCards.Add(m_cards[i].m_name);
        }

        int iter = 0;
        if (allUpCards.Count > 0)
        {
            int maxIter = 100;
            // iter runs from 1. Tries 1 to 98 accept a candidate only if it is still in the pool,
            // and remove it there. Try 99 returns its candidate without checking or removing it,
            // so try 100 is never reached.
            while (++iter <= maxIter)
            {
                int index = UnityEngine.Random.Range(0, allUpCards.Count);
                string cardName = CommonFunctions.GetForceNearCard(allUpCards[index]) + "_" + GetRandomCardSuit();

                if (iter < (maxIter - 1))
                {
                    if (m_randomCardNames.Contains(cardName))
                    {
                        m_randomCardNames.Remove(cardName);
                        return cardName;
                    }
                }
                else
                {
                    return cardName;
                }
            }            
        }
       
        // Reached only when no opened uppermost card exists. It asserts and falls back to a plain
        // random draw.
        CommonFunctions.myassert(false, string.Empty);
        return GetRandomCardNameAndSuit();
    }

    public void RemoveCardNameAndSuitFromPossibleRandom(string nameAndSuit)
    {
        // Removes the first matching entry, and asserts when the name is not in the pool.
        if (m_randomCardNames.Contains(nameAndSuit))
        {
            m_randomCardNames.Remove(nameAndSuit);
        }
        else
        {
            CommonFunctions.myassert(false, string.Empty);
        }
    }
    public string GetRandomCardNameAndSuit()
    {
        // Refilling an empty pool means a draw never fails. Each draw removes its entry, so
        // repeats appear only after a refill.
        if (m_randomCardNames.Count == 0)
        {
            CreateRandomCardNamesList();
        }

        int index = UnityEngine.Random.Range(0, m_randomCardNames.Count);
        string res = m_randomCardNames[index];
        m_randomCardNames.RemoveAt(index);
        return res;
    }

    public bool IsCardNameAndSuit(string cardNameAndSuit)
    {
        // Requires exactly two parts around one '_'. "10_hearts" passes, but "queen_of_hearts"
        // splits into three parts and fails. All comparisons are case-sensitive.
        string[] splitted = cardNameAndSuit.Split(new char[] { '_' });

        if (splitted.Length != 2)
        {
            return false;
        }

        bool rightSuit = false;
        // The suits and names are fixed here and do not read the Globals lists that build the
        // pool.
        if (splitted[1] == "clubs" ||
            splitted[1] == "diamonds" ||
            splitted[1] == "hearts" ||
            splitted[1] == "spades")
            rightSuit = true;

        if (!rightSuit)
        {
            return false;
        }

        bool rightName = false;
        if (splitted[0] == "2" ||
            splitted[0] == "3" ||
            splitted[0] == "4" ||
            splitted[0] == "5" ||
            splitted[0] == "6" ||
            splitted[0] == "7" ||
            splitted[0] == "8" ||
            splitted[0] == "9" ||
            splitted[0] == "10" ||
            splitted[0] == "jack" ||
            splitted[0] == "queen" ||
            splitted[0] == "king" ||
            splitted[0] == "ace")
            rightName = true;

        if (!rightName)
        {
            return false;
        }

        return true;
    }

    public string GetRandomCardSuit()
    {
        // Random.Range with ints excludes its upper bound, so every index in gAvailableSuits can
        // be drawn.
        int index = UnityEngine.Random.Range(0, Globals.gAvailableSuits.Count);
        return Globals.gAvailableSuits[index];
    }

    public void DeleteCardNameAndSuitFromRandomList(string nameWithSuit)
    {
        // Refilling first means the removal applies to a fresh pool. Unlike
        // RemoveCardNameAndSuitFromPossibleRandom, a name that is not present is ignored without
        // an assert.
        if (m_randomCardNames.Count == 0)
        {
            CreateRandomCardNamesList();
        }
        m_randomCardNames.Remove(nameWithSuit);
    }
    #endregion

    void CreateRandomCardNamesList()
    {
        // Replaces the pool with one entry for each name and suit pair, so N names and M suits
        // give N × M entries.
        m_randomCardNames = new List<string>();

        for (int i = 0; i < Globals.gAvailableCardNames.Count; i++)
        {
            for (int j = 0; j < Globals.gAvailableSuits.Count; j++)
            {
                m_randomCardNames.Add(Globals.gAvailableCardNames[i] + "_" + Globals.gAvailableSuits[j]);
            }
        }
    }

    #region Abilities

    public void UpdateAbilitiesCountText()
    {
        // Each booster label shows its count when above zero, and "+" otherwise.
        int showCount = Globals.gGameApp.User.GetAbilitiesCount("show_cards", true);
        if (showCount > 0)
        {
            m_boosterShowCardsText.text = showCount.ToString();
        }
        else
        {
            m_boosterShowCardsText.text = "+";
        }

        int replaceCount = Globals.gGameApp.User.GetAbilitiesCount("replace_cards", true);
        if (replaceCount > 0)
        {
            m_boosterReplaceCardsText.text = replaceCount.ToString();
        }
        else
        {
            m_boosterReplaceCardsText.text = "+";
        }

        int removeCount = Globals.gGameApp.User.GetAbilitiesCount("remove_cards", true);
        if (removeCount > 0)
        {
            m_boosterRemoveCardsText.text = removeCount.ToString();
        }
        else
        {
            m_boosterRemoveCardsText.text = "+";
        }

        int mixCount = Globals.gGameApp.User.GetAbilitiesCount("mix_cards", true);
        if (mixCount > 0)
        {
            m_boosterMixCardsText.text = mixCount.ToString();
        }
        else
        {
            m_boosterMixCardsText.text = "+";
        }
    }
    #endregion

}
