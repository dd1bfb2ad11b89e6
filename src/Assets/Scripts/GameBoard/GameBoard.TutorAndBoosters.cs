/*
 * Gathers the board objects (lockers, the cards attached to them or lying under them, and the
 * cards overlapping those) that the tutorial highlights, picks a card for a booster placed at
 * level start, and unlocks one booster tutorial per level once a turn leaves no playable card. It
 * also plays the exploding barrel sequence, sets up level testing, and handles delayed button
 * presses for the options, cheats and booster buttons. It works on the board's shared lists
 * m_cardLockers and m_cards, on the deck, and on the booster availability flags. LeanTween delayed
 * calls set the order of effects, dimming and input blocking, so changing one delay can put a
 * later step out of line.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public partial class GameBoard : BaseBoard 
{
	// this function used for update "spots" info for board
	// if needOverlappedCards - return true, then need additionaly return intersect card
	// it returns ALL "spots", that not attached to "CardsLockers", and has "overlap" cards 
	public List<GameObject> GetAllNotAttachedToCardLockers(bool needOverlappedCards, bool returnOnlyOverlapBySibling, string skipLockerName = "", string skipLockerName2 = "")
	{
		// Free lockers, meaning those with no attached card, are kept here so the overlap pass
		// below only tests them.
		List<CardsLocker> lockersAr = new List<CardsLocker>();
		List<GameObject> returnAr = new List<GameObject>();
		
		for (int i = 0; i < m_cardLockers.Count; i++)
		{
			if (m_cardLockers[i].m_name == skipLockerName)
				continue;
			if (m_cardLockers[i].m_name == skipLockerName2)
				continue;
			
			Card lockerCard = m_cardLockers[i].AttachedCard;
			// Unity's overloaded bool on a Card treats both null and destroyed objects as absent,
			// so a locker whose card was destroyed also counts as free.
			if (!lockerCard)
			{
				returnAr.Add(m_cardLockers[i].gameObject);
				lockersAr.Add(m_cardLockers[i]);
			}
		}
		
		if (needOverlappedCards)
		{
			for (int i = 0; i < lockersAr.Count; i++)
			{
				int lockerSiblingIndex = lockersAr[i].transform.GetSiblingIndex();
				for (int j = 0; j < m_cards.Count; j++)
				{
					int cardSiblingIndex 	= m_cards[j].transform.GetSiblingIndex();
					// Only cards with a sibling index greater than or equal to the locker's are
					// kept. For example, with the locker at index 5, a card at 3 is skipped while
					// cards at 5 or 7 are tested.
					if (returnOnlyOverlapBySibling)
					{
						if (lockerSiblingIndex > cardSiblingIndex)
							continue;
					}
					
					
					if (lockersAr[i].IsIntersect(m_cards[j]))
					{
						Card intersObj = m_cards[j];
						
						// The Contains checks keep every GameObject in the result only once. When
						// a card is already present, its locker and overlapping cards are not
						// expanded again here.
						if (!returnAr.Contains(intersObj.gameObject))
						{
							returnAr.Add(intersObj.gameObject);
							
							CardsLocker cardLocker = intersObj.AttachedLocker;
							if (cardLocker != null && !returnAr.Contains(cardLocker.gameObject))
							{
								returnAr.Add(cardLocker.gameObject);
							}
							
							// Each card from this overlap list goes in, followed by its attached
							// locker if it has one, so the tutorial can show the whole stack above
							// the intersecting card.
							List<Card> otherOverlapedCards = GetCardsListOverlappedCurrentCard(intersObj, true, true);
							for (int t = 0; t < otherOverlapedCards.Count; ++t)
							{
								if (!returnAr.Contains(otherOverlapedCards[t].gameObject))
									returnAr.Add(otherOverlapedCards[t].gameObject);
								
								// adding card attached locker
								cardLocker = otherOverlapedCards[t].AttachedLocker;
								if (cardLocker != null && !returnAr.Contains(cardLocker.gameObject))
								{
									returnAr.Add(cardLocker.gameObject);
								}
							}
						}
					}
				}
			}
		}
		
		// Free lockers come first in m_cardLockers order, then the cards and lockers added by the
		// overlap pass, in the order they were found.
		return returnAr;
	}

	// return array of objs for open moving
    public List<GameObject> GetLockedAllCardObjectForTutor(bool addOverlappedCards = false)
    {
		// Lockers flagged m_preLevelBooster are left out. Each remaining locker that holds a card
		// adds the card and then the locker, unchecked. Only the overlapping cards are tested
		// against the list.
		List<GameObject> returnAr = new List<GameObject>();

		for (int i = 0; i < m_cardLockers.Count; ++i)
		{
			if (m_cardLockers[i].m_preLevelBooster)
				continue;

            Card cardObj = m_cardLockers[i].AttachedCard;
            if (cardObj)
            {
				returnAr.Add(cardObj.gameObject);
				returnAr.Add(m_cardLockers[i].gameObject);
				
				if (addOverlappedCards)
				{
					// The overlap helper is called with its first flag false here, while the other
					// tutorial collectors pass true.
					List<Card> otherOverlapedCards = GetCardsListOverlappedCurrentCard(cardObj, false, true);
					for (int j = 0; j < otherOverlapedCards.Count; ++j)
					{
						if (!returnAr.Contains(otherOverlapedCards[j].gameObject))
							returnAr.Add(otherOverlapedCards[j].gameObject);
					}
				}
            }
        }
		
		return returnAr;
    }
	
	 // return array of objs for open moving
    public List<GameObject> GetLockedCardObjectForTutor()
    {
		// Looks only at the first locker in m_cardLockers. If there are no lockers, or the first
		// one holds no card, it asserts and returns an empty list.
		List<GameObject> returnAr = new List<GameObject>();

		if (m_cardLockers.Count > 0)
		{
			Card cardObj = m_cardLockers[0].AttachedCard;
			if (cardObj)
			{
				returnAr.Add(cardObj.gameObject);
				returnAr.Add(m_cardLockers[0].gameObject);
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
		
		return returnAr;
    }



	/// <summary>
	/// Compares by reference, so lockerToIgnore excludes only that exact instance. Other lockers
	/// with the same name are still checked with IsUpperCardLocker.
	/// </summary>
	public  bool IsHaveUpperLocker(string lockerName, CardsLocker lockerToIgnore)
	{
		for (int i = 0; i < m_cardLockers.Count; ++i)
		{
			if (lockerToIgnore == m_cardLockers[i])
				continue;
			
			if (m_cardLockers[i].m_name != lockerName)
				continue;
			
			if (IsUpperCardLocker(m_cardLockers[i]))
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Lockers are matched on their own GameObject. Cards are matched only when they carry an
	/// attached locker, so a plain card's GameObject gives false.
	/// </summary>
	public bool IsGameObjectCardWithAttachedLockerOrLocker(GameObject obj)
	{
		for (int i = 0; i < m_cardLockers.Count; ++i)
		{
			if (m_cardLockers[i].gameObject == obj)
				return true;
		}
		
		for (int i = 0; i < m_cards.Count; ++i)
		{
			CardsLocker cardLocker = m_cards[i].AttachedLocker;
			if (cardLocker == null)
				continue;

			if (m_cards[i].gameObject == obj)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Only the first locker whose m_name matches is used, because of the break. If no locker
	/// matches, the list comes back empty. The card and its overlapping cards are not deduplicated.
	/// </summary>
	public List<GameObject> GetLockerAndUpperIntersectedCardsForTutor(string lockerName)
	{
		List<GameObject> returnAr = new List<GameObject>();
		List<CardsLocker> lockerAr = new List<CardsLocker>();
		
		for (int i = 0; i < m_cardLockers.Count; ++i)
		{
			if (m_cardLockers[i].m_name == lockerName)
			{	
				returnAr.Add(m_cardLockers[i].gameObject);
				Card attachedCard = m_cardLockers[i].AttachedCard;
				if (attachedCard != null)
				{
					returnAr.Add(attachedCard.gameObject);
					
					List<Card> otherOverlapedCards = GetCardsListOverlappedCurrentCard(attachedCard, true, true);
					for (int j = 0; j < otherOverlapedCards.Count; ++j)
					{
						returnAr.Add(otherOverlapedCards[j].gameObject);
					}
				}
				
				break;
			}
		}
		
		return returnAr;
	}

	// returns objects for tutor
	public List<GameObject> GetLockerAndOverlapedCardObjectsForTutor(int returnLockersCount = 1, string skipLockerName = "", bool skipAttachedLockers = true)
    {
		// get locker obj:
		List<GameObject> returnAr 			= new List<GameObject>();
		// Collects up to returnLockersCount lockers, skipping pre-level boosters, lockers with
		// cards when skipAttachedLockers is set, and the skipped name. The count is checked after
		// each Add, so a value of 0 still collects one locker: Count becomes 1, 1 >= 0, and the
		// loop breaks.
		List<CardsLocker> returnLockerAr 	= new List<CardsLocker>();
		for (int i = 0; i < m_cardLockers.Count; ++i)
		{
			if (m_cardLockers[i].m_preLevelBooster)
				continue;
			
			if (skipAttachedLockers && m_cardLockers[i].AttachedCard != null)
				continue;
			
			if (m_cardLockers[i].m_name == skipLockerName)
				continue;
			
			returnLockerAr.Add(m_cardLockers[i]);
			if (returnLockerAr.Count >= returnLockersCount)
				break;
		}
		
		for (int i = 0; i < returnLockerAr.Count; ++i)
		{
			returnAr.Add(returnLockerAr[i].gameObject);
		
			// get card object:
			Card cardObj = null; 
			// Takes the first card in m_cards order that intersects the locker. A locker with no
			// intersecting card trips the assert but its locker object stays in the result.
			for (int j = 0; j < m_cards.Count; ++j)
			{
				if (returnLockerAr[i].IsIntersect(m_cards[j]))
				{
					cardObj = m_cards[j];
					break;
				}
			}
			
			if (cardObj)
			{
				returnAr.Add(cardObj.gameObject);
				
				List<Card> otherOverlapedCards = GetCardsListOverlappedCurrentCard(cardObj, false, true);
				for (int t = 0; t < otherOverlapedCards.Count; ++t)
				{
					returnAr.Add(otherOverlapedCards[t].gameObject);
				}
			}
			else
			{
				CommonFunctions.myassert(false);
			}
		}
		
		if (returnAr.Count == 0)
		{
			CommonFunctions.myassert(false);
		}
		
		// Sorting by sibling index interleaves lockers and cards in hierarchy order. List.Sort is
		// not stable, so objects with equal sibling indices under different parents may come out
		// in any order.
		returnAr.Sort(
			delegate(GameObject p1, GameObject p2)
			{
				return p1.transform.GetSiblingIndex().CompareTo(p2.transform.GetSiblingIndex());
			}
		);
		
        return returnAr;
    }
	
	/// <summary>
	/// Returns true as soon as any listed card lies under a free locker whose sibling index is at
	/// least the card's and which intersects it. For example, a card at index 4 and an intersecting
	/// free locker at 6 give true, while a locker at 2 is skipped.
	/// </summary>
	private bool IsAtLeastOnCardOverlappedByLocker(List<Card> cardsList)
	{
		for (int i = 0; i < cardsList.Count; ++i)
		{
			int cardSibilingIndex = cardsList[i].transform.GetSiblingIndex();
			for (int j = 0; j < m_cardLockers.Count; j++)
			{
				if (m_cardLockers[j].AttachedCard != null)
					continue;
				
				int lockerSibilingIndex = m_cardLockers[j].transform.GetSiblingIndex();
				if (cardSibilingIndex > lockerSibilingIndex)
					continue;		

				if (m_cardLockers[j].IsIntersect(cardsList[i]))
				{
					return true;
				}
			}
		}
		
		return false;
	}
	


	/// <summary>
	/// Candidates must have no bomb or rocket attached, no locker that bombs and rockets cannot
	/// remove, and must not be a joker or already reserved in m_cardForMakeJockersAfterUnfold. They
	/// are then ranked by how many cards the overlap helper reports for them.
	/// </summary>
	Card  GetCardForMakeBoosterOnAStart(bool needAllowMagnetPlaces)
	{
		List<Card> firstAr 	= new List<Card>();
		List<Card> secondAr = new List<Card>();
		
		for (int i = 0; i < m_cards.Count; ++i)
		{
			if (m_cards[i].AttachedBombOrRocket != null)
				continue;
			
			CardsLocker cardLocker = m_cards[i].AttachedLocker;
			if (cardLocker && !cardLocker.IsCardCanBeRemovedByBombAndRocket())
				continue;
			
			if (m_cards[i].m_name == "joker")
				continue;
			
			if (m_cardForMakeJockersAfterUnfold.Contains(m_cards[i]))
				continue;
			
			CardsLocker cardBomb = m_cards[i].AttachedBombOrRocket;
			if (cardBomb != null &&  (cardBomb.m_name == "booster_bomb_fx" || cardBomb.m_name == "booster_rocket_fx"))
			{
				continue;
			}
				
			List<Card> overlappingCards = GetCardsListOverlappedCurrentCard(m_cards[i], true, true);
			// A list of one goes to the first tier and a list of two to the second, and only when
			// no card in it lies under a free locker. Other counts are never candidates.
			if (overlappingCards.Count == 1)
			{
				if (!IsAtLeastOnCardOverlappedByLocker(overlappingCards))
				{
					firstAr.Add(m_cards[i]);
				}
			}
			else if (overlappingCards.Count == 2)
			{
				if (!IsAtLeastOnCardOverlappedByLocker(overlappingCards))
				{
					secondAr.Add(m_cards[i]);
				}				
			}
		}

		// 1) if something found - get card that better fit to gUpperCardName
		if (firstAr.Count > 0)
		{
			// The first tier is tried before the second. GetCardForBoosterFromPossibleList may
			// still reject every card in a tier, in which case the next tier or the fallback runs.
			Card approacheCard = GetCardForBoosterFromPossibleList(firstAr, needAllowMagnetPlaces);
			if (approacheCard != null)
			{
				return approacheCard;
			}
		}
		
		if (secondAr.Count > 0)
		{
			Card approacheCard = GetCardForBoosterFromPossibleList(secondAr, needAllowMagnetPlaces);
			if (approacheCard != null)
			{
				return approacheCard;
			}
		}
		
		// we requered to change not fitted card. if here again it is mean that cards deck
		// not  not enought for that
		CommonFunctions.myassert(false);
		// The fallback takes the first upper card in m_cards order that has no locker. If none
		// exists, the method asserts again and returns null, so callers must handle null.
		for (int i = 0; i < m_cards.Count; ++i)
		{
			if (m_cards[i].AttachedLocker)
				continue;
			
			if (IsUpperCard(m_cards[i]))
			{
				return m_cards[i];
			}
		}
		
		CommonFunctions.myassert(false);
		return null;
	}

	private void StartBoosterTutorIfNeed()
	{	
		// No tutorial runs when all four boosters are already unlocked, when one has already run
		// this level, or on the first three levels of background 1. It also skips when any card
		// can still be played on the deck's upper card or the board has no cards.
		if (m_boosterShowCardsAvailable && m_boosterReplaceCardsAvailable && m_boosterRemoveCardsAvailable && m_boosterMixCardsAvailable)
			return;
		
		if (m_wasTutorInThisLevel)
			return;

		if (m_mapBackObjId == 1 && m_levelId < 4)
		{
			return;
		}
		
		if (GetPossibleTurnCards(m_deck.m_upperCardNameAnSuit).Count > 0)
			return;
		
		if (m_cards.Count == 0)
			return;
		
		// Only one branch runs per call, in the order replace, remove, mix. Mix also needs a card
		// near the deck's upper card among the mix candidates. Each branch saves a user flag,
		// unlocks the button, and blocks input for 2.5 s. The dialog opens at 1.2 s, while input
		// is still blocked.
		if (!m_boosterReplaceCardsAvailable)
		{
			Globals.gGameApp.User.SetFlag("was_replace_cards_tutor", "yes");
			
			m_wasTutorInThisLevel				=	true;
			m_boosterReplaceCardsAvailable 		= 	true;
			CommonFunctions.SetButtonBoosterLockedState(m_boosterReplaceCardsButton, false);
			m_ignoreInputTimeLeft 				= 	2.5f;
			
			LeanTween.delayedCall(1.2f, () =>
			{
				Globals.gGameApp.CreateTutorialDialog("replace_cards_booster", 0);
			});
		}
		else if (!m_boosterRemoveCardsAvailable)
		{
			Globals.gGameApp.User.SetFlag("was_remove_cards_tutor", "yes");
			
			m_wasTutorInThisLevel				=	true;
			m_boosterRemoveCardsAvailable		=	true;
			CommonFunctions.SetButtonBoosterLockedState(m_boosterRemoveCardsButton, false);
			m_ignoreInputTimeLeft 				= 	2.5f;
			
			LeanTween.delayedCall(1.2f, () =>
			{
				Globals.gGameApp.CreateTutorialDialog("remove_cards_booster", 0);
			});
		}
		else if (!m_boosterMixCardsAvailable && IsMaxCardBoosterMovingUpNeedCard())
		{
			Globals.gGameApp.User.SetFlag("was_mix_cards_tutor", "yes");
			
			m_wasTutorInThisLevel				=	true;
			m_boosterMixCardsAvailable			=	true;
			CommonFunctions.SetButtonBoosterLockedState(m_boosterMixCardsButton, false);
			m_ignoreInputTimeLeft 				= 	2.5f;
			
			LeanTween.delayedCall(1.2f, () =>
			{
				Globals.gGameApp.CreateTutorialDialog("mix_cards_booster", 0);
			});
		}
	}
	
	/// <summary>
	/// Returns true when at least one card from BuildBoosterMixCardsList has a name that
	/// IsNearCardsNames reports as near the deck's upper card name.
	/// </summary>
	private bool IsMaxCardBoosterMovingUpNeedCard()
	{
		List<Card> cardsAr = BuildBoosterMixCardsList();
		for (int i = 0; i < cardsAr.Count; ++i)
		{
			if (CommonFunctions.IsNearCardsNames(m_deck.m_upperCardName, cardsAr[i].m_name))
			{
				return true;
			}
		}
		
		return false;
	}
	
	// this function must be called after every turn
	// it used for intro and contain all such "one time" functionality:
	private void WasMakedTurn()
	{
		// The booster tutorial check runs before the additional task info is updated.
		StartBoosterTutorIfNeed();
		
		UpdateAdditionalTaskInfo();
	}
	
	private void WasRemovedCardByClickOrChnagedCardInDeck(Card removedCard = null)
	{
		CheckExplodingBarrel(removedCard);
	}

	/// <summary>
	/// Timing trace for a distance of 1460 units: moveTime is 0.5 * 1460 / 730 = 1.0 s and the
	/// animator speed is 0.5. The barrel moves from 0.9 s to 1.9 s, the explosion effect spawns at
	/// 1.5 s, the deck action fires at 2.0 s, and cleanup runs at 4.5 s. A distance of 300 gives
	/// about 0.2 s, which is raised to 0.45 s, making the speed about 1.11.
	/// </summary>
	public void MakeExplodingBarrelAction(CardsLocker explodingBarrel)
	{
		// Set before the locker is detached below. The barrel object is only deactivated when the
		// explosion cleanup runs, not destroyed.
		explodingBarrel.m_skipDeleteEffect = true;
		
		float startDelay = 0.9f;
		
		float moveDistance = (explodingBarrel.gameObject.transform.localPosition - m_deck.gameObject.transform.localPosition).magnitude;
		float moveTime = 0.5f * moveDistance / 730.0f;
		if (moveTime < 0.45f)
			moveTime = 0.45f;
		
		float animSpeedMult 	= 0.5f/moveTime;
		
		// AttachedCard is read while the barrel is still attached, so the card it covered is the
		// one passed in.
		RemoveLockerFromCard(explodingBarrel.AttachedCard);
		
		// moving to deck
		LeanTween.moveLocal(explodingBarrel.gameObject, m_deck.gameObject.transform.localPosition, moveTime).
		setDelay(startDelay).setOnStart(
		()=>{
			explodingBarrel.GetComponent<Animator>().speed = animSpeedMult;
		});
		
		// exploding
		LeanTween.delayedCall(moveTime + startDelay + 0.1f, ()=>
		{
			m_deck.MakeExplodingBarrelAction();
			
		});
		
		// exploding part:
		float explosionOffset = 0.5f;
		// The explosion effect starts explosionOffset (0.5 s) before the deck reacts, so the
		// effect is already playing when the deck action fires.
		LeanTween.delayedCall(0.1f + startDelay + moveTime - explosionOffset, ()=>
		{
			GameObject explosionEffect = Resources.Load<GameObject>("Prefabs/GameBoard/booster_remove_card_explosion");
			GameObject removeCardExplosionObj = Instantiate(explosionEffect);
			removeCardExplosionObj.transform.SetParent(m_cardsLayer.transform);
			removeCardExplosionObj.transform.localScale = new Vector3(1, 1, 1);
			removeCardExplosionObj.transform.localPosition = m_deck.transform.localPosition;
			CommonFunctions.ApplayScaleToPSObjects(removeCardExplosionObj, m_cardsLayerScale);
			
			LeanTween.delayedCall(3.0f, ()=>{	
				GameObject.Destroy(removeCardExplosionObj);
				explodingBarrel.gameObject.SetActive(false);
			}
			);
		});
	}
	

	/// <summary>
	/// Each upper exploding barrel loses one health per call unless it sits on the removed card.
	/// When removedCard is null, barrels with no attached card are the ones skipped.
	/// </summary>
	private void CheckExplodingBarrel(Card removedCard)
	{
		List<CardsLocker> exlodingBarrels = GetAllCardLockersByName("exploding_barrel");
		for (int i = 0; i < exlodingBarrels.Count; ++i)
		{
			if (!IsUpperCardLocker(exlodingBarrels[i]))
				continue;
			
			if (exlodingBarrels[i].AttachedCard == removedCard)
				continue;
			
			// count been reduced!
			exlodingBarrels[i].m_health--; // here we do not need to call MakeDamageToLockedObjetcs because card removed
			exlodingBarrels[i].MakeExplodingBarrelActionAfterTurn();
		}
	}
	
	/// <summary>
	/// Every card needs an Animator component. If one is missing, GetComponent returns null and
	/// setting speed throws.
	/// </summary>
	void SetCardsAnimatorSpeedMult(float needSpeedMult)
	{
		for (int i = 0; i < m_cards.Count; ++i)
			m_cards[i].GetComponent<Animator>().speed = needSpeedMult;
	}


	public void SetActiveBackForTest(int activeBackId)
	{
		Transform parentObj = m_mapBackObj.transform.parent;
		m_mapBackObjId 		= activeBackId;
 
        // destroy string of the prev background
        m_mapBackObj.transform.SetParent(null);
        Destroy(m_mapBackObj);
 
        // create board object in the level
        GameObject bgObj 	= Resources.Load<GameObject>("prefabs/map_back_" + m_mapBackObjId.ToString("D2"));
        m_mapBackObj 		= Instantiate(bgObj);
        m_mapBackObj.transform.SetParent(parentObj.transform);
        m_mapBackObj.transform.localPosition = new Vector3(0, 0, 0);
        m_mapBackObj.transform.localScale = new Vector3(1, 1, 1);
        CommonFunctions.ApplayScaleToPSObjects(m_mapBackObj, Globals.gLowResolutionScale);
        // Copying the prefab name drops the "(Clone)" suffix that Instantiate adds.
        m_mapBackObj.name = bgObj.name;
 
        CommonFunctions.SetAllChildsSortingLayer("BackLayer", m_mapBackObj);
	}
	
	
	private void StartLevelTest(bool superSpeed)
	{
		// The tester info is reset and activated before the board is recreated. On background 1,
		// level 1, the iteration count is set to 1 and cheats are switched on.
		Globals.gLevelTesterInfo.Reset(true);
		Globals.gLevelTesterInfo.m_active = true;
	
		if (m_mapBackObjId == 1 && m_levelId == 1)
		{
			LevelTesterInfo.m_iterationsCount = 1; // for this background - skip 1 iteration
			
			Globals.gGameBoardCheatsEnabled = true;
		}
		
		Globals.gLevelTesterInfo.m_superSpeed = superSpeed;
		
		
		if (superSpeed)
		{
			SetCardsAnimatorSpeedMult(Globals.gGamePlaySpeedMult);
			m_deck.ApplayGameSpeedMultipler();
		}
		else
		{
			// set animation speeds back
			SetCardsAnimatorSpeedMult(Globals.gGamePlaySpeedMult);
			m_deck.ApplayGameSpeedMultipler();
		}
		
		// The board is rebuilt after the speed settings are applied, so the test run starts from a
		// fresh layout.
		RecreateBoard();
	}
	
	public void SkipTutorialAndFirstLevels()
	{
		Globals.gGameApp.User.SkipTutorAndFirstLevels();
		m_wasSkipedTutorAndFirstLevels = true;
	}

	#region BUTTON_PRESS_HANDLE
	/// <summary>
	/// Counts down with Time.deltaTime, so it must be called once per frame. For example, 0.2 s at
	/// 0.016 s per frame fires on about the thirteenth call. The stored object is taken and cleared
	/// once, so each press is handled at most once.
	/// </summary>
	void HandleDelayedButtonPress()
	{
		if (m_timeToHandleDelayedButtonPress <= 0)
			return;
		
		m_timeToHandleDelayedButtonPress -= Time.deltaTime;
		if (m_timeToHandleDelayedButtonPress > 0)
			return;
		
		GameObject objToProcess = m_delayedButtonPressObject;
		m_delayedButtonPressObject = null;
		
		if (objToProcess == null)
		{
			CommonFunctions.myassert(false);
			return;
		}
		
		// While a broom leaf remover is active, the press is dropped. Its object has already been
		// cleared, so it will not fire later.
		if (m_activeBroomLeafRemover != null)
			return;
		
		if (m_optionsButton == objToProcess)
		{
			if (m_optionsButtonsShown)
				HideOptionsButtons(true);
			else
				ShowOptionButtons();
			
			Globals.gGameApp.CreateOptionsDialog(true);
		}
		else if (m_testLevelButton == objToProcess)
		{
			HideOptionsButtons(true);
		
			StartLevelTest(false);
		}
		else if (m_testLevelSuperSpeedButton == objToProcess)
		{
			HideOptionsButtons(true);
		
			StartLevelTest(true);
		}
		else if (m_cheatsButton == objToProcess)
		{
			Globals.gGameBoardCheatsEnabled = !Globals.gGameBoardCheatsEnabled;
			UpdateCheatButtonText();
		}
		else if (m_cheatsPassLevelButton == objToProcess) // this button mean, make Passed level popup in that level. Additionaly we click cheats button
		{
			// Passing by cheat completes the additional task, forces cheats on, and runs card
			// animators at speed 5. The rest of the pass-level flow is driven by
			// m_inCheatsPassLevelMode.
			if (m_additionalTask != null)
			{
				m_additionalTask.PassByCheat();
				m_additionalTask.UpdateVisualization();
			}
				
			if (!Globals.gGameBoardCheatsEnabled)
				Globals.gGameBoardCheatsEnabled = true;

			if (m_cards.Count > 0)
			{
				for (int i = 0; i < m_cards.Count; ++i)
				{
					m_cards[i].GetComponent<Animator>().speed = 5;
				}
			}
			
			m_inCheatsPassLevelMode = true;
		}
		else if (m_cheatsLoseLevelButton == objToProcess) // this button mean, make Failed level popup in that level
		{
			CreateBuyCardsDialog();
		}
		else if (m_boosterShowCardsButton == objToProcess)
		{
			// Each booster button follows the same steps. A locked booster shows info dialog 17. A
			// positive stock spends one charge and starts the action, and an empty stock opens the
			// buy dialog. The count text is refreshed afterwards.
			if (!m_boosterShowCardsAvailable)
			{
				Globals.gGameApp.CreateInfoDialog(17);
				return;
			}
				
			if (Globals.gGameApp.User.GetAbilitiesCount("show_cards", true) > 0)
			{
				Globals.gGameApp.User.ChangeAbilitiesCount("show_cards", -1);
				StartMakeBooserAction(m_boosterShowCardsButton);
			}
			else
			{
				Globals.gGameApp.CreateBuyItemDialog("show_cards");
			}
			UpdateAbilitiesCountText();
		}
		else if (m_boosterReplaceCardsButton == objToProcess)
		{
			if (!m_boosterReplaceCardsAvailable)
			{
				Globals.gGameApp.CreateInfoDialog(17);
				return;
			}
				
			if (Globals.gGameApp.User.GetAbilitiesCount("replace_cards", true) > 0)
			{
				Globals.gGameApp.User.ChangeAbilitiesCount("replace_cards", -1);
				StartMakeBooserAction(m_boosterReplaceCardsButton);
			}
			else
			{
				Globals.gGameApp.CreateBuyItemDialog("replace_cards");
			}
			UpdateAbilitiesCountText();
				
		}
		else if (m_boosterRemoveCardsButton == objToProcess)
		{
			if (!m_boosterRemoveCardsAvailable)
			{
				Globals.gGameApp.CreateInfoDialog(17);
				return;
			}
				
			// Pressing remove again while delete mode is active cancels it. DisableDeleteCardMode
			// gives the spent charge back.
			if (m_inDeleteCardMode)
			{
				DisableDeleteCardMode();
			}
			else if (Globals.gGameApp.User.GetAbilitiesCount("remove_cards", true) > 0)
			{
				// For remove cards, the action starts before the charge is taken. The charge is
				// only truly used if delete mode is not cancelled.
				StartMakeBooserAction(m_boosterRemoveCardsButton);
				Globals.gGameApp.User.ChangeAbilitiesCount("remove_cards", -1);
			}
			else
			{
				Globals.gGameApp.CreateBuyItemDialog("remove_cards");
			}
			UpdateAbilitiesCountText();
		}
		else if (m_boosterMixCardsButton == objToProcess)
		{
			if (!m_boosterMixCardsAvailable)
			{
				Globals.gGameApp.CreateInfoDialog(17);
				return;
			}
				
			if (Globals.gGameApp.User.GetAbilitiesCount("mix_cards", true) > 0)
			{
				Globals.gGameApp.User.ChangeAbilitiesCount("mix_cards", -1);
				StartMakeBooserAction(m_boosterMixCardsButton);
			}
			else
			{
				Globals.gGameApp.CreateBuyItemDialog("mix_cards");
			}
			UpdateAbilitiesCountText();
		}
	}

	/// <summary>
	/// Undoes what starting the remove booster set up: leaves delete mode, hides the info string,
	/// refunds one remove_cards charge, and clears the dimming.
	/// </summary>
	void DisableDeleteCardMode()
	{
		m_inDeleteCardMode = false;
		
		HideInfoString();	
		
		Globals.gGameApp.User.ChangeAbilitiesCount("remove_cards", 1);
		UpdateAbilitiesCountText();
		
		SetBeforeCardsLayerDarkImageAlpha(0);
		
		Transform objToFlyTransform = m_overCardsAndHudLayer.transform.Find("boosterRemoveCards_fx");
		if (objToFlyTransform)
		{
			// Renaming the effect before its delayed 2 s destroy means a later Find for
			// "boosterRemoveCards_fx" returns a newly created effect instead of this one, which is
			// fading out.
			objToFlyTransform.gameObject.name = "boosterRemoveCards_fx_delete_mode";
			
			CommonFunctions.StopAllParticleSystems(objToFlyTransform.gameObject, 1.0f);
			LeanTween.delayedCall(2.0f, ()=>{
				Destroy(objToFlyTransform.gameObject);
			});
			
			Transform meteor = objToFlyTransform.Find("meteor");
			if (meteor)
			{
				// The meteor fades over 0.3 s while the particle systems wind down and the object
				// waits out its 2 s destroy delay.
				LeanTween.alphaCanvas(meteor.GetComponent<CanvasGroup>(), 0.0f, 0.3f);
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
	
	
	#region BOOSTERS_STUFF
	/// <summary>
	/// Every booster except remove blocks mouse input, for 1.5 s with replace and 2.2 s otherwise,
	/// and dims the layer in front of the cards to 0.5. Show and mix run their action 0.5 s later.
	/// </summary>
	public void StartMakeBooserAction(GameObject boosterBtnObj)
	{
		float needAnimBlockInputTime = 2.0f;
		if (m_boosterRemoveCardsButton != boosterBtnObj)
		{
			float extraBlockTime = 2.2f;
			if (boosterBtnObj == m_boosterReplaceCardsButton)
				extraBlockTime = 1.5f;
			
			SetIgonreMouseInputTime(extraBlockTime);
		}
		
		SetBeforeCardsLayerDarkImageAlpha(0.5f);
		
		// Replace has no action here. Its deck effect starts immediately, and the card change
		// comes from MakeBoosterReplaceCardsAction.
		Action actionFunc 		= null;
		string boosterShownFxName = "";
		
		if (m_boosterMixCardsButton == boosterBtnObj)
		{
			SoundsManager.Instance.PlaySound("use_mix_cards");
			actionFunc 				= MakeBoosterMixCardsAction;
			needAnimBlockInputTime 	= 2.6f;
		}
		else if (m_boosterReplaceCardsButton == boosterBtnObj)
		{
			SoundsManager.Instance.PlaySound("use_card_replace");
			actionFunc 				= null;
			boosterShownFxName 		= "boosterReplaceCards_fx";
			m_deck.StartBoosterReplaceCardFxAnim();
		}
		else if (m_boosterShowCardsButton == boosterBtnObj)
		{
			SoundsManager.Instance.PlaySound("use_show_cards");
			actionFunc 				= MakeBoosterShowCardsAction;
			boosterShownFxName 		= "boosterShowCards_fx";
		}
		else if (m_boosterRemoveCardsButton == boosterBtnObj)
		{
			// Remove only enters delete mode and shows info string 41. Nothing here clears its
			// dimming, which stays until DisableDeleteCardMode sets it back to 0.
			m_inDeleteCardMode = true;
			boosterShownFxName = "boosterRemoveCards_fx";
			
			CreateInfoString(41);
		}
		else
		{
			CommonFunctions.myassert(false);
		}
		
		if (actionFunc != null)
		{
			LeanTween.delayedCall(0.5f, ()=>{
				actionFunc();
			});
	
			// Dimming clears at 2.0 s for show and 2.6 s for mix. The mix motion blur is switched
			// off at 2.5 s.
			LeanTween.delayedCall(needAnimBlockInputTime, ()=>
			{
				SetBeforeCardsLayerDarkImageAlpha(0);
			});
			
			if (m_boosterMixCardsButton == boosterBtnObj)
			{
				LeanTween.delayedCall(2.5f, ()=>
				{
					DisableMotionBlur();
				});
			}
		}
			
		if (m_boosterReplaceCardsButton == boosterBtnObj)
		{
			LeanTween.delayedCall(needAnimBlockInputTime, ()=>
			{
				SetBeforeCardsLayerDarkImageAlpha(0);
			});
		}	

		if (boosterShownFxName.Length > 0)
		{
			GameObject pref = Resources.Load("prefabs/GameBoard/" + boosterShownFxName) as GameObject;
			GameObject boosterFxObj = Instantiate(pref);
			// The effect is named without the "(Clone)" suffix so DisableDeleteCardMode can find
			// the remove effect by that exact name.
			boosterFxObj.name = boosterShownFxName;
			boosterFxObj.transform.SetParent(m_overCardsAndHudLayer.transform);
			boosterFxObj.transform.position = boosterBtnObj.transform.position;
			boosterFxObj.transform.localScale = boosterBtnObj.transform.lossyScale;
			CommonFunctions.ApplayScaleToPSObjects(boosterFxObj, boosterBtnObj.transform.lossyScale.x);
			// Effects are destroyed after 3.5 s, except the remove effect, which lasts as long as
			// delete mode does.
			if (m_boosterRemoveCardsButton != boosterBtnObj)
			{
				LeanTween.delayedCall(3.5f, ()=>{
					Destroy(boosterFxObj);
				});
			}
			if (boosterShownFxName == "boosterReplaceCards_fx")
			{
				GameObject replaceCardPref 	= Resources.Load("prefabs/GameBoard/boosterReplaceCards_fx_particle") as GameObject;
				GameObject replaceCardParticle = Instantiate(replaceCardPref);
				replaceCardParticle.transform.SetParent(m_overCardsAndHudLayer.transform);
				// The replace particle is placed at the deck's upper card, scaled to that card,
				// and destroyed after 2 s.
				replaceCardParticle.transform.position = m_deck.m_upperCardObj.transform.position;
				Vector3 scale = m_deck.m_upperCardObj.transform.lossyScale;
				replaceCardParticle.transform.localScale = scale;
				CommonFunctions.ApplayScaleToPSObjects(replaceCardParticle, scale.x);
				LeanTween.delayedCall(2.0f, ()=>{
					Destroy(replaceCardParticle);
				});
			}
		}
		
		if (m_boosterMixCardsButton == boosterBtnObj)
		{
			// add vortex:
			GameObject boosterMixPref = Resources.Load("prefabs/GameBoard/boosterMixCards_fx_vortex") as GameObject;
			GameObject boosterMixVortex = Instantiate(boosterMixPref);
			boosterMixVortex.transform.SetParent(m_overCardsAndHudLayer.transform);
			Vector3 pos = m_boosterMixCardsButton.transform.position;
			// The vortex keeps the button's world height but is centred at world x = 0. Its scale
			// is set from gNeedHudScale, and it is destroyed after 6.5 s.
			pos.x = 0;
			boosterMixVortex.transform.position = pos;
			boosterMixVortex.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, Globals.gNeedHudScale);
			LeanTween.delayedCall(6.5f, ()=>{
				Destroy(boosterMixVortex);
			});
		}
	}
	
	public void MakeBoosterReplaceCardsAction()
	{
		// The deck's upper card is set to the name and suit that GetForceNeedCardNameAndSuit
		// returns.
		string needName = GetForceNeedCardNameAndSuit();
		m_deck.SetUpperCardNameAndSuit(needName, true);
	}
	
	#endregion


	#endregion
}
