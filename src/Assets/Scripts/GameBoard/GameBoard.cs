/*
 * Runs the card game board: MakeStartAction loads the sprite atlases, builds the HUD and calls
 * RecreateBoardFromXml, which resets per-level state, parses the level, creates or reuses the deck
 * and fits the cards layer to the screen. RecreateBoard tears the current board down by fading
 * cards, lockers and the deck and destroying each when its fade ends, then rebuilds through a
 * delayed RecreateBoardFromXml. Layout comes from the Globals screen size and HUD scale. The
 * m_cardsLayerScale set by ScaleCardsLayerIfNeed is shared by the deck back, the dark overlay,
 * info strings and locker particles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public partial class GameBoard : BaseBoard {

    private GameObject m_hudLayer;
    public GameObject m_cardsLayer;
    public GameObject m_beforeCardsLayerDarkImageObj;
    private GameObject m_optionsButton;

    GameObject m_activeInfoString;

    public bool m_dragonLevel;

    bool m_wasCreatedDragonHud;

    public GameObject m_dragon;

    bool m_wasSkipedTutorAndFirstLevels;

    GameObject m_finaleCarouselParticleObj;

    GameObject m_hudTopBack;

    /// <summary>
    /// Uniform scale of the cards layer. ScaleCardsLayerIfNeed assigns it only when the level does
    /// not fit the screen, and other code divides by it, so it must stay non-zero.
    /// </summary>
    public float m_cardsLayerScale = 1.0f;

    /// <summary>
    /// Card count passed to GameDeck.Init whenever a new deck is created.
    /// </summary>
    int m_deckCardsCountOnStart = 15;

    float m_selectLevelButtonsMaxShift = 306.0f;
    float m_selectLevelButtonsMinShift = -4350.0f;

    bool m_optionsButtonsShown;
    bool m_wasStartedNotPassedLevel;
    public int m_crownValueOnStartLevel;

    bool m_inCheckBarellyIntersectCards;

    int m_enabledBoosterInLevelStartDialogCount;

    GameObject m_mapDarkFade;

    int m_noPossibleMovesTurnCount;
    /// <summary>
    /// Set to a random value by BuildMaxNoMovesCountValue on each board rebuild.
    /// </summary>
    int m_maxNoMovesCount;

    public float m_ignoreUndoTimeLeft;
    public bool m_needHintPossibleMoves;
    float m_timeFromHintPossibleMoves;

    bool m_needUndoTutor;

    /// <summary>
    /// Reset to 0 on every RecreateBoardFromXml.
    /// </summary>
    int m_buyCardsUseId;

    bool m_wasTutorInThisLevel;

    GameObject m_deckBack;

    /// <summary>
    /// Fades out and destroys everything on the cards layer except the dark overlay, then schedules
    /// a rebuild once the fades are done.
    /// </summary>
    public void RecreateBoard() {

         m_wasSkipedTutorAndFirstLevels = false;

        // In a chest level, ids 2 and 3 start a map background animation, the id is saved as the
        // previous one and reset to 1. Example: id 3 fires "backmove2", sets prev to 3 and id to
        // 1.
        if (m_levelChestId != -1) {
            if (m_levelChestId == 2) {
               m_mapBackObj.GetComponent<Animator>().SetTrigger("backmove3");
            } else
            if (m_levelChestId == 3) {
               m_mapBackObj.GetComponent<Animator>().SetTrigger("backmove2");
            }
            m_levelChestPrevTimeId = m_levelChestId;
            m_levelChestId = 1;
        }

        // The level tester always sets Time.timeScale to 10, but raises gGamePlaySpeedMult to 10
        // only in super speed, which also shortens hideTime and the rebuild delay below.
        if (Globals.gLevelTesterInfo.m_active) {
            if (Globals.gLevelTesterInfo.m_superSpeed) {
                Globals.gGamePlaySpeedMult = 10.0f;
            }
            Time.timeScale = 10.0f;
        }

        m_cardsUnfoldfinished = false;

        // Example: multiplier 1 gives a 0.6 s fade and 10 s of ignored mouse input; multiplier 10
        // gives 0.06 s and 1 s. The input block covers the fade and the rebuild.
        float hideTime = 0.6f / Globals.gGamePlaySpeedMult;
         SetIgonreMouseInputTime(10.0f / Globals.gGamePlaySpeedMult);

        // Every child of the cards layer is collected. Whatever is not removed from this list
        // below is destroyed at once at the end, while cards, lockers and the deck are destroyed
        // only after their fade.
        List<GameObject> destroyedObjs = new List<GameObject>();

        for (int i = 0, cnt = m_cardsLayer.transform.childCount; i < cnt; i++) {
            destroyedObjs.Add(m_cardsLayer.transform.GetChild(i).gameObject);
        }

        // The overlay survives because RecreateBoardFromXml re-parents and reuses it.
        destroyedObjs.Remove(m_beforeCardsLayerDarkImageObj);

        for( int i = 0; i < m_cards.Count; i ++ ) {
            Card card = m_cards[i];
            // Fading cards stop taking raycasts, so they cannot be clicked while they disappear.
            card.DisablePhisicsForRaycast();
            // alphaCanvas needs a CanvasGroup, so one is added when the card has none.
            CanvasGroup canvasGroup = card.gameObject.GetComponent<CanvasGroup>();
            if (!canvasGroup) {
                canvasGroup = card.gameObject.AddComponent<CanvasGroup>();
            }

            destroyedObjs.Remove(card.gameObject);

            // The lambda captures the per-iteration local card, so each completion destroys its
            // own object.
            LeanTween.alphaCanvas(canvasGroup, 0.0f, hideTime)
                    .setOnComplete(() => {
                        GameObject.Destroy(card.gameObject);
                    });
        }

        // The list is emptied now, before the objects are gone, so the rebuild starts from an
        // empty list.
        m_cards.Clear();

        for( int i = 0; i < m_cardLockers.Count; i ++ ) {
            CardsLocker cardLocker = m_cardLockers[i];
            // The looped sound and particles are stopped so they do not outlive the fading locker.
            cardLocker.StopLockerLoopedSound();
            cardLocker.DisablePhisicsForRaycast();
            destroyedObjs.Remove(cardLocker.gameObject);

            CommonFunctions.StopAllParticleSystems(cardLocker.gameObject, hideTime);

            // Lockers must already carry a CanvasGroup; unlike cards, none is added here.
            LeanTween.alphaCanvas(cardLocker.GetComponent<CanvasGroup>(), 0.0f, hideTime)
                    .setOnComplete(() => {
                        GameObject.Destroy(cardLocker.gameObject);
                    });
        }

        m_cardLockers.Clear();

        {
            CanvasGroup canvasGroup = m_deck.gameObject.GetComponent<CanvasGroup>();
            if (!canvasGroup) {
                canvasGroup = m_deck.gameObject.AddComponent<CanvasGroup>();
            }

            // The GameObject is held in a local because m_deck is set to null below, before the
            // fade completes.
            GameObject deckGameObject = m_deck.gameObject;
            destroyedObjs.Remove(deckGameObject);

            LeanTween.alphaCanvas(canvasGroup, 0.0f, hideTime)
                    .setOnComplete(() => {
                        GameObject.Destroy(deckGameObject);
                    });
        }

        // RecreateBoardFromXml creates a fresh deck afterwards unless it is called for the next
        // chest level.
        m_deck.RemoveCardsOnRecreateBoard();
        m_deck = null;

        // Leftover objects are expected to be inactive; myassert flags any active one, and all are
        // destroyed.
        for (int i = 0; i < destroyedObjs.Count; i++) {
            if (destroyedObjs[i].activeSelf) {
                CommonFunctions.myassert(false);
            }
            GameObject.Destroy(destroyedObjs[i]);
        }

        // The rebuild waits for the fade plus 0.3 s, scaled by speed: at multiplier 1 it runs
        // after 0.9 s.
        LeanTween.delayedCall(hideTime + 0.3f / Globals.gGamePlaySpeedMult, () => {
            RecreateBoardFromXml();
        });
    }

    
    /// <summary>
    /// The card area is 1494 units tall; the free height is the screen minus 174 and 252 unit HUD
    /// strips scaled by gNeedHudScale. Example: height 1600, HUD scale 1 gives 1174 free and scale
    /// 1174/1494 ≈ 0.786. If the default width times that scale is still wider than the screen, the
    /// scale becomes the width ratio instead.
    /// </summary>
    void ScaleCardsLayerIfNeed() {
        float cardsLayerHeight = 1494.0f;

        float spaceHeight = Globals.gGameHeight - (174.0f * Globals.gNeedHudScale) - (252.0f * Globals.gNeedHudScale);

        if (cardsLayerHeight > spaceHeight) {
            m_cardsLayerScale = spaceHeight / cardsLayerHeight;
        }

        float widthApr = Globals.gDefaultGameWidth * m_cardsLayerScale;

        if (widthApr > Globals.gGameWidth) {
            m_cardsLayerScale = (float)Globals.gGameWidth / (float)Globals.gDefaultGameWidth;
        }

        // Only a changed scale moves the deck to its recomputed position and puts the deck back 80
        // scaled units to its left at z 0, scaled the same way; both objects must exist here.
        if (m_cardsLayerScale != 1.0f) {
            m_cardsLayer.transform.localScale = new Vector3(m_cardsLayerScale, m_cardsLayerScale, m_cardsLayerScale);

            
            Vector3 gameDeckPos = CalcGameDeckPosition();
            m_deck.gameObject.transform.position = gameDeckPos;

            gameDeckPos.z = 0;
            gameDeckPos.x -= 80.0f * m_cardsLayerScale;
            m_deckBack.transform.position = gameDeckPos; 
        
            m_deckBack.transform.localScale = new Vector3(m_cardsLayerScale, m_cardsLayerScale, m_cardsLayerScale);
        }
    }

     /// <summary>
     /// When seasonal effects are on, the "new_year_snow" child of the map background is detached
     /// before Destroy, which in Unity only takes effect at the end of the frame, so Find no longer
     /// sees it meanwhile.
     /// </summary>
     void RemoveNewYearParticelsIfNeed() {
        if (Globals.gNewYearEffects) {
            Transform newYearParticles = m_mapBackObj.transform.Find("new_year_snow");
            if (newYearParticles != null) {
                newYearParticles.SetParent(null);
                GameObject.Destroy(newYearParticles.gameObject);
            }
        }
    }

    /// <summary>
    /// Resets per-level state, parses the level, builds the deck, scales the layer and starts the
    /// stars panel. With nextChestLevel true it keeps the existing deck and skips the heart cost,
    /// the pass check and the level start report.
    /// </summary>
    void RecreateBoardFromXml(bool nextChestLevel = false) {

        // Frees assets left unreferenced by the previous board.
        Resources.UnloadUnusedAssets();

        m_buyCardsUseId = 0;

        // Difficulty is read first because BuildMaxNoMovesCountValue depends on it.
        m_levelDifficulty = Globals.gGameApp.User.GetLevelDifficulty();        
        BuildMaxNoMovesCountValue();

        MusicManager.Instance.m_needMusicVolumeMult2 = 1.0f;
        EnableMotionBlur(0.4f);
        CreateMapBackDarkColorObj();

        // A real level costs one heart unless the unlimited hearts timer is running; tester mode
        // costs nothing and refreshes the tester text.
        if (!Globals.gLevelTesterInfo.m_active) {
            if (!nextChestLevel) {
                if (Globals.gGameApp.User.m_unlimitedHeartsTimeLeft <= 0) {
                    Globals.gGameApp.User.DecreaseHeart();
                }
            }
        } else {
            UpdateTestLevelText();
        }

        m_wasTutorInThisLevel = false;

        m_ignoreInputTimeLeft = 0.0f;
        m_needSkipFixedUpdatesCnt = 2;

        m_wasOpenUpperCardsOnStart = false;

        m_gameplayFinsihed = false;
        m_wasCreateLevelWinDialog = false;
        m_cardsUnfoldfinished = false;

        m_aciveComboLenght = 0;
        m_scores = 0;
        m_notCloseCardsOAfterUndo.Clear();
        m_undoInfo.Clear();
        m_randomCardNames.Clear();

        // DetachChildren empties the cards layer; the overlay is put back, made fully transparent
        // and disabled so each level starts without the dark fade.
        m_cardsLayer.transform.DetachChildren();
        m_beforeCardsLayerDarkImageObj.transform.SetParent(m_cardsLayer.transform);
        m_beforeCardsLayerDarkImageObj.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        m_beforeCardsLayerDarkImageObj.SetActive(false);
        
        // Set when this level has no positive result yet; this method does not clear it.
        if (!nextChestLevel) {
            if (Globals.gGameApp.User.GetLevelResult(m_mapBackObjId, Globals.gGameBoardId) <= 0) {
                m_wasStartedNotPassedLevel = true;
            }
        }


        // The steps below read m_cards and m_cardLockers, so parsing comes first;
        // GetForceOpenedDeckCardNameOnStart, used for the deck, reads m_cardLockers[0].
        ParseXml();
        SetCardsAnimatorSpeedMult(Globals.gGamePlaySpeedMult);

        HideCardsOnStartGameBoard();

        CreateAdditionalTaskIfNeed();

        CreateDragonIfNeed();

        // A new deck is made from the prefab, placed at CalcGameDeckPosition and faded in from 0
        // over 0.9 s. A next chest level reuses the old deck, which must be re-parented because
        // DetachChildren removed it.
        if (!nextChestLevel) {
            //Create game deck
            GameObject deckObj = GameObject.Instantiate(Resources.Load("prefabs/deck") as GameObject);
            deckObj.transform.SetParent(m_cardsLayer.transform);
            deckObj.transform.position = CalcGameDeckPosition();
            deckObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            m_deck = deckObj.GetComponent<GameDeck>();
            m_deck.Init(this, m_deckCardsCountOnStart, GetForceOpenedDeckCardNameOnStart());

            CanvasGroup canvasGroup = m_deck.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0.0f;
            LeanTween.alphaCanvas(canvasGroup, 1.0f, 0.9f);
        } else {
            m_deck.transform.SetParent(m_cardsLayer.transform);
            m_deck.NextChestLevelStarted();
        }

        // Scaling runs after the deck exists because ScaleCardsLayerIfNeed moves m_deck.
        ScaleCardsLayerIfNeed();

        // The overlay sits inside the scaled layer, so the screen size is divided by the scale and
        // padded by 4. Example: width 1080 at scale 0.8 gives 1350 + 4 = 1354.
        m_beforeCardsLayerDarkImageObj.GetComponent<RectTransform>().sizeDelta 
          = new Vector2(((float)Globals.gGameWidth / m_cardsLayerScale) + 4,   ((float)Globals.gGameHeight / m_cardsLayerScale) + 4);


        // Locker particle systems are scaled to match the cards layer.
        for (int i = 0; i < m_cardLockers.Count; i++) {
            CommonFunctions.ApplayScaleToPSObjects(m_cardLockers[i].gameObject, m_cardsLayerScale);
        }

        m_starsPanel.Init(m_cards.Count, this);
        m_starsPanel.WasRecreateBoard(m_cards.Count);

        
        if (m_levelChestId != -1) {
            m_starsPanel.HideStarsInChestLevel();
        }
        m_deck.ApplayGameSpeedMultipler();

        // Only a freshly started level is reported as started and may enable an offer.
        if (!nextChestLevel) {
            Globals.gGameApp.User.LevelStarted(m_mapBackObjId, Globals.gGameBoardId);
            Globals.gGameApp.EnableOfferIfNeed();
        }
    }


    /// <summary>
    /// Does nothing in levels without an additional task.
    /// </summary>
    void UpdateAdditionalTaskInfo() {
        if (m_additionalTask == null) {
            return;
        }

        m_additionalTask.UpdateVisualization();
    }

    #region Visualisations
    /// <summary>
    /// Finds the "difficulty_level_info" label or creates it once (size 50, white, centred, 300x50
    /// at y -450) and reuses it on later calls. In tester mode the text is emptied.
    /// </summary>
    void UpdateDifficultyInfo() {
        if (m_overCardsAndHudLayer == null) {
            return;
        }

        Transform textLabel = m_overCardsAndHudLayer.transform.Find("difficulty_level_info");

        Text textComponent = null;

        if (!textLabel) {
            GameObject obj = new GameObject("difficulty_level_info");
            textComponent = obj.AddComponent<Text>();
            textComponent.fontSize = 50;
            textComponent.transform.SetParent(m_overCardsAndHudLayer.transform);
            textComponent.transform.localPosition = new Vector3(0.0f, -450.0f, 0.0f);
            textComponent.font = Globals.gSimpleFont;
            textComponent.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);

            textComponent.alignment = TextAnchor.MiddleCenter;

            textComponent.resizeTextForBestFit = true;
            textComponent.resizeTextMaxSize = 50;

            obj.GetComponent<RectTransform>().sizeDelta = new Vector2(300.0f, 50.0f);
            obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        } else {
            textComponent = textLabel.gameObject.GetComponent<Text>();
        }

        if (Globals.gLevelTesterInfo.m_active) {
            textComponent.text = string.Empty;
        } else {
            textComponent.text = Globals.gGameApp.User.GetDifficultyString();
        }
    }


    /// <summary>
    /// Same find-or-create pattern as the difficulty label, but as wide as the screen and 310 tall,
    /// showing the tester info string at the same position.
    /// </summary>
    void UpdateTestLevelText() {
        if (m_overCardsAndHudLayer == null) {
            return;
        }

        Transform textLabel = m_overCardsAndHudLayer.transform.Find("test_level_info");

        Text textComponent = null;

        if (!textLabel) {
            GameObject obj = new GameObject("test_level_info");
            textComponent = obj.AddComponent<Text>();
            textComponent.fontSize = 50;
            textComponent.transform.SetParent(m_overCardsAndHudLayer.transform);
            textComponent.transform.localPosition = new Vector3(0.0f, -450.0f, 0.0f);
            textComponent.font = Globals.gSimpleFont;
            textComponent.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);

            textComponent.alignment = TextAnchor.MiddleCenter;

            textComponent.resizeTextForBestFit = true;
            textComponent.resizeTextMaxSize = 50;

            obj.GetComponent<RectTransform>().sizeDelta = new Vector2(Globals.gGameWidth, 310.0f);
            obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        } else {
            textComponent = textLabel.gameObject.GetComponent<Text>();
        }

        textComponent.text = Globals.gLevelTesterInfo.GetInfoString();  
    }

    /// <summary>
    /// The field is cleared at once so a new info string can be created while the old one still
    /// fades out for 0.5 s and is then destroyed. With no active string it only asserts and
    /// returns.
    /// </summary>
    void HideInfoString() {
        if (m_activeInfoString == null) {
            CommonFunctions.myassert(false);
            return;
        }

        GameObject infoStringObj = m_activeInfoString;
        m_activeInfoString = null;

        LeanTween.alphaCanvas(infoStringObj.GetComponent<CanvasGroup>(), 0.0f, 0.5f)
            .setOnComplete(
                () => {
                    infoStringObj.transform.SetParent(null);
                    Destroy(infoStringObj);
                });
    }

    /// <summary>
    /// Expects no active info string; the check only asserts and creation still goes ahead.
    /// </summary>
    void CreateInfoString(int textId) {
        if (m_activeInfoString != null) {
            CommonFunctions.myassert(false);
        }

        GameObject prefab = Resources.Load<GameObject>("Prefabs/GameBoard/info_string");

        m_activeInfoString = GameObject.Instantiate(prefab);

        m_activeInfoString.transform.SetParent(m_overCardsAndHudLayer.transform);
        m_activeInfoString.transform.localScale = new Vector3(m_cardsLayerScale, m_cardsLayerScale, 1.0f);
        // Example: height 1920 at scale 1 places the string at y -960 + 410 = -550, in front at z
        // -10.
        m_activeInfoString.transform.localPosition = new Vector3(0.0f, -Globals.gGameHeight / 2 + m_cardsLayerScale * 410.0f, -10.0f);

        // The text is looked up by id and passed through AddSpacesForJapanesLangStr before
        // display.
        m_activeInfoString.transform.Find("text_label").GetComponent<Text>().text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText((textId)));

        CanvasGroup canvasGroup = m_activeInfoString.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0.0f;

        LeanTween.alphaCanvas(canvasGroup, 1.0f, 0.5f);


    }


    #endregion
     
    #region Additional task
    /// <summary>
    /// Adds a task only on map 1000 with the global flag set, and never in a dragon level.
    /// Otherwise m_additionalTask stays null.
    /// </summary>
    void CreateAdditionalTaskIfNeed() {
        m_additionalTask = null;

        if ((m_mapBackObjId == 1000) && (Globals.gNeedAdditionalTaskInAdventureLevels)) {
            
            if (m_dragonLevel) {
                return;
            }

            m_additionalTask = new LevelAdditionalTask();
            // The saved task for board N sits at index N-1. Example: board 3 needs at least 3
            // saved entries and reads index 2.
            if ((Globals.gActiveAdventure != null) && (Globals.gActiveAdventure.m_levelAdditionalTasksInfo.Count > (Globals.gGameBoardId - 1))) {
                m_additionalTask.InitFromSaveString(Globals.gActiveAdventure.m_levelAdditionalTasksInfo[Globals.gGameBoardId - 1]);
            } else {
                // Fallback when no saved task exists: Range with int bounds excludes the upper
                // one, so this gives 2 or 3 tasks, and the assert flags the missing entry.
                int tasksCount = UnityEngine.Random.Range(2, 4);
                m_additionalTask.Init(tasksCount);
                CommonFunctions.myassert(false);
            }


            // The prefab is picked by the task's value count, e.g. "level_additional_task_3". It
            // is created once and reused on later rebuilds, placed 215 HUD-scaled units below the
            // top edge.
            if(m_additionalTaskVisualization == null) {
                GameObject prefab = Resources.Load("prefabs/GameBoard/level_additional_task_" + m_additionalTask.m_values.Count) as GameObject;
                m_additionalTaskVisualization = GameObject.Instantiate(prefab);
                m_additionalTaskVisualization.transform.SetParent(m_overCardsAndHudLayer.transform);
                m_additionalTaskVisualization.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1);
                m_additionalTaskVisualization.transform.localPosition = new Vector3(0, Globals.gGameHeight / 2 - (215.0f * Globals.gNeedHudScale), 0);
            }
            m_additionalTask.SetVisualizationObject(this, m_additionalTaskVisualization);
            UpdateAdditionalTaskInfo();

        }
    }
    #endregion

    /// <summary>
    /// On the first board of map 3 or 14, while it is still unpassed, the opening deck card is
    /// derived from the card on the first locker via GetForceNearCard plus a random suit. In all
    /// other cases, including missing lockers or cards, m_forceOpenedCardInDeckName is returned.
    /// </summary>
    public string GetForceOpenedDeckCardNameOnStart() {
        
            if(Globals.gGameApp.User.GetLevelResult(m_mapBackObjId, Globals.gGameBoardId) <= 0) {
            if ((m_mapBackObjId == 3 && Globals.gGameBoardId == 1) || (m_mapBackObjId == 14 && Globals.gGameBoardId == 1)) {
                if (m_cardLockers.Count >= 1) {
                    Card cardOnLoker = m_cardLockers[0].AttachedCard;
                    if (cardOnLoker) {
                        // card has type X_Y, where X - rang, Y - suit
                        return CommonFunctions.GetForceNearCard(cardOnLoker.m_name) + "_" + GetRandomCardSuit();
                    } else {
                        CommonFunctions.myassert(false);
                    }
                } else {
                    CommonFunctions.myassert(false);
                }
            }
        }
        
        return m_forceOpenedCardInDeckName;

    }

    public int m_levelDifficulty;
    
    /// <summary>
    /// Range with int bounds excludes the upper one. Example: difficulty 0 gives 3 or 4; difficulty
    /// 2 gives 5 or 6.
    /// </summary>
    void BuildMaxNoMovesCountValue() {
        m_maxNoMovesCount = UnityEngine.Random.Range(3 + m_levelDifficulty, 3 + m_levelDifficulty + 2);
    }

    //-----------------------------------------------------
    // Use this for initialization
     void Start() {
        // Registers this board as the app's active board and hides "BlackBarsLayer" when it
        // exists.
        m_type = BoardType.GAME_BOARD;
        Globals.gGameApp.m_board = this;
        DisableMotionBlur();

        BaseInitAction();

        GameObject blackBarsLayer = GameObject.Find("BlackBarsLayer");
        if (blackBarsLayer != null) {
            blackBarsLayer.SetActive(false);
        }
    }

    int m_updateCnt;

    /// <summary>
    /// Atlases are loaded before Init and the HUD buttons are built. The screen fades in from full
    /// black to clear, and the board is built last, after the tutorial and hint flags are set.
    /// </summary>
    public override void MakeStartAction() {

        m_needSkipFixedUpdatesCnt = 2;

        m_mapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("map_atlased_images");
        m_gameboardAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("gameboard_atlased_images");
        m_dialogsAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("dialogs_atlased_images");
        
        Globals.gGameApp.LoadFairyLoseObj();

        Init();


        CreateHudButtons(); 

        UpdateAbilitiesCountText();

        Globals.gGameApp.SetFadeAlpha(1.0f);
        Globals.gGameApp.StartFadeToAlpha(0.0f);

        Globals.gLastLevelInfo.m_mapBackId = m_mapBackObjId;
        // The last level info is refreshed only when the board id changes, and a negative stored
        // result is clamped to 0.
        if (Globals.gLastLevelInfo.m_levelId != Globals.gGameBoardId) {
            Globals.gLastLevelInfo.m_levelId = Globals.gGameBoardId;
            Globals.gLastLevelInfo.m_prevResult = Globals.gGameApp.User.GetLevelResult(m_mapBackObjId, Globals.gGameBoardId);
            if (Globals.gLastLevelInfo.m_prevResult < 0) {
                Globals.gLastLevelInfo.m_prevResult = 0;
            }
        }

        // Possible-move hints are turned on only for unpassed boards 2 and 3 of map 1.
        if (m_mapBackObjId == 1) {
            if (Globals.gGameBoardId == 2 || Globals.gGameBoardId == 3) {
                if (Globals.gGameApp.User.GetLevelResult(m_mapBackObjId, Globals.gGameBoardId) <= 0) {
                    m_needHintPossibleMoves = true;
                }
            }
        }

        // The undo tutorial stays pending until the user flag reads "yes".
        if (Globals.gGameApp.User.GetFlag("was_undo_tutor") != "yes") {
            m_needUndoTutor = true;
        }

        RecreateBoardFromXml();
        Globals.gGameApp.CacheWinDialogPrefab();
    }

    

    #region Batch combining
    /// <summary>
    /// Reset to 0 on every board rebuild.
    /// </summary>
    float m_ignoreInputTimeLeft;

    #region Skip tutor and first levels
    bool m_wasShownSkipTipText;

    
    #endregion

    #endregion

    #region Boosters

    bool m_needFirstComboTutor;

#region In deck combinations

    List<Card> m_cardForMakeJockersAfterUnfold = new List<Card>();

#endregion


#endregion

    #region Chest Level
    /// <summary>
    /// -1 marks a non-chest level; RecreateBoard turns ids 2 and 3 back into 1.
    /// </summary>
    public int m_levelChestId = -1;
    public int m_levelChestPrevTimeId = -1;
    #endregion

    GameObject m_mapBackObj;
    int m_mapBackObjId = 1;

    public int m_flyFromDeckCardsCountLeft;


    /// <summary>
    /// Takes Globals.gGameBoardId when the component is constructed and is sent with the
    /// end-of-level report.
    /// </summary>
    int m_levelId = Globals.gGameBoardId;

    public int m_scores;

    public int m_aciveComboLenght;
    int m_lastTimeProceedComboLenght;

    
    bool m_wasOpenUpperCardsOnStart;

    public bool m_cardsUnfoldfinished;

    
#region test level
    bool m_waitRecreateTestBoard;
    public float m_needWaitMakeTestTurnTime;
#endregion

#region Level Win
    public bool m_gameplayFinsihed;

    public bool m_wasCreateLevelWinDialog;
#endregion

#region Visualisations

    LevelAdditionalTask m_additionalTask;
    GameObject m_additionalTaskVisualization;

#endregion

    /// <summary>
    /// Stops the looped sound of each locker.
    /// </summary>
    public override void StopLoopedSounds() {
        for(int i = 0; i < m_cardLockers.Count; i ++) {
            m_cardLockers[i].StopLockerLoopedSound();
        }
    }

    GameObject m_cheatsButton;
    GameObject m_testLevelButton;
    GameObject m_testLevelSuperSpeedButton;

    GameObject m_cheatsPassLevelButton;
    GameObject m_cheatsLoseLevelButton;

    public GameObject m_boosterShowCardsButton;
    public GameObject m_boosterReplaceCardsButton;
    public GameObject m_boosterRemoveCardsButton;
    public GameObject m_boosterMixCardsButton;


    bool m_boosterShowCardsAvailable = true;
    bool m_boosterReplaceCardsAvailable = true;
    bool m_boosterRemoveCardsAvailable = true;
    bool m_boosterMixCardsAvailable = true;

    Text m_boosterShowCardsText;
    Text m_boosterReplaceCardsText;
    Text m_boosterRemoveCardsText;
    Text m_boosterMixCardsText;

    public GameObject m_overCardsAndHudLayer;
    bool m_inCheatsPassLevelMode;

    public Dictionary<string, Sprite> m_mapAtlasedImages;
    public Dictionary<string, Sprite> m_gameboardAtlasedImages;
    public Dictionary<string, Sprite> m_dialogsAtlasedImages;

    #region delete card mode
    bool m_inDeleteCardMode;

    CardsLocker m_activeBroomLeafRemover;


#endregion

	public List<Card> m_cards = new List<Card>();

    public GameDeck m_deck;

    List<List<Card>> m_cardColumns = new List<List<Card>>();

    public List<CardsLocker> m_cardLockers = new List<CardsLocker>();

    Dictionary<string, int> m_lockerCountByNameOnStart = new Dictionary<string, int>();

    public GameStarPanel m_starsPanel;

    string m_forceOpenedCardInDeckName;

    List<string> m_randomCardNames = new List<string>();

    /// <summary>
    /// Cleared on every board rebuild together with the other per-level lists.
    /// </summary>
    List<UndoInfo> m_undoInfo = new List<UndoInfo>();
    public int m_cardNotInComboScores = Globals.gCardNotInComboScores;

    List<CardsLocker> m_boosterLockersToEnableAfterUnfold = new List<CardsLocker>();

    List<Card> m_notCloseCardsOAfterUndo = new List<Card>();

    /// <summary>
    /// Reports the level end with the star count derived from the current score, plus map id, level
    /// id, difficulty and the crown value at level start.
    /// </summary>
    public void SendEndProgressionEventToDevToDev(bool success) {
        
        int collectedStarsCount = m_starsPanel.GetCollectedStarsCount(m_scores);
        DevToDevRealization.EndProgressionEvent(m_mapBackObjId, m_levelId, success, collectedStarsCount, m_levelDifficulty, m_crownValueOnStartLevel);
    }

}
