/*
 * Keeps the board's lockers, tutorials and hints running: it looks up lockers and cards by name,
 * trims surplus companion lockers and recolours crystals when a level starts, and runs the long
 * sequence that follows the opening card unfold. Tutorials are shown once by writing "yes" flags
 * (or a "last_tutor_marker" id) through Globals.gGameApp.User before each dialog is scheduled with
 * LeanTween.delayedCall, while m_ignoreInputTimeLeft or SetIgonreMouseInputTime block input over
 * that delay. m_wasTutorInThisLevel is shared by the tutorial branches, so a tutorial scheduled
 * earlier in a level stops the show-cards booster unlock. On dragon levels,
 * RemoveCardFromCardsList leads through CheckIsColumnWasFullyRemoved to
 * CardsColumnWasFullyRemoved, which deals fresh random cards into emptied columns.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public partial class GameBoard : BaseBoard {

    /// <summary>
    /// Scans m_cardLockers and skips lockers whose delete effect is scheduled or started. Among
    /// exact name matches it keeps the lowest m_health, and because the test is strict
    /// greater-than, a tie keeps the earlier locker: healths 3, 1, 1 pick the second. When nothing
    /// matches it calls CommonFunctions.myassert(false) and then returns null, so callers must
    /// handle null.
    /// </summary>
    public CardsLocker GetCardLockerByNameWithMinimalHealth(string cardLockerName) {
        CardsLocker cardLockerWithMinimalHealth = null;
        for (int i = 0; i < m_cardLockers.Count; i++) {
            if (m_cardLockers[i].m_lockerDeleteEffectShedulled || m_cardLockers[i].m_lockerDeleteEffectStarted) {
                continue;
            }
            if (m_cardLockers[i].m_name == cardLockerName) {
                if (cardLockerWithMinimalHealth == null) {
                    cardLockerWithMinimalHealth = m_cardLockers[i];
                }
                else {
                    if (cardLockerWithMinimalHealth.m_health > m_cardLockers[i].m_health) {
                        cardLockerWithMinimalHealth = m_cardLockers[i];
                    }
                }

            }
        }
        if (cardLockerWithMinimalHealth == null) {
            CommonFunctions.myassert(false);
        }
        return cardLockerWithMinimalHealth;
    }

    /// <summary>
    /// Returns the first exact name match in list order. Unlike the minimal-health lookup, it does
    /// not skip lockers that are being deleted. With showAssertIfNotFound false, a miss only
    /// returns null.
    /// </summary>
    public CardsLocker GetCardLockerByName(string cardLockerName, bool showAssertIfNotFound = true) {
        for (int i = 0; i < m_cardLockers.Count; i++) {
            if (m_cardLockers[i].m_name == cardLockerName) {
                return m_cardLockers[i];
            }
        }

        if (showAssertIfNotFound) {
            CommonFunctions.myassert(false);
        }
        return null;
    }


    /// <summary>
    /// Matches on m_name, an underscore, then m_suit, so the argument must use that exact
    /// "name_suit" form. The first match in m_cards wins; a miss calls myassert(false) and returns
    /// null.
    /// </summary>
    public Card GetCardByNameAndSuit(string nameAndSuit) {
        for (int i = 0; i < m_cards.Count; i++) {
            if (m_cards[i].m_name + "_" + m_cards[i].m_suit == nameAndSuit) {
                return m_cards[i];
            }
        }
        CommonFunctions.myassert(false);
        return null;
    }



	/// <summary>
	/// Returns true only for star 1, with no dialogs counted by GetDialogsCount(false) and the
	/// "was_add_star_tutor" flag not yet "yes".
	/// </summary>
	public bool IsNeedAddCardTutor(int starId) {
		if (starId != 1) {
			return false;
		}
		if (Globals.gGameApp.GetDialogsCount(false) != 0) {
			return false;
		}

		string wasTutor = Globals.gGameApp.User.GetFlag("was_add_star_tutor");
		if (wasTutor == "yes") {
			return false;
		}
		return true;
	}

	/// <summary>
	/// The flag is written before the dialog opens, so a second star collected within the 0.6 s
	/// delay cannot schedule a second tutorial. The 1.6 s input block outlasts that delay. Setting
	/// m_wasTutorInThisLevel stops the show-cards booster unlock in CardsUnfoldingOnStartFinished
	/// if that check has not run yet.
	/// </summary>
	public void StarCollected(int starId, bool canAddCardsForCollectedStar) {
		if (canAddCardsForCollectedStar && IsNeedAddCardTutor(starId)) {
            Globals.gGameApp.User.SetFlag("was_add_star_tutor", "yes");
            m_ignoreInputTimeLeft = 1.6f;
            LeanTween.delayedCall(0.6f, () => { 
				Globals.gGameApp.CreateTutorialDialog("add_star_tutor");
			});
            m_wasTutorInThisLevel = true;
        } 
	}

	/// <summary>
	/// Groups cards whose attached locker has the given name and is not being deleted, with one
	/// list per group, each built by GetCardsListOverlappedCurrentCard from a starting card.
	/// skipCardWithoutLockerName chooses which argument set is passed; only the true case passes
	/// the locker name on. The result's Count is used as the number of rows.
	/// </summary>
	private List<List<Card>> BuildCardsWithAttachedLockerRows(string attachedLockername, bool skipCardWithoutLockerName) {
		List<List<Card>> cardsWithAttachedLockers = new List<List<Card>>();
        for (int i = 0; i < m_cards.Count; i++) {
            CardsLocker locker = m_cards[i].AttachedLocker;
            if (locker == null) {
                continue;
            }
			if (locker.m_lockerDeleteEffectStarted) {
				continue;
			}
			if (locker.m_lockerDeleteEffectShedulled) {
				continue;
			}

            if (locker.m_name == attachedLockername) {
                // Only the starting card is checked against earlier groups. A card already
                // gathered into an earlier group does not start a new one, so a connected run is
                // counted once.
                bool alreadyFound = false;
                for (int r = 0; r < cardsWithAttachedLockers.Count; r++) {
                    if (cardsWithAttachedLockers[r].Contains(m_cards[i])) {
                        alreadyFound = true;
                        break;
                    }
                }
                if (alreadyFound) {
                    continue;
                }

				List<Card> newRow = null;
				if (!skipCardWithoutLockerName) {
					newRow = GetCardsListOverlappedCurrentCard(m_cards[i], false, true, false);
				}
				else {
					newRow = GetCardsListOverlappedCurrentCard(m_cards[i], false, false, false, attachedLockername);
				}
                cardsWithAttachedLockers.Add(newRow);
            }
        }
        return cardsWithAttachedLockers;
    }

    private void EditorCheckGameBoard() {
    }

    /// <summary>
    /// Clears first so that a repeated call rebuilds the counts instead of adding to them. For
    /// example, two "coral" lockers and one "peacock" locker give coral 2 and peacock 1.
    /// </summary>
    private void FillCardLockerCountByNameOnStart() {
        m_lockerCountByNameOnStart.Clear();
        for (int i = 0; i < m_cardLockers.Count; i++) {
            string name = m_cardLockers[i].m_name;
            if (!m_lockerCountByNameOnStart.ContainsKey(name)) {
                m_lockerCountByNameOnStart[name] = 1;
            }
            else {
                m_lockerCountByNameOnStart[name] = m_lockerCountByNameOnStart[name] + 1;
            }
        }
    }

    /// <summary>
    /// Each block caps a companion locker type by what its partner can use. It removes random
    /// companions until the cap holds, taking each one out of its local list and m_cardLockers and
    /// destroying its GameObject. Lockers marked m_notSkipableFromXml are never removed, and once
    /// only such lockers remain the loop stops, so the cap can stay unmet.
    /// </summary>
    private void RemoveNotNeededCardLockersOnStart() {
        // Broom Remover
        {
            // Brooms are trimmed only when at least one leaf row exists; with no rows they stay as
            // placed. With 2 rows and 5 brooms, 3 skipable brooms are removed.
            List<List<Card>> cardsWithAttachedLockers = BuildCardsWithAttachedLockerRows("leaf_card", true);
            if (cardsWithAttachedLockers.Count > 0) {
                List<CardsLocker> cardLockers = GetAllCardLockersByName("broom_leaf_remover");
                while (cardsWithAttachedLockers.Count < cardLockers.Count) {

                    // Random.Range with int arguments excludes the upper bound, so idx always
                    // indexes a live element.
                    int idx = Random.Range(0, cardLockers.Count);
                    CardsLocker locker = cardLockers[idx];
                    // A non-skipable pick just draws again. The TrueForAll check is what ends the
                    // loop when every remaining locker is non-skipable; without it the loop would
                    // never exit.
                    if (locker.m_notSkipableFromXml) {
                        if (cardLockers.TrueForAll(l => l.m_notSkipableFromXml)) {
                            break;
                        }
                        continue;
                    }

                    // Removal from the local list is what shrinks Count toward the cap. Removal
                    // from m_cardLockers keeps later lookups from seeing a destroyed locker.
                    cardLockers.Remove(locker);
                    m_cardLockers.Remove(locker);
                    Destroy(locker.gameObject);
                }
            }
        }

        // Peacock
        {
            // Hammers are capped at the number of peacocks: 1 peacock and 3 hammers lose 2. With
            // no peacocks, every skipable hammer is removed.
            List<CardsLocker> peacocks = GetAllCardLockersByName("peacock", false);
            List<CardsLocker> peacocksHammers = GetAllCardLockersByName("peacock_hammer");
            while (peacocksHammers.Count > peacocks.Count) {
                int idx = Random.Range(0, peacocksHammers.Count);
                CardsLocker locker = peacocksHammers[idx];
                if (locker.m_notSkipableFromXml) {
                    if (peacocksHammers.TrueForAll(l => l.m_notSkipableFromXml)) {
                        break;
                    }
                    continue;
                }

                peacocksHammers.Remove(locker);
                m_cardLockers.Remove(locker);
                Destroy(locker.gameObject);
            }
        }

        // Coral
        {
            // The cap here is total coral health, not coral count. For example, corals with health
            // 2 and 3 allow 5 fish, so 7 fish lose 2.
            List<CardsLocker> corals = GetAllCardLockersByName("coral", false);
            int corallsHealthSumm = 0;
            for (int i = 0; i < corals.Count; i++) {
                corallsHealthSumm += corals[i].m_health;
            }
            List<CardsLocker> coralFishes = GetAllCardLockersByName("coral_fish");
            while (coralFishes.Count > corallsHealthSumm) {
                int idx = Random.Range(0, coralFishes.Count);
                CardsLocker locker = coralFishes[idx];
                if (locker.m_notSkipableFromXml) {
                    if (coralFishes.TrueForAll(l => l.m_notSkipableFromXml)) {
                        break;
                    }
                    continue;
                }

                coralFishes.Remove(locker);
                m_cardLockers.Remove(locker);
                Destroy(locker.gameObject);
            }
        }

        // Lizzard
        {
            // The same rule as the coral block: food is capped at the summed health of all
            // lizards.
            List<CardsLocker> lizzards = GetAllCardLockersByName("lizzard", false);
            int lizzardsHealthSumm = 0;
            for (int i = 0; i < lizzards.Count; i++) {
                lizzardsHealthSumm += lizzards[i].m_health;
            }
            List<CardsLocker> lizzardsFoods = GetAllCardLockersByName("lizzard_food");
            while (lizzardsFoods.Count > lizzardsHealthSumm) {
                int idx = Random.Range(0, lizzardsFoods.Count);
                CardsLocker locker = lizzardsFoods[idx];
                if (locker.m_notSkipableFromXml) {
                    if (lizzardsFoods.TrueForAll(l => l.m_notSkipableFromXml)) {
                        break;
                    }
                    continue;
                }

                lizzardsFoods.Remove(locker);
                m_cardLockers.Remove(locker);
                Destroy(locker.gameObject);
            }
        }

        // crystal
        {
            // One random base is drawn for the whole board, and crystal i uses base + i.
            // Consecutive crystals therefore cycle through the three colour states: with base 41,
            // crystal 0 gives 41 % 3 = 2 (green), crystal 1 gives 0 (unchanged) and crystal 2
            // gives 1 (blue).
            int randomNum = Random.Range(0, 100);
            List<CardsLocker> crystals = GetAllCardLockersByName("crystal", false);
            if (crystals.Count > 0) {
                Dictionary<string, Sprite> crystalAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("crystal_atlased_images");
                for (int i = 0; i < crystals.Count; i++) {
                    ChangeCrystalColor(crystals[i], randomNum + i, crystalAtlasedImages);
                }
            }
        }
    }

    /// <summary>
    /// A remainder of 0 keeps the prefab's own sprites and glow, 1 makes the crystal blue and 2
    /// makes it green. Child names and atlas keys are built to match, for example child "crystal_4"
    /// gets atlas entry "crystal_green_4". Transform.Find returns null for a missing child, and the
    /// dictionary indexer throws for a missing key, so the prefab and atlas must contain every name
    /// built here.
    /// </summary>
    private void ChangeCrystalColor(CardsLocker crystal, int idx, Dictionary<string, Sprite> crystalAtlasedImages) {

        int colorNum = idx % 3;
        string color = "blue";
        if (colorNum == 0) {
            return;
        }
        else if (colorNum == 1) {
            color = "blue";
        }
        else {
            color = "green";
        }

        Transform main = crystal.transform.Find("root").Find("main");
        for (int i = 0; i <= 9; i++) {
            string cryStr = "crystal_" + i.ToString();
            string cryStrColor = "crystal_" + color + "_" + i.ToString();
            // Index 0 is the base sprite, which has no numeric suffix on either the child name or
            // the atlas key.
            if (i == 0) {
                cryStr = "crystal";
                cryStrColor = "crystal_" + color;
            }
            main.Find(cryStr).gameObject.GetComponent<Image>().sprite = crystalAtlasedImages[cryStrColor];
        }
        Transform destroyed = crystal.transform.Find("root").Find("destroyed");
        // Destroyed frames are numbered from 1 to 13, and there is no unsuffixed base frame.
        for (int i = 1; i <= 13; i++) {
            string cryStr = "crystal_destroyed_" + i.ToString();
            string cryStrColor = "crystal_destroyed_" + color + "_" + i.ToString();
            destroyed.Find(cryStr).gameObject.GetComponent<Image>().sprite = crystalAtlasedImages[cryStrColor];
        }

        // The glow is tinted by colour rather than given a sprite: blue is RGB (100, 100, 255) /
        // 255 and green is (100, 255, 100) / 255.
        if (color == "blue") {
            crystal.transform.Find("root").Find("crystal_glow").GetComponent<Image>().color = new Color(100/255.0f, 100 / 255.0f, 255 / 255.0f);
        }
        else if (color == "green") {
            crystal.transform.Find("root").Find("crystal_glow").GetComponent<Image>().color = new Color(100 / 255.0f, 255 / 255.0f, 100 / 255.0f);
        }
    }

    /// <summary>
    /// Runs only when m_levelChestId is -1 or 1. It raises the stored "no_ad_levels_count" (default
    /// 0) by one, writes it back as a string, and does so even on level 1, which then returns
    /// before any ad. The ad is requested only when GetDialogsCount(true) reports no dialogs. It is
    /// called from CardsUnfoldingOnStartFinished and again after the additional-task dialog closes,
    /// and each call adds to the counter.
    /// </summary>
    private void StartShowForceAdIfNeed() {
        if (m_levelChestId != -1 && m_levelChestId != 1) {
            return;
        }
        int noAdLevelsCount = Globals.gGameApp.User.GetIntFlag("no_ad_levels_count", 0);
        noAdLevelsCount++;
        Globals.gGameApp.User.SetFlag("no_ad_levels_count", noAdLevelsCount.ToString());
        if (m_levelId == 1) {
            return;
        }
        if (Globals.gGameApp.GetDialogsCount(true) == 0) {
            Globals.gGameApp.StartForceAdIfNeed();
        }
    }

    /// <summary>
    /// Order matters here. Lockers are told the unfold ended, undo bookkeeping is filled and motion
    /// blur is switched off before m_cardsUnfoldfinished is set, and the queued boosters and jokers
    /// are handled before the per-level tutorials. A dialog scheduled by the booster or joker steps
    /// sets m_wasTutorInThisLevel and so blocks the show-cards unlock.
    /// </summary>
    private void CardsUnfoldingOnStartFinished() {
        m_starsPanel.UnhideCrownMarkers();
        
        for (int i = 0; i < m_cardLockers.Count; i++) {
           m_cardLockers[i].CardsUnfoldingOnStartFinished();
        }
        FillNotCloseCardsAfterUndo();

        EditorCheckGameBoard();
        DisableMotionBlur();
        m_cardsUnfoldfinished = true;
		// A board with a geyser locker opens its upper cards as soon as the unfold ends.
		if (GetAllCardLockersByName("geyser", false).Count > 0) {
			OpenUpperCards(true, true);
		}
        UnhidePhoenixOveredOneOpenedCard();
        // Map id 1000, the same id the dragon tutorial branch checks, skips the ad attempt here.
        if (m_mapBackObjId != 1000) {
            StartShowForceAdIfNeed();
        }


        // Activates the booster lockers queued during setup. Bomb and rocket each show their
        // tutorial once per user, and the 1.1 s input block covers the 1.0 s dialog delay. The
        // list is cleared afterwards so a later call does not activate them again.
        for (int i = 0; i < m_boosterLockersToEnableAfterUnfold.Count; i++) {
            m_boosterLockersToEnableAfterUnfold[i].gameObject.SetActive(true);
            if (m_boosterLockersToEnableAfterUnfold[i].m_name == "booster_bomb_fx") {
                string wasBombTutorStr = Globals.gGameApp.User.GetFlag("was_bomb_tutor");
                if (wasBombTutorStr != "yes") {
                    Globals.gGameApp.User.SetFlag("was_bomb_tutor", "yes");
                    m_wasTutorInThisLevel = true;
                    LeanTween.delayedCall(1.0f, () => {
                        Globals.gGameApp.CreateTutorialDialog("bomb_tutor");
                    });
                    m_ignoreInputTimeLeft = 1.1f;
                }
            }
            else if (m_boosterLockersToEnableAfterUnfold[i].m_name == "booster_rocket_fx") {
                string wasRocketTutorStr = Globals.gGameApp.User.GetFlag("was_rocket_tutor");
                if (wasRocketTutorStr != "yes") {
                    Globals.gGameApp.User.SetFlag("was_rocket_tutor", "yes");
                    m_wasTutorInThisLevel = true;
                    LeanTween.delayedCall(1.0f, () => {
                        Globals.gGameApp.CreateTutorialDialog("rocket_tutor");
                    });
                    m_ignoreInputTimeLeft = 1.1f;
                }
            }
        }
        m_boosterLockersToEnableAfterUnfold.Clear();

        // The show-cards booster unlocks by itself once the other three boosters are available and
        // it is not. Nothing else may have scheduled a tutorial in this level first. The
        // "was_show_cards_tutor" flag is written but not read here; m_boosterShowCardsAvailable is
        // what keeps this from repeating.
        if (!m_wasTutorInThisLevel && m_boosterMixCardsAvailable && m_boosterRemoveCardsAvailable
            && m_boosterReplaceCardsAvailable && !m_boosterShowCardsAvailable) {
            Globals.gGameApp.User.SetFlag("was_show_cards_tutor", "yes");
            m_wasTutorInThisLevel = true;
            m_boosterShowCardsAvailable = true;
            CommonFunctions.SetButtonBoosterLockedState(m_boosterShowCardsButton, false);
            m_ignoreInputTimeLeft = 1.5f;
            LeanTween.delayedCall(1.0f, () => {
                Globals.gGameApp.CreateTutorialDialog("show_cards_booster");
            });
        }
        
        // Every queued card plays the joker animation, particle and sound. Only the first card
        // ever reaching the flag check schedules "joker_tutor", because the flag is set at once,
        // and the input block equals the 1.85 s delay.
        for (int i = 0; i < m_cardForMakeJockersAfterUnfold.Count; i++) {
            m_cardForMakeJockersAfterUnfold[i].StartMakeJockerAnim();
            SpawnJockerParticle(m_cardForMakeJockersAfterUnfold[i]);
            SoundsManager.Instance.PlaySound("use_joker");
            string wasJokerTutorStr = Globals.gGameApp.User.GetFlag("was_joker_tutor");
            if (wasJokerTutorStr != "yes") {
                Globals.gGameApp.User.SetFlag("was_joker_tutor", "yes");
                m_wasTutorInThisLevel = true;
                LeanTween.delayedCall(1.85f, () => {
                    Globals.gGameApp.CreateTutorialDialog("joker_tutor");
                });
                m_ignoreInputTimeLeft = 1.85f;
            }
        }
        m_cardForMakeJockersAfterUnfold.Clear();

        // Fades m_mapDarkFade's CanvasGroup alpha to 0.33 over 0.8 s.
        LeanTween.alphaCanvas(m_mapDarkFade.GetComponent<CanvasGroup>(), 0.33f, 0.8f);


        // Level tutorials run only while the stored result for this map and board is at or below
        // zero. The marker id is "map_board", with "_chest" added when a chest id is set: map 3,
        // board 1 gives "3_1", and with chest 2 it gives "3_1_2". Each branch other than map 1
        // board 1 and the dragon branch stores the id, so the same level does not repeat its
        // tutorial.
        if (Globals.gGameApp.User.GetLevelResult(m_mapBackObjId, Globals.gGameBoardId) <= 0) {
            string id = m_mapBackObjId.ToString() + "_" + Globals.gGameBoardId.ToString();
            if (m_levelChestId != -1) {
                id = id + "_" + m_levelChestId.ToString();
            }
            string tutorial_last_id = Globals.gGameApp.User.GetFlag("last_tutor_marker");
            if (id != tutorial_last_id) {

                // This branch opens the skip dialog without storing the marker, so it is offered
                // again each time this level starts while the result is still at or below zero.
                if (m_mapBackObjId == 1 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.CreateSkipTutorialAndFirstLevelsDialog();
                }
                else if ((m_mapBackObjId == 1 && Globals.gGameBoardId == 21) ||
                         (m_mapBackObjId == 2 && Globals.gGameBoardId == 21 &&
                         Globals.gGameApp.User.GetFlag("skip_tutor_and_levels") == "yes")) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    if (m_levelChestId == 1) {
                        LeanTween.delayedCall(1.1f, () => { 
                            Globals.gGameApp.CreateTutorialDialog("key_card_tutor");
                        });
                        // The 4 s input block runs well past the 1.1 s dialog delay. Most branches
                        // below pair a delay with a 3–4 s block in the same way, while branches
                        // that open the dialog at once set no block.
                        SetIgonreMouseInputTime(4.0f);
                    }
                    else if (m_levelChestId == 2) {
                        LeanTween.delayedCall(1.1f, () => { 
                            Globals.gGameApp.CreateTutorialDialog("key_card_tutor_2");
                        });
                        SetIgonreMouseInputTime(4.0f);
                    }

                }
                else if (m_mapBackObjId == 2 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    Globals.gGameApp.CreateTutorialDialog("holder_card_tutor");
                }
                else if (m_mapBackObjId == 3 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.1f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("swamp_card_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 4 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.1f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("stone_card_tutor");
                    });
                    SetIgonreMouseInputTime(4.0f);
                }
                else if (m_mapBackObjId == 5 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    Globals.gGameApp.CreateTutorialDialog("waterfall_card_tutor");
                }
                else if (m_mapBackObjId == 6 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.1f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("snow_card_tutor");
                    });
                    SetIgonreMouseInputTime(4.0f);
                }
                else if (m_mapBackObjId == 6 && Globals.gGameBoardId == 2) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    Globals.gGameApp.CreateTutorialDialog("snow_card_remover_tutor");
                }
                else if (m_mapBackObjId == 7 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.2f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("lava_card_tutor");
                    });
                    SetIgonreMouseInputTime(4.0f);
                }
                else if (m_mapBackObjId == 8 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.0f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("runa_tutor");
                    });
                    SetIgonreMouseInputTime(4.0f);
                }
                else if (m_mapBackObjId == 9 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(2.0f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("liana_tutor");
                    });
                    SetIgonreMouseInputTime(4.0f);

                }
                else if (m_mapBackObjId == 10 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    Globals.gGameApp.CreateTutorialDialog("swamp_slug_tutor");
                }
                else if (m_mapBackObjId == 11 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(2.0f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("broom_leaf_tutor");
                    });
                    SetIgonreMouseInputTime(4.0f);
                }
                else if (m_mapBackObjId == 12 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.5f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("flower_bee_tutor");
                    });
                    SetIgonreMouseInputTime(4.0f);
                }
                else if (m_mapBackObjId == 13 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.1f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("flashlight_tutor");
                    });
                    SetIgonreMouseInputTime(4.0f);
                }
                else if (m_mapBackObjId == 14 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.1f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("spice_card_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 15 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.1f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("portal_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 16 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.1f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("lizzard_big_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 16 && Globals.gGameBoardId == 4) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.1f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("lizzard_small_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 17 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.1f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("wineskin_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 18 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.8f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("crystal_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 19 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.8f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("crab_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 20 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.8f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("barrel_tutor_1");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 21 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.8f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("coral_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 22 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.8f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("geyser_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }
                else if (m_mapBackObjId == 23 && Globals.gGameBoardId == 1) {
                    Globals.gGameApp.User.SetFlag("last_tutor_marker", id);
                    LeanTween.delayedCall(1.8f, () => { 
                        Globals.gGameApp.CreateTutorialDialog("peacock_tutor");
                    });
                    SetIgonreMouseInputTime(3.0f);
                }


                else if (m_mapBackObjId == 1000 && m_dragonLevel) {
                    string wasDragonTutor = Globals.gGameApp.User.GetFlag("was_dragon_tutor");
                    if (wasDragonTutor != "yes") {
                        Globals.gGameApp.User.SetFlag("was_dragon_tutor", "yes");
                        LeanTween.delayedCall(1.1f, () => { 
                            Globals.gGameApp.CreateTutorialDialog("dragon_tutor_1");
                        });
                        SetIgonreMouseInputTime(3.0f);
                    }
                }
            }
        }

        // Only raises m_needFirstComboTutor; the flag itself is set wherever that tutorial is
        // actually shown.
        string wasComboTutorStr = Globals.gGameApp.User.GetFlag("was_combo_tutor");
        if (wasComboTutorStr != "yes") {
            m_needFirstComboTutor = true;
        }

        // The additional task dialog is skipped if any dialog, such as a tutorial opened at once
        // above, is already counted. Delayed tutorials are not open yet at this point.
        if (m_additionalTask != null) {
            if (Globals.gGameApp.GetDialogsCount() == 0) {
                Globals.gGameApp.CreateAdditionalLevelTaskDialog(m_additionalTask);
            }
        }
    }

    /// <summary>
    /// Retries the ad attempt 0.15 s after the task dialog closes, since an open dialog blocks
    /// StartShowForceAdIfNeed's ad request.
    /// </summary>
    public void AdditionalTaskDialogWasClosed() {
        LeanTween.delayedCall(0.15f, () => {
            StartShowForceAdIfNeed();
        });
    }

    /// <summary>
    /// Looks up the "CardsCamera" object by name on every call. GameObject.Find returns null when
    /// no active object has that name, and the chain then throws. blurAmount is the Standard Assets
    /// MotionBlur strength.
    /// </summary>
    private void EnableMotionBlur(float blurValue) {
        UnityStandardAssets.ImageEffects.MotionBlur motionBlur = GameObject.Find("CardsCamera").GetComponent<Camera>().GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>();
        motionBlur.enabled = true;
        motionBlur.blurAmount = blurValue;
    }

    private void DisableMotionBlur() {
        UnityStandardAssets.ImageEffects.MotionBlur motionBlur = GameObject.Find("CardsCamera").GetComponent<Camera>().GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>();
        motionBlur.enabled = false;
    }

	/// <summary>
	/// The card must be in m_cards; the result goes to myassert. The removal has to come before
	/// CheckIsColumnWasFullyRemoved so that the removed card counts as gone from its column.
	/// </summary>
	private void RemoveCardFromCardsList(Card card) {
		bool ok = m_cards.Remove(card);
		CommonFunctions.myassert(ok);

        OpenUpperCards(true, true);
        CheckIfLockerShouldStartMoveToOtherLocker();

        //поиск опустошенных колонок и разворачивание карт в таких колонках
        CheckIsColumnWasFullyRemoved();
    }

    /// <summary>
    /// Works only on dragon levels. A column counts as empty when none of the cards it stores are
    /// still in m_cards, and each such column is refilled. Refilling replaces the stored entries
    /// with live cards, so the same column is not refilled again on the next check.
    /// </summary>
    private void CheckIsColumnWasFullyRemoved() {
        if (!m_dragonLevel) {
            return;
        }
        for (int i = 0; i < m_cardColumns.Count; i++) {
            bool hasNoCardFromColumns = true;
            for (int k = 0; k < m_cardColumns[i].Count; k++) {
                if (m_cards.Contains(m_cardColumns[i][k])) {
                    hasNoCardFromColumns = false;
                    break;
                }
            }
            if (hasNoCardFromColumns) {
                CardsColumnWasFullyRemoved(i);
            }
        }
    }

    /// <summary>
    /// Sets m_needWaitMakeTestTurnTime to 10 s, then deals one new random card into each slot at
    /// the old card's stored position and angles. The new card replaces the old entry in
    /// m_cardColumns.
    /// </summary>
    private void CardsColumnWasFullyRemoved(int columnIdx) {
		m_needWaitMakeTestTurnTime = 10.0f;


		GameObject cardPrefab = Resources.Load("prefabs/cards/card") as GameObject;
        float timeOffset = 0.1f;
        for (int i = 0; i < m_cardColumns[columnIdx].Count; i++) {
            GameObject cardObj = Instantiate(cardPrefab);
            Card card = cardObj.GetComponent<Card>();
            card.Init(this);
            m_cards.Add(card);
            card.SetSuitAndNameFromXml("random_card");
            card.SetCardImageColor(Globals.gNotAvailableCardColor);
            cardObj.transform.SetParent(m_cardsLayer.transform);
            // Taking the deck's sibling index puts the new card in that place and moves the deck
            // one step later, so every new card sits just before the deck in the hierarchy.
            card.gameObject.transform.SetSiblingIndex(m_deck.transform.GetSiblingIndex());
            cardObj.transform.localPosition = m_cardColumns[columnIdx][i].m_posFromXml;
            cardObj.transform.localScale = new Vector3(1, 1, 1);
            cardObj.transform.localEulerAngles = m_cardColumns[columnIdx][i].m_anglesFromXml;
            card.m_posFromXml = m_cardColumns[columnIdx][i].m_posFromXml;
            card.m_anglesFromXml = m_cardColumns[columnIdx][i].m_anglesFromXml;
            m_cardColumns[columnIdx][i] = card;
            card.HideCardImages();
            // Starts are staggered by 0.1 s, and each card gets m_forceNotUpperCardTimeLeft set to
            // its start delay plus 0.5 s. With three cards the offsets are 0.1, 0.2 and 0.3,
            // timeOffset ends at 0.4, and the upper cards are reopened 1.05 s later.
            card.StartPlayFlyToFieldAnim(timeOffset);
            card.m_forceNotUpperCardTimeLeft = timeOffset + 0.5f;
            timeOffset += 0.1f;


        }
        // Sorting order is rebuilt from the hierarchy after all sibling changes, so the new cards
        // draw in their new order.
        SetCardsOrderInLayerFromSybling();
        LeanTween.delayedCall(timeOffset + 0.65f, () => {
            OpenUpperCards(true, true);
        });


        // The second dragon tutorial shows once per user, on the first column refill.
        string wasdragontutorial2 = Globals.gGameApp.User.GetFlag("was_dragon_tutor2");
        if (wasdragontutorial2 != "yes") {
            Globals.gGameApp.User.SetFlag("was_dragon_tutor2", "yes");
            LeanTween.delayedCall(1.9f, () => {
                Globals.gGameApp.CreateTutorialDialog("dragon_tutor_2");
            });
            SetIgonreMouseInputTime(3.0f);
        }
    }

    /// <summary>
    /// Adds frame time each frame while hints are wanted. Past 4 s the timer resets even when a
    /// dialog blocks the hint, so the next hint comes at least 4 s later. While
    /// m_needHintPossibleMoves is false the timer just stops and keeps its value.
    /// </summary>
    private void UpdateHintPossibleMoves() {
        if (!m_needHintPossibleMoves) {
            return;
        }
        m_timeFromHintPossibleMoves += Time.deltaTime;
        if (m_timeFromHintPossibleMoves > 4.0f) {
            m_timeFromHintPossibleMoves = 0;
            if (Globals.gGameApp.GetDialogsCountWithDontShowPossibleMovesProperty() == 0) {
                HintPossibleMoves();
            }
        }
    }

    /// <summary>
    /// Pulses twice within 1 s: up to 1.1 over 0.2 s, back down by 0.4 s, a pause, then up at 0.6 s
    /// and down by 1.0 s. The tweens are queued with delays, not chained.
    /// </summary>
    private void PlayGameObjectHintAnim(GameObject gameObj) {
        LeanTween.scale(gameObj, new Vector3(1.1f, 1.1f, 1), 0.2f);
        LeanTween.scale(gameObj, new Vector3(1, 1, 1), 0.2f).setDelay(0.2f);
        LeanTween.scale(gameObj, new Vector3(1.1f, 1.1f, 1), 0.2f).setDelay(0.6f);
        LeanTween.scale(gameObj, new Vector3(1, 1, 1), 0.2f).setDelay(0.8f);
    }

    /// <summary>
    /// Pulses every card that GetPossibleTurnCards returns for the deck's upper card. With no
    /// playable card it pulses the end-combo and end-hand objects instead, plus the first deck card
    /// if the deck is not empty.
    /// </summary>
    public void HintPossibleMoves() {
        List<Card> hintCardsPossibleTurn = GetPossibleTurnCards(m_deck.m_upperCardNameAnSuit);
        for (int i = 0; i < hintCardsPossibleTurn.Count; i++) {
            PlayGameObjectHintAnim(hintCardsPossibleTurn[i].gameObject);
        }
        if (hintCardsPossibleTurn.Count == 0) {
            PlayGameObjectHintAnim(m_deck.m_endComboObj);
            PlayGameObjectHintAnim(m_deck.m_endHandObj);
            if (m_deck.m_deckCardObjects.Count > 0) {
                PlayGameObjectHintAnim(m_deck.m_deckCardObjects[0].gameObject);
            }
        }
    }

    /// <summary>
    /// A locker counts as on top when no card at its sibling index or later intersects it. Later
    /// lockers also count, but only those with m_canCoverOtherLockers set. Any single intersection
    /// returns false at once.
    /// </summary>
    private bool IsUpperCardLocker(CardsLocker cardLocker) {
        int lockerIdx = cardLocker.gameObject.transform.GetSiblingIndex();
        for (int i = m_cards.Count - 1; i >= 0; i--) {
            int cardIdx = m_cards[i].gameObject.transform.GetSiblingIndex();
            if (cardIdx < lockerIdx) {
                continue;
            }
            if (cardLocker.IsIntersect(m_cards[i])) {
                return false;
            }
        }

        for (int i = 0; i < m_cardLockers.Count; i++) {
            if (m_cardLockers[i] == cardLocker) {
                continue;
            }
            if (!m_cardLockers[i].m_canCoverOtherLockers) {
                continue;
            }
            int lockerIdx2 = m_cardLockers[i].transform.GetSiblingIndex();
            if (lockerIdx2 < lockerIdx) {
                continue;
            }
            if (cardLocker.IsIntersect(m_cardLockers[i])) {
                return false;
            }
        }


        return true;
    }

}
