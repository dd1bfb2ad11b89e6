/*
 * Runs board-wide actions for this partial GameBoard: the mix and show-cards boosters, opening and
 * tinting cards that have become topmost, moving special lockers onto target lockers, and the
 * timed snow, stone, lava and leaf removal effects, plus handling of deck and undo clicks. Most
 * decisions scan m_cards or m_cardLockers and ask IsUpperCard or IsUpperCardLocker. Visual steps
 * are queued with LeanTween delayed calls. The removal actions set m_needWaitMakeTestTurnTime to
 * 10 and call OpenUpperCards once their animations end, so newly exposed cards open and the
 * availability tint is refreshed. Click checks raycast the mouse position on CardsLayer and
 * compare only the first hit with deck objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class GameBoard : BaseBoard {

	// ====================================================
	//  BoosterForkCardsInGameboard Action
	// ====================================================
	private List<Card> BuildBoosterMixCardsList()
	{
		// Collects cards in passes. A card joins when its locker does not block it and IsUpperCard
		// accepts it with the list gathered so far as the second argument, so whether a card
		// qualifies can change as the list grows. Passes repeat until one adds nothing.
		List<Card> cards = new List<Card>();
		
		bool cardAdded = true;
		while (cardAdded) {
			cardAdded = false;
			for(int i=0; i<m_cards.Count; i++) {
				
				var locker           = m_cards[i].AttachedLocker;
				// A locker blocks only when it exists and neither the deck's upper card nor a bomb
				// or rocket could remove it.
				var lockerBlocksCard = (locker != null) && !locker.IsCanBeRemovedByUpperCardFromDeck() && !locker.IsCardCanBeRemovedByBombAndRocket();
				
				if(!lockerBlocksCard) {
					if (cards.Contains (m_cards [i]) == false && IsUpperCard (m_cards [i], cards)) {
						cardAdded = true;
						cards.Add (m_cards [i]);
					}
				}
			}
		}
		
		return cards;
	}
	private void MakeBoosterMixCardsAction()
	{
		EnableMotionBlur (0.6f);
		// Each collected card gets exactly one name from the pool built from those same cards, so
		// the pool never runs out in the random pass below.
		List<Card> cards = BuildBoosterMixCardsList ();

		//build names list
		List<string> cardNames = new List<string>();
		for(int i=0; i<cards.Count; i++) {
			cardNames.Add(cards[i].m_name+"_"+cards[i].m_suit);
		}

		//fill current card
		int cardIndex = 0;
		// First pass: an opened, topmost card takes the first pooled name that is near the deck's
		// upper card, so at least one playable move remains when such a name exists. Example: if
		// the pool holds a near name at index 2, card 0 flies with it, both entries are removed,
		// and the index stays at 0, which now points at the old card 1.
		while (cardIndex < cards.Count) {
			if(cards[cardIndex].IsOpened() && IsUpperCard(cards[cardIndex], null))
			{
				for(int i=0; i<cardNames.Count; i++) {
					if (CommonFunctions.IsNearCardsNames(m_deck.m_upperCardName, CommonFunctions.GetCardNameByNameAndSuit(cardNames[i]))) {
						// Local copies are needed because the lambda runs later, after cards and
						// cardNames have changed.
						var card = cards[cardIndex];
						var cardName = cardNames[i];
						LeanTween.delayedCall(Random.Range(0, 0.3f), ()=>{
							card.StartFlyAnimForMixCardBoosterAction(cardName);});
						
						cards.RemoveAt(cardIndex);
						cardNames.RemoveAt(i);
						cardIndex -= 1;
						
						break;
					}
				}
				cardIndex += 1;
			} else {
				cardIndex += 1;
			}
		}
		
		// The remaining cards draw random names without replacement, each start jittered by up to
		// 0.3 s.
		for(int i=0; i<cards.Count; i++) {
			int nameIndex = Random.Range(0, cardNames.Count);
			
			var card = cards[i];
			var cardName = cardNames[nameIndex];
			LeanTween.delayedCall(Random.Range(0, 0.3f), ()=>{
				card.StartFlyAnimForMixCardBoosterAction(cardName);});
			
			cardNames.RemoveAt(nameIndex);
		}
	}

	// ====================================================
	// BoosterShowCardsInGamebo Action
	// ====================================================
	private void MakeBoosterShowCardsAction()
	{
		// Only closed, unlocked cards that are not already opening are candidates.
		List<Card> cards = new List<Card>();
		for (var i = 0; i < m_cards.Count; i += 1) {
			if(m_cards[i].IsOpened() || m_cards[i].IsInOpendProccess()) {
				continue;
			}
			if(m_cards[i].AttachedLocker != null) {
				continue;
			}
			cards.Add(m_cards[i]);
		}

		// Opens 60% of the candidates, rounded down, with a minimum of 5 and capped by how many
		// exist. Example: 12 candidates give 7; 6 give 3, which is raised to 5; with 3 the loop
		// stops after 3.
		int unblockcardsCount = (int)(0.6f * cards.Count);
		if (unblockcardsCount < 5) {
			unblockcardsCount = 5;
		}
		int index = 0;
		while (unblockcardsCount > 0) {
			unblockcardsCount -= 1;
			if(cards.Count == 0) {
				break;
			}
			int iCard = Random.Range(0, cards.Count);

			// Cards are picked at random and open 0.05 s apart in pick order.
			cards[iCard].Open(true, (index) * 0.05f);
			index += 1;
			cards[iCard].m_wasOpenedByBooster = true;
			cards.RemoveAt(iCard);
		}

		// The holder sound is played once for the whole board rather than once per locker, so each
		// locker is passed playSound false.
		bool needPlayHoldersSound = false;
		for (var i = 0; i < m_cardLockers.Count; i += 1) {
			if(UnhideCardsLockerByShowCardsBooster(m_cardLockers[i], false)) {
				needPlayHoldersSound = true;
			}
		}

		if(needPlayHoldersSound) {
			SoundsManager.Instance.PlaySound("holder_card_falling");
		}
	}

	private bool UnhideCardsLockerByShowCardsBooster(CardsLocker locker, bool playSound) {
		var needPlayHolderArrowAnim = locker.UnhideByShowCardsBooster(playSound);
		// The star effect is not spawned while the level tester is active, but the result is still
		// returned so the caller can play its sound.
		if (needPlayHolderArrowAnim && !Globals.gLevelTesterInfo.m_active) {
			var starPrefab = Resources.Load<GameObject>("Prefabs/GameBoard/star_for_show_cards_fx");
			var starForShowCard = GameObject.Instantiate(starPrefab);
			starForShowCard.transform.SetParent(m_cardsLayer.transform);
			starForShowCard.transform.localPosition = locker.transform.localPosition;
			starForShowCard.transform.localScale = new Vector3(1, 1, 1);

			var siblingIndex = locker.transform.GetSiblingIndex();
			// The star takes the locker's sibling slot and a matching sorting order so it draws at
			// the locker's depth. Sorting is recomputed both now and after the star is destroyed 7
			// s later.
			starForShowCard.transform.SetSiblingIndex(siblingIndex);
			starForShowCard.GetComponent<Canvas>().sortingOrder = CommonFunctions.GetSortingOrderFromSybling(siblingIndex);
			SetCardsOrderInLayerFromSybling();
			LeanTween.delayedCall(7, ()=>{GameObject.Destroy(starForShowCard);SetCardsOrderInLayerFromSybling();});
		}

		return needPlayHolderArrowAnim;
	}

	//===========================================================================
	// common functions
	//===========================================================================
	private Card GetCardByGameObj(GameObject gameObj)
	{
		// Linear search; returns null when the object is not one of the board's cards.
		for(var i=0; i<m_cards.Count; i+=1) {
			if(m_cards[i].gameObject == gameObj) {
				return m_cards[i];
			}
		}
		
		return null;
	}
	private void CheckUpperCardLockers()
	{
		for (int i=0; i<m_cardLockers.Count; i++) {
			if(IsUpperCardLocker(m_cardLockers[i])) {
				m_cardLockers[i].UpperCardLocker();
			}
		}
	}

	private CardsLocker GetCardLockerToMoveOtherLocker(string lockerToMoveName) {
		// Targets named flower, coral or geyser are accepted even when they are not topmost; every
		// other target name must pass IsUpperCardLocker.
		bool needUpperCardLocked = true;
		if(lockerToMoveName == "flower") {
			needUpperCardLocked = false;
		} else if(lockerToMoveName == "coral") {
			needUpperCardLocked = false;
		} else if(lockerToMoveName == "geyser") {
			needUpperCardLocked = false;
		}

		List<CardsLocker> lockers = new List<CardsLocker>();
		
		// A target must be free of an attached card, have health above 0, and have the requested
		// name.
		for (int i=0; i<m_cardLockers.Count; i++) {
			if (m_cardLockers[i].AttachedCard != null) {
				continue;
			}
			if(m_cardLockers[i].m_health <= 0) {
				continue;
			}
			if(m_cardLockers[i].m_name != lockerToMoveName) {
				continue;
			}
			if(needUpperCardLocked && IsUpperCardLocker(m_cardLockers[i]) == false) {
				continue;
			}

			lockers.Add(m_cardLockers[i]);
		}

		CardsLocker selectedLocker = null;
		// Picks the lowest-health target; on ties the earlier one is kept. needCheckCoralFish
		// stays true only while the first candidate was never replaced by a strictly lower one.
		bool needCheckCoralFish = true;
		for (int i=0; i<lockers.Count; i++) {
			if(selectedLocker == null) {
				selectedLocker = lockers[i];
			} else {
				if(selectedLocker.m_health > lockers[i].m_health) {
					selectedLocker = lockers[i];
					needCheckCoralFish = false;
				}
			}
		}
		if(needCheckCoralFish) {
			if(lockerToMoveName == "coral") {

				// In that coral case, a coral whose card is overlapped by a card touching a live
				// coral_fish locker is preferred over the health pick. Lockers are matched to
				// cards by intersection.
				var coralFishLockers = GetAllCardLockersByName("coral_fish", false);
				for (int i=0; i<lockers.Count; i++) {
					Card lockerCard = null;
					for (int j=0; j<m_cards.Count; j++) {
						if(lockers[i].IsIntersect(m_cards[j])) {
							lockerCard = m_cards[j];
							break;
						}
					}

					if(lockerCard == null) {
						CommonFunctions.myassert(false, "Error in GetCardLockerToMoveOtherLocker cr7");
					} else {
						var overlappedCards = GetCardsListOverlappedCurrentCard(lockerCard, false, true, false);
						for(int j=0; j<overlappedCards.Count; j+=1) {
							for (var coralIndex = 0; coralIndex < coralFishLockers.Count; coralIndex += 1) {
								if(coralFishLockers[coralIndex].m_health <= 0) {
									continue;
								}
								if(coralFishLockers[coralIndex].IsIntersect(overlappedCards[j])) {
									return lockers[i];
								}
							}
						}
					}
				}
			}
		}

		// Null when no locker qualifies.
		return selectedLocker;
	}
	public void CheckIfLockerShouldStartMoveToOtherLocker()
	{
		List<CardsLocker> allStartLockers = new List<CardsLocker>();
		for (int l=0; l<m_cardLockers.Count; l++) {
			// Only swamp_slug, coral_fish, geyser_stone and flower_bee_card at health 0 can start
			// a move. Any other locker is skipped.
			if(m_cardLockers[l].m_name != "swamp_slug"
			   && !(m_cardLockers[l].m_name=="flower_bee_card" && m_cardLockers[l].m_health == 0)
			   && (m_cardLockers[l].m_name != "coral_fish")
			   && (m_cardLockers[l].m_name != "geyser_stone")
			   ) {
				continue;
			}

			if(m_cardLockers[l].m_inMoveToOtherLockerOrEatProccess) {
				continue;
			}

			// A geyser stone whose delete effect has started or is scheduled no longer moves.
			if(m_cardLockers[l].m_name == "geyser_stone" && (m_cardLockers[l].m_lockerDeleteEffectStarted || m_cardLockers[l].m_lockerDeleteEffectShedulled)) {
				continue;
			}

			if (IsUpperCardLocker(m_cardLockers[l]) == false) {
				continue;
			}

			allStartLockers.Add(m_cardLockers[l]);
		}

		// Bubble sort by ascending health. Equal values are never swapped, so the scan order is
		// kept among ties and weaker lockers choose targets first.
		bool sort = true;
		while (sort) {
			sort = false;
			for(int l1=1; l1<allStartLockers.Count; l1++) {
				if(allStartLockers[l1].m_health < allStartLockers[l1-1].m_health) {
					sort = true;
					var tLocker = allStartLockers[l1];
					allStartLockers[l1] = allStartLockers[l1-1];
					allStartLockers[l1-1] = tLocker;
				}
			}
		}


		for (int l1=0; l1<allStartLockers.Count; l1++) {
			CardsLocker finishLocker = GetCardLockerToMoveOtherLocker(allStartLockers[l1].m_lockerToMoveName);
			if (finishLocker != null) {
				allStartLockers[l1].StartMoveToOtherLocker(finishLocker);
				// The target's first-open sound is suppressed, and the test-turn wait is extended
				// to cover the move animation.
				finishLocker.m_needPlaySoundAfterFirstOpen = false;
				m_needWaitMakeTestTurnTime = 10f;
			}
		}
	}

	private void ChangeForgeCardOpenClosedState() {
		for(int i=0; i<m_cards.Count; i+=1) {
			var forgeCardLocker = m_cards[i].AttachedLocker;
			if(forgeCardLocker == null) {
				continue;
			}
			if(forgeCardLocker.m_name != "forge_card") {
				continue;
			}
			// Only topmost forge cards toggle. An opened or opening card closes, and a closed one
			// opens at once.
			if(!IsUpperCard(m_cards[i], null)) {
				continue;
			}
			if(m_cards[i].IsOpened() || m_cards[i].IsInOpendProccess()) {
				m_cards[i].Close();
			} else {
				m_cards[i].Open(true, 0.0f);
			}
		}
	}
	
	public void OpenUpperCards(bool byAnim, bool checkUpperLockers = true, bool onStartBoard = false)
	{
		int index = 0;
		for (int i=0; i<m_cards.Count; i++) {
			// During play, forge cards are skipped here because ChangeForgeCardOpenClosedState
			// toggles them. On the start board, cards flagged m_forceClosedOnStartBoard stay
			// closed instead.
			if(!onStartBoard) {
				var forgeCardLocker = m_cards[i].AttachedLocker;
				if(forgeCardLocker && forgeCardLocker.m_name == "forge_card") {
					continue;
				}
			} else {
				if(m_cards[i].m_forceClosedOnStartBoard) {
					continue;
				}
			}
			if(m_cards[i].IsOpened() || m_cards[i].IsInOpendProccess()) {
				continue;
			}
			var bombOrRocketLocker = m_cards[i].AttachedBombOrRocket;
			// A card carrying a bomb or rocket is not opened; its locker is notified when the card
			// becomes topmost.
			if(bombOrRocketLocker != null) {
				if(IsUpperCard(m_cards[i], null))
				{
					bombOrRocketLocker.UpperCardLocker();
				}
			} else {

				var locker = m_cards[i].AttachedLocker;

				if(locker && !locker.IsAttachedCardCanBeOpenedByUpper()) {
					continue;
				}

				if(IsUpperCard(m_cards[i], null))
				{
					// Opened cards start 0.1 s apart, counted only over cards actually opened.
					m_cards[i].Open(byAnim, index * 0.1f);
					index += 1;
				}
			}
		}

		if(checkUpperLockers) {
			CheckUpperCardLockers();
		}

			
		// Tint pass: a topmost card is shown at full colour when it has no locker or its locker
		// lets it fly to the deck or be removed by the deck's upper card; other cards are dimmed.
		// Cards with m_forceNotUpperCardTimeLeft above 0 keep their current tint.
		for (int i=0; i<m_cards.Count; i++) {
			if(m_cards[i].m_forceNotUpperCardTimeLeft > 0) {
				continue;
			}

			bool canBeDeleted = false;
			if (IsUpperCard (m_cards [i], null)) {
				var locker = m_cards [i].AttachedLocker;
				if (locker == null) {
					canBeDeleted = true;
				} else {
					if (locker.IsLockedCardCanFlyToDeck ()) {
						canBeDeleted = true;
					} else if (locker.IsCanBeRemovedByUpperCardFromDeck ()) {
						canBeDeleted = true;
					}
				}
			}
			if (canBeDeleted) {
				m_cards [i].SetCardImageColor (1.0f);
			} else {
				m_cards [i].SetCardImageColor (Globals.gNotAvailableCardColor);
			}
		}
		
		// Called only when this call opened no card.
		if (index == 0) {
			UnhidePhoenixOveredOneOpenedCard();
		}
	}

	//===========================================================================
	// Actions
	//===========================================================================
	public void RemoveSnowFromCards(Vector3 snowHammerPos)
	{
		m_needWaitMakeTestTurnTime = 10f;
		for (int i=0; i<m_cards.Count; i++) {
			if(m_cards[i].IsInOpendProccess()) {
				continue;
			}
			Vector3 cardPos = m_cards[i].transform.position;
			Vector3 diff = cardPos - snowHammerPos;
			float dist = diff.magnitude;
			// The delay grows with distance so the snow clears as a ripple from the hammer.
			// Example: 500 units away at layer scale 1 gives 0.5 s plus up to 0.1 s of jitter.
			float delay = (dist / (1000f * m_cardsLayerScale)) + Random.Range(0f, 0.1f);
			
			var card = m_cards[i];
			LeanTween.delayedCall(delay,()=>{
				// The card may have left the board or started opening during the delay, so this is
				// checked again when the call fires. The trigger is also chosen by the card's
				// state at that moment.
				if(m_cards.Contains(card) && !card.IsInOpendProccess()) {
					string triggerName = "removeSnowTrigger";
					if(card.IsOpened()) {
						triggerName = "removeSnowOpenedTrigger";
					}
					
					card.GetComponent<Animator>().SetTrigger(triggerName);
				}
			});
		}
		
		// Opening waits 2.2 s, scaled by game speed, so it comes after the removal animations.
		LeanTween.delayedCall(2.2f / Globals.gGamePlaySpeedMult, ()=>{
				OpenUpperCards(true, true);
		});

	}

	public void RemoveLavaFromCards(List<Card> lavaCardsColumn, float removeLavaDelay, Vector3 columnCenertPos, GameObject scarab)
	{
		m_needWaitMakeTestTurnTime = 10f;
		
		for(int i=0; i<lavaCardsColumn.Count; i+=1) {

			// Each card gets its own jitter of ±0.6 s. All of its steps are offset by it, so their
			// order within one card is kept.
			float rDelay = Random.Range(-0.6f, 0.6f);

			var card = lavaCardsColumn[i];
			// The card is flagged at once, before any of its delayed steps run.
			card.m_removeLockerProcessStarted = true;

			var locker = card.AttachedLocker;
			if(locker != null) {
				// Relative to removeLavaDelay plus jitter, at speed 1: the stones fly at −1.0 s,
				// particles stop at −0.9 s, lava is removed at −0.4 s and upper cards open at +0.1
				// s. Example: delay 2 with jitter 0.3 gives 1.3, 1.4, 1.9 and 2.4 s.
				LeanTween.delayedCall((removeLavaDelay + rDelay - 0.5f - 0.4f)/ Globals.gGamePlaySpeedMult, ()=>{
					CommonFunctions.StopAllParticleSystems(locker.gameObject, 1.0f);
				});				
				LeanTween.delayedCall((removeLavaDelay + rDelay - 0.6f - 0.4f)/ Globals.gGamePlaySpeedMult, ()=>{
					locker.StartFlyLavaStonesToScarab(scarab);
				});
			} else {
				CommonFunctions.myassert(false, "error in RemoveLavaFromCards");
			}
				
			LeanTween.delayedCall((removeLavaDelay + rDelay - 0.4f)/ Globals.gGamePlaySpeedMult, ()=>{
				card.RemoveLavaFromCard();
			});

			LeanTween.delayedCall((removeLavaDelay + rDelay + 0.5f - 0.4f)/ Globals.gGamePlaySpeedMult, ()=>{
				OpenUpperCards(true, true);
				});

		}

		// A final OpenUpperCards call without jitter follows the per-card ones.
		LeanTween.delayedCall((removeLavaDelay + 0.5f)/ Globals.gGamePlaySpeedMult, ()=>{
			OpenUpperCards(true, true);
			});
	}
	
	public void RemoveStoneFromCards(Vector3 hammerPos)
	{
		SoundsManager.Instance.PlaySound("start_delete_stone");

		m_needWaitMakeTestTurnTime = 10f;
		for (int i=0; i<m_cards.Count; i++) {
			if(m_cards[i].IsInOpendProccess()) {
				continue;
			}
			Vector3 cardPos = m_cards[i].transform.position;
			Vector3 diff = cardPos - hammerPos;
			float dist = diff.magnitude;
			// Same ripple as for snow, but twice as fast and also scaled by game speed.
			float delay = (dist / (2000f * m_cardsLayerScale)) + Random.Range(0f, 0.1f);
			
			var card = m_cards[i];
			LeanTween.delayedCall(delay / Globals.gGamePlaySpeedMult,()=>{
				if(m_cards.Contains(card) && !card.IsInOpendProccess()) {
					string triggerName = "removeStoneTrigger";
					if(card.IsOpened()) {
						triggerName = "removeStoneOpenedTrigger";
					}
					
					card.GetComponent<Animator>().SetTrigger(triggerName);
				}
			});
		}

		// The map background pulses to 102% and back, 0.05 s each way, as a hit effect.
		LeanTween.scale(m_mapBackObj, new Vector3(1.02f, 1.02f, 1.0f), 0.05f).setOnComplete(()=>{
			LeanTween.scale(m_mapBackObj, new Vector3(1f, 1f, 1.0f), 0.05f);
		});

		LeanTween.delayedCall(2.2f / Globals.gGamePlaySpeedMult, ()=>{
				OpenUpperCards(true, true);
		});
	}
	
	
	private bool CheckClickOnUndo()
	{
		// Only the first hit counts, so the undo button must be the topmost collider under the
		// pointer.
		int layerMask = 1 << LayerMask.NameToLayer("CardsLayer");

		Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		RaycastHit2D[] hitInfo = Physics2D.RaycastAll(pos, Vector2.up, 1, layerMask);

		if (hitInfo.Length == 0) {
			return false;
		}
		if (hitInfo [0].transform.gameObject != m_deck.m_undoObj) {
			return false;
		}

		// Each of these states rejects the click, so it can fall through to other handlers.
		if (m_inDeleteCardMode) {
			return false;
		}
		if(m_deck.GetFlyedToDeckCardsCount() != 0) {
			return false;
		}
		if(m_deck.GetFlyedToCardsWithAttachedLockersCount() != 0) {
			return false;
		}
		
		if (m_ignoreUndoTimeLeft > 0) {
			return false;
		}
		
		if (m_activeBroomLeafRemover != null) {
			return false;
		}
		
		if (m_deck.GetFlyedToDeckCardsCount() > 0) {
			return true;
		}
		
		// From here on the click is consumed, even when the undo is unavailable or the player
		// cannot pay. Cost is looked up by how many undos have been made, and coins are taken
		// after MakeUndoAction.
		if (m_undoInfo.Count > 0 && IsUndoActionNowAvailable()) {
			int cost = CommonFunctions.GetUndoCostByUseId(m_deck.m_undoMakedCount);
			if(Globals.gGameApp.User.IsHaveCoins(cost))
			{
				
				MakeUndoAction ();
				Globals.gGameApp.User.DecCoins(cost, "undo");
			}
			else
			{
				Globals.gGameApp.SpawnNotEnoughtCoinsParticle();
			}
		}


		return true;
	}
	
	private bool IsUndoActionNowAvailable()
	{
		if (m_undoInfo.Count <= 0) {
			return false;
		}
		// Only the newest undo entry matters. Undo is blocked when the deck card from that entry
		// flew into a locker that is now being deleted but is still on the board.
		UndoInfo lastUndoInfo = m_undoInfo [m_undoInfo.Count - 1];

		var deckCardFlyToAttachedCardLocker = lastUndoInfo.GetDeckCardFlyToAttachedCardLocker();
		if(deckCardFlyToAttachedCardLocker) {
			var deckCardWasDeletedByThisAttachedCardLocker = deckCardFlyToAttachedCardLocker.m_lockerDeleteEffectStarted || deckCardFlyToAttachedCardLocker.m_lockerDeleteEffectShedulled;
			if(deckCardWasDeletedByThisAttachedCardLocker) {
				if(m_cardLockers.Contains(deckCardFlyToAttachedCardLocker)) {
				    return false;
				}
			}
		}

		return true;
	}

	public void PlayClickOnRightCardSound()
	{
		// An integer from 0 to 99 picks one of four clicks, each with a 25% chance.
		int soundIndex = Random.Range(0, 100);
		if(soundIndex < 25) {
			SoundsManager.Instance.PlaySound("click_on_right_card_00");
		} else if(soundIndex < 50) {
			SoundsManager.Instance.PlaySound("click_on_right_card_01");
		} else if(soundIndex < 75) {
			SoundsManager.Instance.PlaySound("click_on_right_card_02");
		} else {
			SoundsManager.Instance.PlaySound("click_on_right_card_03");
		}

	}

	private void MakeClickOnDeckAction()
	{
		m_timeFromHintPossibleMoves = 0;
		m_inDeleteCardMode = false;

		bool addBuyCardTwo = false;
		// When this turn would reach the no-moves limit, the deck is told to add two cards for
		// purchase and the limit is rebuilt.
		if(m_noPossibleMovesTurnCount + 1 >= m_maxNoMovesCount) {
			addBuyCardTwo = true;
			BuildMaxNoMovesCountValue();
		}

		//check missed cards
		string cardNameAndSuit = m_deck.m_upperCardNameAnSuit;

		bool startTestLevelNSomeDelayAfterFailReaction = false;
		// When the deck asks for a delayed reaction after a failed test turn, everything else is
		// skipped.
		if(m_deck.OpenCardFromDeck(addBuyCardTwo, out startTestLevelNSomeDelayAfterFailReaction)) {
			if (startTestLevelNSomeDelayAfterFailReaction) {
				return;
			}
			FillUndoInfoFromOpenNewDeckCard(cardNameAndSuit);
			if (m_additionalTask != null) {
				m_additionalTask.ResetProgress();
			}
			if(m_aciveComboLenght >= Globals.gComboStartCardsCount) {
				SoundsManager.Instance.PlaySound("end_combo");
			} else {
				PlayClickOnRightCardSound();
			}

			if(m_dragonLevel && m_aciveComboLenght >= Globals.gComboStartCardsCount) {
				StartFlyStoneToDragon();
				
				ChekIfNeedWinDialog(false, true);
			}
			
			m_deck.ShowUndoImage();

			CheckIfWasCombo();


			if(m_deck.GetCardsInDeckLeftCount() == 0 && m_starsPanel.m_flyedToDeckFromStartCardsCount <= 0) {
				m_deck.ShowEndHandImage();
			}
			
			ShakeMissTurnCards(cardNameAndSuit);
			// The no-moves counter grows only while the new upper card has no playable card, and
			// resets otherwise.
			if(GetPossibleTurnCards(m_deck.m_upperCardNameAnSuit).Count == 0) {
				m_noPossibleMovesTurnCount += 1;
			} else {
				m_noPossibleMovesTurnCount = 0;
			}

		} else {
		
			bool dialogCreated = false;
			float delay = 0f;
			
			// On dragon levels an active combo is resolved first. The buy dialog then waits 2
			// extra seconds, and it is not created if the win dialog opened.
			if (m_dragonLevel && m_aciveComboLenght >= Globals.gComboStartCardsCount) {
				delay = 2;
				StartFlyStoneToDragon();
				CheckIfWasCombo();
				dialogCreated = ChekIfNeedWinDialog(false, true);
			}
			
			if(!dialogCreated) {
				CommonFunctions.PlayButtonPressAnim(m_deck.m_endHandObj);
				LeanTween.delayedCall(0.2f + delay, ()=>{
					CreateBuyCardsDialog();});
				// Mouse input is ignored until the dialog appears, so the click cannot repeat.
				SetIgonreMouseInputTime(0.2f + delay);
			}
		}
	}
	
	private bool CheckClickOnDeck()
	{
		if(m_inDeleteCardMode) {
			return false;
		}
		if(m_activeBroomLeafRemover != null) {
			return false;
		}
		
		int layerMask = 1 << LayerMask.NameToLayer("CardsLayer");
		
		Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		RaycastHit2D[] hitInfo = Physics2D.RaycastAll(pos, Vector2.up, 1, layerMask);
		
		if (hitInfo.Length == 0) {
			return false;
		}
		// A hit on the deck consumes the click even when the deck is busy opening a card or
		// undoing, so nothing happens then.
		if (hitInfo [0].transform.gameObject != m_deck.m_deckCardsColliderObj) {
			return false;
		}
		if (m_deck.m_activeDeckCardOnOpenProcces != null) {
			return true;
		}
		if (m_deck.m_inMakeUndoCardFromDeck == true) {
			return true;
		}

		MakeClickOnDeckAction ();

		return true;
	}
	
	private void CreateBuyCardsDialog()
	{
		LevelAdditionalTask needAdditionalTask = null;
		// The additional task is passed only when it is incomplete and the board has no cards
		// left.
		if(m_additionalTask != null && m_additionalTask.IsTaskCompleted() == false && m_cards.Count == 0) {
			needAdditionalTask = m_additionalTask;
		}
		
		var dialog = Globals.gGameApp.CreateDialog("buy_cards_dialog", 0f).GetComponent<BuyCardsDialog>();

		MusicManager.Instance.m_needMusicVolumeMult2 = 0f;
		LeanTween.delayedCall(0.6f,()=>{SoundsManager.Instance.PlaySound("add_five_cards", 0f, false);});

		dialog.CreateFairyLoseObj();

		dialog.Init(m_buyCardsUseId, needAdditionalTask);
		
		if (Globals.gGameApp.User.GetFlag("was_buy_5_card_tutor") != "yes") {
			dialog.MakeBuy5CardsTutorAction();
		}
	}
	
	public List<Card> GetPossibleTurnCards(string cardNameAndSuit)
	{
		List<Card> cards = new List<Card> ();
		string upperCardName = CommonFunctions.GetCardNameByNameAndSuit(cardNameAndSuit);
		
		for(int i=0; i<m_cards.Count; i+=1) {
			// A card counts when it is opened or opening, topmost, and its rank is near the given
			// card's.
			if(m_cards[i].IsOpened() == false && !m_cards[i].IsInOpendProccess()) {
				continue;
			}

			if(IsUpperCard(m_cards[i], null) == false) {
				continue;
			}
			
			if ((CommonFunctions.IsNearCardsNames (m_cards [i].m_name, upperCardName))) {
				cards.Add(m_cards[i]);
			}
		}
		
		return cards;
	}
	
	private bool ShakeMissTurnCards(string cardNameAndSuit)
	{
		bool jokersAllowed = true;
		// Once level result (2,1) is above 0, jokers are not shaken, but they still count toward
		// the return value and the tutorial. The stagger uses the list index, so skipped jokers
		// leave gaps.
		if(Globals.gGameApp.User.GetLevelResult(2,1) > 0) {
			jokersAllowed = false;
		}
		
		List<Card> cards = GetPossibleTurnCards(cardNameAndSuit);

		for(int i=0; i<cards.Count; i+=1) {
			if(!jokersAllowed && cards[i].m_name == "joker") {
				continue;
			}
			cards[i].ShakeMissTurn(i * 0.1f);
		}

		if (cards.Count == 0) {
			return false;
		}

		// The undo tutorial is shown once, only when a playable card was missed and no dialog is
		// open.
		if (m_needUndoTutor && Globals.gGameApp.GetDialogsCount() == 0) {
			m_needUndoTutor = false;
			Globals.gGameApp.User.SetFlag("was_undo_tutor", "yes");
			Globals.gGameApp.CreateTutorialDialog("undo", 1);
			m_wasTutorInThisLevel = true;
		}

		return true;
	}
	
	public void ShakeCards(Vector3 pos)
	{
		for (int i=0; i<m_cards.Count; i++) {
			Vector3 cardStartPos = m_cards[i].transform.position;
			Vector3 diff = cardStartPos - pos;
			float diffPow = diff.magnitude;
			diff.Normalize();
			
			var card = m_cards[i];
			// Cards are pushed 10 units away from pos and back, delayed by distance over 2000
			// times the layer scale.
			float delay = (diffPow / (2000f * m_cardsLayerScale));
			
			LeanTween.move(card.gameObject, cardStartPos + diff * 10, 0.2f)
				.setDelay(delay)
				.setOnComplete(()=>{
					LeanTween.move(card.gameObject, cardStartPos, 0.2f);
				});
			
			// Cards within 600 units also scale up, from 1.5 at the centre down to 1 at the edge.
			// Example: 300 units at scale 1 gives 1.25.
			if(diffPow < 600 * m_cardsLayerScale) {
				float scale = diffPow * (-0.5f) / (600 * m_cardsLayerScale) + 1.5f;
				LeanTween.scale(card.gameObject, new Vector3(scale, scale, scale), 0.2f)
					.setDelay(delay)
					.setOnComplete(()=>{
						LeanTween.scale(card.gameObject, new Vector3(1, 1, 1), 0.2f);
					});
			}
		}
		
		
	}
	
	private Card GetCardWithLeavesByClickOnCardWithActiveBroom(Card card)
	{
		var cardLocker = card.AttachedLocker;
		// The clicked card wins when its own leaf is not already being deleted. Otherwise the
		// first leaf-covered card intersecting it is returned, or null if there is none.
		if (cardLocker != null && cardLocker.m_name == "leaf_card" && !cardLocker.m_lockerDeleteEffectStarted) {
			return card;
		}
		
		for (int i=0; i<m_cards.Count; i+=1) {
			var cardLocker2 = m_cards[i].AttachedLocker;
			if (cardLocker2 == null) {
				continue;
			}
			if (cardLocker2.m_name != "leaf_card") {
				continue;
			}
			if (m_cards[i].IsCardsIntersect(card)) {
				return m_cards[i];
			}
		}
		
		return null;
	}
	
	
	
	private void WasClickOnLizzardWithLizzardFood(CardsLocker lizzard, CardsLocker lizzardFood)
	{
		// Extends the test-turn wait so automated turns allow for the food's flight.
		lizzardFood.StartMoveToOtherLocker(lizzard);
		m_needWaitMakeTestTurnTime = 10f;
	}
	
	private void WasClickOnCardWithBroomLeafRemover(Card card, CardsLocker broomLocker)
	{
		Vector3 posForFly = new Vector3(0, 0, 0);
		int cardsCount = 0;
		
		// The clicked card is added in case the overlap query did not return it.
		var flyedCards = GetCardsListOverlappedCurrentCard (card, false, true, false, "leaf_card");
		if(!flyedCards.Contains(card)) {
		    flyedCards.Add (card);
		}
		
		for (int i=0; i<flyedCards.Count; i+=1) {
			var cardLocker = flyedCards [i].AttachedLocker;
			
			if(cardLocker == null) {
				continue;
			}
			
			if(cardLocker.m_name != "leaf_card") {
				continue;
			}

			if(cardLocker.m_lockerDeleteEffectStarted) {
				continue;
			}
			
			// Only leaves that are not already being deleted are removed. Their local positions
			// are summed to give the broom a destination.
			posForFly += flyedCards[i].transform.localPosition;
			flyedCards[i].RemoveLeafFromCard(0.8f/ Globals.gGamePlaySpeedMult);
			
			cardsCount += 1;
		}
		
		if (cardsCount > 0) {
			// The broom flies to the average position of the removed leaves, flattened to z 0.
			posForFly = posForFly / cardsCount;
		} else {
			CommonFunctions.myassert(false, "error in WasClickOnCardWithBroomLeafRemover");
		}
		posForFly.z = 0;
		
		broomLocker.m_lockerOnDeleteEffectFlyToPos = posForFly;
		broomLocker.StartLockerDeleteEffect(0.8f);
	}
}
