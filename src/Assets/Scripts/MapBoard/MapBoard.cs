/*
 * Runs the map screen: it builds the HUD, a horizontal strip of level icons for the active
 * location, and a carousel of location frames shown in select-back mode. Update drives everything
 * after start-up: it counts down the input lock, turns mouse drags into strip shifts that snap to
 * an icon on release, eases the background parallax toward the strip's target shift, and
 * dispatches delayed button presses. ButtonPress only records the pressed object and plays its
 * press animation; UpdateDelayedButtonPress acts on it once the timer runs out. MakeStartAction
 * must load the atlas dictionaries before Init, because Init and CreateLevelsButtons index them by
 * sprite name. Returning from a level, CreateLevelsButtons replays star, chest and task animations
 * from Globals.gLastLevelInfo, then opens follow-up dialogs one at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Uses inherited members that are not declared here: m_timeToHandleDelayedButtonPress and
/// m_delayedButtonPressObject, which hold the pending press, m_layersToBlockRaycast, m_gyroCahnged,
/// m_locationPresentationProccess and m_overDlgFadeImage. Back id 1000 marks the adventure location
/// throughout, and code that branches on it skips the previous/next location buttons and the
/// cross-location level numbering.
/// </summary>
public class MapBoard : BaseBoard {
    private GameObject m_hudLayer;
    private GameObject m_backLayer;
    private GameObject m_beforeBackLayer;
    private GameObject m_optionsButton;
    private GameObject m_rouletteButton;
    private GameObject m_mapButton;
    /// <summary>
    /// When set, UpdateOpenMaxAvailableLevelStartDialogIfNeed opens the start dialog for
    /// m_maxAvailableLevel as soon as no dialog is open. StartMoveLevelToNextAfterNewStars sets it
    /// when other dialogs must come first.
    /// </summary>
    public bool m_needOpenMaxAvailableLevelStartDialogAfterCloseAllDialogs;
    private int m_updateCnt;
    /// <summary>
    /// Last alpha target given to the previous-location button. SetPrevLocationBtnAlpha compares
    /// against it, so a new 0.6 s fade starts only when the target actually changes, not on every
    /// strip update.
    /// </summary>
    private float m_prevLocationButtonNeedAlpha;
    private GameObject m_prevLocationButton;
    private LTDescr m_prevLocaitionBtnAlphaTween;
    /// <summary>
    /// Same role as m_prevLocationButtonNeedAlpha, for the next-location button.
    /// </summary>
    private float m_nextLocationButtonNeedAlpha;
    private GameObject m_nextLocationButton;
    private LTDescr m_nextLocaitionBtnAlphaTween;
    private GameObject m_cheatsLoadLevelButton;
    private GameObject m_cheatsButton;
    private GameObject m_cheatsDeleteProgressButton;
    private GameObject m_cheatsAllButton;
    /// <summary>
    /// Set to the last new star's delay plus 3 s when stars are awarded on the level just before
    /// the current one. While it is positive, UpdateDelayedButtonPress still lets level-icon
    /// presses through during an input lock.
    /// </summary>
    private float m_inFlyStarsAndMoveActiveLevelIconProccesTimeLeft;
    /// <summary>
    /// Set once stars start flying from a level icon to the chest. While it is true,
    /// UpdateActiveOfferButton does not open the store dialog on its own.
    /// </summary>
    private bool m_wasFlyStarsFromLevelIconToChest;
    /// <summary>
    /// Number of stars still in flight to the chest. The chest counter text and animation subtract
    /// it so the total grows as each star lands. UpdateLockMouseInputTime keeps input locked while
    /// it is above zero.
    /// </summary>
    private int m_startFlyToChestCount;
    private GameObject m_chestButton;
    private Animator m_chestIconAnimator;
    public GameObject m_adventureButton;
    public GameObject m_adventureButtonDragon;
    public GameObject m_adventureButtonCompas;
    public GameObject m_taskButton;
    private GameObject m_activeOfferButton;
    private GameObject m_buyHeartsButton;
    private GameObject m_buyCoinsButton;
    private HudTopHearts m_hudTopHearts;
    private HudTopCoins m_hudTopCoins;
    private GameObject m_flyToChestStarParticle;
    private GameObject m_activeLevelParticle;
    /// <summary>
    /// Number of location frames holding a miniature image. UpdateSelectBackButtonsVisible unloads
    /// off-screen miniatures only while this is above 6.
    /// </summary>
    private int m_loadedSelectBackMiniaturesCount;
    /// <summary>
    /// Atlas dictionary loaded for the miniatures most recently drawn. It is reloaded only when a
    /// frame needs a different prefab, whose name is kept in
    /// m_mapMiniaturesAtlasedImagesPrefabName.
    /// </summary>
    private Dictionary<string, Sprite> m_mapMiniaturesAtlasedImages;
    /// <summary>
    /// Horizontal offset of the location carousel. Frame i sits at this shift plus i times (frame
    /// width + 20), so 0 centres the first location.
    /// </summary>
    private float m_selectMapBackButtonsShift;
    private bool m_inSelectMapBackMode;
    private GameObject m_locationNameTextObj;
    private GameObject m_locationStarsCountObj;
    private GameObject m_ribbonStarImageObj;
    private LTDescr m_ribbonStarImageAlphaTween;
    /// <summary>
    /// Level icons in level order, index i being level i + 1. The chest or dragon icon, when
    /// present, is last. m_selectLevelButtonsTextLables must hold one label per icon at the same
    /// index.
    /// </summary>
    private List<GameObject> m_selectLevelButtons = new List<GameObject>();
    /// <summary>
    /// Text labels detached from the level icons by UpdateLevelsButtonsPosAndScale. They are
    /// positioned, faded and destroyed separately from the icons.
    /// </summary>
    private List<GameObject> m_selectLevelButtonsTextLables = new List<GameObject>();
    /// <summary>
    /// Location frames of the carousel, one per map back plus a final coming-soon frame.
    /// </summary>
    private List<GameObject> m_selectBackButtons = new List<GameObject>();
    private string m_mapMiniaturesAtlasedImagesPrefabName = string.Empty;
    /// <summary>
    /// Stars text last shown under the location name. The stars object is rebuilt only when the new
    /// text differs from this.
    /// </summary>
    private string m_locationStarsCountDrawText = string.Empty;
    /// <summary>
    /// Starts at -1, so the first SetLocationName call always builds the name text.
    /// </summary>
    private int m_locationNameId = -1;
    /// <summary>
    /// Clamp range for the level strip's shift. The maximum is fixed. The minimum is replaced in
    /// CreateLevelsButtons from the level count of the active location.
    /// </summary>
    private float m_selectLevelButtonsMaxShift = 306;
    private float m_selectLevelButtonsMinShift = -4350 * Globals.gNeedHudScale;
    /// <summary>
    /// Mouse movement since the previous frame while the button is held. Only x is used to move the
    /// strip or carousel, and its sign picks the fling direction.
    /// </summary>
    private Vector3 m_lastSwipeDelta = new Vector3(0.0f, 0.0f, 0.0f);
    /// <summary>
    /// Mouse position at the previous frame of a drag. It is reset on press and after an input lock
    /// ends so no jump is added.
    /// </summary>
    private Vector3 m_prevMouseMovePos = new Vector3(0.0f, 0.0f, 0.0f);
    /// <summary>
    /// Mouse position where the current press began. It measures how far a drag has moved when
    /// deciding whether a press still counts as a click.
    /// </summary>
    private Vector3 m_startMouseDragPos = new Vector3(0.0f, 0.0f, 0.0f);
    /// <summary>
    /// Time since the last frame with horizontal movement. A release within 0.15 s of movement
    /// counts as a fling.
    /// </summary>
    private float m_timeFromLastSwipe;
    /// <summary>
    /// Current offset of the level strip. It is applied to icon positions by
    /// UpdateLevelsButtonsPosAndScale.
    /// </summary>
    private float m_selectLevelButtonsShift;
    /// <summary>
    /// Target offset of the level strip, equal to the current offset while dragging. The background
    /// parallax eases toward this value, not toward the current offset.
    /// </summary>
    private float m_selectLevelButtonsNeedShift;
    private int m_activeBackId = 1;
    /// <summary>
    /// Drag direction: 0 while no drag is under way, otherwise 1 for right or -1 for left. It is
    /// fixed by the first horizontal move and cleared after the release is handled.
    /// </summary>
    private int m_selectLevelButtonsShiftDirection;
    private float m_timeFromSwipeFingerUp = 999.0f;
    /// <summary>
    /// Time the parallax target has differed from the strip's target. UpdateBackParralaxShift waits
    /// 0.25 s of it before starting a new tween.
    /// </summary>
    private float m_timeFromLevelButtonsShiftWasChanged;
    /// <summary>
    /// Pixels per second of the last horizontal move, computed as |dx| divided by the time since
    /// the previous move. Fling strength is derived from it.
    /// </summary>
    private float m_lastSwipeMoveSpeed;
    /// <summary>
    /// One-based index of the first level not yet reached. It is one past the last level when every
    /// level has a result, and 0 when the previous location's last level has a negative result.
    /// </summary>
    private int m_maxAvailableLevel = 1;
    /// <summary>
    /// Parallax target the running tween was started toward. It prevents restarting the tween while
    /// the target is unchanged.
    /// </summary>
    private float m_backParralaxShiftMoveTo;
    private Dictionary<string, Vector3> m_mapBackObjectsInitPos = new Dictionary<string, Vector3>();
    /// <summary>
    /// Seconds the current drag has been moving. Level-icon presses are ignored once it passes 0.5
    /// s.
    /// </summary>
    private float m_timeInSwipeProcess;
    /// <summary>
    /// True from the first horizontal move of a press until its release is handled.
    /// </summary>
    private bool m_inSwipeProcces;
    /// <summary>
    /// Running tween of the background parallax value. It is cancelled before a new one starts and
    /// when select-back mode opens.
    /// </summary>
    private LTDescr moveBackTweenDesc;
    private LTDescr m_selectLevelsButtonsTweenDesc;
    private LTDescr m_selectMapBackTweenDesc;
    /// <summary>
    /// Marks that a press stopped a snap tween. The release then snaps again even without a drag,
    /// so the strip does not stay between two icons.
    /// </summary>
    private bool m_wasCanceledButtonMoveTweenByMouseDown;
    /// <summary>
    /// Seconds left during which mouse input and button presses are ignored. Methods that start a
    /// fade or long animation set it.
    /// </summary>
    private float m_lockMouseInputTime;
    /// <summary>
    /// Instance of the active location's background prefab under m_backLayer. It is destroyed and
    /// replaced on each location switch.
    /// </summary>
    private GameObject m_mapBackObj;
    public Dictionary<string, Sprite> m_mapAtlasedImages;
    public Dictionary<string, Sprite> m_gameboardAtlasedImages;
    public Dictionary<string, Sprite> m_mapSelectBackAtlasedImages;

    /// <summary>
    /// Unity start hook. It marks this board as the map board and registers it as the app's current
    /// board before BaseInitAction, then hides BlackBarsLayer if the scene has one.
    /// </summary>
    void Start() {
        m_type = BoardType.MAP_BOARD;
        Globals.gGameApp.m_board = this;
        BaseInitAction();
        GameObject go = GameObject.Find("BlackBarsLayer");
        if (go != null) {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Loads the map, gameboard and select-back sprite dictionaries before Init, which indexes them
    /// by name. After building, the fade is set fully opaque and faded to zero so the map is
    /// revealed.
    /// </summary>
    public override void MakeStartAction() {
        Globals.gCausticSprites.Clear();
        m_mapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("map_atlased_images");
        m_gameboardAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("gameboard_atlased_images");
        m_mapSelectBackAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("map_select_back_atlased_images");
        Init();
        Globals.gGameApp.SetFadeAlpha(1.0f);
        Globals.gGameApp.StartFadeToAlpha(0.0f);
        MusicManager.Instance.m_needMusicVolumeMult2 = 1.0f;
        // Reports a map-start custom event and the inventory count through DevToDevRealization.
        DevToDevRealization.CustomEvent("map_started");
        DevToDevRealization.ReportInventoryCount();
        Globals.gGameApp.EnableOfferIfNeed();
    }

    /// <summary>
    /// Loads the particle prefab once; StartFlyStartToChest instantiates a copy of it on every star
    /// flying to the chest.
    /// </summary>
    void Awake() {
        m_flyToChestStarParticle = Resources.Load("prefabs/MapBoard/fly_to_chest_ps") as GameObject;
    }

    /// <summary>
    /// Returns true when the "after_more_games" counter reaches a threshold of 10 plus 5 for each
    /// more-games click flag set to "yes". With two flags set the threshold is 20; with all three
    /// it is 25.
    /// </summary>
    private bool IsNeedMoreGameDialogOnStart() {
        User user = Globals.gGameApp.User;
        int needCnt = 10;
        if (user.GetFlag("more_games_click_emerland") == "yes") {
            needCnt += 5;
        }
        if (user.GetFlag("more_games_click_tripeak") == "yes") {
            needCnt += 5;
        }
        if (user.GetFlag("more_games_click_mahjong") == "yes") {
            needCnt += 5;
        }
        if (user.GetIntFlag("after_more_games", 0) >= needCnt) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true when the stored "update_str" differs from Globals.gUpdateString and level 15 of
    /// location 1 has a positive result. A player without that result gets the new value stored and
    /// false returned, so the dialog is not shown to them for this value.
    /// </summary>
    private bool IsNeedUpdateInfoDialog() {
        int lastUpdateString = Globals.gGameApp.User.GetIntFlag("update_str", 0);
        if (Globals.gUpdateString != lastUpdateString) {
            if (Globals.gGameApp.User.GetLevelResult(1, 15) <= 0) {
                Globals.gGameApp.User.SetFlag("update_str", Globals.gUpdateString.ToString());
                return false;
            }
            return true;
        }
        return false;
    }

    public override void UpdateHeartsCountText() {
        m_hudTopHearts.UpdateTexts();
    }

    /// <summary>
    /// Ends the adventure. It clears Globals.gActiveAdventure and the saved adventure info, slides
    /// the adventure button left by half the game width over 1 s, then destroys it. If the
    /// adventure location is on screen, it fades to dark and switches to the highest available
    /// location.
    /// </summary>
    public void MakeAdventureTimeLeftAction() {
        Globals.gActiveAdventure = null;
        Globals.gGameApp.User.DeleteAdventureInfo(false);
        if (m_adventureButton == null) {
            CommonFunctions.myassert(false);
            return;
        }
        Vector3 posWhenHidden = m_adventureButton.transform.localPosition;
        posWhenHidden.x -= Globals.gGameWidth / 2;
        // The compass and dragon references are dropped at once, so
        // UpdateAdventureButtonDragonCompasVisible does nothing during the slide-out.
        m_adventureButtonCompas = null;
        m_adventureButtonDragon = null;
        LeanTween.moveLocal(m_adventureButton, posWhenHidden, 1.0f).setOnComplete(() => {
            GameObject.Destroy(m_adventureButton);
            m_adventureButton = null;
        });
        if (m_activeBackId == 1000) {
            // Input stays locked for 1 s while the dark fade covers the location swap. The swap
            // runs after the fade time returned by StartFadeDlgDarkColorTo.
            m_lockMouseInputTime = 1.0f;
            float fadeTime = Globals.gGameApp.StartFadeDlgDarkColorTo(1.0f);
            LeanTween.delayedCall(fadeTime, () => {
                SetActiveBackId(CommonFunctions.GetMaxAvailableBackId());
                Globals.gGameApp.StartFadeDlgDarkColorTo(0.0f);
            });
        }
    }

    /// <summary>
    /// Formats the task's remaining seconds into three ranges. For example, 93780 s gives 26 hours,
    /// shown as "1 &lt;text 720&gt;02 &lt;hours&gt;". 5400 s gives "1 &lt;hours&gt;30 &lt;text
    /// 724&gt;". Under an hour, ConvertFloatToTimeStr formats the seconds.
    /// </summary>
    public void UpdateTaskTimeLeftText() {
        if (Globals.gActiveTask == null) {
            return;
        }
        if ((m_taskButton == null)) {
            return;
        }
        int timeLeft = (int)(Globals.gActiveTask.m_activeTimeLeft);
        int hourCnt = timeLeft / 3600;
        if (hourCnt >= 24) {
            int daysCnt = (hourCnt / 24);
            int hourToSetOnDay = hourCnt - (daysCnt * 24);
            CommonFunctions.SetButtonText(m_taskButton, daysCnt + " " + Globals.gGameApp.GetGameText(720) + hourToSetOnDay.ToString("D2") + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT));
        } else if (hourCnt >= 1) {
            // Minutes within the hour: total minutes minus whole hours times 60. For 5400 s that
            // is 90 - 60 = 30, printed as two digits.
            int mitsLeft = ((int)(timeLeft / (float)60)) - hourCnt * 60;
            CommonFunctions.SetButtonText(m_taskButton, hourCnt + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT) + mitsLeft.ToString("D2") + " " + Globals.gGameApp.GetGameText(724));
        } else {
            CommonFunctions.SetButtonText(m_taskButton, CommonFunctions.ConvertFloatToTimeStr(timeLeft));
        }
    }

    /// <summary>
    /// Same day and hour format as the task button for 24 h or more. From 1 h up it uses
    /// ConvertFloatToTimeHourMinitsSecondsStr, and under an hour ConvertFloatToTimeStr.
    /// </summary>
    public void UpdateAdventureTimeLeftText() {
        if (Globals.gActiveAdventure == null) {
            return;
        }
        if ((m_adventureButton == null)) {
            return;
        }
        int timeLeft = (int)(Globals.gActiveAdventure.m_activeTimeLeft);
        int hourCnt = timeLeft / 3600;
        if (hourCnt >= 24) {
            int daysCnt = (hourCnt / 24);
            int hourToSetOnDay = hourCnt - (daysCnt * 24);
            CommonFunctions.SetButtonText(m_adventureButton, daysCnt + " " + Globals.gGameApp.GetGameText(720) + hourToSetOnDay.ToString("D2") + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT));
        } else if (hourCnt >= 1) {
            CommonFunctions.SetButtonText(m_adventureButton, CommonFunctions.ConvertFloatToTimeHourMinitsSecondsStr(timeLeft));
        } else {
            CommonFunctions.SetButtonText(m_adventureButton, CommonFunctions.ConvertFloatToTimeStr(timeLeft));
        }
    }

    /// <summary>
    /// Shows game text 592 when a free spin is ready (time at or below zero). Under an hour it uses
    /// ConvertFloatToTimeStr. Otherwise it shows hours and two-digit minutes, for example 4500 s as
    /// "1 &lt;hours&gt;15 &lt;text 724&gt;".
    /// </summary>
    public void UpdateRouletteFreeSpinTimeText() {
        if (m_rouletteButton == null) {
            return;
        }
        float timeLeft = Globals.gGameApp.User.m_timeToFreeSpin;
        if (timeLeft <= 0.0f) {
            CommonFunctions.SetButtonText(m_rouletteButton, Globals.gGameApp.GetGameText(592));
        } else if (timeLeft < 3600.0f) {
            CommonFunctions.SetButtonText(m_rouletteButton, CommonFunctions.ConvertFloatToTimeStr(timeLeft));
        } else {
            int hourLeft = (int)(timeLeft / 3600.0f);
            int mitsLeft = ((int)(timeLeft / (float)60)) - hourLeft * 60;
            CommonFunctions.SetButtonText(m_rouletteButton, hourLeft + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT) + mitsLeft.ToString("D2") + " " + Globals.gGameApp.GetGameText(724));
        }
    }

    public void UpdateActiveOfferButtonTimeLeftText() {
        if (!m_activeOfferButton) {
            return;
        }
        if (Globals.gActiveOffer == null) {
            return;
        }
        Transform tl = m_activeOfferButton.transform.Find("text_label");
        int timeLeft = (int)(Globals.gActiveOffer.m_workTimeLeft);
        // A negative remaining time is shown as zero, not as a negative count.
        if (timeLeft < 0) {
            timeLeft = 0;
        }
        int hourCnt = timeLeft / 3600;
        if (hourCnt >= 24) {
            int daysCnt = (hourCnt / 24);
            int hourToSetOnDay = hourCnt - (daysCnt * 24);
            CommonFunctions.SetButtonText(m_activeOfferButton, daysCnt + " " + Globals.gGameApp.GetGameText(720) + hourToSetOnDay.ToString("D2") + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT));
        } else if (hourCnt >= 1) {
            int mitsLeft = ((int)(timeLeft / (float)60)) - hourCnt * 60;
            CommonFunctions.SetButtonText(m_activeOfferButton, hourCnt + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT) + mitsLeft.ToString("D2") + " " + Globals.gGameApp.GetGameText(724));
        } else {
            CommonFunctions.SetButtonText(m_activeOfferButton, CommonFunctions.ConvertFloatToTimeStr(timeLeft));
        }
    }

    /// <summary>
    /// Runs every frame from Update. When the offer asks for its dialog, no stars are flying to the
    /// chest and no dialog is open, it opens the store dialog and clears the request. It also
    /// creates the offer button once the offer exists.
    /// </summary>
    private void UpdateActiveOfferButton() {
        if (Globals.gActiveOffer != null) {
            if (Globals.gActiveOffer.m_needShowOfferDialog && !m_wasFlyStarsFromLevelIconToChest && Globals.gGameApp.GetDialogsCount(false) == 0) {
                Globals.gGameApp.CreateStoreDialog();
                // The offer is checked again after CreateStoreDialog before its flag is cleared.
                if (Globals.gActiveOffer != null) {
                    Globals.gActiveOffer.m_needShowOfferDialog = false;
                }
            }
            if ((m_activeOfferButton == null) && (Globals.gActiveOffer != null)) {
                CreateOfferButtonIfNeed(true);
            }
        }
        // When the offer is gone but its button remains, the button slides right by the game width
        // over 1 s and is destroyed at the end. The field is cleared at once so a new offer can
        // create a new button. The closure holds its own reference so the new button is not the
        // one destroyed.
        if ((Globals.gActiveOffer == null) && (m_activeOfferButton != null)) {
            Vector3 posWhenHide = m_activeOfferButton.transform.localPosition;
            posWhenHide.x += Globals.gGameWidth;
            GameObject buttonObj = m_activeOfferButton;
            LeanTween.moveLocal(m_activeOfferButton, posWhenHide, 1.0f).setEase(LeanTweenType.easeInOutCirc).setOnComplete(() => {
                GameObject.Destroy(buttonObj);
            });
            m_activeOfferButton = null;
        }
    }

    /// <summary>
    /// Slides the task button off to the right and then replaces it. The next task keeps the
    /// current task's type as its skip type. Its difficulty is one higher if the task is complete
    /// and one lower if not, clamped to 1..3: difficulty 3 completed stays 3, difficulty 1 failed
    /// stays 1. With no active task the defaults are COLLECT_SUIT_CLUBS and 1.
    /// </summary>
    public void SmoothHideTaskButton() {
        if (m_taskButton == null) {
            CommonFunctions.myassert(false);
            return;
        }
        Vector3 posWhenHidde = m_taskButton.transform.localPosition;
        posWhenHidde.x += Globals.gGameWidth;
        GameObject buttonObj = m_taskButton;
        // The field is cleared before the tween so other code sees no task button during the
        // slide-out. The local copy is what gets moved and destroyed.
        m_taskButton = null;
        GameTaskType needSkipType = GameTaskType.COLLECT_SUIT_CLUBS;
        int needDiff = 1;
        if (Globals.gActiveTask != null) {
            needSkipType = Globals.gActiveTask.m_type;
            needDiff = Globals.gActiveTask.m_difficulty;
            if (Globals.gActiveTask.IsTaskComplete()) {
                needDiff++;
            } else {
                needDiff--;
            }
            needDiff = CommonFunctions.Clamp(needDiff, 1, 3);
        }
        // Only when the slide finishes are the active task cleared and a new task and button
        // created, sliding in from the right.
        LeanTween.moveLocal(buttonObj, posWhenHidde, 1.0f).setEase(LeanTweenType.easeInOutCirc).setOnComplete(() => {
            Globals.gActiveTask = null;
            GameObject.Destroy(buttonObj);
            CreateTaskButtonIfNeed(true, needSkipType, needDiff);
        });
    }

    /// <summary>
    /// Per-frame driver. Nothing runs during the app's post-transfer delay, and only the base
    /// update runs during a transfer. The lock timer is updated before mouse input so a lock ending
    /// this frame resets the drag origin before the drag is read.
    /// </summary>
    public override void Update() {
        if (Globals.gGameApp.m_afterTransfertEndDelay > 0.0f) {
            return;
        }
        base.Update();

        if (Globals.gGameApp.IsTransfertTo()) {
            return;
        }

        m_updateCnt++;
        UpdateLockMouseInputTime();
        UpdateMouseInput();
        UpdateBackParralaxShift();
        UpdateDelayedButtonPress();
        UpdateOpenMaxAvailableLevelStartDialogIfNeed();
        UpdateActiveOfferButton();
        // Reapplies the parallax to the background when the global shift has not reached the
        // strip's target, or when m_gyroCahnged is set. That flag is cleared once applied.
        if ((Globals.gBackParralaxShift != m_selectLevelButtonsNeedShift) || m_gyroCahnged) {
            CommonFunctions.ApplayLevelButtonsShiftToBackParalax(m_mapBackObj, m_activeBackId, Globals.gBackParralaxShift, m_selectLevelButtonsMinShift, m_selectLevelButtonsMaxShift);
            m_gyroCahnged = false;
        }
    }

    /// <summary>
    /// Opens the current level's start dialog once every dialog has closed, if
    /// StartMoveLevelToNextAfterNewStars asked for it. On a regular location the request stays
    /// pending while that level already has a positive result.
    /// </summary>
    private void UpdateOpenMaxAvailableLevelStartDialogIfNeed() {
        if (m_needOpenMaxAvailableLevelStartDialogAfterCloseAllDialogs && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
            if (m_activeBackId == 1000) {
                if (m_maxAvailableLevel == CommonFunctions.GetLevelsInLocationCount(m_activeBackId) + 1) {
                    CommonFunctions.myassert(false); //adventure chest is not openned but not all levels are holded
                    return;
                }
            } else {
                int prevResult = Globals.gGameApp.User.GetLevelResult(m_activeBackId, m_maxAvailableLevel);
                if (prevResult > 0) {
                    return;
                }
            }
            m_needOpenMaxAvailableLevelStartDialogAfterCloseAllDialogs = false;
            // Input is locked for the same 1.4 s the dialog is delayed. The dialog count is
            // checked again at the end because another dialog may have opened meanwhile.
            m_lockMouseInputTime = 1.4f;
            LeanTween.delayedCall(1.4f, () => {
                if (Globals.gGameApp.GetDialogsCount(false) == 0) {
                    CreateLevelStartDialog(m_activeBackId, m_maxAvailableLevel);
                }
            });
        }
    }

    /// <summary>
    /// Counts down the input lock. When it has run out but stars are still flying to the chest, it
    /// is re-armed at 0.01 s, so input stays locked until the last star lands.
    /// </summary>
    private void UpdateLockMouseInputTime() {
        if (m_lockMouseInputTime <= 0) {
            if (m_startFlyToChestCount > 0) {
                m_lockMouseInputTime = 0.01f;
            }
            return;
        }
        m_lockMouseInputTime -= Time.deltaTime;
        // On the frame the lock expires with the button held, the drag origin and swipe state are
        // reset to the current mouse position. Any snap tween of the strip or carousel is
        // cancelled, so movement made during the lock is not applied as one jump.
        if ((m_lockMouseInputTime < 0.0f) && Input.GetMouseButton(0)) {
            m_prevMouseMovePos = Input.mousePosition;
            m_startMouseDragPos = Input.mousePosition;
            m_lastSwipeDelta.x = 0.0f;
            m_lastSwipeDelta.y = 0.0f;
            m_lastSwipeDelta.z = 0.0f;
            m_timeFromLastSwipe = 0.0f;
            if (m_selectLevelsButtonsTweenDesc != null) {
                LeanTween.cancel(m_selectLevelsButtonsTweenDesc.id);
                m_selectLevelsButtonsTweenDesc = null;
            }
            if (m_selectMapBackTweenDesc != null) {
                LeanTween.cancel(m_selectMapBackTweenDesc.id);
                m_selectMapBackTweenDesc = null;
            }
        }
    }

    /// <summary>
    /// Stores the level and location in Globals.gGameBoardId and Globals.gMapBackdId, then opens
    /// the buy-cards dialog in its non-lose mode. It asserts and does nothing when that dialog is
    /// already open.
    /// </summary>
    private void CreateLevelStartDialog(int mapBackId, int levelId) {
        if (Globals.gGameApp.GetDialog(DialogTypes.BUY_CARDS_DIALOG)) {
            CommonFunctions.myassert(false);
            return;
        }
        Globals.gGameBoardId = levelId;
        Globals.gMapBackdId = mapBackId;
        BuyCardsDialog newDialog = Globals.gGameApp.CreateDialog("buy_cards_dialog", 0.0f).GetComponent<BuyCardsDialog>();
        newDialog.Init(0, null);
        newDialog.SwitchToLoseDialogMode(false);
    }

    /// <summary>
    /// Called after the adventure chest prize is taken. The target location is read before the fade
    /// starts. The adventure button fades out over 0.5 s and is destroyed, and after the dark fade
    /// the map switches to that location.
    /// </summary>
    public void AdventureChestPrizeTaken() {
        int maxBackIdAfterChestPrize = CommonFunctions.GetMaxAvailableBackId();
        m_lockMouseInputTime = 1.0f;
        float fadeTime = Globals.gGameApp.StartFadeDlgDarkColorTo(1.0f);
        if (m_adventureButton != null) {
            LeanTween.alphaCanvas(m_adventureButton.GetComponent<CanvasGroup>(), 0.0f, 0.5f).setOnComplete(() => {
                GameObject.Destroy(m_adventureButton);
                m_adventureButton = null;
                m_adventureButtonCompas = null;
                m_adventureButtonDragon = null;
            });
        }
        LeanTween.delayedCall(fadeTime, () => {
            SetActiveBackId(maxBackIdAfterChestPrize);
            Globals.gGameApp.StartFadeDlgDarkColorTo(0.0f);
        });
    }

    /// <summary>
    /// Shows info text 726 with no adventure and 595 when its time has run out. Otherwise it fades
    /// to dark and switches between the adventure location and the highest available location,
    /// depending on which is active.
    /// </summary>
    private void WasClickOnAdventureButton() {
        if (Globals.gActiveAdventure == null) {
            Globals.gGameApp.CreateInfoDialog(726);
            return;
        }
        if (Globals.gActiveAdventure.m_activeTimeLeft <= 0) {
            Globals.gGameApp.CreateInfoDialog(595);
            return;
        }
        int transfertToBackId = 1000;
        if (m_activeBackId == 1000) {
            transfertToBackId = CommonFunctions.GetMaxAvailableBackId();
        }
        m_lockMouseInputTime = 1.0f;
        float fadeTime = Globals.gGameApp.StartFadeDlgDarkColorTo(1.0f);
        LeanTween.delayedCall(fadeTime, () => {
            SetActiveBackId(transfertToBackId);
            Globals.gGameApp.StartFadeDlgDarkColorTo(0.0f);
        });
    }

    /// <summary>
    /// Hit test for the tutorial: converts the mouse to world space and checks it against a
    /// rectangle of the button's sizeDelta centred on its world position. On a hit it queues the
    /// task button as a delayed press with a 1.01 s timer, as ButtonPress would.
    /// </summary>
    public bool CheckClickOnTaskButtonForTutor() {
        Vector3 mworldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector3 taskPoint = m_taskButton.transform.position;
        Vector3 taskBtnSize = (Vector3)(m_taskButton.GetComponent<RectTransform>().sizeDelta);
        if ((mworldPoint.x > taskPoint.x - taskBtnSize.x / 2.0f) && (mworldPoint.x < taskPoint.x + taskBtnSize.x / 2.0f)
            && (mworldPoint.y > taskPoint.y - taskBtnSize.y / 2.0f) && (mworldPoint.y < taskPoint.y + taskBtnSize.y / 2.0f)) {
            m_timeToHandleDelayedButtonPress = 1.01f; //nasty code, should be able to handle this with new dialog flow
            m_delayedButtonPressObject = m_taskButton;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same hit test and delayed press as CheckClickOnTaskButtonForTutor, for the adventure button.
    /// </summary>
    public bool CheckClickOnAdventureButtonForTutor() {
        Vector3 mworldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector3 advPoint = m_adventureButton.transform.position;
        Vector3 advBtnSize = (Vector3)(m_adventureButton.GetComponent<RectTransform>().sizeDelta);
        if ((mworldPoint.x > advPoint.x - advBtnSize.x / 2.0f) && (mworldPoint.x < advPoint.x + advBtnSize.x / 2.0f)
            && (mworldPoint.y > advPoint.y - advBtnSize.y / 2.0f) && (mworldPoint.y < advPoint.y + advBtnSize.y / 2.0f)) {
            m_timeToHandleDelayedButtonPress = 1.01f; //nasty code, should be able to handle this with new dialog flow
            m_delayedButtonPressObject = m_adventureButton;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Dispatches the press that ButtonPress recorded once its timer reaches zero. The pending
    /// object is cleared before dispatch so each press is handled once. Level icons, location
    /// frames and then the HUD buttons are checked in that order, and the first match returns.
    /// </summary>
    private void UpdateDelayedButtonPress() {
        if (m_timeToHandleDelayedButtonPress <= 0) {
            return;
        }
        m_timeToHandleDelayedButtonPress -= Time.deltaTime;
        if (m_timeToHandleDelayedButtonPress > 0) {
            return;
        }
        GameObject pressedButton = m_delayedButtonPressObject;
        m_delayedButtonPressObject = null;
        bool wasCanceled = false;
        // A press that matures during an input lock is dropped. The one exception is a level icon
        // pressed while the star-flight process is still running.
        if (m_lockMouseInputTime > 0) {
            wasCanceled = true;
            if ((m_selectLevelButtons.IndexOf(pressedButton) > -1) && (m_inFlyStarsAndMoveActiveLevelIconProccesTimeLeft > 0)) {
                wasCanceled = false;
            }
        }
        if (!wasCanceled) {
            for (int i = 0; i < m_selectLevelButtons.Count; ++i) {
                if (m_selectLevelButtons[i] == pressedButton) {
                    // Icons past the current level are locked. They show info text 31, or 27 for
                    // the last icon on the adventure location. An unlocked icon opens its start
                    // dialog and scrolls to centre it.
                    if (i + 1 > m_maxAvailableLevel) {
                        bool needDontShowAngryBird = false;
                        if ((m_activeBackId == 1000) && (i == m_selectLevelButtons.Count - 1)) { //last adventure level
                            needDontShowAngryBird = true;
                        }
                        if (!needDontShowAngryBird) {
                            Globals.gGameApp.CreateInfoDialog(31);
                        } else {
                            Globals.gGameApp.CreateInfoDialog(27);
                        }

                    } else {
                        CreateLevelStartDialog(m_activeBackId, i + 1);
                        SetBackShiftByLevelId(i + 1, true);
                    }
                    return;
                }
            }
            for (int i = 0; i < m_selectBackButtons.Count; ++i) {
                if (m_selectBackButtons[i] == pressedButton) {
                    // The last carousel frame is the coming-soon frame and does nothing. Another
                    // location switches if it is at most the highest available id, otherwise info
                    // text 44 is shown and the carousel stays open.
                    if (i == m_selectBackButtons.Count - 1) { //last button - comming soon
                        return;
                    }
                    if (i + 1 != m_activeBackId) {
                        if (i + 1 <= CommonFunctions.GetMaxAvailableBackId()) {
                            SetActiveBackId(i + 1);
                        } else {
                            Globals.gGameApp.CreateInfoDialog(44);
                            return;
                        }
                    }
                    DisableSelectBackMode();
                    return;
                }
            }
            // The next-location button fades to dark and moves one location on only when that
            // location is available, otherwise it shows info text 45. The previous button does the
            // same backwards, never below location 1.
            if (m_nextLocationButton == pressedButton) {
                if (m_activeBackId + 1 <= CommonFunctions.GetMaxAvailableBackId()) {
                    m_lockMouseInputTime = 1.0f;
                    float fadeTime = Globals.gGameApp.StartFadeDlgDarkColorTo(1.0f);
                    LeanTween.delayedCall(fadeTime, () => {
                        SetActiveBackId(m_activeBackId + 1);
                        Globals.gGameApp.StartFadeDlgDarkColorTo(0.0f);
                    });
                } else {
                    Globals.gGameApp.CreateInfoDialog(45);
                }
                return;
            } else if (m_prevLocationButton == pressedButton) {
                if (m_activeBackId > 1) {
                    m_lockMouseInputTime = 1.0f;
                    float fadeTime = Globals.gGameApp.StartFadeDlgDarkColorTo(1.0f);
                    LeanTween.delayedCall(fadeTime, () => {
                        SetActiveBackId(m_activeBackId - 1);
                        Globals.gGameApp.StartFadeDlgDarkColorTo(0.0f);
                    });
                }
                return;
            } else if (m_mapButton == pressedButton) {
                if (m_inSelectMapBackMode) {
                    DisableSelectBackMode();
                } else {
                    EnableSelectBackMode();
                }
                return;
            } else if (m_optionsButton == pressedButton) {
                if (m_cheatsButton != null) {
                    bool needSetActive = !m_cheatsButton.activeSelf;
                    m_cheatsButton.SetActive(needSetActive);
                    if (m_cheatsDeleteProgressButton != null) {
                        m_cheatsDeleteProgressButton.SetActive(needSetActive);
                    }
                    if (m_cheatsAllButton != null) {
                        m_cheatsAllButton.SetActive(needSetActive);
                    }
                    if (m_cheatsLoadLevelButton != null) {
                        m_cheatsLoadLevelButton.SetActive(needSetActive);
                    }
                }
                Globals.gGameApp.CreateOptionsDialog(false);
                return;
            } else if (m_rouletteButton == pressedButton) {
                Globals.gGameApp.CreateRouletteDialog(0.0f);
                return;
            } else if ((m_cheatsButton == pressedButton) || (m_cheatsDeleteProgressButton == pressedButton) || (m_cheatsAllButton == pressedButton) || (m_cheatsLoadLevelButton == pressedButton)) {
                m_cheatsButton.SetActive(false);
                m_cheatsDeleteProgressButton.SetActive(false);
                m_cheatsAllButton.SetActive(false);
                m_cheatsLoadLevelButton.SetActive(false);
                if (m_cheatsButton == pressedButton) {
                    PassBackByCheat(m_activeBackId);
                } else if (m_cheatsAllButton == pressedButton) {
                    for (int i = 1; i <= Globals.gMapBacksCount; ++i) {
                        PassBackByCheat(i);
                    }
                } else if (m_cheatsDeleteProgressButton == pressedButton) {
                    DeleteBackProgressByCheat(m_activeBackId);
                } else if (m_cheatsLoadLevelButton == pressedButton) {
                    LoadLevelWithFileOpenDialog();
                }
            } else if (m_activeOfferButton && (m_activeOfferButton == pressedButton)) {
                if (Globals.gActiveOffer != null) {
                    Globals.gGameApp.CreateStoreDialog();
                } else {
                    CommonFunctions.myassert(false);
                }
                return;
            } else if (m_buyHeartsButton == pressedButton) {
                Globals.gGameApp.CreateStoreDialog();
                return;
            } else if (m_buyCoinsButton == pressedButton) {
                Globals.gGameApp.CreateStoreDialog();
                return;
            } else if (m_adventureButton == pressedButton) {
                WasClickOnAdventureButton();
                return;
            } else if ((m_taskButton != null) && (m_taskButton == pressedButton)) {
                Globals.gGameApp.CreateTaskDialog(0.0f);
                return;
            } else if (m_chestButton == pressedButton) {
                if (Globals.gGameApp.User.GetChestStarsCount() < Globals.gChestOpenStarsCount) {
                    Globals.gGameApp.CreateInfoDialog(32);
                } else {
                    Globals.gGameApp.CreateChestDialog();
                    UpdateChestButtonAnim();
                }
                return;
            }
        }
    }

    /// <summary>
    /// Clears every level result flag of a location, named "lr_&lt;back&gt;_&lt;level&gt;", so
    /// location 2 level 5 is "lr_2_5". The active location is then rebuilt so the icons show the
    /// cleared state.
    /// </summary>
    private void DeleteBackProgressByCheat(int backId) {
        User user = Globals.gGameApp.User;
        for (int i = 1; i <= CommonFunctions.GetLevelsInLocationCount(backId); ++i) {
            string needFlagName = string.Format("lr_{0}_{1}", backId, i);
            user.SetFlag(needFlagName, string.Empty);
        }
        SetActiveBackId(m_activeBackId);
    }

    /// <summary>
    /// Finishes every level without a positive result on the location with 3 stars. When this is
    /// the highest available location, "level_chest" is first set to its id. The active location is
    /// rebuilt afterwards.
    /// </summary>
    private void PassBackByCheat(int backId) {
        User user = Globals.gGameApp.User;
        if (CommonFunctions.GetMaxAvailableBackId() == backId) {
            user.SetFlag("level_chest", backId.ToString());
        }
        // The chest star count is saved before the levels are finished and written back after, so
        // the stars from LevelFinsihed do not fill the chest.
        int chestStarsOld = user.GetChestStarsCount();
        for (int i = 1; i <= CommonFunctions.GetLevelsInLocationCount(backId); ++i) {
            if (user.GetLevelResult(backId, i) <= 0) {
                user.LevelFinsihed(backId, i, 3);
            }
        }
        user.SetFlag("chest_stars", chestStarsOld.ToString());
        SetActiveBackId(m_activeBackId);
    }

    /// <summary>
    /// On the adventure location the button shows the compass, elsewhere the dragon. It does
    /// nothing when either reference is null, as during the button's removal.
    /// </summary>
    private void UpdateAdventureButtonDragonCompasVisible() {
        if ((m_adventureButtonCompas != null) && (m_adventureButtonDragon != null)) {
            if (m_activeBackId == 1000) {
                m_adventureButtonCompas.SetActive(true);
                m_adventureButtonDragon.SetActive(false);
            } else {
                m_adventureButtonCompas.SetActive(false);
                m_adventureButtonDragon.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Switches the map to another location. It replaces the background prefab, resets the strip
    /// shift, destroys all level icons, labels and location buttons, and rebuilds them. Entering
    /// the adventure location creates the adventure info if missing and marks the adventure
    /// tutorial as seen.
    /// </summary>
    void SetActiveBackId(int activeBackId) {
        if (activeBackId == 1000) {
            if (Globals.gActiveAdventure == null) {
                Globals.gActiveAdventure = new AdventureInfo();
                Globals.gActiveAdventure.Init();
            }
            Globals.gGameApp.User.SetFlag("was_adv_tutor", "yes");
        }
        m_activeBackId = activeBackId;
        Globals.gMapBackdId = m_activeBackId;

        // Objects are detached before Destroy because Destroy takes effect only at the end of the
        // frame. Detaching removes them from their parent now, so child lookups such as Init's
        // GetChild(0) do not find them.
        m_mapBackObj.transform.SetParent(null);
        GameObject.Destroy(m_mapBackObj);
        // Prefab name is the id padded to two digits: 3 loads "prefabs/map_back_03", and 1000
        // loads "prefabs/map_back_1000".
        GameObject newMapBackPrefab = Resources.Load("prefabs/map_back_" + (m_activeBackId).ToString("D2")) as GameObject;
        m_mapBackObj = GameObject.Instantiate(newMapBackPrefab);
        m_mapBackObj.transform.SetParent(m_backLayer.transform);
        m_mapBackObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        m_mapBackObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        CommonFunctions.ApplayScaleToPSObjects(m_mapBackObj, Globals.gLowResolutionScale * Globals.gNeedBackScale);
        m_mapBackObj.name = newMapBackPrefab.name;
        m_backLayer.name = "BackLayerTransfered";
        m_backLayer.transform.localScale = new Vector3(Globals.gLowResolutionScale * Globals.gNeedBackScale, Globals.gLowResolutionScale * Globals.gNeedBackScale, 1.0f);
        CommonFunctions.SetAllChildsSortingLayer("BackLayer", m_mapBackObj);

        CreateNewYearParticelsIfNeed();

        // Records the starting positions of the new background's objects; the parallax code
        // offsets them from these.
        m_mapBackObjectsInitPos = CommonFunctions.InitMapBackObjectsInitPosition(m_activeBackId, m_mapBackObj);

        m_selectLevelButtonsShift = 0.0f;
        m_selectLevelButtonsNeedShift = 0.0f;

        // Labels were detached from their icons, so destroying the icons does not remove them and
        // they are destroyed in their own loop.
        for (int i = 0; i < m_selectLevelButtonsTextLables.Count; ++i) {
            m_selectLevelButtonsTextLables[i].transform.SetParent(null);
            GameObject.Destroy(m_selectLevelButtonsTextLables[i]);
        }
        m_selectLevelButtonsTextLables.Clear();
        for (int i = 0; i < m_selectLevelButtons.Count; ++i) {
            m_selectLevelButtons[i].transform.SetParent(null);
            GameObject.Destroy(m_selectLevelButtons[i]);
        }
        m_selectLevelButtons.Clear();
        GameObject.Destroy(m_activeLevelParticle);
        m_activeLevelParticle = null;

        if (m_prevLocationButton) {
            GameObject.Destroy(m_prevLocationButton);
        }
        if (m_nextLocationButton) {
            GameObject.Destroy(m_nextLocationButton);
        }
        // Rebuilding recomputes m_maxAvailableLevel and the strip bounds for the new location,
        // then refreshes the adventure button's header, progress and icon for it.
        CreateLevelsButtons();
        SetAdventureButtonTextAndProgress();
        UpdateAdventureButtonDragonCompasVisible();
    }

    /// <summary>
    /// Eases the global parallax shift toward the strip's target shift. A new tween starts only
    /// after the target has differed for 0.25 s, so a drag does not restart it every frame.
    /// Duration grows with distance: 1200 units take 2 s.
    /// </summary>
    private void UpdateBackParralaxShift() {
        if (m_backParralaxShiftMoveTo == m_selectLevelButtonsNeedShift) {
            return;
        }
        m_timeFromLevelButtonsShiftWasChanged += Time.deltaTime;
        if (m_timeFromLevelButtonsShiftWasChanged < 0.25f) {
            return;
        }
        m_timeFromLevelButtonsShiftWasChanged = 0.0f;
        m_backParralaxShiftMoveTo = m_selectLevelButtonsNeedShift;
        float moveTime = Math.Abs(Globals.gBackParralaxShift - m_selectLevelButtonsNeedShift) / 600.0f;
        if (moveBackTweenDesc != null) {
            LeanTween.cancel(moveBackTweenDesc.id);
        }
        moveBackTweenDesc = LeanTween.value(Globals.gBackParralaxShift, m_selectLevelButtonsNeedShift, moveTime).setEase(LeanTweenType.easeOutCubic).setOnUpdate(delegate (float value) {
            Globals.gBackParralaxShift = value;
            CommonFunctions.ApplayLevelButtonsShiftToBackParalax(m_mapBackObj, m_activeBackId, Globals.gBackParralaxShift, m_selectLevelButtonsMinShift, m_selectLevelButtonsMaxShift);
        }).setOnComplete(() => {
            moveBackTweenDesc = null;
        });
    }

    /// <summary>
    /// Turning blocksRaycasts on makes the carousel frames clickable again.
    /// BlockClickOnSelectMapBackButton turns it off, so a drag across the frames does not end as a
    /// click.
    /// </summary>
    private void UnblockClickOnSelectMapBackButton() {
        CanvasGroup cg = m_beforeBackLayer.GetComponent<CanvasGroup>();
        cg.blocksRaycasts = true;
    }

    private void BlockClickOnSelectMapBackButton() {
        CanvasGroup cg = m_beforeBackLayer.GetComponent<CanvasGroup>();
        cg.blocksRaycasts = false;
    }

    /// <summary>
    /// Reads the mouse while no dialog is open and input is unlocked. A press stops any snap tween
    /// and resets the drag state. Holding moves the level strip, or the carousel in select-back
    /// mode, by the frame's x movement. A release hands over to the snap method for the current
    /// mode.
    /// </summary>
    private void UpdateMouseInput() {
        if (Globals.gGameApp.GetDialogsCount(false) > 0) {
            return;
        }
        if (m_lockMouseInputTime > 0) {
            return;
        }
        // Swipe duration grows only while a swipe is active and resets when it is not.
        if (m_inSwipeProcces) {
            m_timeFromSwipeFingerUp = 0.0f;
            m_timeInSwipeProcess += Time.deltaTime;
        } else {
            m_timeFromSwipeFingerUp += Time.deltaTime;
            m_timeInSwipeProcess = 0.0f;
        }
        m_timeFromLastSwipe += Time.deltaTime;
        if (Input.GetMouseButtonDown(0)) {
            if (m_selectLevelsButtonsTweenDesc != null) {
                LeanTween.cancel(m_selectLevelsButtonsTweenDesc.id);
                m_selectLevelsButtonsTweenDesc = null;
                m_wasCanceledButtonMoveTweenByMouseDown = true;
            }
            if (m_selectMapBackTweenDesc != null) {
                LeanTween.cancel(m_selectMapBackTweenDesc.id);
                m_selectMapBackTweenDesc = null;
                m_wasCanceledButtonMoveTweenByMouseDown = true;
            }
            m_prevMouseMovePos = Input.mousePosition;
            m_startMouseDragPos = Input.mousePosition;
            m_lastSwipeMoveSpeed = 0.0f;
            m_inSwipeProcces = false;
            m_lastSwipeDelta.x = 0.0f;
            m_lastSwipeDelta.y = 0.0f;
            m_lastSwipeDelta.z = 0.0f;
            m_timeFromLastSwipe = 0.0f;
        } else if (Input.GetMouseButton(0)) {
            m_lastSwipeDelta = Input.mousePosition - m_prevMouseMovePos;
            if (Math.Abs(m_lastSwipeDelta.x) > 0.0f) {
                m_inSwipeProcces = true;
                m_timeFromSwipeFingerUp = 0.0f;
                // Speed is x pixels over the time since the last moving frame. 30 px after 0.02 s
                // gives 1500 px/s, which is one fling step on release.
                m_lastSwipeMoveSpeed = Math.Abs(m_lastSwipeDelta.x) / m_timeFromLastSwipe;
                m_timeFromLastSwipe = 0.0f;
                if (m_selectLevelButtonsShiftDirection == 0) {
                    if (m_lastSwipeDelta.x > 0.0f) {
                        m_selectLevelButtonsShiftDirection = 1;
                    } else {
                        m_selectLevelButtonsShiftDirection = -1;
                    }
                }
                // In the carousel, a drag farther than gSwipeDistForIgnoreMouseInput from the
                // press point, or longer than 1 s, stops the frames taking the eventual click.
                if (m_inSelectMapBackMode) {
                    float distFromPressPoint = Math.Abs(m_startMouseDragPos.x - Input.mousePosition.x);
                    if ((distFromPressPoint > Globals.gSwipeDistForIgnoreMouseInput) || (m_timeInSwipeProcess > 1.0f)) {
                        BlockClickOnSelectMapBackButton();
                    }
                }
            }
            if (!m_inSelectMapBackMode) {
                m_selectLevelButtonsShift += m_lastSwipeDelta.x;
                // During a drag the target follows the finger exactly, so the parallax eases
                // toward the finger's position.
                m_selectLevelButtonsNeedShift = m_selectLevelButtonsShift;
                UpdateLevelsButtonsPosAndScale();
            } else {
                m_selectMapBackButtonsShift += m_lastSwipeDelta.x;
                UpdateSelectMapBackButtonsPosAndScale();
            }

            m_prevMouseMovePos = Input.mousePosition;
        } else if (!Input.GetMouseButton(0)) {
            if (m_selectLevelButtonsShiftDirection != 0) {
                m_inSwipeProcces = false;
                m_wasCanceledButtonMoveTweenByMouseDown = false;
                if (!m_inSelectMapBackMode) {
                    WasMouseUpAfterDragLevelIcons();
                } else {
                    WasMouseUpAfterDragMapBackIcons();
                    UnblockClickOnSelectMapBackButton();
                }
                m_lastSwipeDelta.x = 0.0f;
                m_lastSwipeDelta.y = 0.0f;
                m_selectLevelButtonsShiftDirection = 0;
            } else if (m_wasCanceledButtonMoveTweenByMouseDown) {
                m_wasCanceledButtonMoveTweenByMouseDown = false;
                if (!m_inSelectMapBackMode) {
                    WasMouseUpAfterDragLevelIcons();
                } else {
                    WasMouseUpAfterDragMapBackIcons();
                    UnblockClickOnSelectMapBackButton();
                }
            }
        }
    }

    /// <summary>
    /// Snaps the carousel so the frame nearest the centre lands at x = 0, plus fling steps of one
    /// frame spacing each. The result is clamped to -760 times gMapBacksCount through 0.
    /// </summary>
    private void WasMouseUpAfterDragMapBackIcons() {
        bool rightBorderMove = false;
        bool leftBorderMove = false;
        Vector3 firstButtonPosition = m_selectBackButtons[0].transform.localPosition;
        Vector3 lastButtonPosition = m_selectBackButtons[m_selectBackButtons.Count - 1].transform.localPosition;
        if (firstButtonPosition.x > 0.0f) {
            rightBorderMove = true;
        }
        if (lastButtonPosition.x < 0.0f) {
            leftBorderMove = true;
        }
        int tweenBounceCnt = 0;
        int shiftIconsStep = (int)Math.Abs(m_selectBackButtons[0].transform.localPosition.x - m_selectBackButtons[1].transform.localPosition.x);
        // A release within 0.15 s of the last movement is a fling. Each 1500 px/s of speed adds
        // one frame step in the direction of the last movement.
        if (m_timeFromLastSwipe < 0.15f) {
            tweenBounceCnt = (int)(m_lastSwipeMoveSpeed / 1500.0f);
            if (m_lastSwipeDelta.x > 0.0f) {
                m_selectLevelButtonsShiftDirection = 1;
            } else {
                m_selectLevelButtonsShiftDirection = -1;
            }
        }

        // Finds the x of the frame closest to the centre. Subtracting it from the shift moves that
        // frame to x = 0.
        float minAbsShiftToZeroAllButtons = 10000.0f;
        for (int i = 0; i < m_selectBackButtons.Count; ++i) {

            float needShift = m_selectBackButtons[i].transform.localPosition.x;
            if (Math.Abs(needShift) < Math.Abs(minAbsShiftToZeroAllButtons)) {
                minAbsShiftToZeroAllButtons = needShift;
            }
            if (leftBorderMove && (i == m_selectLevelButtons.Count - 1) && (Math.Abs(needShift) < Math.Abs(minAbsShiftToZeroAllButtons))) { //last level is nearest always
                minAbsShiftToZeroAllButtons = needShift;
                break;
            }
            if (rightBorderMove && (i == 0) && (Math.Abs(needShift) < Math.Abs(minAbsShiftToZeroAllButtons))) {  //first level is nearest always
                minAbsShiftToZeroAllButtons = needShift;
                break;
            }
        }
        float needLevelButtonsShift = m_selectMapBackButtonsShift - minAbsShiftToZeroAllButtons + shiftIconsStep * tweenBounceCnt * m_selectLevelButtonsShiftDirection;
        float minValue = -760 * Globals.gMapBacksCount;
        float maxValue = 0.0f;
        needLevelButtonsShift = CommonFunctions.Clamp(needLevelButtonsShift, minValue, maxValue);
        float tweenTime = 0.5f;
        LeanTweenType easyType = LeanTweenType.easeInOutCubic;
        // A fling eases out and lasts 0.15 s longer per step, so two steps take 0.8 s. A plain
        // snap eases in and out over 0.5 s.
        if (tweenBounceCnt != 0) {
            easyType = LeanTweenType.easeOutCubic;
            tweenTime = 0.5f + tweenBounceCnt * 0.15f;
        }
        m_selectMapBackTweenDesc = LeanTween.value(m_selectMapBackButtonsShift, needLevelButtonsShift, tweenTime).setEase(easyType).setOnUpdate((float value) => {
            m_selectMapBackButtonsShift = value;
            UpdateSelectMapBackButtonsPosAndScale();
        }).setOnComplete(() => {
            m_selectMapBackTweenDesc = null;
            UpdateSelectMapBackButtonsPosAndScale();
        });
    }

    /// <summary>
    /// Snaps the level strip so the icon nearest the centre lands at x = 0, then adds fling steps
    /// of one icon spacing. The result is clamped to the strip's bounds. A positive forceAddShift
    /// replaces the fling count, which is how StartMoveLevelToNextAfterNewStars advances one icon.
    /// </summary>
    private void WasMouseUpAfterDragLevelIcons(int forceAddShift = -1) {
        bool rightBorderMove = false;
        bool leftBorderMove = false;
        Vector3 firstButtonPosition = m_selectLevelButtons[0].transform.localPosition;
        Vector3 lastButtonPosition = m_selectLevelButtons[m_selectLevelButtons.Count - 1].transform.localPosition;
        if (firstButtonPosition.x > 0.0f) {
            rightBorderMove = true;
        }
        if (lastButtonPosition.x < 0.0f) {
            leftBorderMove = true;
        }
        int tweenBounceCnt = 0;
        int shiftIconsStep = (int)Math.Abs(m_selectLevelButtons[0].transform.localPosition.x - m_selectLevelButtons[1].transform.localPosition.x);
        if (m_timeFromLastSwipe < 0.15f) {
            tweenBounceCnt = (int)(m_lastSwipeMoveSpeed / 1500.0f);
            if (m_lastSwipeDelta.x > 0.0f) {
                m_selectLevelButtonsShiftDirection = 1;
            } else {
                m_selectLevelButtonsShiftDirection = -1;
            }
        }
        if (forceAddShift > 0) {
            tweenBounceCnt = forceAddShift;
        }
        float minAbsShiftToZeroAllButtons = 10000.0f;
        for (int i = 0; i < m_selectLevelButtons.Count; ++i) {

            float needShift = m_selectLevelButtons[i].transform.localPosition.x;
            if (Math.Abs(needShift) < Math.Abs(minAbsShiftToZeroAllButtons)) {
                minAbsShiftToZeroAllButtons = needShift;
            }
            if (leftBorderMove && (i == m_selectLevelButtons.Count - 1) && (Math.Abs(needShift) < Math.Abs(minAbsShiftToZeroAllButtons))) { //last level is nearest always
                minAbsShiftToZeroAllButtons = needShift;
                break;
            }
            if (rightBorderMove && (i == 0) && (Math.Abs(needShift) < Math.Abs(minAbsShiftToZeroAllButtons))) {  //first level is nearest always
                minAbsShiftToZeroAllButtons = needShift;
                break;
            }
        }
        // Example: shift -500, nearest icon at x = 40, spacing 250, two fling steps to the left.
        // The target is -500 - 40 - 500 = -1040, before clamping to
        // m_selectLevelButtonsMinShift..m_selectLevelButtonsMaxShift.
        float needLevelButtonsShift = m_selectLevelButtonsShift - minAbsShiftToZeroAllButtons + shiftIconsStep * tweenBounceCnt * m_selectLevelButtonsShiftDirection;
        needLevelButtonsShift = CommonFunctions.Clamp(needLevelButtonsShift, m_selectLevelButtonsMinShift, m_selectLevelButtonsMaxShift);
        float tweenTime = 0.5f;
        LeanTweenType easyType = LeanTweenType.easeInOutCubic;
        if (tweenBounceCnt != 0) {
            easyType = LeanTweenType.easeOutCubic;
            tweenTime = 0.5f + tweenBounceCnt * 0.15f;
        }
        // The target is stored before the tween starts, so the parallax follows the final position
        // rather than each tweened value.
        m_selectLevelButtonsNeedShift = needLevelButtonsShift;
        m_selectLevelsButtonsTweenDesc = LeanTween.value(m_selectLevelButtonsShift, needLevelButtonsShift, tweenTime).setEase(easyType).setOnUpdate((float value) => {
            m_selectLevelButtonsShift = value;
            UpdateLevelsButtonsPosAndScale();
        }).setOnComplete(() => {
            m_selectLevelsButtonsTweenDesc = null;
            UpdateLevelsButtonsPosAndScale();
        });
    }

    /// <summary>
    /// True only on the adventure location, and only when its chest level (level count + 1) has a
    /// positive result.
    /// </summary>
    private bool IsAdventureChestOnLocationShouldBeOpened(int backId) {
        if (backId != 1000) {
            return false;
        }
        if (Globals.gGameApp.User.GetLevelResult(backId, CommonFunctions.GetLevelsInLocationCount(backId) + 1) <= 0) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// When new-year effects are on, adds a "new_year_snow" particle object 1000 units above the
    /// background's origin, once per background instance. A missing prefab asserts and adds
    /// nothing.
    /// </summary>
    private void CreateNewYearParticelsIfNeed() {
        if (Globals.gNewYearEffects) {
            Transform tr = m_mapBackObj.transform.Find("new_year_snow");
            if (tr == null) {
                GameObject snowParticlePrefab = Resources.Load("prefabs/particles/new_year_snow") as GameObject;
                if (snowParticlePrefab == null) {
                    CommonFunctions.myassert(false);
                    return;
                }
                GameObject snowParticle = GameObject.Instantiate(snowParticlePrefab);
                snowParticle.name = "new_year_snow";
                snowParticle.transform.SetParent(m_mapBackObj.transform);
                snowParticle.transform.localPosition = new Vector3(0.0f, 1000.0f, 0.0f);
                snowParticle.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                // When the cached initial positions for key 1 have no entry for the snow object,
                // that cached entry is removed.
                if (Globals.gMapBackObjectsInitialPositions.ContainsKey(1) && !Globals.gMapBackObjectsInitialPositions[1].ContainsKey(snowParticle.name)) {
                    Globals.gMapBackObjectsInitialPositions.Remove(1);
                }
            }
        }
    }

    /// <summary>
    /// Builds the map once per scene load. It gets or creates the persistent background layer, then
    /// the HUD panels, counters, bottom buttons, optional cheat buttons, offer, adventure, task and
    /// chest buttons and the buy buttons. It finishes with the level strip and, when needed, the
    /// new-location intro.
    /// </summary>
    public override void Init() {
        base.Init();
        m_overDlgFadeImage = GameObject.Find("OverDlgFadeObj");
        m_overDlgFadeImage.SetActive(false);
        m_hudLayer = GameObject.Find("HudLayer");
        if (!m_hudLayer) {
            CommonFunctions.myassert(false);
        }
        // The background layer outlives the scene. On first load it is found as "BackLayer", kept
        // with DontDestroyOnLoad and renamed "BackLayerTransfered". Later loads find it by that
        // name and reuse its current child, taking the location id from the child's name.
        m_backLayer = GameObject.Find("BackLayerTransfered");
        if (!m_backLayer) {
            m_activeBackId = CommonFunctions.GetMaxAvailableBackId();
            Globals.gMapBackdId = m_activeBackId;
            m_backLayer = GameObject.Find("BackLayer");
            if (!m_backLayer) {
                CommonFunctions.myassert(false);
            }
            GameObject.DontDestroyOnLoad(m_backLayer);
            string mapBackPrefabName = "map_back_" + (m_activeBackId).ToString("D2");
            GameObject mapBackPrefab = Resources.Load("prefabs/" + mapBackPrefabName) as GameObject;
            m_mapBackObj = GameObject.Instantiate(mapBackPrefab);
            m_mapBackObj.transform.SetParent(m_backLayer.transform);
            m_mapBackObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            m_mapBackObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            CommonFunctions.ApplayScaleToPSObjects(m_mapBackObj, Globals.gLowResolutionScale * Globals.gNeedBackScale);
            m_mapBackObj.name = mapBackPrefabName;
            m_backLayer.name = "BackLayerTransfered";
            m_backLayer.transform.localScale = new Vector3(Globals.gLowResolutionScale * Globals.gNeedBackScale, Globals.gLowResolutionScale * Globals.gNeedBackScale, 1.0f);
            CommonFunctions.SetAllChildsSortingLayer("BackLayer", m_mapBackObj);
        } else {
            m_mapBackObj = m_backLayer.transform.GetChild(0).gameObject; //get last back
            if (!m_mapBackObj) {
                CommonFunctions.myassert(false);
            }
            CommonFunctions.PlayAllParticleSystems(m_mapBackObj);
            m_activeBackId = CommonFunctions.GetMapBackIdByName(m_mapBackObj.name);
            Globals.gMapBackdId = m_activeBackId;
        }

        if (m_mapBackObj) {
            // Removes any "map_dark_fade" child left on the reused background.
            Transform darkFadeTr = m_mapBackObj.transform.Find("map_dark_fade");
            if (darkFadeTr) {
                darkFadeTr.SetParent(null);
                GameObject.Destroy(darkFadeTr.gameObject);
            }
        }
        m_beforeBackLayer = GameObject.Find("BeforeBackLayer");
        m_beforeBackLayer.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        if (!m_beforeBackLayer) {
            CommonFunctions.myassert(false);
        }
        // Adding the carousel layer to m_layersToBlockRaycast hands its raycast blocking to the
        // base board's handling.
        m_layersToBlockRaycast.Add(m_beforeBackLayer);

        CreateNewYearParticelsIfNeed();
        m_mapBackObjectsInitPos = CommonFunctions.InitMapBackObjectsInitPosition(m_activeBackId, m_mapBackObj);
        // Panels are built ceil(gameWidth / hudScale) units wide and then scaled by hudScale, so
        // they span the screen. At width 1080 and scale 0.75 that is 1440 units.
        GameObject hudTopLeftRightParent = Globals.gGameApp.CreatePanelFromLeftMiddlRightParts(m_mapAtlasedImages, "hud_top_left_part", "hud_top_middle_part", "hud_top_right_part", (int)Math.Ceiling(Globals.gGameWidth / Globals.gNeedHudScale));
        hudTopLeftRightParent.name = "hud_top_panel";
        hudTopLeftRightParent.transform.SetParent(m_hudLayer.transform);
        Vector2 hudTopPanelSize = hudTopLeftRightParent.GetComponent<RectTransform>().sizeDelta;
        // Top edge flush with the screen top: half the screen height minus half the scaled panel
        // height. The bottom panel mirrors this downward.
        hudTopLeftRightParent.transform.localPosition = new Vector3(0.0f, (Globals.gGameHeight / 2) - hudTopPanelSize.y * Globals.gNeedHudScale / 2.0f, 0.0f);
        hudTopLeftRightParent.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);

        GameObject hudTopElement = new GameObject("hud_top_element");
        Image hudTopElementImg = hudTopElement.AddComponent<Image>();
        hudTopElementImg.sprite = m_gameboardAtlasedImages["hud_top_element"];
        hudTopElementImg.SetNativeSize();
        hudTopElement.transform.SetParent(hudTopLeftRightParent.transform);
        hudTopElement.transform.localPosition = new Vector3(0.0f, -(hudTopPanelSize.y / 2.0f) + 10.0f, 0.0f);
        hudTopElement.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Seasonal overlays on the top panel: Easter takes precedence over New Year, and a missing
        // sprite asserts without adding anything.
        if (Globals.gEasterEffects) {
            Dictionary<string, Sprite> easterMapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("easter_map_images");
            if (easterMapAtlasedImages.ContainsKey("hud_top_left_part_easter") && easterMapAtlasedImages.ContainsKey("hud_top_right_part_easter") && easterMapAtlasedImages.ContainsKey("hud_top_middle_part_easter")) {
                GameObject leftPart = new GameObject("new_year_bottom_left");
                Image partImage = leftPart.AddComponent<Image>();
                partImage.sprite = easterMapAtlasedImages["hud_top_left_part_easter"];
                partImage.SetNativeSize();
                leftPart.transform.SetParent(hudTopElement.transform);
                leftPart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                leftPart.transform.localPosition = new Vector3(-hudTopPanelSize.x / 2 + 77.5f, 45.0f, 0.0f);
                GameObject rightPart = new GameObject("new_year_bottom_right");
                partImage = rightPart.AddComponent<Image>();
                partImage.sprite = easterMapAtlasedImages["hud_top_right_part_easter"];
                partImage.SetNativeSize();
                rightPart.transform.SetParent(hudTopElement.transform);
                rightPart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                rightPart.transform.localPosition = new Vector3((hudTopPanelSize.x / 2) - 66.0f, 24.0f, 0.0f);
                GameObject middlePart = new GameObject("new_year_bottom_middle");
                partImage = middlePart.AddComponent<Image>();
                partImage.sprite = easterMapAtlasedImages["hud_top_middle_part_easter"];
                partImage.SetNativeSize();
                middlePart.transform.SetParent(hudTopElement.transform);
                middlePart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                middlePart.transform.localPosition = new Vector3(11.0f, 0.0f, 0.0f);
            } else {
                CommonFunctions.myassert(false);
            }
        } else if (Globals.gNewYearEffects) {
            Dictionary<string, Sprite> newYearMapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("new_year_map_images");
            if (newYearMapAtlasedImages.ContainsKey("hud_top_left_part_new_year") && newYearMapAtlasedImages.ContainsKey("hud_top_right_part_new_year") && newYearMapAtlasedImages.ContainsKey("hud_top_middle_part_new_year")) {
                GameObject leftPart = new GameObject("new_year_bottom_left");
                Image partImage = leftPart.AddComponent<Image>();
                partImage.sprite = newYearMapAtlasedImages["hud_top_left_part_new_year"];
                partImage.SetNativeSize();
                leftPart.transform.SetParent(hudTopElement.transform);
                leftPart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                leftPart.transform.localPosition = new Vector3(-hudTopPanelSize.x / 2 + 70.0f, 41.0f, 0.0f);
                GameObject rightPart = new GameObject("new_year_bottom_right");
                partImage = rightPart.AddComponent<Image>();
                partImage.sprite = newYearMapAtlasedImages["hud_top_right_part_new_year"];
                partImage.SetNativeSize();
                rightPart.transform.SetParent(hudTopElement.transform);
                rightPart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                rightPart.transform.localPosition = new Vector3((hudTopPanelSize.x / 2) - 62.5f, 55.0f, 0.0f);
                GameObject middlePart = new GameObject("new_year_bottom_middle");
                partImage = middlePart.AddComponent<Image>();
                partImage.sprite = newYearMapAtlasedImages["hud_top_middle_part_new_year"];
                partImage.SetNativeSize();
                middlePart.transform.SetParent(hudTopElement.transform);
                middlePart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                middlePart.transform.localPosition = new Vector3(4.0f, -10.0f, 0.0f);
            } else {
                CommonFunctions.myassert(false);
            }
        }

        GameObject hudBottomLeftRightParent = Globals.gGameApp.CreatePanelFromLeftMiddlRightParts(m_mapAtlasedImages, "hud_bottom_left_part", "hud_bottom_middle_part", "hud_bottom_right_part", (int)Math.Ceiling(Globals.gGameWidth / Globals.gNeedHudScale));
        hudBottomLeftRightParent.name = "hud_bottom_panel";
        hudBottomLeftRightParent.transform.SetParent(m_hudLayer.transform);
        Vector2 hudBottomPanelSize = hudBottomLeftRightParent.GetComponent<RectTransform>().sizeDelta;
        hudBottomLeftRightParent.transform.localPosition = new Vector3(0.0f, -(Globals.gGameHeight / 2) + hudBottomPanelSize.y * Globals.gNeedHudScale / 2.0f, 0.0f);
        hudBottomLeftRightParent.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);

        GameObject hudBottomElement = new GameObject("hud_bottom_element");
        Image hudBottomElementImg = hudBottomElement.AddComponent<Image>();
        hudBottomElementImg.sprite = m_mapAtlasedImages["hud_bottom_element"];
        hudBottomElementImg.SetNativeSize();
        hudBottomElement.transform.SetParent(hudBottomLeftRightParent.transform);
        hudBottomElement.transform.localPosition = new Vector3(0.0f, hudBottomPanelSize.y / 2.0f - 10.0f, 0.0f);
        hudBottomElement.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Bottom panel overlays: Easter or else Halloween. The New Year block is checked
        // separately, so its parts can be added alongside either.
        if (Globals.gEasterEffects) {
            Dictionary<string, Sprite> easterMapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("easter_map_images");
            if (easterMapAtlasedImages.ContainsKey("hud_bottom_left_part_easter") && easterMapAtlasedImages.ContainsKey("hud_bottom_right_part_easter") && easterMapAtlasedImages.ContainsKey("hud_bottom_middle_part_easter")) {
                GameObject leftPart = new GameObject("new_year_bottom_left");
                Image partImage = leftPart.AddComponent<Image>();
                partImage.sprite = easterMapAtlasedImages["hud_bottom_left_part_easter"];
                partImage.SetNativeSize();
                leftPart.transform.SetParent(hudBottomLeftRightParent.transform);
                leftPart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                leftPart.transform.localPosition = new Vector3(-hudBottomPanelSize.x / 2 + 108.0f, 6.0f, 0.0f);
                GameObject rightPart = new GameObject("new_year_bottom_right");
                partImage = rightPart.AddComponent<Image>();
                partImage.sprite = easterMapAtlasedImages["hud_bottom_right_part_easter"];
                partImage.SetNativeSize();
                rightPart.transform.SetParent(hudBottomLeftRightParent.transform);
                rightPart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                rightPart.transform.localPosition = new Vector3((hudBottomPanelSize.x / 2) - 165.0f, 9.0f, 0.0f);
                GameObject middlePart = new GameObject("new_year_bottom_middle");
                partImage = middlePart.AddComponent<Image>();
                partImage.sprite = easterMapAtlasedImages["hud_bottom_middle_part_easter"];
                partImage.SetNativeSize();
                middlePart.transform.SetParent(hudBottomLeftRightParent.transform);
                middlePart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                middlePart.transform.localPosition = new Vector3(-44.0f, 108.0f, 0.0f);
            } else {
                CommonFunctions.myassert(false);
            }
        } else if (Globals.gHalloweenEffects) {
            Dictionary<string, Sprite> halloweenMapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("halloween_map_images");
            if (halloweenMapAtlasedImages.ContainsKey("hud_bottom_left_part_halloween") && halloweenMapAtlasedImages.ContainsKey("hud_bottom_right_part_halloween")) {
                GameObject leftPart = new GameObject("halloween_bottom_left");
                Image partImage = leftPart.AddComponent<Image>();
                partImage.sprite = halloweenMapAtlasedImages["hud_bottom_left_part_halloween"];
                partImage.SetNativeSize();
                leftPart.transform.SetParent(hudBottomLeftRightParent.transform);
                leftPart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                leftPart.transform.localPosition = new Vector3(-hudBottomPanelSize.x / 2 + 139.0f, -8.0f, 0.0f);
                GameObject rightPart = new GameObject("halloween_bottom_right");
                partImage = rightPart.AddComponent<Image>();
                partImage.sprite = halloweenMapAtlasedImages["hud_bottom_right_part_halloween"];
                partImage.SetNativeSize();
                rightPart.transform.SetParent(hudBottomLeftRightParent.transform);
                rightPart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                rightPart.transform.localPosition = new Vector3((hudBottomPanelSize.x / 2) - 155.0f, -14.0f, 0.0f);
            } else {
                CommonFunctions.myassert(false);
            }
        }
        if (Globals.gNewYearEffects) {
            Dictionary<string, Sprite> newYearMapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("new_year_map_images");
            if (newYearMapAtlasedImages.ContainsKey("hud_bottom_left_part_new_year") && newYearMapAtlasedImages.ContainsKey("hud_bottom_right_part_new_year") && newYearMapAtlasedImages.ContainsKey("hud_bottom_middle_part_new_year")) {
                GameObject leftPart = new GameObject("new_year_bottom_left");
                Image partImage = leftPart.AddComponent<Image>();
                partImage.sprite = newYearMapAtlasedImages["hud_bottom_left_part_new_year"];
                partImage.SetNativeSize();
                leftPart.transform.SetParent(hudBottomLeftRightParent.transform);
                leftPart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                leftPart.transform.localPosition = new Vector3(-hudBottomPanelSize.x / 2 + 122.5f, 1.0f, 0.0f);
                GameObject rightPart = new GameObject("new_year_bottom_right");
                partImage = rightPart.AddComponent<Image>();
                partImage.sprite = newYearMapAtlasedImages["hud_bottom_right_part_new_year"];
                partImage.SetNativeSize();
                rightPart.transform.SetParent(hudBottomLeftRightParent.transform);
                rightPart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                rightPart.transform.localPosition = new Vector3((hudBottomPanelSize.x / 2) - 135.0f, 12.0f, 0.0f);
                GameObject middlePart = new GameObject("new_year_bottom_middle");
                partImage = middlePart.AddComponent<Image>();
                partImage.sprite = newYearMapAtlasedImages["hud_bottom_middle_part_new_year"];
                partImage.SetNativeSize();
                middlePart.transform.SetParent(hudBottomLeftRightParent.transform);
                middlePart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                middlePart.transform.localPosition = new Vector3(0.0f, 85.0f, 0.0f);
            } else {
                CommonFunctions.myassert(false);
            }
        }

        GameObject hudTopHearts = Resources.Load("prefabs/MapBoard/hud_top_hearts") as GameObject;
        GameObject hudTopHeartsCounter = GameObject.Instantiate(hudTopHearts);
        hudTopHeartsCounter.transform.SetParent(m_hudLayer.transform);
        hudTopHeartsCounter.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        // Hearts counter sits left of centre at -0.9 times a quarter of the width, 78 scaled units
        // below the top. Positions are truncated to whole units.
        hudTopHeartsCounter.transform.localPosition = new Vector3((int)(-0.9f * Globals.gGameWidth / 4), (int)(Globals.gGameHeight / 2 - 78 * Globals.gNeedHudScale), 0.0f);

        m_hudTopHearts = hudTopHeartsCounter.GetComponent<HudTopHearts>();
        if (!m_hudTopHearts) {
            CommonFunctions.myassert(false);
        }

        GameObject hudTopCoins = Resources.Load("prefabs/MapBoard/hud_top_coins") as GameObject;
        GameObject hudTopCoinsCounter = GameObject.Instantiate(hudTopCoins);
        hudTopCoinsCounter.transform.SetParent(m_hudLayer.transform);
        hudTopCoinsCounter.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        hudTopCoinsCounter.transform.localPosition = new Vector3((int)(0.9f * Globals.gGameWidth / 4 - 20 * Globals.gNeedHudScale), (int)(Globals.gGameHeight / 2 - 80 * Globals.gNeedHudScale), 0.0f);

        m_hudTopCoins = hudTopCoinsCounter.GetComponent<HudTopCoins>();
        if (!m_hudTopCoins) {
            CommonFunctions.myassert(false);
        }

        GameObject buttonWithTextPrefab = Resources.Load("prefabs/button_with_text") as GameObject;
        // The bottom bar is split into three equal slots between 200-unit scaled margins. With
        // width 1080 and scale 1 the slots are 226 wide, centred at -227 (options), -1 (map) and
        // 225 (roulette).
        int downButtonCnt = 3;
        int marginFromSides = (int)(200 * Globals.gNeedHudScale);
        int downButtonWidth = (Globals.gGameWidth - marginFromSides * 2) / downButtonCnt;
        m_optionsButton = GameObject.Instantiate(buttonWithTextPrefab);
        m_optionsButton.transform.SetParent(m_hudLayer.transform);
        m_optionsButton.GetComponent<Image>().sprite = m_mapAtlasedImages["hud_bottom_options"];
        m_optionsButton.GetComponent<Image>().SetNativeSize();
        Vector2 optionsSizeDelta = m_optionsButton.GetComponent<RectTransform>().sizeDelta;
        m_optionsButton.transform.localPosition = new Vector3(-(Globals.gGameWidth - marginFromSides * 2) / 2 + downButtonWidth - downButtonWidth / 2, (-Globals.gGameHeight / 2) + 100 * Globals.gNeedHudScale, 0.0f);
        m_optionsButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        CommonFunctions.SetButtonText(m_optionsButton, " ");
        Button optionsButtonbtn = m_optionsButton.GetComponent<Button>();
        optionsButtonbtn.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(optionsButtonbtn);

        // Cheat buttons stack at 550, 750, 950 and 1150 units above the bottom-left edge. They
        // start hidden and appear when the options button is pressed.
        if (Globals.gNeedCheatButtons) {
            m_cheatsButton = GameObject.Instantiate(buttonWithTextPrefab);
            m_cheatsButton.transform.SetParent(m_hudLayer.transform);
            m_cheatsButton.GetComponent<Image>().sprite = null;
            m_cheatsButton.GetComponent<RectTransform>().sizeDelta = new Vector3(200.0f, 80.0f, 1.0f);
            m_cheatsButton.transform.localPosition = new Vector3(-Globals.gGameWidth / 2 + 110, -Globals.gGameHeight / 2 + 550, 0.0f);
            m_cheatsButton.transform.Find("text_label").GetComponent<Text>().color = new Color(1.0f, 0.0f, 0.0f);
            m_cheatsButton.transform.Find("text_label").GetComponent<Text>().text = "Pass";
            m_cheatsButton.transform.Find("text_label").GetComponent<Text>().resizeTextForBestFit = true;
            m_cheatsButton.transform.Find("text_label").GetComponent<RectTransform>().sizeDelta = new Vector3(200.0f, 80.0f, 1.0f);
            Button btn = m_cheatsButton.GetComponent<Button>();
            btn.onClick.AddListener(ButtonPress);
            m_cheatsButton.SetActive(false);

            m_cheatsDeleteProgressButton = GameObject.Instantiate(buttonWithTextPrefab);
            m_cheatsDeleteProgressButton.transform.SetParent(m_hudLayer.transform);
            m_cheatsDeleteProgressButton.GetComponent<Image>().sprite = null;
            m_cheatsDeleteProgressButton.GetComponent<RectTransform>().sizeDelta = new Vector3(200.0f, 80.0f, 1.0f);
            m_cheatsDeleteProgressButton.transform.localPosition = new Vector3(-Globals.gGameWidth / 2 + 110, -Globals.gGameHeight / 2 + 750, 0.0f);
            m_cheatsDeleteProgressButton.transform.Find("text_label").GetComponent<Text>().color = new Color(1.0f, 0.0f, 0.0f);
            m_cheatsDeleteProgressButton.transform.Find("text_label").GetComponent<Text>().text = "Delete";
            m_cheatsDeleteProgressButton.transform.Find("text_label").GetComponent<Text>().resizeTextForBestFit = true;
            m_cheatsDeleteProgressButton.transform.Find("text_label").GetComponent<RectTransform>().sizeDelta = new Vector3(200.0f, 80.0f, 1.0f);
            btn = m_cheatsDeleteProgressButton.GetComponent<Button>();
            btn.onClick.AddListener(ButtonPress);
            m_cheatsDeleteProgressButton.SetActive(false);

            m_cheatsAllButton = GameObject.Instantiate(buttonWithTextPrefab);
            m_cheatsAllButton.transform.SetParent(m_hudLayer.transform);
            m_cheatsAllButton.GetComponent<Image>().sprite = null;
            m_cheatsAllButton.GetComponent<RectTransform>().sizeDelta = new Vector3(200.0f, 80.0f, 1.0f);
            m_cheatsAllButton.transform.localPosition = new Vector3(-Globals.gGameWidth / 2 + 110, -Globals.gGameHeight / 2 + 950, 0.0f);
            m_cheatsAllButton.transform.Find("text_label").GetComponent<Text>().color = new Color(1.0f, 0.0f, 0.0f);
            m_cheatsAllButton.transform.Find("text_label").GetComponent<Text>().text = "Pass all";
            m_cheatsAllButton.transform.Find("text_label").GetComponent<Text>().resizeTextForBestFit = true;
            m_cheatsAllButton.transform.Find("text_label").GetComponent<RectTransform>().sizeDelta = new Vector3(200.0f, 80.0f, 1.0f);
            btn = m_cheatsAllButton.GetComponent<Button>();
            btn.onClick.AddListener(ButtonPress);
            m_cheatsAllButton.SetActive(false);

            m_cheatsLoadLevelButton = GameObject.Instantiate(buttonWithTextPrefab);
            m_cheatsLoadLevelButton.transform.SetParent(m_hudLayer.transform);
            m_cheatsLoadLevelButton.GetComponent<Image>().sprite = null;
            m_cheatsLoadLevelButton.GetComponent<RectTransform>().sizeDelta = new Vector3(200.0f, 80.0f, 1.0f);
            m_cheatsLoadLevelButton.transform.localPosition = new Vector3(-Globals.gGameWidth / 2 + 110, -Globals.gGameHeight / 2 + 1150, 0.0f);
            m_cheatsLoadLevelButton.transform.Find("text_label").GetComponent<Text>().color = new Color(1.0f, 0.0f, 0.0f);
            m_cheatsLoadLevelButton.transform.Find("text_label").GetComponent<Text>().text = "load level";
            m_cheatsLoadLevelButton.transform.Find("text_label").GetComponent<Text>().resizeTextForBestFit = true;
            m_cheatsLoadLevelButton.transform.Find("text_label").GetComponent<RectTransform>().sizeDelta = new Vector3(200.0f, 80.0f, 1.0f);
            btn = m_cheatsLoadLevelButton.GetComponent<Button>();
            btn.onClick.AddListener(ButtonPress);
            m_cheatsLoadLevelButton.SetActive(false);
        }


        m_mapButton = GameObject.Instantiate(buttonWithTextPrefab);
        m_mapButton.transform.SetParent(m_hudLayer.transform);
        m_mapButton.GetComponent<Image>().sprite = m_mapAtlasedImages["hud_bottom_map"];
        m_mapButton.GetComponent<Image>().SetNativeSize();
        Vector2 mapSizeDelta = m_mapButton.GetComponent<RectTransform>().sizeDelta;
        m_mapButton.transform.localPosition = new Vector3(-(Globals.gGameWidth - marginFromSides * 2) / 2 + 2 * downButtonWidth - downButtonWidth / 2, (-Globals.gGameHeight / 2) + 100 * Globals.gNeedHudScale, 0.0f);
        m_mapButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        CommonFunctions.SetButtonText(m_mapButton, " ");
        Button mapButton = m_mapButton.GetComponent<Button>();
        mapButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(mapButton);

        // The roulette button fills the third slot only when the roulette is available, so
        // m_rouletteButton can stay null.
        if (CommonFunctions.IsRouletteAvailable()) {
            GameObject rouletteButtonPrefab = Resources.Load("prefabs/roulette_button") as GameObject;
            m_rouletteButton = GameObject.Instantiate(rouletteButtonPrefab);
            m_rouletteButton.transform.SetParent(m_hudLayer.transform);
            Vector2 rouletteSizeDelta = m_rouletteButton.GetComponent<RectTransform>().sizeDelta;
            m_rouletteButton.transform.localPosition = new Vector3(-(Globals.gGameWidth - marginFromSides * 2) / 2 + 3 * downButtonWidth - downButtonWidth / 2, (-Globals.gGameHeight / 2) + 100 * Globals.gNeedHudScale, 0.0f);
            m_rouletteButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
            CommonFunctions.SetButtonText(m_rouletteButton, CommonFunctions.ConvertFloatToTimeStr(Globals.gGameApp.User.m_timeToFreeSpin));
            Button rouletteButton = m_rouletteButton.GetComponent<Button>();
            rouletteButton.onClick.AddListener(ButtonPress);
            CommonFunctions.DisableButtonOverDownColors(rouletteButton);
        }

        // The offer button is created before the task button, so the task button can be placed
        // below it.
        CreateOfferButtonIfNeed(false);
        CreateAdventureButtonIfNeed(false);
        CreateTaskButtonIfNeed(false, GameTaskType.COLLECT_SUIT_CLUBS, 1);

        GameObject chestPrefab = Resources.Load("prefabs/MapBoard/map_chest") as GameObject;
        m_chestButton = GameObject.Instantiate(chestPrefab);
        m_chestButton.transform.SetParent(m_hudLayer.transform);
        m_chestButton.GetComponent<Image>().sprite = m_mapAtlasedImages["chest_stars"];
        m_chestButton.GetComponent<Image>().SetNativeSize();
        Vector2 chestSizeDelta = m_chestButton.GetComponent<RectTransform>().sizeDelta;
        // Chest sits in the top-right corner, inset 160 scaled units from the side and 200 from
        // the top.
        m_chestButton.transform.localPosition = new Vector3((Globals.gGameWidth / 2) - chestSizeDelta.x * Globals.gNeedHudScale / 2.0f - 160 * Globals.gNeedHudScale, (Globals.gGameHeight / 2) - chestSizeDelta.y * Globals.gNeedHudScale / 2.0f - 200 * Globals.gNeedHudScale, 0.0f);
        m_chestButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        m_chestButton.transform.Find("text_label_header").GetComponent<Text>().text = Globals.gGameApp.GetGameText(39);
        m_chestIconAnimator = m_chestButton.transform.Find("chest_root").GetComponent<Animator>();
        Button chestButtons = m_chestButton.GetComponent<Button>();
        chestButtons.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(chestButtons);
        // The chest starts with the plain counter text and an animation that shows whether the
        // chest can be opened.
        UpdateChestButtonText(false);
        UpdateChestButtonAnim();

        // Seasonal decoration on the chest follows the order Easter, Halloween, New Year. Only New
        // Year also adds an image to the chest button itself, at sibling index 1.
        if (Globals.gEasterEffects) {
            Dictionary<string, Sprite> easterMapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("easter_map_images");
            if (easterMapAtlasedImages.ContainsKey("chest_easter")) {
                GameObject chestEaster = new GameObject("chest_new_year");
                Image chestEasterImage = chestEaster.AddComponent<Image>();
                chestEasterImage.sprite = easterMapAtlasedImages["chest_easter"];
                chestEasterImage.SetNativeSize();
                chestEaster.transform.SetParent(m_chestButton.transform.Find("chest_root").Find("chest"));
                chestEaster.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                chestEaster.transform.localPosition = new Vector3(14.0f, 80.0f, 0.0f);
            } else {
                CommonFunctions.myassert(false);
            }
        } else if (Globals.gHalloweenEffects) {
            Dictionary<string, Sprite> halloweenMapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("halloween_map_images");
            if (halloweenMapAtlasedImages.ContainsKey("chest_halloween")) {
                GameObject chestHalloween = new GameObject("chest_halloween");
                Image chestHalloweenImage = chestHalloween.AddComponent<Image>();
                chestHalloweenImage.sprite = halloweenMapAtlasedImages["chest_halloween"];
                chestHalloweenImage.SetNativeSize();
                chestHalloween.transform.SetParent(m_chestButton.transform.Find("chest_root").Find("chest"));
                chestHalloween.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                chestHalloween.transform.localPosition = new Vector3(4.0f, 110.0f, 0.0f);
            } else {
                CommonFunctions.myassert(false);
            }
        } else if (Globals.gNewYearEffects) {
            Dictionary<string, Sprite> newYearMapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("new_year_map_images");
            if (newYearMapAtlasedImages.ContainsKey("chest_stars_new_year") && newYearMapAtlasedImages.ContainsKey("chest_new_year")) {
                GameObject chestNewYear = new GameObject("chest_stars_new_year");
                Image chestNewYearImage = chestNewYear.AddComponent<Image>();
                chestNewYearImage.sprite = newYearMapAtlasedImages["chest_stars_new_year"];
                chestNewYearImage.SetNativeSize();
                chestNewYear.transform.SetParent(m_chestButton.transform);
                chestNewYear.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                chestNewYear.transform.localPosition = new Vector3(16.0f, -51.0f, 0.0f);
                chestNewYear.transform.SetSiblingIndex(1);
                GameObject chestNewYear2 = new GameObject("chest_new_year");
                chestNewYearImage = chestNewYear2.AddComponent<Image>();
                chestNewYearImage.sprite = newYearMapAtlasedImages["chest_new_year"];
                chestNewYearImage.SetNativeSize();
                chestNewYear2.transform.SetParent(m_chestButton.transform.Find("chest_root").Find("chest"));
                chestNewYear2.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                chestNewYear2.transform.localPosition = new Vector3(0.0f, 80.0f, 0.0f);
            } else {
                CommonFunctions.myassert(false);
            }
        }

        // Buy-hearts and buy-coins buttons are invisible 325 by 95 hit areas near the counters,
        // each with a plus image child. Both open the store dialog.
        m_buyHeartsButton = GameObject.Instantiate(buttonWithTextPrefab);
        m_buyHeartsButton.name = "buy_hearts_button";
        m_buyHeartsButton.transform.SetParent(m_hudLayer.transform);
        m_buyHeartsButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/fade");
        m_buyHeartsButton.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        m_buyHeartsButton.GetComponent<RectTransform>().sizeDelta = new Vector2(325.0f, 95.0f);
        Vector3 timeTransformPos = m_hudTopHearts.transform.position;
        m_buyHeartsButton.transform.localPosition = new Vector3(timeTransformPos.x + 45.0f * Globals.gNeedHudScale, timeTransformPos.y, 0.0f);
        m_buyHeartsButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        CommonFunctions.SetButtonText(m_buyHeartsButton, " ");
        Button buyHeartButton = m_buyHeartsButton.GetComponent<Button>();
        buyHeartButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(buyHeartButton);
        m_buyHeartsButton.transform.Find("text_label").gameObject.SetActive(false);
        GameObject objForAnim = new GameObject("obj_for_button_anim");
        Image objForAnimIm = objForAnim.AddComponent<Image>();
        objForAnimIm.sprite = m_mapAtlasedImages["plus_button"];
        objForAnimIm.SetNativeSize();
        objForAnim.transform.SetParent(m_buyHeartsButton.transform);
        objForAnim.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        objForAnim.transform.localPosition = new Vector3(110.0f, 0.0f, 0.0f);

        m_buyCoinsButton = GameObject.Instantiate(buttonWithTextPrefab);
        m_buyCoinsButton.name = "buy_coins_button";
        m_buyCoinsButton.transform.SetParent(m_hudLayer.transform);
        m_buyCoinsButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/fade");
        m_buyCoinsButton.GetComponent<RectTransform>().sizeDelta = new Vector2(325.0f, 95.0f);
        m_buyCoinsButton.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        Vector3 buyCoinsPos = m_hudTopCoins.transform.position;
        m_buyCoinsButton.transform.localPosition = new Vector3(buyCoinsPos.x + 45.0f * Globals.gNeedHudScale, buyCoinsPos.y, 0.0f);
        m_buyCoinsButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        CommonFunctions.SetButtonText(m_buyCoinsButton, " ");
        Button buyCoinsButton = m_buyCoinsButton.GetComponent<Button>();
        buyCoinsButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(buyCoinsButton);
        m_buyCoinsButton.transform.Find("text_label").gameObject.SetActive(false);
        GameObject objForAnim2 = new GameObject("obj_for_button_anim");
        Image objForAnimIm2 = objForAnim2.AddComponent<Image>();
        objForAnimIm2.sprite = m_mapAtlasedImages["plus_button"];
        objForAnimIm2.SetNativeSize();
        objForAnim2.transform.SetParent(m_buyCoinsButton.transform);
        objForAnim2.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        objForAnim2.transform.localPosition = new Vector3(122.0f, 0.0f, 0.0f);

        // The HUD layer is added to m_layersToBlockRaycast as well.
        m_layersToBlockRaycast.Add(m_hudLayer);

        CreateLevelsButtons();
        // The new-location intro plays once per location. It needs location 2 or higher, not the
        // adventure location, no positive result on level 1, and a "location_presentation" flag
        // holding a different id. The flag is updated right after.
        if ((Globals.gGameApp.User.GetIntFlag("location_presentation", 0) != m_activeBackId) && (m_activeBackId >= 2) && (Globals.gGameApp.User.GetLevelResult(m_activeBackId, 1) <= 0) && (m_activeBackId != 1000)) {
            ShowNewLocationIntro();
            Globals.gGameApp.User.SetFlag("location_presentation", m_activeBackId.ToString());
        }
    }

    /// <summary>
    /// Presents a newly reached location. It hides the level icons, location buttons and
    /// active-level particles and locks input for 1.5 s. It then spawns the intro effect on the
    /// dialogs layer, whose Init returns the effect duration.
    /// </summary>
    private void ShowNewLocationIntro() {
        // While this flag is set, TryOpenNeededDialogOnGameStartOrOnFocus opens nothing. It clears
        // halfway through the effect.
        m_locationPresentationProccess = true;
        Globals.gGameApp.UpdateDialogsFadeNeedDarkColor(0.01f);
        MoveSelectLevelButtonsAlpha(0.0f);
        SetPrevLocationBtnAlpha(0.0f);
        SetNextLocationBtnAlpha(0.0f);
        StopActiveLevelIconPatricles(true);
        m_lockMouseInputTime = 1.5f;
        LeanTween.delayedCall(1.5f, () => {
            GameObject newLocationIntroPrefab = Resources.Load("prefabs/MapBoard/new_location_intro") as GameObject;
            GameObject newLocationIntroObj = GameObject.Instantiate(newLocationIntroPrefab);
            NewLocationIntro intro = newLocationIntroObj.GetComponent<NewLocationIntro>();
            float effectTime = intro.Init(CommonFunctions.GetMapBackDrawNameById(m_activeBackId));
            newLocationIntroObj.transform.SetParent(Globals.gGameApp.m_dialogsLayerDarkImage.gameObject.transform.parent); //i know that this work :), be carefull it can be deleted with dialogs trasnfert
            // The intro is parented under the dialog layer but sized for the HUD, so it is scaled
            // by hudScale divided by the dialog layer's scale, particle systems included.
            float needScale = Globals.gNeedHudScale / Globals.gNeedDlgLayerScale;
            newLocationIntroObj.transform.localScale = new Vector3(needScale, needScale, 1.0f);
            CommonFunctions.ApplayScaleToPSObjects(newLocationIntroObj, needScale);
            LeanTween.delayedCall(effectTime / 2, () => {
                m_locationPresentationProccess = false;
                Globals.gGameApp.UpdateDialogsFadeNeedDarkColor(effectTime / 2);
            });
            newLocationIntroObj.transform.localPosition = new Vector3(-intro.m_prefferedWidth * needScale / 2, -Globals.gGameHeight / 2 + 520.0f * needScale, 0.0f);
            m_lockMouseInputTime = effectTime;
            // One second after the effect the icons and previous-location button fade back and the
            // particles restart. Half a second later the adventure tutorial opens if needed and no
            // dialog is open. The intro object is destroyed 2 s after the effect.
            LeanTween.delayedCall(effectTime + 1.0f, () => {
                MoveSelectLevelButtonsAlpha(1.0f);
                SetPrevLocationBtnAlpha(1.0f);
                PlayActiveLevelIconPatricles();
                LeanTween.delayedCall(0.5f, () => {
                    if (IsNeedAdventureTutorial() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                        Globals.gGameApp.CreateTutorialDialog("adventure_tutor", 0.0f);
                    }
                });
            });
            LeanTween.delayedCall(effectTime + 2.0f, () => {
                GameObject.Destroy(newLocationIntroObj);
            });
        });
    }

    /// <summary>
    /// Creates a task with the given skip type and difficulty when none exists and tasks are
    /// enabled, and saves the user. It then creates the button once, placing it 280 scaled units
    /// lower when the offer button is present. It records that on the task so
    /// CreateOfferButtonIfNeed does not lower it twice.
    /// </summary>
    private void CreateTaskButtonIfNeed(bool smoothShow, GameTaskType skipType, int difficulty) {
        if (Globals.gActiveTask == null) {
            if (!GameTask.IsGameTaskShouldBeEnabled()) {
                return;
            }
            Globals.gActiveTask = new GameTask();
            Globals.gActiveTask.Init(skipType, difficulty);
            Globals.gGameApp.User.Save(true);
        }
        if (m_taskButton != null) {
            return;
        }
        GameObject taskButtonPrefab = Resources.Load("prefabs/MapBoard/task_button") as GameObject;
        m_taskButton = GameObject.Instantiate(taskButtonPrefab);
        m_taskButton.transform.SetParent(m_hudLayer.transform);
        Vector2 taskBtnSize = m_taskButton.GetComponent<RectTransform>().sizeDelta;
        float needToTaskButtonY = (Globals.gGameHeight / 2) - taskBtnSize.y * Globals.gNeedHudScale / 2.0f - 400 * Globals.gNeedHudScale;
        if (m_activeOfferButton != null) {
            needToTaskButtonY -= 280 * Globals.gNeedHudScale;
            Globals.gActiveTask.m_buttonWasCreatedDownOfOfferButton = true;
        } else {
            Globals.gActiveTask.m_buttonWasCreatedDownOfOfferButton = false;
        }
        m_taskButton.transform.localPosition = new Vector3(Globals.gGameWidth / 2 - taskBtnSize.x / 2.0f * Globals.gNeedHudScale - 110.0f * Globals.gNeedHudScale, needToTaskButtonY, 0.0f);
        // The button is mirrored with a negative x scale; ParticleToTaskEndFly pulses the icon
        // with negative x so it stays mirrored.
        m_taskButton.transform.localScale = new Vector3(-1.0f * Globals.gNeedHudScale, 1.0f * Globals.gNeedHudScale, 1.0f);
        CommonFunctions.ApplayScaleToPSObjects(m_taskButton, Globals.gNeedHudScale * Globals.gLowResolutionScale);
        Button taskButton = m_taskButton.GetComponent<Button>();
        taskButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(taskButton);
        Globals.gActiveTask.ApplayTaskToIcon(m_taskButton);
        SetTaskButtonTextAndProgress(false);
        UpdateTaskTimeLeftText();
        // Smooth show starts one game width to the right and slides into place over 1 s.
        if (smoothShow) {
            Vector3 finishPos = m_taskButton.transform.localPosition;
            m_taskButton.transform.localPosition = finishPos + new Vector3(Globals.gGameWidth, 0.0f, 0.0f);
            LeanTween.moveLocal(m_taskButton, finishPos, 1.0f).setEase(LeanTweenType.easeInOutCirc).setOnComplete(() => {
            });
        }
    }

    /// <summary>
    /// Creates the adventure info when the adventure is available, then the button unless the
    /// adventure is coming soon or the button exists. An unavailable adventure keeps its
    /// "coming_soon" overlay and gets text 725 as its label.
    /// </summary>
    private void CreateAdventureButtonIfNeed(bool smoothShow = false) {
        if (!CommonFunctions.IsAdventureButtonShouldBeShown()) {
            return;
        }
        bool isComingSoon = false;
        bool isActive = CommonFunctions.IsAdventureAvailable(out isComingSoon);
        if (isActive && (Globals.gActiveAdventure == null)) {
            Globals.gActiveAdventure = new AdventureInfo();
            Globals.gActiveAdventure.Init();
        }
        if (isComingSoon) {
            return;
        }
        if (m_adventureButton != null) {
            return;
        }
        GameObject adventureButtonPrefab = Resources.Load("prefabs/MapBoard/adventure_button") as GameObject;
        m_adventureButton = GameObject.Instantiate(adventureButtonPrefab);
        m_adventureButton.transform.SetParent(m_hudLayer.transform);
        Vector2 adventureBtnSize = m_adventureButton.GetComponent<RectTransform>().sizeDelta;
        m_adventureButton.transform.localPosition = new Vector3(-Globals.gGameWidth / 2 + adventureBtnSize.x / 2.0f * Globals.gNeedHudScale + 110.0f * Globals.gNeedHudScale, (Globals.gGameHeight / 2) - adventureBtnSize.y * Globals.gNeedHudScale / 2.0f - 200 * Globals.gNeedHudScale, 0.0f);
        m_adventureButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        m_adventureButton.transform.Find("coming_soon").Find("text_label").GetComponent<Text>().text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(596), 2);
        if (isActive) {
            m_adventureButton.transform.Find("coming_soon").gameObject.SetActive(false);
        }
        m_adventureButtonCompas = m_adventureButton.transform.Find("compass_icon").gameObject;
        m_adventureButtonDragon = m_adventureButton.transform.Find("adventure_button_icon").gameObject;
        CommonFunctions.ApplayScaleToPSObjects(m_adventureButtonDragon, Globals.gNeedHudScale * Globals.gLowResolutionScale);
        Button advbtn = m_adventureButton.GetComponent<Button>();
        advbtn.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(advbtn);
        SetAdventureButtonTextAndProgress();
        UpdateAdventureButtonDragonCompasVisible();
        UpdateAdventureTimeLeftText();
        if (smoothShow) {
            Vector3 finishPos = m_adventureButton.transform.localPosition;
            // Smooth show starts just past the left edge of the screen and slides into place over
            // 1 s.
            m_adventureButton.transform.localPosition = new Vector3(-Globals.gGameWidth / 2 - adventureBtnSize.x / 2.0f * Globals.gNeedHudScale - 20.0f * Globals.gNeedHudScale, finishPos.y, finishPos.z);
            LeanTween.moveLocal(m_adventureButton, finishPos, 1.0f);
        }
        if (!isActive && m_adventureButton) {
            m_adventureButton.transform.Find("text_label").GetComponent<Text>().text = Globals.gGameApp.GetGameText(725);
        }
    }

    /// <summary>
    /// Sets the task header to text 790 and the progress bar to 216 units times GetProgress, so 0.5
    /// gives 108. Smooth mode tweens the width over 0.3 s.
    /// </summary>
    private void SetTaskButtonTextAndProgress(bool smooth) {
        if (m_taskButton == null) {
            return;
        }
        if (Globals.gActiveTask == null) {
            return;
        }

        Text txt = m_taskButton.transform.Find("text_label_header").GetComponent<Text>();
        txt.text = Globals.gGameApp.GetGameText(790);

        RectTransform tr = m_taskButton.transform.Find("progress").GetComponent<RectTransform>();
        Vector2 progressSize = tr.sizeDelta;
        progressSize.x = 216.0f * Globals.gActiveTask.GetProgress();
        if (!smooth) {
            tr.sizeDelta = progressSize;
        } else {
            LeanTween.value(tr.sizeDelta.x, progressSize.x, 0.3f).setOnUpdate((float val) => {
                tr.sizeDelta = new Vector2(val, progressSize.y);
            });
        }
    }

    /// <summary>
    /// Header uses text 721 on regular locations and 722 on the adventure. Progress counts
    /// consecutive adventure levels with a positive result from level 1, over the level count plus
    /// the chest level. With 9 levels plus the chest and the first 4 done, the bar is 0.4 × 216 =
    /// 86.4 units.
    /// </summary>
    private void SetAdventureButtonTextAndProgress() {
        if (m_adventureButton == null) {
            return;
        }

        Text txt = m_adventureButton.transform.Find("text_label_header").GetComponent<Text>();
        if (m_activeBackId != 1000) {
            txt.text = Globals.gGameApp.GetGameText(721);
        } else {
            txt.text = Globals.gGameApp.GetGameText(722);
        }

        float progress = 0.0f;
        User user = Globals.gGameApp.User;
        int levCnt = CommonFunctions.GetLevelsInLocationCount(1000) + 1;
        for (int i = 1; i <= levCnt; ++i) {
            if (user.GetLevelResult(1000, i) > 0) {
                progress = (float)i / (float)(levCnt);
            } else {
                break;
            }
        }

        RectTransform tr = m_adventureButton.transform.Find("progress").GetComponent<RectTransform>();
        Vector2 progressSize = tr.sizeDelta;
        progressSize.x = 216.0f * progress;
        tr.sizeDelta = progressSize;
    }

    /// <summary>
    /// Builds the offer button in the top-right area, below the chest. It skips while the offer's
    /// dialog is still pending and time remains; UpdateActiveOfferButton retries each frame. When
    /// the task button was placed without the offer above it, it moves down 280 scaled units.
    /// </summary>
    private void CreateOfferButtonIfNeed(bool needSmoothShow) {
        if (Globals.gActiveOffer == null) {
            return;
        }
        if (Globals.gActiveOffer.m_needShowOfferDialog && (Globals.gActiveOffer.m_workTimeLeft > 0)) {
            return;
        }
        GameObject activeOfferButtonPrefab = Resources.Load("prefabs/MapBoard/offer_button") as GameObject;
        m_activeOfferButton = GameObject.Instantiate(activeOfferButtonPrefab);
        m_activeOfferButton.transform.SetParent(m_hudLayer.transform);
        Vector2 activeOfferBtnSize = m_activeOfferButton.GetComponent<RectTransform>().sizeDelta;
        m_activeOfferButton.transform.localPosition = new Vector3(Globals.gGameWidth / 2 - activeOfferBtnSize.x * Globals.gNeedHudScale / 2.0f + 80.0f * Globals.gNeedHudScale, (Globals.gGameHeight / 2) - activeOfferBtnSize.y * Globals.gNeedHudScale / 2.0f - 373.0f * Globals.gNeedHudScale, 0.0f);
        m_activeOfferButton.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        m_activeOfferButton.transform.Find("text_label_header").GetComponent<Text>().text = Globals.gGameApp.GetGameText(Globals.gActiveOffer.m_headerText);
        Button activeOfferButtonbtn = m_activeOfferButton.GetComponent<Button>();
        activeOfferButtonbtn.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(activeOfferButtonbtn);
        UpdateActiveOfferButtonTimeLeftText();
        if (needSmoothShow) {
            Vector3 finishPos = m_activeOfferButton.transform.localPosition;
            Vector3 hidingPos = finishPos;
            hidingPos.x += Globals.gGameWidth;
            m_activeOfferButton.transform.localPosition = hidingPos;
            LeanTween.moveLocal(m_activeOfferButton, finishPos, 0.8f).setEase(LeanTweenType.easeInOutCirc);
        }

        if ((Globals.gActiveTask != null) && (m_taskButton != null) && !Globals.gActiveTask.m_buttonWasCreatedDownOfOfferButton) {
            Globals.gActiveTask.m_buttonWasCreatedDownOfOfferButton = true;
            Vector3 posTask = m_taskButton.transform.localPosition;
            posTask.y -= 280 * Globals.gNeedHudScale;
            m_taskButton.transform.localPosition = posTask;
        }
    }

    /// <summary>
    /// Plays "chest_charged" only when the landed stars reach Globals.gChestOpenStarsCount and no
    /// chest dialog is open, and "chest_stay" otherwise. Stars still in flight do not count.
    /// </summary>
    public void UpdateChestButtonAnim() {
        int curChestStarsCnt = Globals.gGameApp.User.GetChestStarsCount() - m_startFlyToChestCount;
        bool aviableToOpenNow = true;
        if (Globals.gGameApp.GetDialog(DialogTypes.CHEST_DIALOG) != null) {
            aviableToOpenNow = false;
        }
        if (aviableToOpenNow && (curChestStarsCnt >= Globals.gChestOpenStarsCount)) {
            m_chestIconAnimator.SetTrigger("chest_charged");
        } else {
            m_chestIconAnimator.SetTrigger("chest_stay");
        }
    }

    /// <summary>
    /// Shows "landed/required", for example 27 total stars with 3 in flight and 30 required gives
    /// "24/30". With scaling, the label grows to 1.2 over 0.1 s, takes the new text and shrinks
    /// back. The "x2" marker is always hidden.
    /// </summary>
    public void UpdateChestButtonText(bool uppdateTextByScale = true) {
        User user = Globals.gGameApp.User;
        int cur = (user.GetChestStarsCount() - m_startFlyToChestCount);
        if (!uppdateTextByScale) {
            CommonFunctions.SetButtonText(m_chestButton, cur.ToString() + "/" + Globals.gChestOpenStarsCount);
        } else {
            Transform buttonTextLabelTransform = m_chestButton.transform.Find("text_label");
            string needTextStr = cur.ToString() + "/" + Globals.gChestOpenStarsCount;
            LeanTween.scale(buttonTextLabelTransform.gameObject, new Vector3(1.2f, 1.2f, 1.0f), 0.1f).setOnComplete(() => {
                CommonFunctions.SetButtonText(m_chestButton, needTextStr);
                LeanTween.scale(buttonTextLabelTransform.gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.1f);
            });
        }
        GameObject obj = m_chestButton.transform.Find("chest_root").Find("x2").gameObject;
        obj.SetActive(false);
    }

    /// <summary>
    /// Runs only when the carousel's centred location changes. The old name fades out over 0.35 s
    /// and is destroyed while the new one fades in.
    /// </summary>
    private void SetLocationName(int activeLocationId) {
        if (activeLocationId == m_locationNameId) {
            return;
        }
        m_locationNameId = activeLocationId;
        if (m_locationNameTextObj != null) {
            CanvasGroup cg = m_locationNameTextObj.GetComponent<CanvasGroup>();
            GameObject go = m_locationNameTextObj;
            LeanTween.alphaCanvas(cg, 0.0f, 0.35f).setOnComplete(() => {
                GameObject.Destroy(go);
            });
        }
        m_locationNameTextObj = new GameObject("location_name");
        CanvasGroup objcg = m_locationNameTextObj.AddComponent<CanvasGroup>();
        m_locationNameTextObj.transform.SetParent(m_beforeBackLayer.transform);
        m_locationNameTextObj.transform.localPosition = new Vector3(0.0f, -Globals.gGameHeight / (2.0f * Globals.gNeedHudScale) + 325.0f, 0.0f);
        m_locationNameTextObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        Text text = m_locationNameTextObj.AddComponent<Text>();
        text.font = Globals.gIslandNamesFont;
        text.text = CommonFunctions.GetMapBackDrawNameById(m_locationNameId);
        text.color = new Color(101.0f / 255.0f, 67.0f / 255.0f, 31.0f / 255.0f);
        text.fontSize = 120;
        text.resizeTextForBestFit = true;
        text.resizeTextMaxSize = 120;
        text.alignment = TextAnchor.MiddleCenter;
        text.GetComponent<RectTransform>().sizeDelta = new Vector3(Globals.gDefaultGameWidth - 200, 150);
        objcg.alpha = 0.0f;
        LeanTween.alphaCanvas(objcg, 1.0f, 0.35f);

        // For an available location the stars text is earned over three per level, so 20 levels
        // with 40 stars gives "40/60", with the ribbon star shown and the text 60 units right. A
        // locked location shows text 48, hides the star and centres the text.
        int stars = Globals.gGameApp.User.GetMapBackStarsCount(m_locationNameId);
        string drawStarsCntStr = string.Empty;
        bool needRedStar = false;
        if (activeLocationId <= CommonFunctions.GetMaxAvailableBackId()) {
            drawStarsCntStr = stars.ToString() + "/" + (CommonFunctions.GetLevelsInLocationCount(activeLocationId) * 3).ToString();
            needRedStar = false;
        } else {
            drawStarsCntStr = Globals.gGameApp.GetGameText(48);
            needRedStar = true;
        }
        // The stars text is rebuilt only when its string changes. Any running ribbon-star fade is
        // cancelled so the new one is not overridden.
        if (m_locationStarsCountDrawText != drawStarsCntStr) {
            m_locationStarsCountDrawText = drawStarsCntStr;
            if (m_locationStarsCountObj != null) {
                GameObject go = m_locationStarsCountObj;
                LeanTween.alphaCanvas(m_locationStarsCountObj.GetComponent<CanvasGroup>(), 0.0f, 0.3f).setOnComplete(() => {
                    GameObject.Destroy(go);
                });
                m_locationStarsCountObj = null;
            }
            if (!m_locationStarsCountObj) {
                m_locationStarsCountObj = new GameObject("location_stars_count");
                m_locationStarsCountObj.transform.SetParent(m_beforeBackLayer.transform);
                m_locationStarsCountObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                Text starstext = m_locationStarsCountObj.AddComponent<Text>();
                starstext.font = Globals.gDigitsFont;
                starstext.color = new Color(101.0f / 255.0f, 67.0f / 255.0f, 31.0f / 255.0f);
                starstext.fontSize = 60;
                starstext.alignment = TextAnchor.MiddleCenter;
                starstext.resizeTextForBestFit = true;
                starstext.resizeTextMaxSize = 60;
                starstext.GetComponent<RectTransform>().sizeDelta = new Vector3(400, 53);
                m_locationStarsCountObj.AddComponent<CanvasGroup>();
                starstext.text = drawStarsCntStr;
            }

            if (m_ribbonStarImageAlphaTween != null) {
                LeanTween.cancel(m_ribbonStarImageAlphaTween.id);
                m_ribbonStarImageAlphaTween = null;
            }
            if (needRedStar) {
                m_ribbonStarImageAlphaTween = LeanTween.alphaCanvas(m_ribbonStarImageObj.GetComponent<CanvasGroup>(), 0.0f, 0.3f).setOnComplete(() => {
                    m_ribbonStarImageAlphaTween = null;
                });
                m_locationStarsCountObj.transform.localPosition = new Vector3(0.0f, Globals.gGameHeight / (2.0f * Globals.gNeedHudScale) - 289.0f, 0.0f);
            } else {
                m_ribbonStarImageAlphaTween = LeanTween.alphaCanvas(m_ribbonStarImageObj.GetComponent<CanvasGroup>(), 1.0f, 0.3f).setOnComplete(() => {
                    m_ribbonStarImageAlphaTween = null;
                });
                m_locationStarsCountObj.transform.localPosition = new Vector3(60.0f, Globals.gGameHeight / (2.0f * Globals.gNeedHudScale) - 289.0f, 0.0f);
            }
        }
    }

    /// <summary>
    /// Builds the carousel once, called from EnableSelectBackMode while the layer is empty. It adds
    /// gMapBacksCount frames plus a final coming-soon frame, a ribbon with a star for the stars
    /// count, and lays out the frames. Miniature images are added later by
    /// UpdateSelectBackButtonsVisible.
    /// </summary>
    private void InitBeforeBackLayer() {
        GameObject backImage = new GameObject("back");
        backImage.AddComponent<Image>();
        backImage.GetComponent<Image>().sprite = m_mapSelectBackAtlasedImages["back"];
        backImage.GetComponent<Image>().SetNativeSize();
        backImage.transform.SetParent(m_beforeBackLayer.transform);
        backImage.transform.localPosition = new Vector3(0.0f, 30.0f, 0.0f);
        int maxAvailableBackId = CommonFunctions.GetMaxAvailableBackId();
        GameObject lockObjPrefab = Resources.Load("prefabs/MapBoard/map_select_level_lock") as GameObject;
        GameObject buttonWithTextPrefab = Resources.Load("prefabs/button_with_text") as GameObject;
        for (int i = 1; i <= Globals.gMapBacksCount + 1; ++i) {  //+comming soon
            GameObject levButton = GameObject.Instantiate(buttonWithTextPrefab);
            levButton.transform.SetParent(m_beforeBackLayer.transform);
            levButton.GetComponent<Image>().enabled = false;
            levButton.GetComponent<RectTransform>().sizeDelta = new Vector2(739.0f, 1111.0f);
            Vector2 levelButtonSize = levButton.GetComponent<RectTransform>().sizeDelta;
            levButton.transform.localPosition = new Vector3((i - 1) * (levelButtonSize.x + 20.0f), 30.0f * Globals.gNeedHudScale, 0.0f);
            levButton.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            // Frames past the highest available location get a translucent fade and a lock, except
            // the coming-soon frame.
            if ((i > maxAvailableBackId) && (i != Globals.gMapBacksCount + 1)) {  //+comming soon
                GameObject lockFade = new GameObject("miniature_lock_fade");
                Image lockFadeImage = lockFade.AddComponent<Image>();
                lockFadeImage.sprite = Resources.Load<Sprite>("Images/fade");
                lockFadeImage.color = new Color(1.0f, 1.0f, 1.0f, 0.2f);
                lockFade.GetComponent<RectTransform>().sizeDelta = new Vector2(595.0f, 977.0f);
                lockFade.transform.SetParent(levButton.transform);
                lockFade.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                lockFade.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                GameObject lockObj = GameObject.Instantiate(lockObjPrefab);
                lockObj.transform.SetParent(levButton.transform);
                lockObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                lockObj.transform.localPosition = new Vector3(0.0f, -260.0f, 0.0f);
            }
            GameObject frameLeft = new GameObject("frame_left");
            Image frameLeftImage = frameLeft.AddComponent<Image>();
            frameLeftImage.sprite = m_mapSelectBackAtlasedImages["frame_left"];
            frameLeftImage.SetNativeSize();
            frameLeftImage.transform.SetParent(levButton.transform);
            GameObject frameRight = new GameObject("frame_right");
            Image frameRightImage = frameRight.AddComponent<Image>();
            frameRightImage.sprite = m_mapSelectBackAtlasedImages["frame_right"];
            frameRightImage.SetNativeSize();
            frameRightImage.transform.SetParent(levButton.transform);
            GameObject frameUp = new GameObject("frame_up");
            Image frameUpImage = frameUp.AddComponent<Image>();
            frameUpImage.sprite = m_mapSelectBackAtlasedImages["frame_up"];
            frameUpImage.SetNativeSize();
            frameUpImage.transform.SetParent(levButton.transform);
            GameObject frameDown = new GameObject("frame_down");
            Image frameDownImage = frameDown.AddComponent<Image>();
            frameDownImage.sprite = m_mapSelectBackAtlasedImages["frame_down"];
            frameDownImage.SetNativeSize();
            frameDownImage.transform.SetParent(levButton.transform);
            frameDown.transform.localPosition = new Vector3(0.0f, -498.5f, 0.0f);
            frameUp.transform.localPosition = new Vector3(0.0f, 494.5f, 0.0f);
            frameLeft.transform.localPosition = new Vector3(-296.5f, -2.0f, 0.0f);
            frameRight.transform.localPosition = new Vector3(296.5f, -2.0f, 0.0f);
            frameDown.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            frameUp.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            frameLeft.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            frameRight.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            CommonFunctions.SetButtonText(levButton, " ");
            Button levButtonbtn = levButton.GetComponent<Button>();
            levButtonbtn.onClick.AddListener(ButtonPress);
            CommonFunctions.DisableButtonOverDownColors(levButtonbtn);
            m_selectBackButtons.Add(levButton);
            if (i == Globals.gMapBacksCount + 1) {
                GameObject commingSoonText = new GameObject("coming_soon_text");
                commingSoonText.transform.SetParent(levButton.transform);
                commingSoonText.transform.localPosition = new Vector3(-5.0f, 41.0f, 0.0f);
                commingSoonText.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                Text text = commingSoonText.AddComponent<Text>();
                text.font = Globals.gIslandNamesFont;
                text.text = Globals.gGameApp.GetGameText(49);
                text.color = new Color(101.0f / 255.0f, 67.0f / 255.0f, 31.0f / 255.0f);
                text.fontSize = 120;
                text.alignment = TextAnchor.MiddleCenter;
                text.resizeTextForBestFit = true;
                text.resizeTextMaxSize = 100;
                text.GetComponent<RectTransform>().sizeDelta = new Vector3(450.0f, 90.0f);
            }
        }

        GameObject starsCountBack = new GameObject("stars_count_back");
        starsCountBack.AddComponent<Image>();
        starsCountBack.GetComponent<Image>().sprite = m_mapSelectBackAtlasedImages["ribbon"];
        starsCountBack.GetComponent<Image>().SetNativeSize();
        starsCountBack.transform.SetParent(m_beforeBackLayer.transform);
        starsCountBack.transform.localPosition = new Vector3(0.0f, Globals.gGameHeight / (2.0f * Globals.gNeedHudScale) - 300.0f, 0.0f);
        starsCountBack.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        m_ribbonStarImageObj = new GameObject("ribbon_star_image");
        m_ribbonStarImageObj.AddComponent<Image>();
        m_ribbonStarImageObj.GetComponent<Image>().sprite = m_mapSelectBackAtlasedImages["ribbon_star"];
        m_ribbonStarImageObj.GetComponent<Image>().SetNativeSize();
        m_ribbonStarImageObj.transform.SetParent(starsCountBack.transform);
        m_ribbonStarImageObj.transform.localPosition = new Vector3(-130.0f, 22.0f, 0.0f);
        m_ribbonStarImageObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        m_ribbonStarImageObj.AddComponent<CanvasGroup>(); //alpha

        UpdateSelectMapBackButtonsPosAndScale();
        UpdateSelectBackButtonsVisible();
    }

    /// <summary>
    /// Shrinks frames by distance from the centre: scale = 1 - 0.4 × |x| / gameWidth, floored at
    /// 0.9. A frame a quarter of the width away is 0.9.
    /// </summary>
    private void UpdateSelectBackButtonsScale() {
        for (int i = 0; i < m_selectBackButtons.Count; ++i) {
            float dist = Math.Abs(m_selectBackButtons[i].transform.position.x);
            float needScale = 1.0f - 0.4f * (dist) / Globals.gGameWidth;
            if (needScale < 0.9f) {
                needScale = 0.9f;
            }
            m_selectBackButtons[i].transform.localScale = new Vector3(needScale, needScale, 1.0f);
        }
    }

    /// <summary>
    /// Adds a miniature to each frame within half the screen plus half a frame of the centre.
    /// Frames outside lose theirs while more than 6 are loaded, followed by
    /// Resources.UnloadUnusedAssets.
    /// </summary>
    private void UpdateSelectBackButtonsVisible() {
        UpdateSelectBackButtonsScale();
        int maxAvailableBackId = CommonFunctions.GetMaxAvailableBackId();
        Vector3 buttonSize = (Vector3)(m_selectBackButtons[0].transform.GetComponent<RectTransform>().sizeDelta);
        for (int i = 0; i < m_selectBackButtons.Count; ++i) {
            float dist = Math.Abs(m_selectBackButtons[i].transform.position.x);
            if (dist < Globals.gGameWidth / 2 + buttonSize.x / 2.0f) {
                Transform tr = m_selectBackButtons[i].transform.Find("map_back_prefab");
                if (!tr) {
                    string prefabName = "map_miniatures_atlased_images";
                    // Miniatures are split into atlases of six: frames 0-5 use the base prefab,
                    // 6-11 "_2", 12-17 "_3". The coming-soon frame uses "_5". The atlas is
                    // reloaded only when the name changes.
                    if (i >= 6) {
                        prefabName = "map_miniatures_atlased_images_" + (i / 6 + 1).ToString();
                    }
                    if (i == m_selectBackButtons.Count - 1) {
                        prefabName = "map_miniatures_atlased_images_5"; //lust back
                    }
                    ++m_loadedSelectBackMiniaturesCount;
                    if ((m_mapMiniaturesAtlasedImages == null) || (prefabName != m_mapMiniaturesAtlasedImagesPrefabName)) {
                        m_mapMiniaturesAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab(prefabName);
                        m_mapMiniaturesAtlasedImagesPrefabName = prefabName;
                    }
                    GameObject mapBackObj = new GameObject("map_back_prefab");
                    Image mapBackObjImg = mapBackObj.AddComponent<Image>();
                    mapBackObj.transform.SetParent(m_selectBackButtons[i].transform);
                    mapBackObj.transform.SetSiblingIndex(0);
                    mapBackObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    mapBackObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    // Image names are one-based and padded, so frame 0 uses "miniature_01". Frames
                    // for available locations also get an "_icon" image placed over their
                    // bottom-right area.
                    string imageName = "miniature_" + (i + 1).ToString("D2");
                    if (i == m_selectBackButtons.Count - 1) { //last back
                        imageName = "miniature_coming_soon";
                    } else if (i < maxAvailableBackId) {
                        GameObject mapIconBackObj = new GameObject("map_back_icon");
                        Image mapIconBackObjImg = mapIconBackObj.AddComponent<Image>();
                        if (m_mapMiniaturesAtlasedImages.ContainsKey(imageName + "_icon")) {
                            mapIconBackObjImg.sprite = m_mapMiniaturesAtlasedImages[imageName + "_icon"];
                            mapIconBackObjImg.SetNativeSize();
                            mapIconBackObj.transform.SetParent(mapBackObj.transform.parent);
                            mapIconBackObj.transform.localPosition = new Vector3(245.0f, -440.0f, 0.0f);
                            mapIconBackObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                            mapIconBackObj.transform.SetSiblingIndex(mapBackObj.transform.parent.childCount);
                        } else {
                            CommonFunctions.myassert(false);
                        }
                    }
                    if (m_mapMiniaturesAtlasedImages.ContainsKey(imageName)) {
                        mapBackObjImg.sprite = m_mapMiniaturesAtlasedImages[imageName];
                        mapBackObjImg.SetNativeSize();
                    } else {
                        CommonFunctions.myassert(false);
                    }
                }
            } else {
                if (m_loadedSelectBackMiniaturesCount > 6) {
                    Transform tr = m_selectBackButtons[i].transform.Find("map_back_prefab");
                    if (tr) {
                        --m_loadedSelectBackMiniaturesCount;
                        tr.SetParent(null);
                        GameObject.Destroy(tr.gameObject);
                        Resources.UnloadUnusedAssets();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaves select-back mode. It locks input for 1 s and stops frame clicks, fades the
    /// background, level icons and side buttons back in and restarts particles. The carousel layer
    /// is deactivated once the background fade completes.
    /// </summary>
    private void DisableSelectBackMode() {
        CommonFunctions.PlayAllParticleSystems(m_mapBackObj);
        BlockClickOnSelectMapBackButton();
        m_lockMouseInputTime = 1.0f;
        m_inSelectMapBackMode = false;
        CanvasGroup cg = m_backLayer.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(cg, 1.0f, 0.5f).setOnComplete(() => {
            m_beforeBackLayer.SetActive(false);
        });
        MoveSelectLevelButtonsAlpha(1.0f);
        PlayActiveLevelIconPatricles();
        LeanTween.alphaCanvas(m_chestButton.GetComponent<CanvasGroup>(), 1.0f, 0.5f);
        if (m_activeOfferButton != null) {
            LeanTween.alphaCanvas(m_activeOfferButton.GetComponent<CanvasGroup>(), 1.0f, 0.5f);
        }
        if (m_adventureButton != null) {
            LeanTween.alphaCanvas(m_adventureButton.GetComponent<CanvasGroup>(), 1.0f, 0.5f);
        }
        if (m_taskButton != null) {
            LeanTween.alphaCanvas(m_taskButton.GetComponent<CanvasGroup>(), 1.0f, 0.5f);
        }
        UpdateLevelsButtonsPosAndScale();
    }

    /// <summary>
    /// Enters select-back mode. It stops background particles and the parallax tween and fades the
    /// background, icons and side buttons out. The carousel is built on first use and centred on
    /// the active location, then its frames are made clickable.
    /// </summary>
    private void EnableSelectBackMode() {
        m_beforeBackLayer.SetActive(true);
        CommonFunctions.StopAllParticleSystems(m_mapBackObj, 0.5f, false);
        m_inSelectMapBackMode = true;
        CanvasGroup cg = m_backLayer.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(cg, 0.0f, 0.5f);
        if (moveBackTweenDesc != null) {
            LeanTween.cancel(moveBackTweenDesc.id);
            moveBackTweenDesc = null;
        }
        MoveSelectLevelButtonsAlpha(0.0f);
        StopActiveLevelIconPatricles(false);
        LeanTween.alphaCanvas(m_chestButton.GetComponent<CanvasGroup>(), 0.0f, 0.5f);
        if (m_activeOfferButton != null) {
            LeanTween.alphaCanvas(m_activeOfferButton.GetComponent<CanvasGroup>(), 0.0f, 0.5f);
        }
        if (m_adventureButton != null) {
            LeanTween.alphaCanvas(m_adventureButton.GetComponent<CanvasGroup>(), 0.0f, 0.5f);
        }
        if (m_taskButton != null) {
            LeanTween.alphaCanvas(m_taskButton.GetComponent<CanvasGroup>(), 0.0f, 0.5f);
        }
        if (m_beforeBackLayer.transform.childCount == 0) {
            InitBeforeBackLayer();
        }
        SetPrevLocationBtnAlpha(0.0f);
        SetNextLocationBtnAlpha(0.0f);
        SetSelectMapButtonsShiftByMapId(m_activeBackId);
        UnblockClickOnSelectMapBackButton();
    }

    /// <summary>
    /// Fades every level icon with its detached label, label bevel and text colour. It relies on
    /// one label per icon at the same index. Non-smooth sets all alphas at once.
    /// </summary>
    private void MoveSelectLevelButtonsAlpha(float needAlpha, bool smooth = true) {
        for (int i = 0; i < m_selectLevelButtons.Count; ++i) {
            CanvasGroup buttonTextLable = m_selectLevelButtonsTextLables[i].GetComponent<CanvasGroup>();
            Bevel buttonTextOutline = m_selectLevelButtonsTextLables[i].GetComponent<Bevel>();
            Text buttonTextComponent = m_selectLevelButtonsTextLables[i].GetComponent<Text>();
            CanvasGroup cg = m_selectLevelButtons[i].GetComponent<CanvasGroup>();
            if (!smooth) {
                cg.alpha = needAlpha;
                buttonTextLable.alpha = needAlpha;
                Color hColor = buttonTextOutline.highlightColor;
                hColor.a = needAlpha;
                buttonTextOutline.highlightColor = hColor;
                hColor = buttonTextOutline.shadowColor;
                hColor.a = needAlpha;
                buttonTextOutline.shadowColor = hColor;
                hColor = buttonTextComponent.color;
                hColor.a = needAlpha;
                buttonTextComponent.color = hColor;
            } else {
                // When fading out, the label alpha is the icon's starting alpha times (1 - val);
                // when fading in it follows val. The icon's own CanvasGroup is tweened to the
                // target.
                float startAlpha = cg.alpha;
                LeanTween.alphaCanvas(cg, needAlpha, 0.5f).setOnUpdate((float val) => {
                    float finalAlpha = 0.0f;
                    if (needAlpha == 0.0f) {
                        finalAlpha = startAlpha * (1.0f - val);
                    } else {
                        finalAlpha = val;
                    }
                    buttonTextLable.alpha = finalAlpha;
                    Color hColor = buttonTextOutline.highlightColor;
                    hColor.a = finalAlpha;
                    buttonTextOutline.highlightColor = hColor;
                    hColor = buttonTextOutline.shadowColor;
                    hColor.a = finalAlpha;
                    buttonTextOutline.shadowColor = hColor;
                    hColor = buttonTextComponent.color;
                    hColor.a = finalAlpha;
                    buttonTextComponent.color = hColor;
                });
            }
        }
    }

    /// <summary>
    /// Centres the carousel on a location, capped at the highest available one. The shift is -760
    /// times (id - 1), so location 3 gives -1520.
    /// </summary>
    private void SetSelectMapButtonsShiftByMapId(int mapBackId) {
        int maxAvailableBackId = CommonFunctions.GetMaxAvailableBackId();
        if (mapBackId > maxAvailableBackId) {
            mapBackId = maxAvailableBackId;
        }
        m_selectMapBackButtonsShift = -760 * (mapBackId - 1);
        UpdateSelectMapBackButtonsPosAndScale();
    }

    /// <summary>
    /// Centres the strip on a level, clamped to 1..icon count. Non-smooth assigns the shift from
    /// the icon's current x and moves the parallax at once; CreateLevelsButtons calls it right
    /// after laying out the strip at shift 0. Smooth adds the offset over a 1 s tween and skips it
    /// within 10 units.
    /// </summary>
    private void SetBackShiftByLevelId(int levelId, bool smooth) {
        if (levelId < 1) {
            levelId = 1;
        } else if (levelId >= m_selectLevelButtons.Count) {
            levelId = m_selectLevelButtons.Count;
        }
        Vector3 levelButtonPos = m_selectLevelButtons[levelId - 1].transform.localPosition;
        if (!smooth) {
            m_selectLevelButtonsShift = -levelButtonPos.x;
            m_selectLevelButtonsNeedShift = m_selectLevelButtonsShift;
            Globals.gBackParralaxShift = m_selectLevelButtonsShift;
            CommonFunctions.ApplayLevelButtonsShiftToBackParalax(m_mapBackObj, m_activeBackId, Globals.gBackParralaxShift, m_selectLevelButtonsMinShift, m_selectLevelButtonsMaxShift);
        } else {
            float needShift = 0.0f - levelButtonPos.x;
            float xPosRemain = Math.Abs(needShift);
            if (xPosRemain > 10.0f) {
                if (m_selectLevelsButtonsTweenDesc != null) {
                    LeanTween.cancel(m_selectLevelsButtonsTweenDesc.id);
                    m_selectLevelsButtonsTweenDesc = null;
                }
                m_selectLevelButtonsNeedShift = m_selectLevelButtonsShift + needShift;
                m_selectLevelsButtonsTweenDesc = LeanTween.value(m_selectLevelButtonsShift, m_selectLevelButtonsNeedShift, 1.0f).setEase(LeanTweenType.easeInOutCubic).setOnUpdate((float value) => {
                    m_selectLevelButtonsShift = value;
                    UpdateLevelsButtonsPosAndScale();
                }).setOnComplete(() => {
                    m_selectLevelsButtonsTweenDesc = null;
                    UpdateLevelsButtonsPosAndScale();
                });
            }
        }
    }

    /// <summary>
    /// Star rotation on a level icon: one star is level, two tilt ±15°, and three tilt 15°, 0° and
    /// -15° from left to right. Unknown combinations assert and return no rotation.
    /// </summary>
    private Vector3 GetStarOnLevelIconAngles(int starId, int starsCount) {
        if (starsCount == 1) {
            return new Vector3(0.0f, 0.0f, 0.0f);
        } else if (starsCount == 2) {
            if (starId == 1) {
                return new Vector3(0.0f, 0.0f, 15.0f);
            } else if (starId == 2) {
                return new Vector3(0.0f, 0.0f, -15.0f);
            }
        } else {
            if (starId == 1) {
                return new Vector3(0.0f, 0.0f, 15.0f);
            } else if (starId == 2) {
                return new Vector3(0.0f, 0.0f, 0.0f);
            } else if (starId == 3) {
                return new Vector3(0.0f, 0.0f, -15.0f);
            }
        }
        CommonFunctions.myassert(false);
        return new Vector3(0.0f, 0.0f, 0.0f);
    }

    /// <summary>
    /// Star scale: the outer stars of three are 0.9, all others 1. Unknown combinations assert and
    /// return 1.
    /// </summary>
    private Vector3 GetStarOnLevelIconScale(int starId, int starsCount) {
        if (starsCount == 1) {
            return new Vector3(1.0f, 1.0f, 1.0f);
        } else if (starsCount == 2) {
            return new Vector3(1.0f, 1.0f, 1.0f);
        } else {
            if ((starId == 1) || (starId == 3)) {
                return new Vector3(0.9f, 0.9f, 1.0f);
            } else if (starId == 2) {
                return new Vector3(1.0f, 1.0f, 1.0f);
            }
        }
        CommonFunctions.myassert(false);
        return new Vector3(1.0f, 1.0f, 1.0f);
    }

    /// <summary>
    /// Star positions above the icon: one at (0, 145), two at ±45 and 135 high, three at ±70 and
    /// 123 with the middle raised to 154. Unknown combinations assert and return (0, 115).
    /// </summary>
    private Vector3 GetStarOnLevelIconPos(int starId, int starsCount) {
        if (starsCount == 1) {
            return new Vector3(0.0f, 145.0f, 0.0f);
        } else if (starsCount == 2) {
            if (starId == 1) {
                return new Vector3(-45.0f, 135.0f, 0.0f);
            } else if (starId == 2) {
                return new Vector3(45.0f, 135.0f, 0.0f);
            }
        } else {
            if (starId == 1) {
                return new Vector3(-70.0f, 123.0f, 0.0f);
            } else if (starId == 2) {
                return new Vector3(0.0f, 154.0f, 0.0f);
            } else if (starId == 3) {
                return new Vector3(70.0f, 123.0f, 0.0f);
            }
        }
        CommonFunctions.myassert(false);
        return new Vector3(0.0f, 115.0f, 0.0f);
    }

    /// <summary>
    /// Removes the chest icon at the end of the strip; the strip must hold the level count plus one
    /// icon. The icon and its label leave the lists at once, so later index-based code ignores
    /// them. The icon fades out after the delay and is destroyed, and the adventure button slides
    /// in.
    /// </summary>
    public void HideLastLevelChestButton(float delay) {
        if (m_selectLevelButtons.Count != CommonFunctions.GetLevelsInLocationCount(m_activeBackId) + 1) {
            CommonFunctions.myassert(false);
            return;
        }
        GameObject go = m_selectLevelButtons[m_selectLevelButtons.Count - 1];
        m_selectLevelButtons.Remove(go);
        m_selectLevelButtonsTextLables.RemoveAt(m_selectLevelButtonsTextLables.Count - 1);
        CanvasGroup cg = go.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(cg, 0.0f, 1.0f).setDelay(delay).setOnComplete(() => {
            GameObject.Destroy(go);
        });
        StopActiveLevelIconPatricles(false);
        List<DialogTypes> skipDlgType = new List<DialogTypes>();
        skipDlgType.Add(DialogTypes.CHEST_DIALOG);
        CreateAdventureButtonIfNeed(true);
        // The adventure tutorial opens while the chest dialog is still the only dialog. Input is
        // locked for 2 s and the tutorial is created with a 1.5 s delay.
        if (IsNeedAdventureTutorial() && (Globals.gGameApp.GetDialogsCount(skipDlgType) == 0)) {
            m_lockMouseInputTime = 2.0f;
            Globals.gGameApp.CreateTutorialDialog("adventure_tutor", 1.5f);
        }
    }

    /// <summary>
    /// Builds the level strip for the active location. It sets the strip's scroll limit, finds the
    /// current level, adds the location arrows and an icon per level with stars, crown and ribbon.
    /// It then positions the strip and replays the result of the level just played, if it belongs
    /// here.
    /// </summary>
    private void CreateLevelsButtons() {//create all levels map buttons
        GameObject buttonWithTextPrefab = Resources.Load("prefabs/button_with_text") as GameObject;
        GameObject levelIconButtonPrefab = Resources.Load("prefabs/MapBoard/level_icon_button") as GameObject;
        GameObject chestIconButtonPrefab = Resources.Load("prefabs/MapBoard/level_chest_icon_button") as GameObject;
        GameObject dragonIconButtonPrefab = Resources.Load("prefabs/MapBoard/level_dragon_icon_button") as GameObject;
        GameObject activeLevelParticlePrefab = Resources.Load("prefabs/MapBoard/active_level") as GameObject;

        int levelsCountInCurLocation = CommonFunctions.GetLevelsInLocationCount(m_activeBackId);
        bool needLastLevelIsChest = false;
        // A location with a chest reward gets one more icon after its levels.
        if (CommonFunctions.IsNeedLastLevelChestOnLocation(m_activeBackId)) {
            ++levelsCountInCurLocation;
            needLastLevelIsChest = true;
        }

        // The scroll limit depends on the icon count. From 7 to 13 icons it grows by 240 per icon
        // past 7, so 10 icons give (-1158 - 720) × hudScale. Other supported counts have fixed
        // values, and any other count asserts and keeps the previous limit.
        if ((levelsCountInCurLocation >= 7) && (levelsCountInCurLocation <= 13)) {
            int extraLevelsCount = levelsCountInCurLocation - 7;
            m_selectLevelButtonsMinShift = (-1158.0f - extraLevelsCount * 240.0f) * Globals.gNeedHudScale;
        } else if (levelsCountInCurLocation == 20) {
            m_selectLevelButtonsMinShift = -4350.0f * Globals.gNeedHudScale;
        } else if (levelsCountInCurLocation == 21) {
            m_selectLevelButtonsMinShift = -4550.0f * Globals.gNeedHudScale;
        } else if (levelsCountInCurLocation == 25) {
            m_selectLevelButtonsMinShift = -5525.0f * Globals.gNeedHudScale;
        } else if (levelsCountInCurLocation == 26) {
            m_selectLevelButtonsMinShift = -5768.0f * Globals.gNeedHudScale;
        } else if (levelsCountInCurLocation == 30) {
            m_selectLevelButtonsMinShift = -6710.0f * Globals.gNeedHudScale;
        } else if (levelsCountInCurLocation == 31) {
            m_selectLevelButtonsMinShift = -6992.0f * Globals.gNeedHudScale;
        } else if (levelsCountInCurLocation == 35) {
            m_selectLevelButtonsMinShift = -7950.0f * Globals.gNeedHudScale;
        } else if (levelsCountInCurLocation == 36) {
            m_selectLevelButtonsMinShift = -8200.0f * Globals.gNeedHudScale;
        } else {
            CommonFunctions.myassert(false);
        }

        // m_maxAvailableLevel becomes the first level with a negative result, or one past the last
        // icon when none has. Results 3, 2, -1 give 3.
        for (int i = 1; i <= levelsCountInCurLocation; ++i) { //define max active level
            int levelResult = Globals.gGameApp.User.GetLevelResult(m_activeBackId, i);
            if (levelResult < 0) {
                m_maxAvailableLevel = i;
                break;
            } else {
                m_maxAvailableLevel = i + 1;
            }
        }

        // When the previous location's last level has a negative result, m_maxAvailableLevel
        // becomes 0. Every icon then shows as locked and none gets the active particle.
        if (m_activeBackId > 1 && (m_activeBackId != 1000)) {//check location was passed but not stars were collected in prev one
            int prevBackMaxLevelsCount = CommonFunctions.GetLevelsInLocationCount(m_activeBackId - 1);
            int prevBackLastLevelResult = Globals.gGameApp.User.GetLevelResult(m_activeBackId - 1, prevBackMaxLevelsCount);
            if (prevBackLastLevelResult < 0) {
                m_maxAvailableLevel = 0;
            }
        }

        // Regular locations past the first get a mirrored previous-location button at the bottom
        // left. Every regular location before the last gets a next button at the bottom right.
        // Both start transparent, and UpdateLevelsButtonsPosAndScale fades them in at the strip
        // ends.
        if (m_activeBackId > 1 && (m_activeBackId != 1000)) {
            m_prevLocationButton = GameObject.Instantiate<GameObject>(buttonWithTextPrefab);
            m_prevLocationButton.transform.SetParent(m_hudLayer.transform);
            m_prevLocationButton.GetComponent<Image>().sprite = m_mapAtlasedImages["next_location_button"];
            m_prevLocationButton.GetComponent<Image>().SetNativeSize();
            m_prevLocationButton.transform.localPosition = new Vector3(-Globals.gGameWidth / 2 + 110.0f * Globals.gNeedHudScale, -Globals.gGameHeight / 2 + 350.0f * Globals.gNeedHudScale, 0.0f);
            m_prevLocationButton.transform.localScale = new Vector3(-1.0f * Globals.gNeedHudScale, 1.0f * Globals.gNeedHudScale, 1.0f);
            m_prevLocationButton.GetComponent<CanvasGroup>().alpha = 0.0f;
            m_prevLocationButtonNeedAlpha = 0.0f;
            Button prevLocationButtonComp = m_prevLocationButton.GetComponent<Button>();
            prevLocationButtonComp.onClick.AddListener(ButtonPress);
            CommonFunctions.DisableButtonOverDownColors(prevLocationButtonComp);
            CommonFunctions.SetButtonText(m_prevLocationButton, string.Empty);
            if (m_prevLocaitionBtnAlphaTween != null) {
                LeanTween.cancel(m_prevLocaitionBtnAlphaTween.id);
                m_prevLocaitionBtnAlphaTween = null;
            }
        }
        if ((m_activeBackId < Globals.gMapBacksCount) && (m_activeBackId != 1000)) {
            m_nextLocationButton = GameObject.Instantiate<GameObject>(buttonWithTextPrefab);
            m_nextLocationButton.transform.SetParent(m_hudLayer.transform);
            m_nextLocationButton.GetComponent<Image>().sprite = m_mapAtlasedImages["next_location_button"];
            m_nextLocationButton.GetComponent<Image>().SetNativeSize();
            m_nextLocationButton.transform.localPosition = new Vector3(Globals.gGameWidth / 2 - 110.0f * Globals.gNeedHudScale, -Globals.gGameHeight / 2 + 350.0f * Globals.gNeedHudScale, 0.0f);
            m_nextLocationButton.transform.localScale = new Vector3(1.0f * Globals.gNeedHudScale, 1.0f * Globals.gNeedHudScale, 1.0f);
            Button nextLocationButtonComp = m_nextLocationButton.GetComponent<Button>();
            m_nextLocationButton.GetComponent<CanvasGroup>().alpha = 0.0f;
            m_nextLocationButtonNeedAlpha = 0.0f;
            nextLocationButtonComp.onClick.AddListener(ButtonPress);
            CommonFunctions.DisableButtonOverDownColors(nextLocationButtonComp);
            CommonFunctions.SetButtonText(m_nextLocationButton, string.Empty);
            if (m_nextLocaitionBtnAlphaTween != null) {
                LeanTween.cancel(m_nextLocaitionBtnAlphaTween.id);
                m_nextLocaitionBtnAlphaTween = null;
            }
        }

        for (int i = 0; i < levelsCountInCurLocation; ++i) {
            bool needIsChestLevelIcon = false;
            if (((i + 1 == levelsCountInCurLocation) && needLastLevelIsChest)) { //last adventure is chest
                needIsChestLevelIcon = true;
            }
            GameObject go = null;
            if (needIsChestLevelIcon) {
                if (m_activeBackId != 1000) {
                    go = GameObject.Instantiate(chestIconButtonPrefab);
                } else {
                    go = GameObject.Instantiate(dragonIconButtonPrefab);
                }
            } else {
                go = GameObject.Instantiate(levelIconButtonPrefab);
            }
            go.transform.SetParent(m_hudLayer.transform);
            string needLevelButtonImageName = "level_passed_icon";
            bool addDropShadowOnImage = true;
            // The current level uses the passed sprite and gets the active-level particle. Later
            // levels use the new sprite with no shadow. Earlier levels get a crown, hidden unless
            // IsCrownCanBeEnabled(0).
            if (i + 1 == m_maxAvailableLevel) {
                if (!needIsChestLevelIcon) {
                    needLevelButtonImageName = "level_passed_icon";
                } else {
                    needLevelButtonImageName = "level_passed_icon_chest";
                }
                m_activeLevelParticle = GameObject.Instantiate(activeLevelParticlePrefab);
                m_activeLevelParticle.transform.SetParent(go.transform);
                m_activeLevelParticle.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                CommonFunctions.ApplayScaleToPSObjects(m_activeLevelParticle, Globals.gNeedHudScale);
            } else if (i + 1 > m_maxAvailableLevel) {
                if (!needIsChestLevelIcon) {
                    needLevelButtonImageName = "level_new_icon";
                } else {
                    needLevelButtonImageName = "level_new_icon_chest";
                }
                addDropShadowOnImage = false;
            } else {
                GameObject crownImageGO = CreateCrownMarkerOnLevelIcon(go);
                if (!CommonFunctions.IsCrownCanBeEnabled(0)) {
                    crownImageGO.SetActive(false);
                }
            }
            int prevResult = Globals.gGameApp.User.GetLevelResult(m_activeBackId, i + 1);
            // A played level with a positive result shows its sprite on a separate image at the
            // back plus a ribbon, and the button's own image is disabled. Under Halloween effects
            // the ribbon sits higher and stays in front.
            if (addDropShadowOnImage && (prevResult > 0)) {
                GameObject dropShadowImageGo = new GameObject("fake_button_image");
                Image dropShadowImage = dropShadowImageGo.AddComponent<Image>();
                dropShadowImage.sprite = m_mapAtlasedImages[needLevelButtonImageName];
                dropShadowImage.SetNativeSize();
                dropShadowImage.transform.SetParent(go.transform);
                dropShadowImage.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                dropShadowImage.transform.SetSiblingIndex(0);
                GameObject ribbonImage = new GameObject("ribbon");
                Image ribbonImageImg = ribbonImage.AddComponent<Image>();
                ribbonImageImg.sprite = m_mapAtlasedImages["level_icon_ribbon"];
                ribbonImageImg.SetNativeSize();
                ribbonImageImg.transform.SetParent(go.transform);
                ribbonImageImg.transform.localPosition = new Vector3(0.0f, 104.0f, 0.0f);
                if (Globals.gHalloweenEffects) {
                    ribbonImageImg.transform.localPosition = new Vector3(0.0f, 150.0f, 0.0f);
                } else {
                    ribbonImageImg.transform.SetSiblingIndex(0);
                }
                go.GetComponent<Image>().enabled = false;
            }
            go.GetComponent<Image>().sprite = m_mapAtlasedImages[needLevelButtonImageName];
            go.GetComponent<Image>().SetNativeSize();

            Vector2 levelButtonSize = go.GetComponent<RectTransform>().sizeDelta;
            if (!needIsChestLevelIcon) {
                // Regular levels are numbered across all earlier locations. On location 3 with 20
                // and 25 levels before it, the fifth icon shows 50. The adventure numbers from 1,
                // and chest icons show no text.
                int needLevelId = 0;
                for (int j = 1; j < m_activeBackId; ++j) {
                    needLevelId += CommonFunctions.GetLevelsInLocationCount(j);
                }
                needLevelId += i + 1;
                if (m_activeBackId == 1000) {
                    needLevelId = i + 1;
                }
                CommonFunctions.SetButtonText(go, needLevelId.ToString());
            } else {
                CommonFunctions.SetButtonText(go, string.Empty);
            }
            m_selectLevelButtons.Add(go);
            Button go_btn = go.GetComponent<Button>();
            go_btn.onClick.AddListener(ButtonPress);
            CommonFunctions.DisableButtonOverDownColors(go_btn);
            //used for correct level start animation
            if ((Globals.gLastLevelInfo.m_levelId == i + 1) && (Globals.gLastLevelInfo.m_mapBackId == m_activeBackId)) {
                prevResult = Globals.gLastLevelInfo.m_prevResult;
            }
            // For the level just played, stars are drawn from the previous result.
            // SpawnStarsOnLastTimePassedLevel then animates them from that count to the new one.
            for (int j = 1; j <= prevResult; ++j) {
                GameObject starImageGo = new GameObject("star_" + j.ToString());
                starImageGo.AddComponent<Image>();
                starImageGo.GetComponent<Image>().sprite = m_mapAtlasedImages["star"];
                starImageGo.GetComponent<Image>().SetNativeSize();
                starImageGo.transform.SetParent(go.transform);
                starImageGo.transform.localPosition = GetStarOnLevelIconPos(j, prevResult);
                starImageGo.transform.localScale = GetStarOnLevelIconScale(j, prevResult);
                starImageGo.transform.localEulerAngles = GetStarOnLevelIconAngles(j, prevResult);
            }
        }
        // New-year overlays go on regular level icons only, not on the chest icon after them.
        if (Globals.gNewYearEffects) {
            Dictionary<string, Sprite> newYearMapAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("new_year_map_images");
            for (int i = 0; i < m_selectLevelButtons.Count; ++i) {
                if (i >= CommonFunctions.GetLevelsInLocationCount(m_activeBackId)) {
                    break;
                }
                if (newYearMapAtlasedImages.ContainsKey("level_new_icon_new_year")) {
                    GameObject newYearLevelButtonImage = new GameObject("button_new_year");
                    Image newYearLevelButtonImageImage = newYearLevelButtonImage.AddComponent<Image>();
                    newYearLevelButtonImageImage.sprite = newYearMapAtlasedImages["level_new_icon_new_year"];
                    newYearLevelButtonImageImage.SetNativeSize();
                    newYearLevelButtonImage.transform.SetParent(m_selectLevelButtons[i].transform);
                    newYearLevelButtonImage.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    newYearLevelButtonImage.transform.localPosition = new Vector3(6.0f, -71.0f, 0.0f);
                } else {
                    CommonFunctions.myassert(false);
                }
            }
        }

        UpdateLevelsButtonsPosAndScale();
        // When no level of this location was just played, the chest dialog opens if due and the
        // strip centres on the current level. Start-up dialogs open on the first map start.
        if ((Globals.gLastLevelInfo.m_levelId == -1) || (Globals.gLastLevelInfo.m_mapBackId != m_activeBackId)) {
            if (IsAdventureChestOnLocationShouldBeOpened(m_activeBackId)) {
                Globals.gGameApp.CreateLastLevelChestDialog(m_activeBackId);
            }
            SetBackShiftByLevelId(m_maxAvailableLevel, false);
            if (Globals.gFirstMapStart) {
                TryOpenNeededDialogOnGameStartOrOnFocus();
            }
        } else {
            // Coming back from a level of this location, the strip centres on that level. Playing
            // the last icon for the first time marks the result so the strip does not advance
            // afterwards.
            SetBackShiftByLevelId(Globals.gLastLevelInfo.m_levelId, false);
            bool lastAvailableLevelPassedFirstTime = false;
            if ((Globals.gLastLevelInfo.m_levelId == m_selectLevelButtons.Count) && (Globals.gLastLevelInfo.m_prevResult <= 0)) {
                lastAvailableLevelPassedFirstTime = true;
            }
            // When the task collected something last game, a particle flies from the played
            // level's icon to the task button after 0.9 s.
            if ((Globals.gActiveTask != null) && (Globals.gActiveTask.m_collectedLastTime > 0) && (Globals.gLastLevelInfo.m_levelId <= m_selectLevelButtons.Count)) {
                GameObject selectLevelIcon = m_selectLevelButtons[Globals.gLastLevelInfo.m_levelId - 1];
                LeanTween.delayedCall(0.9f, () => {
                    StartFlyToTaskButtonParticle(selectLevelIcon);
                });
            }
            // Better results animate new stars, except on the chest level (level count + 1) and
            // dragon levels. With no better result, a completed or expired task opens its dialog
            // if no dialog is open.
            if (Globals.gLastLevelInfo.m_nowResult > Globals.gLastLevelInfo.m_prevResult) {
                bool needDontShowStars = false;
                if (Globals.gLastLevelInfo.m_levelId == CommonFunctions.GetLevelsInLocationCount(Globals.gLastLevelInfo.m_mapBackId) + 1) {
                    needDontShowStars = true;
                }
                if (Globals.gLastLevelInfo.m_dragonLevel) {
                    needDontShowStars = true;
                }
                if (!needDontShowStars) {
                    SpawnStarsOnLastTimePassedLevel(Globals.gLastLevelInfo.m_levelId, Globals.gLastLevelInfo.m_prevResult, Globals.gLastLevelInfo.m_nowResult, lastAvailableLevelPassedFirstTime);
                }
            } else if (IsNeedGameTaskDialog() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateTaskDialog(0.0f);
            }
        }
        // The last-level info is reset so a later rebuild, such as a location switch, does not
        // replay the animations.
        Globals.gLastLevelInfo.Reset();
        UpdateLevelsButtonsPosAndScale();
        Globals.gFirstMapStart = false;
    }

    /// <summary>
    /// Opens start-up dialogs unless the new-location intro is running. First the update-info or
    /// update-available dialog, then the first due one of roulette, adventure tutorial, task
    /// tutorial, more games, active offer and adventure expiry. Each one opens only when
    /// GetDialogsCount(false) is zero.
    /// </summary>
    public void TryOpenNeededDialogOnGameStartOrOnFocus() {
        if (m_locationPresentationProccess) {
            return;
        }
        if (IsNeedUpdateInfoDialog() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
            Globals.gGameApp.CreateUpdateInfoDialog(0.0f);
        } else if (Globals.gNeedUpdateAvailableDialog && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
            Globals.gGameApp.CreateUpdateAvailableDialog();
        }
        if (CommonFunctions.IsRouletteAvailable() && (Globals.gGameApp.User.m_timeToFreeSpin <= 0.0f) && (Globals.gGameApp.GetDialogsCount(false) == 0) && (m_rouletteButton != null)) {
            Globals.gGameApp.CreateRouletteDialog(0.0f);
        } else if (IsNeedAdventureTutorial() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
            Globals.gGameApp.CreateTutorialDialog("adventure_tutor", 0.0f);
        } else if (IsNeedTaskTutorial() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
            Globals.gGameApp.CreateTutorialDialog("task_tutor", 0.0f);
        } else if (IsNeedMoreGameDialogOnStart() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
            Globals.gGameApp.CreateMoreGamesDailog();
        } else if ((Globals.gActiveOffer != null) && (Globals.gActiveOffer.m_workTime > 0.0f) && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
            Globals.gGameApp.CreateStoreDialog();
        } else if (IsAdventureTimeLeft() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
            Globals.gGameApp.CreateInfoDialog(595);
        }
    }

    /// <summary>
    /// Adds the crown prefab 36 units above the icon's centre and names it "crown", the name
    /// SpawnStarsOnLastTimePassedLevel looks up.
    /// </summary>
    private GameObject CreateCrownMarkerOnLevelIcon(GameObject levelIconObj) {
        GameObject iconCrown = Resources.Load("prefabs/MapBoard/crown_on_level") as GameObject;
        GameObject crownImageGo = GameObject.Instantiate<GameObject>(iconCrown);
        crownImageGo.transform.SetParent(levelIconObj.transform);
        crownImageGo.transform.localPosition = new Vector3(0.0f, 36.0f, 0.0f);
        crownImageGo.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        crownImageGo.name = "crown";
        return crownImageGo;
    }

    /// <summary>
    /// Animates the stars gained on a level. Existing stars move to their places in the new count
    /// and new stars pop in one after another, each then flying to the chest. When this level is
    /// just before the current one, the strip later moves on to the next level.
    /// </summary>
    private void SpawnStarsOnLastTimePassedLevel(int levelId, int prevResult, int nowResult, bool lastAvailableLevelPassedFirestTime) {
        if (nowResult > prevResult) {
            m_wasFlyStarsFromLevelIconToChest = true;
            m_startFlyToChestCount = (nowResult - prevResult);
            UpdateChestButtonText(false);
            UpdateChestButtonAnim();
        }
        float starsBaseDelay = 0.5f;
        float delayPerStar = 0.25f;
        // Input stays locked for the stars plus a margin: 1 to 3 stars gives 0.5 + 0.25 × 2 + 2.5
        // = 3.5 s.
        m_lockMouseInputTime = starsBaseDelay + delayPerStar * (nowResult - prevResult) + 2.5f; //2.5 - buffer
        if (levelId > m_selectLevelButtons.Count) {
            CommonFunctions.myassert(false);
            return;
        }
        GameObject levelIcon = m_selectLevelButtons[levelId - 1];
        // The first positive result grows the crown from zero size after the stars, 1 s past the
        // last star's delay.
        if ((prevResult <= 0) && (nowResult > 0)) {
            Transform crownImage = levelIcon.transform.Find("crown");
            if (crownImage != null) {
                crownImage.localScale = new Vector3(0.0f, 0.0f, 1.0f);
                LeanTween.scale(crownImage.gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.4f).setDelay(starsBaseDelay + delayPerStar * (nowResult - prevResult) + 1.0f);
            } else {
                CommonFunctions.myassert(false);
            }
        }
        for (int i = 1; i <= prevResult; ++i) {
            Transform star = levelIcon.transform.Find("star_" + i.ToString());
            if (!star) {
                CommonFunctions.myassert(false);
                break;
            }
            // Existing stars move first: with a previous result of 2, star 1 starts at 0.25 s and
            // star 2 at 0.5 s.
            float delayTime = starsBaseDelay + delayPerStar * (i - prevResult);
            LeanTween.rotateLocal(star.gameObject, GetStarOnLevelIconAngles(i, nowResult), 1.0f).setDelay(delayTime);
            LeanTween.scale(star.gameObject, GetStarOnLevelIconScale(i, nowResult), 1.0f).setDelay(delayTime);
            LeanTween.moveLocal(star.gameObject, GetStarOnLevelIconPos(i, nowResult), 1.0f).setDelay(delayTime);
        }
        for (int i = prevResult + 1; i <= nowResult; ++i) {
            GameObject star = new GameObject("star_" + i.ToString());
            star.AddComponent<Image>();
            star.GetComponent<Image>().sprite = m_mapAtlasedImages["star"];
            star.GetComponent<Image>().SetNativeSize();
            star.transform.SetParent(levelIcon.transform);
            star.transform.localPosition = GetStarOnLevelIconPos(i, nowResult);
            star.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
            // New stars follow 0.25 s apart: going from 1 to 3, star 2 appears at 0.5 s and star 3
            // at 0.75 s. Each one starts its flight to the chest when its pop-in ends.
            float delayTime = delayPerStar + delayPerStar * (i - prevResult);
            LeanTween.rotateLocal(star, GetStarOnLevelIconAngles(i, nowResult), 1.0f).setDelay(delayTime);
            LeanTween.scale(star, GetStarOnLevelIconScale(i, nowResult), 1.0f).setDelay(delayTime).setEase(LeanTweenType.easeInOutBounce).setOnComplete(() => {
                StartFlyStartToChest(star);
            });
            // After the last new star on the level right before the current one, the active
            // particle hides. StartMoveLevelToNextAfterNewStars runs 2.5 s later, and level
            // presses stay allowed for 3 s past the star's delay.
            if ((i == nowResult) && (levelId == m_maxAvailableLevel - 1)) {
                m_inFlyStarsAndMoveActiveLevelIconProccesTimeLeft = delayTime + 3.0f;
                LeanTween.delayedCall(delayTime + 2.5f, () => {
                    StartMoveLevelToNextAfterNewStars(lastAvailableLevelPassedFirestTime);
                });
                StopActiveLevelIconPatricles(true);
            }
        }
    }

    /// <summary>
    /// Ends a task particle's flight. Emission stops over 1 s and the object is destroyed after 2
    /// s. The task icon pulses to 1.2 and back with x kept negative for the mirrored button, then
    /// the collected count resets and the progress bar tweens.
    /// </summary>
    private void ParticleToTaskEndFly(GameObject particleObj) {
        LeanTween.delayedCall(2.0f, () => {
            GameObject.Destroy(particleObj);
        });
        CommonFunctions.StopAllParticleSystems(particleObj, 1.0f);
        if (m_taskButton == null) {
            CommonFunctions.myassert(false);
            return;
        }
        GameObject iconObj = m_taskButton.transform.Find("icon").gameObject;
        LeanTween.scale(iconObj, new Vector3(-1.2f, 1.2f, 1.0f), 0.6f).setOnComplete(() => {
            LeanTween.scale(iconObj, new Vector3(-1.0f, 1.0f, 1.0f), 0.6f);
            if (Globals.gActiveTask != null) {
                Globals.gActiveTask.m_collectedLastTime = 0;
                SetTaskButtonTextAndProgress(true);
            }
        });
    }

    /// <summary>
    /// Places a task particle at the level icon's world position inside the task button. It flies
    /// in local space along a curve to 150 scaled units left of the button's centre over 1.2 s. The
    /// 0.01 s simulate with restart before Play starts the effect fresh.
    /// </summary>
    private void StartFlyToTaskButtonParticle(GameObject levelIcon) {
        if (m_taskButton == null) {
            CommonFunctions.myassert(false);
            return;
        }
        GameObject taskParticle = Resources.Load("prefabs/particles/task_particles") as GameObject;
        GameObject clonedStarParticel = GameObject.Instantiate(taskParticle);
        clonedStarParticel.transform.SetParent(m_taskButton.transform);
        clonedStarParticel.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1.0f);
        CommonFunctions.ApplayScaleToPSObjects(clonedStarParticel, Globals.gNeedHudScale);
        clonedStarParticel.transform.position = levelIcon.transform.position;
        ParticleSystem ps = clonedStarParticel.GetComponent<ParticleSystem>();
        ps.Simulate(0.01f, true, true);
        ps.Play(true);

        Vector3 startPos = clonedStarParticel.transform.localPosition;
        Vector3[] bezierVectors = CommonFunctions.BuildFlyCurve(startPos, new Vector3(-Globals.gNeedHudScale * 150.0f, 0.0f, 0.0f), -90.0f, 0.3f, 2.0f);
        float flyTime = 1.2f;
        LeanTween.moveLocal(clonedStarParticel, bezierVectors, flyTime).setOnComplete(() => {
            ParticleToTaskEndFly(clonedStarParticel);
        });
    }

    /// <summary>
    /// Clones a star into the HUD layer at the same world position and size, attaches the fly
    /// particle, and moves it along a curve to a point beside the chest over 1.2 s. In the last 0.2
    /// s it shrinks to nothing and fades out.
    /// </summary>
    private void StartFlyStartToChest(GameObject starToClone) {
        SoundsManager.Instance.PlaySound("star_start_fly");
        GameObject clonedStar = GameObject.Instantiate(starToClone);
        clonedStar.transform.SetParent(m_hudLayer.transform);
        clonedStar.transform.localScale = (starToClone.transform.lossyScale);
        GameObject needStarParticle = GameObject.Instantiate(m_flyToChestStarParticle);
        needStarParticle.name = "fly_to_chest_ps";
        needStarParticle.transform.SetParent(clonedStar.transform);
        needStarParticle.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        needStarParticle.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, Globals.gNeedHudScale);
        CommonFunctions.ApplayScaleToPSObjects(needStarParticle, Globals.gNeedHudScale);
        clonedStar.transform.position = starToClone.transform.position;
        Vector3 startPos = clonedStar.transform.position;
        Vector3 finishPos = m_chestButton.transform.localPosition + new Vector3(210.0f * Globals.gNeedHudScale, 10.0f * Globals.gNeedHudScale, 0.0f);
        CanvasGroup starAlpha = clonedStar.AddComponent<CanvasGroup>();
        starAlpha.alpha = 1.0f;

        Vector3[] bezierVectors = CommonFunctions.BuildFlyCurve(startPos, finishPos, -90.0f, 0.3f, 2.0f);
        float flyTime = 1.2f;
        LeanTween.moveLocal(clonedStar, bezierVectors,flyTime).setOnComplete(() => {
            StarFlyToChestFinished(clonedStar);
        });
        LeanTween.scale(clonedStar, new Vector3(0.0f, 0.0f, 0.0f), 0.2f).setDelay(flyTime - 0.2f);
        LeanTween.alphaCanvas(starAlpha, 0.0f, 0.2f).setDelay(flyTime - 0.2f);
    }

    /// <summary>
    /// Handles each star reaching the chest: the counter pulses up by one and the chest plays its
    /// catch trigger. After the last star, the chest animation refreshes after 1.2 s. Follow-up
    /// dialogs are tried in order, each only when no dialog is open; the rate and notification
    /// requests clear once shown.
    /// </summary>
    private void StarFlyToChestFinished(GameObject flyStar) {
        --m_startFlyToChestCount;
        UpdateChestButtonText();
        LeanTween.delayedCall(2.0f, () => {
            GameObject.Destroy(flyStar);
        });
        CommonFunctions.StopAllParticleSystems(flyStar, 1.0f);
        m_chestIconAnimator.SetTrigger("chest_catch_star");
        if (m_startFlyToChestCount <= 0) {
            LeanTween.delayedCall(1.2f, () => {
                UpdateChestButtonAnim();
            });
            // The adventure chest dialog is tried before the star chest, so both are not opened
            // together.
            if (IsAdventureChestOnLocationShouldBeOpened(m_activeBackId) && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateLastLevelChestDialog(m_activeBackId);
            } else if (IsChestFull() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateChestDialog();
                UpdateChestButtonAnim();
            }
            if (IsNeedRateDialog() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateRateDialog(0.0f);
                Globals.gNeedRateDialog = false;
            }
            if (IsNeedOfferDialog() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateStoreDialog();
            }
            if (IsNeedNotificationRequestDialog() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateNotificationRequetsDialog(0.0f);
                Globals.gNeedNotificationRequestDialog = false;
            }
            if (IsAdventureTimeLeft() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateInfoDialog(595);
            }
            if (CommonFunctions.IsRouletteAvailable() && (Globals.gGameApp.User.m_timeToFreeSpin <= 0.0f) && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateRouletteDialog(0.0f);
            }
            if (IsNeedGameTaskDialog() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateTaskDialog(0.0f);
            }
            if (IsNeedAdventureTutorial() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateTutorialDialog("adventure_tutor", 0.0f);
            }
            if (IsNeedUpdateInfoDialog() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateUpdateInfoDialog(0.0f);
            }
            if (Globals.gNeedUpdateAvailableDialog && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateUpdateAvailableDialog();
            }
            if (IsNeedTaskTutorial() && (Globals.gGameApp.GetDialogsCount(false) == 0)) {
                Globals.gGameApp.CreateTutorialDialog("task_tutor", 0.0f);
            }
        }
    }

    /// <summary>
    /// True while an offer exists and still asks for its dialog.
    /// </summary>
    private bool IsNeedOfferDialog() {
        if ((Globals.gActiveOffer != null) && Globals.gActiveOffer.m_needShowOfferDialog) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the active task is complete or its time is up.
    /// </summary>
    private bool IsNeedGameTaskDialog() {
        if (Globals.gActiveTask != null) {
            if (Globals.gActiveTask.IsTaskComplete()) {
                return true;
            } else if (Globals.gActiveTask.IsTimeLeft()) {
                return true;
            }
        }
        return false;
    }

    private bool IsNeedNotificationRequestDialog() {
        if (!Globals.gNeedNotificationRequestDialog) {
            return false;
        }
        return true;
    }

    private bool IsNeedRateDialog() {
        if (!Globals.gNeedRateDialog) {
            return false;
        }
        return true;
    }

    private bool IsAdventureTimeLeft() {
        if ((Globals.gActiveAdventure != null) && (Globals.gActiveAdventure.m_activeTimeLeft <= 0.0f)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True while the task button exists and the "was_task_tutor" flag is not "yes".
    /// </summary>
    private bool IsNeedTaskTutorial() {
        if (m_taskButton == null) {
            return false;
        }
        if (Globals.gGameApp.User.GetFlag("was_task_tutor") == "yes") {
            return false;
        }
        return true;
    }

    /// <summary>
    /// True when the adventure is available, its button exists and the "was_adv_tutor" flag is not
    /// "yes". SetActiveBackId sets that flag on entering the adventure.
    /// </summary>
    private bool IsNeedAdventureTutorial() {
        bool isComingSoon = false;
        if (!CommonFunctions.IsAdventureAvailable(out isComingSoon)) {
            return false;
        }
        if (m_adventureButton == null) {
            return false;
        }
        if (Globals.gGameApp.User.GetFlag("was_adv_tutor") == "yes") {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Compares all saved chest stars, including any still in flight, with the number needed to
    /// open the chest.
    /// </summary>
    private bool IsChestFull() {
        int chestStarsCnt = Globals.gGameApp.User.GetChestStarsCount();
        if (chestStarsCnt >= Globals.gChestOpenStarsCount) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// After new stars, advances the strip by one icon and opens the current level's start dialog
    /// when nothing else is pending. Otherwise it leaves a request for Update. Nothing happens when
    /// the played level was the last icon passed for the first time.
    /// </summary>
    private void StartMoveLevelToNextAfterNewStars(bool lastAvailableLevelPassedFirstTime) {
        bool needDontOpenStartDlg = false;
        if (lastAvailableLevelPassedFirstTime) {
            needDontOpenStartDlg = true;
        }
        if (!needDontOpenStartDlg) {
            // Direction -1 with one forced step moves the strip one icon spacing left, so the next
            // level comes to the centre. The direction is cleared afterwards so the mouse code
            // does not snap again.
            m_selectLevelButtonsShiftDirection = -1;
            m_selectLevelButtonsShift -= 1;
            WasMouseUpAfterDragLevelIcons(1);
            m_selectLevelButtonsShiftDirection = 0;
            m_lockMouseInputTime = 0.1f;
            LeanTween.delayedCall(0.1f, () => {
                if (!Globals.gGameApp.GetDialog(DialogTypes.BUY_CARDS_DIALOG)) {
                    // The start dialog opens directly only when none of the other dialogs that
                    // could follow a level is due or already open. Otherwise it is deferred until
                    // all dialogs close.
                    if ((!IsChestFull()) && (!IsNeedRateDialog()) && (!IsNeedNotificationRequestDialog()) && (!IsNeedOfferDialog()) && (!IsAdventureChestOnLocationShouldBeOpened(m_activeBackId)) && !IsAdventureTimeLeft() && !IsNeedAdventureTutorial() && (!CommonFunctions.IsRouletteAvailable() || (Globals.gGameApp.User.m_timeToFreeSpin > 0.0f)) && (!IsNeedUpdateInfoDialog()) && (!Globals.gNeedUpdateAvailableDialog) && !IsNeedGameTaskDialog() && !IsNeedTaskTutorial() && (!Globals.gGameApp.GetDialog(DialogTypes.RAIT_DIALOG)) && (!Globals.gGameApp.GetDialog(DialogTypes.STORE_DIALOG)) && (!Globals.gGameApp.GetDialog(DialogTypes.NOTIFICATION_REQUEST_DIALOG)) && (!Globals.gGameApp.GetDialog(DialogTypes.INFO_DIALOG)) && (!Globals.gGameApp.GetDialog(DialogTypes.ROULETTE_DIALOG)) && (!Globals.gGameApp.GetDialog(DialogTypes.TUTORIAL_DIALOG)) && (!Globals.gGameApp.GetDialog(DialogTypes.UPDATE_INFO_DIALOG)) && (!Globals.gGameApp.GetDialog(DialogTypes.UPDATE_AVAILABLE_DIALOG)) && (!Globals.gGameApp.GetDialog(DialogTypes.CHEST_DIALOG)) && (!Globals.gGameApp.GetDialog(DialogTypes.TASK_DIALOG))) {
                        int maxAvailableLevelResult = Globals.gGameApp.User.GetLevelResult(m_activeBackId, m_maxAvailableLevel);
                        if (maxAvailableLevelResult <= 0) {
                            CreateLevelStartDialog(m_activeBackId, m_maxAvailableLevel);
                        }
                    } else {
                        m_needOpenMaxAvailableLevelStartDialogAfterCloseAllDialogs = true;
                        // No start dialog is requested once there is nothing left to play. That is
                        // when the last location's current level is past its last level, or when
                        // the adventure's last level has a positive result.
                        if ((m_activeBackId == Globals.gMapBacksCount) && (m_maxAvailableLevel == CommonFunctions.GetLevelsInLocationCount(m_activeBackId) + 1)) {
                            m_needOpenMaxAvailableLevelStartDialogAfterCloseAllDialogs = false; //game pass
                        }
                        if ((m_activeBackId == 1000) && (Globals.gGameApp.User.GetLevelResult(1000, CommonFunctions.GetLevelsInAdventureCount()) > 0)) {
                            m_needOpenMaxAvailableLevelStartDialogAfterCloseAllDialogs = false; //game pass
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Icon scale falls off with distance from the centre: 1 at the centre down to 0.6 at a third
    /// of the game width, then times hudScale. At width 1080, an icon 180 units away is 0.8.
    /// </summary>
    private float GetSelectLevelButtonScaleByPosX(float posX) {
        float minScale = 0.6f;
        float fadeBorder = Globals.gGameWidth / 3.0f;
        float k = (minScale - 1) / fadeBorder;
        float resultScale = k * Math.Abs(posX) + 1;
        resultScale = CommonFunctions.Clamp(resultScale, minScale, 1.0f);
        return resultScale * Globals.gNeedHudScale;
    }

    public override void PlayActiveLevelIconPatricles() {
        if (m_activeLevelParticle) {
            ParticleSystem ps = m_activeLevelParticle.transform.Find("ps").GetComponent<ParticleSystem>();
            ps.Play();
        }
    }

    /// <summary>
    /// Stops the active-level particle; with hideParticles the emitted particles are also cleared
    /// in 0.01 s.
    /// </summary>
    public override void StopActiveLevelIconPatricles(bool hideParticles = false) {
        ParticleSystem ps = null;
        if (m_activeLevelParticle) {
            ps = m_activeLevelParticle.transform.Find("ps").GetComponent<ParticleSystem>();
            ps.Stop();
        }
        if (hideParticles && ps != null) {
            CommonFunctions.StopParticleSystems(ps, 0.01f, true);
        }
    }

    /// <summary>
    /// Places carousel frames at the shift plus i × (frame width + 20) and sets the location name
    /// to the frame nearest the centre, one-based. It then updates frame scales and miniatures.
    /// </summary>
    private void UpdateSelectMapBackButtonsPosAndScale() {
        Vector2 size = m_selectBackButtons[0].GetComponent<RectTransform>().sizeDelta;
        float minDist = 99999.0f;
        int closeIt = 0;
        Vector3 deltaCmp = new Vector3(0.0f, 0.0f, 0.0f);
        for (int i = 0; i < m_selectBackButtons.Count; ++i) {
            GameObject go = m_selectBackButtons[i];
            Vector3 pos = new Vector3(m_selectMapBackButtonsShift + i * (size.x + 20.0f), 30.0f, 0.0f);
            go.transform.localPosition = pos;
            float dst = (pos - deltaCmp).magnitude;
            if (dst < minDist) {
                minDist = dst;
                closeIt = i;
            }
        }
        SetLocationName(closeIt + 1);
        UpdateSelectBackButtonsVisible();
    }

    /// <summary>
    /// Lays the level icons out left to right from the current shift, scaled by distance from the
    /// centre, and puts each label on its icon. The previous or next location button is shown only
    /// while the first or last icon is nearest the centre.
    /// </summary>
    private void UpdateLevelsButtonsPosAndScale() {
        // On the first call each icon's "text_label" child is detached to the icons' parent and
        // kept in a parallel list. Later calls and the fade code move them separately.
        if (m_selectLevelButtonsTextLables.Count == 0) {
            for (int i = 0; i < m_selectLevelButtons.Count; ++i) {
                Transform tr = m_selectLevelButtons[i].transform.Find("text_label");
                if (tr != null) {
                    m_selectLevelButtonsTextLables.Add(tr.gameObject);
                    tr.SetParent(m_selectLevelButtons[i].transform.parent);
                } else {
                    CommonFunctions.myassert(false);
                }
            }
        }
        int levelIndexOnTouch = 0;
        float minimalXDist = 99999.0f;
        // The first icon starts one icon width right of the left screen edge, shifted by the strip
        // offset. Each next icon follows at (width + 10) × hudScale.
        float spawnXPos = m_selectLevelButtonsShift - Globals.gGameWidth / 2;
        for (int i = 0; i < m_selectLevelButtons.Count; ++i) {
            GameObject go = m_selectLevelButtons[i];
            Vector2 buttonSize = go.GetComponent<RectTransform>().sizeDelta;

            if (i == 0) {
                spawnXPos += buttonSize.x;
            }
            int levButtonY = 237;
            int levTextY = 117;
            Vector3 newLevelPos = new Vector3(spawnXPos, -Globals.gGameHeight / 2 + levButtonY * Globals.gNeedHudScale + levTextY + 5.0f, 0.0f); //5.0f - for antialiasing text to be smoother near
            float scale = GetSelectLevelButtonScaleByPosX(newLevelPos.x);
            Vector3 levelButtonNewScale = new Vector3(scale, scale, 1.0f);
            go.transform.localScale = levelButtonNewScale;
            // Shrunk icons are moved down by half the height they lose: height 200 at scale 0.8
            // moves 20 units.
            newLevelPos.y -= (buttonSize.y * (1.0f - scale) / 2.0f);
            go.transform.localPosition = newLevelPos;
            spawnXPos += (buttonSize.x + 10.0f) * Globals.gNeedHudScale;

            if (Math.Abs(newLevelPos.x) < minimalXDist) {
                minimalXDist = Math.Abs(newLevelPos.x);
                levelIndexOnTouch = i;
            }
        }
        Vector3 textOffset = new Vector3(0.0f, -7.0f * Globals.gNeedHudScale, 0.0f);
        for (int i = 0; i < m_selectLevelButtonsTextLables.Count; ++i) {
            m_selectLevelButtonsTextLables[i].transform.localPosition = m_selectLevelButtons[i].transform.localPosition + textOffset;
            m_selectLevelButtonsTextLables[i].transform.localScale = m_selectLevelButtons[i].transform.localScale;
        }
        // While the carousel is open, the location buttons' alpha is left as select-back mode set
        // it.
        if (!m_inSelectMapBackMode) {
            if (m_prevLocationButton) {
                float needPrevButtonAlpha = 0.0f;
                if (levelIndexOnTouch == 0) {
                    needPrevButtonAlpha = 1.0f;
                }
                SetPrevLocationBtnAlpha(needPrevButtonAlpha);
            }
            if (m_nextLocationButton) {
                float needNextButtonAlpha = 0.0f;
                if (levelIndexOnTouch == m_selectLevelButtons.Count - 1) {
                    needNextButtonAlpha = 1.0f;
                }
                SetNextLocationBtnAlpha(needNextButtonAlpha);
            }
        }
    }

    /// <summary>
    /// Fades the previous-location button to the target over 0.6 s. A tween starts only when the
    /// target changes, and the running one is cancelled first.
    /// </summary>
    private void SetPrevLocationBtnAlpha(float prevLocationButtonNeedAlpha) {
        if (!m_prevLocationButton) {
            return;
        }
        if (prevLocationButtonNeedAlpha != m_prevLocationButtonNeedAlpha) {
            if (m_prevLocaitionBtnAlphaTween != null) {
                LeanTween.cancel(m_prevLocaitionBtnAlphaTween.id);
            }
            m_prevLocaitionBtnAlphaTween = LeanTween.alphaCanvas(m_prevLocationButton.GetComponent<CanvasGroup>(), prevLocationButtonNeedAlpha, 0.6f).setOnComplete(() => {
                m_prevLocaitionBtnAlphaTween = null;
            });
            m_prevLocationButtonNeedAlpha = prevLocationButtonNeedAlpha;
        }
    }

    /// <summary>
    /// Same as SetPrevLocationBtnAlpha for the next-location button.
    /// </summary>
    private void SetNextLocationBtnAlpha(float nextLocationButtonNeedAlpha) {
        if (!m_nextLocationButton) {
            return;
        }
        if (nextLocationButtonNeedAlpha != m_nextLocationButtonNeedAlpha) {
            if (m_nextLocaitionBtnAlphaTween != null) {
                LeanTween.cancel(m_nextLocaitionBtnAlphaTween.id);
            }
            m_nextLocaitionBtnAlphaTween = LeanTween.alphaCanvas(m_nextLocationButton.GetComponent<CanvasGroup>(), nextLocationButtonNeedAlpha, 0.6f).setOnComplete(() => {
                m_nextLocaitionBtnAlphaTween = null;
            });
            m_nextLocationButtonNeedAlpha = nextLocationButtonNeedAlpha;
        }
    }

    private void LoadLevelWithFileOpenDialog() {
    }

    /// <summary>
    /// Target for a coin icon flying to the coins counter: 200 scaled units left of the buy-coins
    /// button, converted into the dialogs layer's local space.
    /// </summary>
    public override Vector3 GetPosToFlyAdCoinIcon() {
        Vector3 pos = m_buyCoinsButton.transform.position;
        pos.x -= 200.0f * Globals.gNeedHudScale;
        Vector3 res = Globals.gGameApp.m_dialogsLayer.transform.InverseTransformPoint(pos);
        return res;
    }

    /// <summary>
    /// Click handler for every map button. It only records the press and plays its animation, and
    /// UpdateDelayedButtonPress acts once the timer runs out. It ignores clicks during a lock or
    /// transfer and while another press is pending.
    /// </summary>
    private void ButtonPress() {
        if (m_lockMouseInputTime > 0) {
            return;
        }
        if (Globals.gGameApp.IsTransfertTo()) {
            return;
        }
        if (m_timeToHandleDelayedButtonPress > 0) {
            return;
        }
        // Buttons faded below half alpha, such as hidden location buttons, do not take clicks.
        CanvasGroup cg = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<CanvasGroup>();
        if (cg && (cg.alpha < 0.5f)) {
            return;
        }
        // A level icon ignores the click after a drag longer than 0.5 s, or one moved farther than
        // gSwipeDistForIgnoreMouseInput from the press point.
        if (m_selectLevelButtons.IndexOf(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject) > -1) {
            if (m_timeInSwipeProcess > 0.5f) {
                return;
            }
            if (m_inSwipeProcces) {
                float distFromPressPoint = Math.Abs(Input.mousePosition.x - m_startMouseDragPos.x);
                if (distFromPressPoint > Globals.gSwipeDistForIgnoreMouseInput) {
                    return;
                }
            }
        }

        m_timeToHandleDelayedButtonPress = Globals.gHandleDelayedButtonPressTime;
        m_delayedButtonPressObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        CommonFunctions.PlayButtonPressAnim(m_delayedButtonPressObject);
    }
}
