/*
 * Runs the game's persistent application object. At startup it sizes the screen and camera, loads
 * fonts, settings, the purchase catalogue and the saved user, rebuilds offers, tasks and
 * adventures from user flags, and starts ads, push, Facebook and a version check. It owns the list
 * of open dialogs: it creates them from prefabs under m_dialogsLayer, uses their modality to block
 * or unblock the current board's raycasts, and tweens a shared dark backdrop to the strongest
 * alpha any visible dialog asks for. Scene changes start in StartLoadScene, which fades the global
 * overlay to black; Update then waits for the fade and for closing dialogs, loads the scene, and
 * counts m_afterTransfertEndDelay down before telling the new board to start. Update also advances
 * user timers and the active offer, replays time lost while unfocused, and handles the back key,
 * while focus changes schedule or cancel local notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Xml;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing.Security;
using DevToDev;
using Facebook.Unity;

public class GameApp : MonoBehaviour
{
    /// <summary>
    /// Full-screen overlay for scene transitions; Init finds it by the name GlobalFade and sizes it
    /// from the computed game size, and its CanvasGroup alpha is what the fade methods tween.
    /// </summary>
    public Image m_globalFade;
    public Sprite m_globalFadeTipsSprite = null;
    /// <summary>
    /// True from StartFadeToAlpha until EndFadeAction; while it is set UpdateLoadingScene will not
    /// load a scene and Update will not raise the save-error dialog.
    /// </summary>
    private bool m_inFadeAction = false;
    /// <summary>
    /// Seconds to wait before UpdateLoadingScene checks again for dialogs that are still closing;
    /// it is set to 0.1 each time one is found.
    /// </summary>
    private float m_fadeDelayLeft = 0.0f;
    /// <summary>
    /// Countdown in seconds after a scene load; on the frame UpdateAfterTransfertFade takes it to
    /// zero or below, the board's MakeStartAction runs. A tap shortens it to 0.05.
    /// </summary>
    public float m_afterTransfertEndDelay;
    /// <summary>
    /// Name of the scene waiting to be loaded under Scenes/; empty means no transfer is pending.
    /// </summary>
    private string m_loadingScene = string.Empty;
    /// <summary>
    /// Last focus state seen by OnApplicationFocus; it starts true, so an initial focus-gained call
    /// changes nothing.
    /// </summary>
    private bool m_focus = true;
    /// <summary>
    /// Frames left before the time spent unfocused is applied to the user; -1 while unfocused or
    /// idle, 2 right after focus returns.
    /// </summary>
    private int m_updatesToHandleGetFocus = -1;
    /// <summary>
    /// Update calls since the last scene load; IsTransfertTo reports a transfer while this is below
    /// 2.
    /// </summary>
    private int m_updatesCntAfterLoadScene = 0;

    public GameObject m_fairyStartObj = null;
    public GameObject m_fairyLoseObj = null;

    /// <summary>
    /// Sprites from the tips_atlased_images prefab, keyed by sprite name.
    /// </summary>
    public Dictionary<string, Sprite> m_tipsAtlasedImages = null;
    public Purchaser m_purchaser;

    /// <summary>
    /// Card sprites keyed by name, filled lazily by InitCardsSprites on the first lookup.
    /// </summary>
    private Dictionary<string, Sprite> m_cardsSprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// Prefab caches consulted by CreateDialog before it falls back to Resources.Load; the win
    /// prefab cache is cleared on every scene load.
    /// </summary>
    private GameObject m_buyCardsDialogPrefab = null;

    private GameObject m_winDialogPrefab = null;
    private GameObject m_chestDialogPrefab = null;
    public BaseBoard m_board;
    public BoardType m_prevBoardType;

    //dialogs
    private List<Dialog> m_dialogs = new List<Dialog>();

    //members
    private User m_user = null;
    private GameTextManager m_gameTextMgr = null;

    public GameObject m_dialogsLayer;
    public Image m_dialogsLayerDarkImage;
    /// <summary>
    /// Running tween of the dialog backdrop alpha, or null; StartFadeDlgDarkColorTo cancels it
    /// before starting another, and the tween clears it when it completes.
    /// </summary>
    private LTDescr m_activeDlgDarkFade = null;

    /// <summary> Start script execution. </summary>
    private void Start()
    {
        // Keeps this object across scene loads, which the transfer logic depends on: a load is
        // requested in one scene and its countdown finishes in the next.
        GameObject.DontDestroyOnLoad(this);
        UnbiasedTime time = UnbiasedTime.Instance;
        DateTime d = time.Now();

        Init();
        // Runs as a coroutine so the version download does not hold up startup; its only effect is
        // a flag read later.
        StartCoroutine(DownloadFileWithLatestVersionNumber());

        Input.gyro.enabled = true;
    }

    private void InitLangPostfix()
    {
        // English is the default suffix; Russian maps to an empty suffix and German, French and
        // Japanese to their own, each branch returning once it matches.
        Globals.gLangPostfix = "_en";
        if (Application.systemLanguage == SystemLanguage.Russian)
        {
            Globals.gLangPostfix = "";
            return;
        }
        if (Application.systemLanguage == SystemLanguage.German)
        {
            Globals.gLangPostfix = "_de";
            return;
        }
        if (Application.systemLanguage == SystemLanguage.French)
        {
            Globals.gLangPostfix = "_fr";
            return;
        }
        if (Application.systemLanguage == SystemLanguage.Japanese)
        {
            Globals.gLangPostfix = "_jp";
            return;
        }
    }

    private void Init()
    {
        // Must be set before PreloadNeededPrefabs, which calls back through Globals.gGameApp.
        Globals.gGameApp = this;
        // Any bundle identifier containing amazon switches to the build that skips ads and local
        // notifications and checks a different version file.
        if (Application.identifier.IndexOf("amazon") != -1)
        {
            Globals.gAmazonBuild = true;
        }
        // Screen sizing runs before the fade is sized, because the fade uses the game size and low
        // resolution scale computed here.
        InitScreenSize();

        Application.targetFrameRate = 100;

        Globals.gDialogsFont = Resources.Load<Font>("fonts/dialogs_font");
        Globals.gSimpleFont = Resources.Load<Font>("fonts/simple_font");
        Globals.gDigitsFont = Resources.Load<Font>("fonts/digits_font");
        Globals.gNamesFont = Resources.Load<Font>("fonts/names_font");
        Globals.gIslandNamesFont = Resources.Load<Font>("fonts/island_names_font");

        PreloadNeededPrefabs();

        m_globalFade = GameObject.Find("GlobalFade").GetComponent<Image>();
        if (!m_globalFade) { CommonFunctions.myassert(false, "Global fade object not found!"); }

        // The fade rectangle is the game size divided by the low resolution scale plus 4 units,
        // then scaled back by that factor, so it covers the game area with a small margin; e.g. a
        // width of 720 at scale 0.75 gives 964 units, shown at 723 pixels.
        m_globalFade.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(Globals.gGameWidth / Globals.gLowResolutionScale + 4, Globals.gGameHeight / Globals.gLowResolutionScale + 4);
        m_globalFade.gameObject.transform.localScale = new Vector3(Globals.gLowResolutionScale, Globals.gLowResolutionScale, 1.0f);

        InitLangPostfix();

        // The settings and the purchase catalogue are filled before purchasing is initialized, and
        // the text manager exists before the user is created and loaded.
        ParseGameSettings();
        FillPurchasesInfo();

        m_purchaser = this.gameObject.GetComponent<Purchaser>();
        m_purchaser.InitializePurchasing();

        m_gameTextMgr = new GameTextManager();
        m_user = new User();
        // MakeActionsAfterUserWasLoaded, push setup and notification clearing all read user flags,
        // so they must follow Load.
        m_user.Load();

        MakeActionsAfterUserWasLoaded();

        EnablePushNotifications();
        ClearLocalNotifications();
        InitFacebookSDK();

        // Ads are initialized only outside the amazon build; IsAdAvailable also refuses in that
        // build.
        if (!Globals.gAmazonBuild)
        {
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        }
    }

    /// <summary>
    /// Rebuilds offer, task and adventure state from the saved user flags, then applies the time
    /// passed since the last save to the user timers and to the offer countdown; the positive check
    /// skips this catch-up when no time was recorded. It ends by calling ChangeIntFlag on
    /// after_more_games with 1 and saving.
    /// </summary>
    public void MakeActionsAfterUserWasLoaded()
    {
        EnableActiveOfferAfterLoad();
        EnableActiveTaskAfterLoad();
        CreateAdventureAfterLoad();

        if (Globals.gDeltaTimeFromLastSave > 0.0f)
        {
            m_user.Update(Globals.gDeltaTimeFromLastSave, true);
            UpdateActiveOffer(Globals.gDeltaTimeFromLastSave);
        }

        m_user.ChangeIntFlag("after_more_games", 1);
        m_user.Save(false);
    }

    /// <summary>
    /// Reports whether a rewarded video can be shown now: always false in the amazon build,
    /// otherwise the ad SDK's readiness for the rewardedVideo placement.
    /// </summary>
    private bool IsAdAvailable()
    {
        if (Globals.gAmazonBuild)
        {
            return false;
        }

        string placementId = "rewardedVideo";
        if (Advertisement.IsReady(placementId))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Offers the watch-ad option only when an ad is ready and GetLevelResult(2, 7) is positive.
    /// </summary>
    public bool IsShowAdShouldBeShownInLevelStartDialog()
    {
        if (!IsAdAvailable())
        {
            return false;
        }

        if (this.User.GetLevelResult(2, 7) <= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shows an unrequested rewarded ad only when every gate passes: no level tester is active, the
    /// linear level is at least 35 (45 when skip_tutor_and_levels is yes), no real purchase is on
    /// record, the count of consecutive levels without an ad exceeds the needed count, and an ad is
    /// ready.
    /// </summary>
    public void StartForceAdIfNeed()
    {
        if (Globals.gLevelTesterInfo.m_active)
        {
            return;
        }

        int minUserLevel = 35;
        if (this.User.GetFlag("skip_tutor_and_levels") == "yes")
        {
            minUserLevel = 45;
        }

        int userLevel = CommonFunctions.GetUserLinearLevel();
        if (userLevel < minUserLevel)
        {
            return;
        }

        int purchaseDaysAgo;
        // Any non-empty last purchase SKU counts as a real purchase and turns forced ads off.
        if (this.User.GetLastPurchaseInfo(out purchaseDaysAgo).Length > 0) //user was real purchase
        {
            return;
        }

        // Example: at level 60 the need is 3, so a counter of 4 shows an ad while a counter of 3
        // returns; below level 55 the counter must reach 5.
        int needNoAdLevelsCount = 4;
        if (userLevel >= 55)
        {
            needNoAdLevelsCount = 3;
        }

        int curNoAdLevelsCount = this.User.GetIntFlag("no_ad_levels_count", 0);
        if (needNoAdLevelsCount >= curNoAdLevelsCount)
        {
            return;
        }


        if (!IsAdAvailable())
        {
            return;
        }

        StartShowAd(true);
    }

    public void StartShowAd(bool force = false)
    {
        // CreateAdRewardDialog reads this back to pick the forced variant of the reward dialog.
        Globals.gWasStartedForceAd = force;
        // 1. Increment internal counter, that store all ad shown.
        int adShownCnt = Globals.gGameApp.User.GetIntFlag("ads_shown_count", 0);
        adShownCnt++;
        Globals.gGameApp.User.SetFlag("ads_shown_count", adShownCnt.ToString());

        // 2. Reset internal counter, that store consecutively levels count without ad shown.
        Globals.gGameApp.User.SetFlag("no_ad_levels_count", "0");

        if (!force)
        {
            DevToDevRealization.CustomEvent("start_show_ad");
        }
        else
        {
            DevToDevRealization.CustomEvent("force_start_show_ad");
        }

        // Both counters are already written at this point, so they change even if the ad is later
        // skipped or fails; the result arrives through HandleShowResult.
        var options = new ShowOptions { resultCallback = HandleShowResult };
        Advertisement.Show("rewardedVideo", options);
    }

    /// <summary>
    /// Static callback from the ad SDK, so it reaches the app through Globals.gGameApp. Only a
    /// finished ad opens the reward dialog, after a 0.1 second delay; skips and failures are just
    /// logged.
    /// </summary>
    static void HandleShowResult(ShowResult result)
    {
        // Do not show reward dialog, if it already created.
        if ((bool)Globals.gGameApp.GetDialog(DialogTypes.AD_REWARD_DIALOG))
        {
            return;
        }

        switch (result)
        {
            case ShowResult.Finished:
                DevToDevRealization.CustomEvent("ad_was_shown");
                Globals.gGameApp.CreateAdRewardDialog(0.1f);
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    /// <summary>
    /// Picks at most one offer to enable and never replaces an active one. Users with no real
    /// purchase and no offer history get the starter once GetLevelResult(2, 5) reaches 1. Users
    /// with no real purchase but an earlier offer get the next coins offer. Paying users get an
    /// offer matched to their last purchase. Both repeat branches wait until the in-game time with
    /// low coins and the time since the last offer each exceed a threshold.
    /// </summary>
    public void EnableOfferIfNeed()
    {
        if (Globals.gActiveOffer != null)
        {
            return; //offer already active
        }

        int realPurchasesCnt = Globals.gGameApp.User.GetRealPurchasesCount();
        int offerOutofDate;
        string lastEnabledOffer = Globals.gGameApp.User.GetLastEnabledOfferInfo(out offerOutofDate);

        if (realPurchasesCnt == 0 && lastEnabledOffer == string.Empty)
        {
            if (Globals.gGameApp.User.GetLevelResult(2, 5) >= 1.0f)
            {
                CommonFunctions.EnableOffer("com.ixlera.solitaire2018starter");
                return;
            }
        }
        else if (lastEnabledOffer != string.Empty && realPurchasesCnt == 0) //buy offer with coins for users without real purchases
        {
            // 3 hours expressed in seconds, 10800, compared with the user's in-game timers.
            float minLastOfferTimePassed = 3.0f * 3600; //don't show offer dialog if you have soon the same dialog
            if (Globals.gGameApp.User.m_ingameTimeWithLowCoinsCount > minLastOfferTimePassed && Globals.gGameApp.User.m_ingameTimeFromLastEnabledOffer > minLastOfferTimePassed)
            {
                // Coins offers advance one step from the last enabled one: none or any other SKU
                // gives the first, the first gives the second, and the second or third gives the
                // third.
                string offerSku = "com.ixlera.solitaire2018coinsoffer1";
                if (lastEnabledOffer == "com.ixlera.solitaire2018coinsoffer1")
                {
                    offerSku = "com.ixlera.solitaire2018coinsoffer2";
                }
                else if (lastEnabledOffer == "com.ixlera.solitaire2018coinsoffer2")
                {
                    offerSku = "com.ixlera.solitaire2018coinsoffer3";
                }
                else if (lastEnabledOffer == "com.ixlera.solitaire2018coinsoffer3")
                {
                    offerSku = "com.ixlera.solitaire2018coinsoffer3";
                }
                CommonFunctions.EnableOffer(offerSku);
            }
        }

        // Only users with real purchases reach this branch, and the threshold is 5 hours, 18000
        // seconds.
        if (realPurchasesCnt > 0 && Globals.gActiveOffer == null) //coins + offer after X days after last purchase
        {
            float minLastOfferTimePassed = 5.0f * 3600; //don't show offer dialog if you have soon the same dialog

            if (Globals.gGameApp.User.m_ingameTimeWithLowCoinsCount > minLastOfferTimePassed && Globals.gGameApp.User.m_ingameTimeFromLastEnabledOffer > minLastOfferTimePassed)
            {
                int purchaseDaysAgo;
                string lastPurchaseSku = Globals.gGameApp.User.GetLastPurchaseInfo(out purchaseDaysAgo);

                // The offer SKU is derived from the last purchase SKU; an empty result asserts and
                // nothing is enabled.
                string offerSku = CommonFunctions.GetOfferSkuForAddCoinsFromLastPurchase(lastPurchaseSku);

                if (offerSku.Length > 0)
                {
                    CommonFunctions.EnableOffer(offerSku);
                }
                else
                {
                    CommonFunctions.myassert(false, "");
                }
            }
        }
    }

    /// <summary>
    /// An adventure is recreated whenever the adventure_levels flag is non-empty; the flag text is
    /// not passed on, and AdventureInfo.Init is called with no arguments.
    /// </summary>
    private void CreateAdventureAfterLoad()
    {
        string info = this.User.GetFlag("adventure_levels");
        if (info.Length > 0)
        {
            Globals.gActiveAdventure = new AdventureInfo();
            Globals.gActiveAdventure.Init();
        }
    }

    /// <summary>
    /// Restores the saved task from the task_info flag; if deserialising fails the task is dropped
    /// and an assertion fires.
    /// </summary>
    private void EnableActiveTaskAfterLoad()
    {
        string info = this.User.GetFlag("task_info");
        if (info.Length > 0)
        {
            Globals.gActiveTask = new GameTask();
            if (!Globals.gActiveTask.LoadFromSerializedString(info))
            {
                Globals.gActiveTask = null;
                CommonFunctions.myassert(false, "");
            }
        }
    }

    /// <summary>
    /// The active_offer flag holds the SKU and the remaining work time joined by '|', e.g. a SKU
    /// followed by |3600 restores an offer with 3600 left; any other number of fields is rejected.
    /// </summary>
    private void EnableActiveOfferAfterLoad()
    {
        string info = this.User.GetFlag("active_offer");
        if (info.Length > 0)
        {
            //was enabled
            string[] separatedInfo = info.Split('|');
            if (separatedInfo.Length != 2)
            {
                CommonFunctions.myassert(false, "");
                return;
            }

            Globals.gActiveOffer = new OfferInfo();
            Globals.gActiveOffer.m_sku = separatedInfo[0];
            Globals.gActiveOffer.Init();

            int needOfferTimeLeft = 0;
            CommonFunctions.myassert(Int32.TryParse(separatedInfo[1], out needOfferTimeLeft), "");
            Globals.gActiveOffer.m_workTimeLeft = needOfferTimeLeft;
        }
    }

    /// <summary>
    /// Loads assets needed early, so the buy cards dialog, the transfer tips and the fairy start
    /// object do not have to be loaded on demand.
    /// </summary>
    private void PreloadNeededPrefabs()
    {
        m_buyCardsDialogPrefab = Resources.Load("prefabs/dialogs/buy_cards_dialog") as GameObject;
        m_globalFadeTipsSprite = CommonFunctions.LoadSpriteFromBytes("Images/transfert_fade");
        m_tipsAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("tips_atlased_images");
        m_fairyStartObj = Resources.Load<GameObject>("Prefabs/Dialogs/" + "fairy_start");
    }

    /// <summary>
    /// Initializes the Facebook SDK once; on later calls it only reports an app activation.
    /// </summary>
    private void InitFacebookSDK()
    {
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    /// <summary>
    /// Reports the activation when initialization succeeded; otherwise it only logs.
    /// </summary>
    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Called by the SDK when its UI hides or shows the game; a timeScale of 0 freezes scaled time
    /// while the game is hidden.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    void Awake()
    {
    }

    /// <summary>
    /// Loads the fairy_lose prefab on the first call only; later calls keep the cached object.
    /// </summary>
    public void LoadFairyLoseObj()
    {
        if (m_fairyLoseObj != null)
        {
            return;
        }

        m_fairyLoseObj = Resources.Load<GameObject>("Prefabs/Dialogs/" + "fairy_lose");
    }

    /// <summary>
    /// Caches the chest prefab so CreateDialog can skip Resources.Load for it.
    /// </summary>
    public void CacheChestDialogPrefab()
    {
        if (m_chestDialogPrefab != null)
        {
            return;
        }

        m_chestDialogPrefab = Resources.Load("prefabs/dialogs/chest_dialog") as GameObject;
    }

    /// <summary>
    /// Caches the win prefab; UpdateLoadingScene clears this cache on each scene load, so it has to
    /// be cached again after a transfer.
    /// </summary>
    public void CacheWinDialogPrefab()
    {
        if (m_winDialogPrefab != null)
        {
            return;
        }

        m_winDialogPrefab = Resources.Load("prefabs/dialogs/win_dialog") as GameObject;
    }

    /// <summary>
    /// Reads the data/game_settings XML. Each child of fairy_phrases_settings becomes a phrase
    /// group named by its element name, whose text ids are the integer values of its attributes in
    /// document order; e.g. an element win with attributes a="10" b="11" registers win with ids 10
    /// and 11. A missing root or section only asserts.
    /// </summary>
    private void ParseGameSettings()
    {
        TextAsset textAsset = (TextAsset)Resources.Load("data/game_settings");
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(textAsset.text);

        XmlNode nodeRoot = xmlDoc.DocumentElement;
        if (nodeRoot == null)
        {
            CommonFunctions.myassert(false, "Root element not found or xml doesn't load!");
            return;
        }

        XmlNode nodeFairyPhrases = nodeRoot.SelectSingleNode("fairy_phrases_settings");
        if (nodeFairyPhrases != null)
        {
            foreach (XmlNode fairyPhrase in nodeFairyPhrases.ChildNodes)
            {
                List<int> textIds = new List<int>();
                string phraseName = fairyPhrase.Name;
                foreach (XmlAttribute attribute in fairyPhrase.Attributes)
                {
                    int textId = 0;
                    CommonFunctions.myassert(Int32.TryParse(attribute.Value, out textId), "");
                    textIds.Add(textId);
                }
                FairyPhrases.AddPhrases(phraseName, textIds);
            }
        }
        else
        {
            CommonFunctions.myassert(false, "");
        }
    }

    public string GetGameText(int textId)
    {
        return m_gameTextMgr.GetGameText(textId);
    }

    /// <summary>
    /// Builds a three-part panel that keeps the middle sprite at native width and stretches both
    /// sides to fill needWidth; sprites come from atlasedImages by name, or from Resources when it
    /// is null. Example: a needWidth of 300 and a 100 wide middle give sides of 100 each, centred
    /// at -100 and 100. The panel height is the left sprite's native height.
    /// </summary>
    public GameObject CreateDragonPanelFromLeftMiddlRightParts(Dictionary<string, Sprite> atlasedImages, string leftImage, string middleImage, string rightImage, int needWidth)
    {
        GameObject panelObj = new GameObject("panel");
        GameObject leftObj = new GameObject("left");
        Image image = leftObj.AddComponent<Image>();
        if (atlasedImages == null)
        {
            image.sprite = Resources.Load<Sprite>(leftImage);
        }
        else
        {
            image.sprite = atlasedImages[leftImage];
        }
        
        image.SetNativeSize();

        GameObject rightObj = new GameObject("right");
        image = rightObj.AddComponent<Image>();
        if (atlasedImages == null)
        {
            image.sprite = Resources.Load<Sprite>(rightImage);
        }
        else
        {
            image.sprite = atlasedImages[rightImage];
        }
        
        image.SetNativeSize();

        GameObject middleObj = new GameObject("middle");
        image = middleObj.AddComponent<Image>();
        if (atlasedImages == null)
        {
            image.sprite = Resources.Load<Sprite>(middleImage);
        }
        else
        {
            image.sprite = atlasedImages[middleImage];
        }
        
        image.SetNativeSize();

        Vector2 leftSize = leftObj.GetComponent<RectTransform>().sizeDelta;
        Vector2 rightSize = rightObj.GetComponent<RectTransform>().sizeDelta;
        Vector2 middleSize = middleObj.GetComponent<RectTransform>().sizeDelta;

        // Integer division drops an odd remainder, so a width of 301 with a 100 wide middle still
        // gives sides of 100.
        int neededMargins = (int)(needWidth - middleSize.x);
        int marginEachSide = neededMargins / 2;
        leftSize.x = marginEachSide;
        leftObj.GetComponent<RectTransform>().sizeDelta = leftSize;
        rightSize.x = marginEachSide;
        rightObj.GetComponent<RectTransform>().sizeDelta = rightSize;

        leftObj.transform.SetParent(panelObj.transform);
        middleObj.transform.SetParent(panelObj.transform);

        rightObj.transform.SetParent(panelObj.transform);

        panelObj.AddComponent<RectTransform>().sizeDelta = new Vector2(needWidth, leftSize.y);
        leftObj.transform.localPosition = new Vector3(-middleSize.x / 2 - leftSize.x / 2, 0.0f, 0.0f);
        middleObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        rightObj.transform.localPosition = new Vector3(middleSize.x / 2 + rightSize.x / 2, 0.0f, 0.0f);

        return panelObj;
    }

    /// <summary>
    /// Builds a three-part panel that keeps both ends at native width and stretches the middle;
    /// sprites come from the atlas when one is given, otherwise from Resources.
    /// </summary>
    public GameObject CreatePanelFromLeftMiddlRightParts(Dictionary<string, Sprite> atlasedImages, string leftImage, string middleImage, string rightImage, int needWidth)
    {
        GameObject panelObj = new GameObject("panel");
        GameObject leftObj = new GameObject("left");
        Image image = leftObj.AddComponent<Image>();

        if (atlasedImages == null)
        {
            image.sprite = Resources.Load<Sprite>(leftImage);
        }
        else
        {
            image.sprite = atlasedImages[leftImage];
        }

        image.SetNativeSize();

        GameObject rightObj = new GameObject("right");
        image = rightObj.AddComponent<Image>();
        if (atlasedImages == null)
        {
            image.sprite = Resources.Load<Sprite>(rightImage);
        }
        else
        {
            image.sprite = atlasedImages[rightImage];
        }
        image.SetNativeSize();

        GameObject middleObj = new GameObject("middle");
        image = middleObj.AddComponent<Image>();
        if (atlasedImages == null)
        {
            image.sprite = Resources.Load<Sprite>(middleImage);
        }
        else
        {
            image.sprite = atlasedImages[middleImage];
        }
        image.SetNativeSize();

        Vector2 leftSize = leftObj.GetComponent<RectTransform>().sizeDelta;
        Vector2 rightSize = rightObj.GetComponent<RectTransform>().sizeDelta;
        Vector2 middleSize = middleObj.GetComponent<RectTransform>().sizeDelta;

        // Example: a needWidth of 300 with 40 wide ends gives a 220 wide middle, and the ends sit
        // at -130 and 130, flush with the panel edges.
        int neededWidthOfMiddle = needWidth - (int)(leftSize.x + rightSize.x);
        middleSize.x = neededWidthOfMiddle;
        middleObj.GetComponent<RectTransform>().sizeDelta = middleSize;

        leftObj.transform.SetParent(panelObj.transform);
        middleObj.transform.SetParent(panelObj.transform);
        rightObj.transform.SetParent(panelObj.transform);

        panelObj.AddComponent<RectTransform>().sizeDelta = new Vector2(needWidth, leftSize.y);
        leftObj.transform.localPosition = new Vector3(-needWidth / 2 + leftSize.x / 2, 0.0f, 0.0f);
        middleObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        rightObj.transform.localPosition = new Vector3(needWidth / 2 - rightSize.x / 2, 0.0f, 0.0f);

        return panelObj;
    }

    /// <summary>
    /// Applies Globals.gCameraSize to the main camera and, when one is passed, to a second camera;
    /// InitScreenSize calls it with null.
    /// </summary>
    public void ApplayCameraSettings(Camera additionalCamera)
    {
        Camera.main.orthographicSize = Globals.gCameraSize;
        if ((bool)additionalCamera)
        {
            additionalCamera.orthographicSize = Globals.gCameraSize;
        }
    }

    /// <summary>
    /// Looks up a card sprite by its name-with-suit key, loading the card atlas on first use.
    /// joker_wild, bomb_card and rocket_card fall back to the sprites named joker, bomb and rocket;
    /// any other miss asserts and returns null.
    /// </summary>
    public Sprite GetCarImageByNameAndSuit(string nameWithSuit)
    {
        if (m_cardsSprites.Count == 0)
        {
            InitCardsSprites();
        }

        if (m_cardsSprites.ContainsKey(nameWithSuit))
        {
            return m_cardsSprites[nameWithSuit];
        }
        else if (nameWithSuit == "joker_wild")
        {
            if (m_cardsSprites.ContainsKey("joker"))
            {
                return m_cardsSprites["joker"];
            }
        }
        else if (nameWithSuit == "bomb_card")
        {
            if (m_cardsSprites.ContainsKey("bomb"))
            {
                return m_cardsSprites["bomb"];
            }
        }
        else if (nameWithSuit == "rocket_card")
        {
            if (m_cardsSprites.ContainsKey("rocket"))
            {
                return m_cardsSprites["rocket"];
            }
        }

        CommonFunctions.myassert(false, "");

        return null;
    }

    public User User
    {
        get { return m_user; }
    }

    /// <summary>
    /// Dialogs that are already closing do not count as modal.
    /// </summary>
    public bool IsHavemodalDialog()
    {
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (m_dialogs[i].m_onClose)
            {
                continue;
            }

            if (m_dialogs[i].IsModal)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Called after a dialog is removed, so the board accepts input again once no open modal dialog
    /// remains.
    /// </summary>
    public void CheckIfNeedUnblockRaycastLayers()
    {
        if (!IsHavemodalDialog())
        {
            m_board.UnblockRaycastLayers();
        }
    }

    /// <summary>
    /// Removes dialogs from the front until the list is empty, without back movements; each
    /// RemoveDialog call shrinks the list, so the loop ends.
    /// </summary>
    public void KillAllDialogs()
    {
        while (m_dialogs.Count != 0)
        {
            RemoveDialog(m_dialogs[0], false);
        }
    }

    /// <summary>
    /// Removes a dialog from the list and destroys it, with side effects that depend on its type.
    /// When a store, buy-item or ad-reward dialog closes, the most recently added dialog of another
    /// type that is not closing plays its show movement again. Closing an ad-reward dialog while
    /// gNeedStoreDialogAfterAdReward is set opens the store instead and skips that movement.
    /// </summary>
    public void RemoveDialog(Dialog dialog, bool needMakeBackShowMovement = true)
    {
        if (dialog == null)
        {
            CommonFunctions.myassert(false, "");
            return;
        }

        if (dialog.Type == DialogTypes.AD_REWARD_DIALOG)
        {
            if (Globals.gNeedStoreDialogAfterAdReward)
            {
                Globals.gNeedStoreDialogAfterAdReward = false;
                CreateStoreDialog();
                needMakeBackShowMovement = false;
            }
        }

        if (needMakeBackShowMovement)
        {
            // checkedType equals the dialog's type only for the store, buy-item and ad-reward
            // types; for any other type the test below fails and no dialog moves back.
            DialogTypes checkedType = DialogTypes.STORE_DIALOG;
            if (dialog.Type == DialogTypes.BUY_ITEM_DIALOG)
            {
                checkedType = DialogTypes.BUY_ITEM_DIALOG;
            }
            else if (dialog.Type == DialogTypes.AD_REWARD_DIALOG)
            {
                checkedType = DialogTypes.AD_REWARD_DIALOG;
            }

            if (dialog.Type == checkedType) //store back shows movement
            {
                for (int i = m_dialogs.Count - 1; i >= 0; i--)
                {
                    if (m_dialogs[i].Type == checkedType)
                    {
                        continue;
                    }

                    if (m_dialogs[i].m_onClose)
                    {
                        continue;
                    }

                    m_dialogs[i].MakeShowMovement(0.7f, 0.0f);
                    m_dialogs[i].WasStartedShowMovementAfterCloseOtherDialog();
                    break;
                }
            }
        }

        // Read before the dialog is destroyed, for the delayed backdrop update at the end.
        float delay = dialog.m_updateDialogsFadeDarkColorDelayOnRemove;
        bool ok = m_dialogs.Remove(dialog);
        CommonFunctions.myassert(ok, "");

        // Closing a chest dialog on the map refreshes the map's chest button animation.
        if (dialog.Type == DialogTypes.CHEST_DIALOG && m_board.GetBoardType() == BoardType.MAP_BOARD)
        {
            MapBoard mapBoard = (MapBoard)m_board;
            if (mapBoard != null)
            {
                mapBoard.UpdateChestButtonAnim();
            }
            else
            {
                CommonFunctions.myassert(false, "");
            }
        }

        GameObject.Destroy(dialog.gameObject);
        CheckIfNeedUnblockRaycastLayers();

        // The backdrop is recalculated after the removed dialog's delay only when the board asks
        // for it; by then that dialog is already out of the list.
        if (m_board.m_needHideDialogDarkImageOnCloseAllDialogs)
        {
            LeanTween.delayedCall(delay, () =>
            {
                UpdateDialogsFadeNeedDarkColor();
            });
        }
    }

    /// <summary>
    /// Sets the backdrop to the darkest alpha wanted by any dialog that needs one, ignoring dialogs
    /// still waiting out their show delay and dialogs that are closing. With no such dialog the
    /// target is 0 and the backdrop fades out. A running location presentation forces full
    /// darkness, and a positive changeAlphaTime overrides the fade duration.
    /// </summary>
    public void UpdateDialogsFadeNeedDarkColor(float changeAlphaTime = -1.0f)
    {
        float resMaxDarkAlpha = 0.0f;
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (!m_dialogs[i].IsNeedDarkColor)
            {
                continue;
            }

            if (m_dialogs[i].m_inShowProccess && m_dialogs[i].m_inShowDialogDelay)
            {
                continue;
            }

            if (m_dialogs[i].IsOnClose)
            {
                continue;
            }

            if (m_dialogs[i].MaxDarkColor > resMaxDarkAlpha)
            {
                resMaxDarkAlpha = m_dialogs[i].MaxDarkColor;
            }
        }

        if (m_board && m_board.m_locationPresentationProccess)
        {
            resMaxDarkAlpha = 1.0f;
        }

        StartFadeDlgDarkColorTo(resMaxDarkAlpha, changeAlphaTime);
    }

    /// <summary>
    /// Counts every dialog, closing ones included, that asks for possible moves to stay hidden in
    /// the game.
    /// </summary>
    public int GetDialogsCountWithDontShowPossibleMovesProperty()
    {
        int dontShowCnt = 0;
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (m_dialogs[i].m_dontShowPossibleMovesInGame)
            {
                dontShowCnt++;
            }
        }

        return dontShowCnt;
    }

    /// <summary>
    /// Counts every dialog, closing ones included, whose type is not in ignoreTypes.
    /// </summary>
    public int GetDialogsCount(List<DialogTypes> ignoreTypes)
    {
        int cnt = 0;
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (ignoreTypes.Contains(m_dialogs[i].Type))
            {
                continue;
            }

            cnt++;
        }

        return cnt;
    }

    /// <summary>
    /// Closing dialogs are counted unless ignoreOnCloseDialogs is set.
    /// </summary>
    public int GetDialogsCount(bool ignoreOnCloseDialogs = false)
    {
        if (!ignoreOnCloseDialogs)
        {
            return m_dialogs.Count;
        }

        int cnt = 0;
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (m_dialogs[i].m_onClose)
            {
                continue;
            }

            cnt++;
        }

        return cnt;
    }

    /// <summary>
    /// Returns the earliest created dialog of the type, even one that is closing, or null.
    /// </summary>
    public Dialog GetDialog(DialogTypes dlgType)
    {
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (m_dialogs[i].Type == dlgType)
            {
                return m_dialogs[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Hooks the push callbacks and turns push on only when the notiff_enabled flag is yes;
    /// otherwise nothing is changed.
    /// </summary>
    public void EnablePushNotifications()
    {
        if (this.User.GetFlag("notiff_enabled") != "yes")
        {
            return;
        }

        PushManager.PushReceived = CommonFunctions.PushReceived;
        PushManager.PushOpened = CommonFunctions.PushOpened;
        PushManager.PushTokenFailed = CommonFunctions.PushTokenFailed;
        PushManager.PushTokenReceived = CommonFunctions.PushTokenReceived;
        PushManager.PushNotificationsEnabled = true;
    }

    /// <summary>
    /// Each Create...Dialog method instantiates its prefab through CreateDialog, fetches the
    /// matching component and calls its Init with the given arguments; showDelay postpones the show
    /// animation.
    /// </summary>
    public NotificationRequestDialog CreateNotificationRequetsDialog(float showDelay)
    {
        GameObject dlgObj = CreateDialog("notification_request", showDelay);
        NotificationRequestDialog notDialog = dlgObj.GetComponent<NotificationRequestDialog>();
        notDialog.Init();
        return notDialog;
    }

    public UpdateAvailableDialog CreateUpdateAvailableDialog()
    {
        GameObject dlgObj = CreateDialog("update_available_dialog");
        UpdateAvailableDialog updateDialog = dlgObj.GetComponent<UpdateAvailableDialog>();
        updateDialog.Init();
        return updateDialog;
    }

    public AdditionalLevelTaskDialog CreateAdditionalLevelTaskDialog(LevelAdditionalTask taskInfo)
    {
        GameObject dlgObj = CreateDialog("additional_level_task_dialog");
        AdditionalLevelTaskDialog taskDialog = dlgObj.GetComponent<AdditionalLevelTaskDialog>();
        taskDialog.Init(taskInfo);
        return taskDialog;
    }

    /// <summary>
    /// Dialogs other than ad-reward ones play their close movement first, and if any did, the
    /// reward dialog waits an extra second; a forced ad uses the ad_reward_dialog_force prefab.
    /// </summary>
    public AdRewardDialog CreateAdRewardDialog(float showDelay)
    {
        float needShowDelay = 0.0f;
        if (MakeAllDialogsCloseMovement(DialogTypes.AD_REWARD_DIALOG))
        {
            needShowDelay = 1.0f;
        }

        string resDialogName = "ad_reward_dialog";
        if (Globals.gWasStartedForceAd)
        {
            resDialogName = "ad_reward_dialog_force";
        }

        GameObject dlgObj = CreateDialog(resDialogName, showDelay + needShowDelay);
        AdRewardDialog taskDialog = dlgObj.GetComponent<AdRewardDialog>();
        taskDialog.Init();
        return taskDialog;
    }

    public TaskDialog CreateTaskDialog(float showDelay)
    {
        GameObject dlgObj = CreateDialog("task_dialog", showDelay);
        TaskDialog taskDialog = dlgObj.GetComponent<TaskDialog>();
        taskDialog.Init();
        return taskDialog;
    }

    public UpdateInfoDialog CreateUpdateInfoDialog(float showDelay)
    {
        GameObject dlgObj = CreateDialog("update_info_dialog", showDelay);
        UpdateInfoDialog updateDialog = dlgObj.GetComponent<UpdateInfoDialog>();
        updateDialog.Init();
        return updateDialog;
    }

    public RateDialog CreateRateDialog(float showDelay)
    {
        GameObject dlgObj = CreateDialog("rate_dialog", showDelay);
        RateDialog rateDialog = dlgObj.GetComponent<RateDialog>();
        rateDialog.Init();
        return rateDialog;
    }

    public RouletteDialog CreateRouletteDialog(float showDelay)
    {
        GameObject dlgObj = CreateDialog("roulette_dialog", showDelay);
        RouletteDialog rouletteDialog = dlgObj.GetComponent<RouletteDialog>();
        rouletteDialog.Init();
        return rouletteDialog;
    }

    public ExitDialog CreateExitFromLevelDialog(float showDelay)
    {
        GameObject dlgObj = CreateDialog("exit_dialog", showDelay);
        ExitDialog exitdialog = dlgObj.GetComponent<ExitDialog>();
        exitdialog.Init();
        return exitdialog;
    }

    /// <summary>
    /// Passes the map back id to the chest dialog; CreateChestDialog passes -1 instead.
    /// </summary>
    public ChestDialog CreateLastLevelChestDialog(int mapBackId)
    {
        GameObject dlgObj = CreateDialog("chest_dialog");
        ChestDialog chestDialog = dlgObj.GetComponent<ChestDialog>();
        chestDialog.Init(mapBackId);

        return chestDialog;
    }

    public ChestDialog CreateChestDialog()
    {
        GameObject dlgObj = CreateDialog("chest_dialog");
        ChestDialog chestDialog = dlgObj.GetComponent<ChestDialog>();
        chestDialog.Init(-1);

        return chestDialog;
    }

    public AndroidExitDialog CreateAndroidExitDialog()
    {
        GameObject dlgObj = CreateDialog("android_exit_dialog");
        AndroidExitDialog aExitdialog = dlgObj.GetComponent<AndroidExitDialog>();
        aExitdialog.Init();
        return aExitdialog;
    }

    public InfoDialog CreateInfoDialog(int textId)
    {
        GameObject dlgObj = CreateDialog("info_dialog");
        InfoDialog infoDialog = dlgObj.GetComponent<InfoDialog>();
        infoDialog.Init(textId);
        return infoDialog;
    }

    /// <summary>
    /// Showing the adventure or task tutorial marks it as seen in the user flags before the dialog
    /// opens; the show marker is tutorial_dialog_ followed by the dialog name.
    /// </summary>
    public TutorialDialog CreateTutorialDialog(string dialogName, float showDelay = 0.0f)
    {
        if (dialogName == "adventure_tutor")
        {
            Globals.gGameApp.User.SetFlag("was_adv_tutor", "yes");
        }
        else if (dialogName == "task_tutor")
        {
            Globals.gGameApp.User.SetFlag("was_task_tutor", "yes");
        }
        GameObject dlgObj = CreateDialog("tutorial_dialog", showDelay, "tutorial_dialog_" + dialogName);
        TutorialDialog tutorDialog = dlgObj.GetComponent<TutorialDialog>();
        tutorDialog.Init(dialogName);
        return tutorDialog;
    }

    public SkipTutorAndLevelsDialog CreateSkipTutorialAndFirstLevelsDialog()
    {
        GameObject dlgObj = CreateDialog("skip_tutor_and_levels");
        SkipTutorAndLevelsDialog skipDialog = dlgObj.GetComponent<SkipTutorAndLevelsDialog>();
        skipDialog.Init();
        return skipDialog;
    }

    public OptionsDialog CreateOptionsDialog(bool fromGame)
    {
        GameObject dlgObj = CreateDialog("options_dialog");
        OptionsDialog optDialog = dlgObj.GetComponent<OptionsDialog>();
        optDialog.Init(fromGame);
        return optDialog;
    }

    public MoreGamesDialog CreateMoreGamesDailog()
    {
        GameObject dlgObj = CreateDialog("more_games_dialog");
        MoreGamesDialog moreGamesDialog = dlgObj.GetComponent<MoreGamesDialog>();
        moreGamesDialog.Init();
        return moreGamesDialog;
    }

    /// <summary>
    /// Dialogs other than the store slide away first, and the buy dialog is delayed by one second
    /// if any did.
    /// </summary>
    public BuyItemDialog CreateBuyItemDialog(string itemName)
    {
        float showDelay = 0.0f;
        if (MoveFromScreenNotOfferAndStoreDialogs())
        {
            showDelay = 1.0f;
        }

        GameObject dlgObj = CreateDialog("buy_item_dialog", showDelay);
        BuyItemDialog buyDialog = dlgObj.GetComponent<BuyItemDialog>();
        buyDialog.Init(itemName);
        return buyDialog;
    }

    /// <summary>
    /// Plays the close movement on each dialog that is not already closing and reports whether any
    /// moved, so callers can delay the next dialog.
    /// </summary>
    public bool MoveFromScreenAllDialogs()
    {
        bool wasNeedSmallDelay = false;
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (m_dialogs[i].m_onClose)
            {
                continue;
            }

            m_dialogs[i].MakeCloseMovement(1.0f);
            wasNeedSmallDelay = true;
        }

        return wasNeedSmallDelay;
    }

    /// <summary>
    /// Same as MoveFromScreenAllDialogs but leaves store dialogs in place.
    /// </summary>
    private bool MoveFromScreenNotOfferAndStoreDialogs()
    {
        bool wasNeedSmallDelay = false;
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (m_dialogs[i].Type == DialogTypes.STORE_DIALOG)
            {
                continue;
            }

            if (m_dialogs[i].m_onClose)
            {
                continue;
            }

            m_dialogs[i].MakeCloseMovement(1.0f);
            wasNeedSmallDelay = true;
        }

        return wasNeedSmallDelay;
    }

    /// <summary>
    /// Other dialogs are moved away before the check for an existing store, so even when a store is
    /// already open and nothing new is created, the others still slide off.
    /// </summary>
    public void CreateStoreDialog()
    {
        float showDelay = 0.0f;

        if (MoveFromScreenNotOfferAndStoreDialogs())
        {
            showDelay = 1.0f;
        }

        Dialog curStoreDialog = GetDialog(DialogTypes.STORE_DIALOG);
        if (curStoreDialog)
        {
            return;
        }

        GameObject dlgObj = CreateDialog("store_dialog", showDelay);
        StoreDialog storeDialog = dlgObj.GetComponent<StoreDialog>();
        storeDialog.Init();
    }

    /// <summary>
    /// Fills Globals.gRealPurchases with five coin packs whose SKU ends in the coin count, e.g. 450
    /// coins gives the coins SKU ending in 450 with price text 3.99. It then adds six store offers
    /// numbered 1 to 6 and four offers, all priced 1.99 with one item each.
    /// </summary>
    private void FillPurchasesInfo()
    {
        List<PurchaseInfo> purchaseInfo = new List<PurchaseInfo>();
        purchaseInfo.Add(new PurchaseInfo("coins", 200, "real", 1.99f));
        purchaseInfo.Add(new PurchaseInfo("coins", 450, "real", 3.99f));
        purchaseInfo.Add(new PurchaseInfo("coins", 850, "real", 6.99f));
        purchaseInfo.Add(new PurchaseInfo("coins", 2500, "real", 19.99f));
        purchaseInfo.Add(new PurchaseInfo("coins", 6000, "real", 39.99f));

        for (int i = 0; i < purchaseInfo.Count; i++)
        {
            int curCnt = purchaseInfo[i].m_itemsCount;
            string curCntStr = curCnt.ToString();
            Globals.gRealPurchases.Add(new RealPurchase("com.ixlera.solitaire2018coins" + curCntStr, "coins", curCnt, purchaseInfo[i].m_costCount.ToString()));
        }

        for (int i = 1; i <= 6; i++)
        {
            Globals.gRealPurchases.Add(new RealPurchase("com.ixlera.solitaire2018storeoffer" + i.ToString(), "store_offer", 1, "1.99"));
        }

        Globals.gRealPurchases.Add(new RealPurchase("com.ixlera.solitaire2018starter", "offer", 1, "1.99"));
        Globals.gRealPurchases.Add(new RealPurchase("com.ixlera.solitaire2018coinsoffer1", "offer", 1, "1.99"));
        Globals.gRealPurchases.Add(new RealPurchase("com.ixlera.solitaire2018coinsoffer2", "offer", 1, "1.99"));
        Globals.gRealPurchases.Add(new RealPurchase("com.ixlera.solitaire2018coinsoffer3", "offer", 1, "1.99"));
    }

    /// <summary>
    /// Shows info text 40 while purchasing has not finished initializing.
    /// </summary>
    public void StartNoInternetDialogIfNeed()
    {
        if (Globals.gRealPurchasesWasInitialized)
        {
            return;
        }

        CreateInfoDialog(40);
    }

    /// <summary>
    /// Closes the first wait dialog if one is open; nothing happens otherwise.
    /// </summary>
    public void CloseWaitDialog()
    {
        Dialog waitDialog = GetDialog(DialogTypes.WAIT_DIALOG);

        if (waitDialog != null)
        {
            waitDialog.Close(1.0f);
        }
    }

    /// <summary>
    /// Instantiates a dialog prefab under the dialogs layer, preferring the cached prefab for
    /// buy_cards_dialog, chest_dialog and win_dialog and otherwise loading prefabs/dialogs/ plus
    /// the name. The dialog starts showing after delay with specialMarker and is appended to the
    /// end of the dialog list, which keeps creation order. Modal dialogs block board raycasts at
    /// once.
    /// </summary>
    public GameObject CreateDialog(string dialogName, float delay = 0.0f, string specialMarker = "")
    {
        GameObject prefab = null;
        GameObject newDialogObj = null;
        if (dialogName == "buy_cards_dialog")
        {
            prefab = m_buyCardsDialogPrefab;
        }
        else if (dialogName == "chest_dialog")
        {
            if (m_chestDialogPrefab != null)
            {
                prefab = m_chestDialogPrefab;
            }
        }
        else if (dialogName == "win_dialog")
        {
            if (m_winDialogPrefab != null)
            {
                prefab = m_winDialogPrefab;
            }
        }

        if (prefab == null)
        {
            prefab = Resources.Load("prefabs/dialogs/" + dialogName) as GameObject;
        }

        newDialogObj = Instantiate(prefab);

        newDialogObj.transform.SetParent(m_dialogsLayer.transform, false);
        newDialogObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        Dialog dialog = newDialogObj.GetComponent<Dialog>();
        dialog.PreInit();
        dialog.Show(1.0f, delay, specialMarker);
        m_dialogs.Add(dialog);

        if (dialog.IsModal)
        {
            m_board.BlockRaycastLayers();
        }

        // The backdrop is updated at once only for dialogs with no show delay.
        if (delay <= 0.0f)
        {
            UpdateDialogsFadeNeedDarkColor();
        }

        switch (dialog.Type)
        {
            case DialogTypes.WIN_DIALOG: //need apply scale to safe area game field, cause it may be too high
            case DialogTypes.EXIT_DIALOG:
            case DialogTypes.INFO_DIALOG:
                CommonFunctions.ApplayDlgLayerScaleToAttachedDialog();
                break;
            default:
                break;
        }

        return newDialogObj;
    }

    /// <summary>
    /// Reacts only to changes of focus. On loss it stores the unbiased time in milliseconds and
    /// schedules local notifications; on gain it cancels them and arms a two-frame countdown, after
    /// which Update applies the elapsed time. On gain on the map with no transfer in progress, the
    /// map may open its start or focus dialogs, unless it is waiting to open the level start dialog
    /// after all dialogs close.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (m_focus != hasFocus)
        {
            if (hasFocus)
            {
                m_updatesToHandleGetFocus = 2;
                ClearLocalNotifications();

            }
            else
            {
                Globals.gLostFocusTime = UnbiasedTime.Instance.Now().Ticks / TimeSpan.TicksPerMillisecond;
                m_updatesToHandleGetFocus = -1;
                FireLocalNotifications();
            }

            m_focus = hasFocus;

            if (m_focus && !IsTransfertTo() && m_board != null && m_board.GetBoardType() == BoardType.MAP_BOARD)
            {
                MapBoard mapBoard = (MapBoard)m_board;
                if (mapBoard != null)
                {
                    if (!mapBoard.m_needOpenMaxAvailableLevelStartDialogAfterCloseAllDialogs)
                    {
                        mapBoard.TryOpenNeededDialogOnGameStartOrOnFocus();
                    }
                }
                else
                {
                    CommonFunctions.myassert(false, "");
                }
            }
        }
    }

    /// <summary>
    /// Fetches the latest published version number for this build type and sets
    /// gNeedUpdateAvailableDialog when it is greater than Application.version, both parsed by
    /// GetAppVersionFromString; the dialog is created elsewhere. Download errors are logged and
    /// leave the flag unset.
    /// </summary>
    private IEnumerator DownloadFileWithLatestVersionNumber()
    {
        string url = string.Empty;
        url = "https://ixleraserver.com/solitaire_2018/app_version_android.txt";
        if (Globals.gAmazonBuild)
        {
            url = "https://ixleraserver.com/solitaire_2018/app_version_amazon.txt";
        }

        // The WWW object is disposed when the using block ends, after the coroutine has resumed
        // and read it.
        using (WWW www = new WWW(url))
        {
            yield return www;
            if (www.isDone)
            {
                if (!string.IsNullOrEmpty(www.error))
                {
                    CommonFunctions.myassert(false, "");
                    Debug.Log(www.error);
                }
                else
                {
                    string appVersion = Application.version;
                    string versionFromFile = www.text;
                    int appVersionCurrent = GetAppVersionFromString(appVersion);
                    int appVersionOnline = GetAppVersionFromString(versionFromFile);
                    Debug.Log("appVersion - " + appVersion + " versionFromFile - " + versionFromFile);

                    if (appVersionOnline > appVersionCurrent)
                    {
                        Globals.gNeedUpdateAvailableDialog = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns a version string into one comparable integer: major.minor, written with a dot or a
    /// comma, becomes major times 10000 plus minor, and a string with neither separator is parsed
    /// as a plain integer. More than two parts or non-numeric parts give 0.
    /// </summary>
    private int GetAppVersionFromString(string appVersionStr)
    {
        if (appVersionStr.Contains(".") || appVersionStr.Contains(","))
        {
            string[] appVersionParts = null;
            if (appVersionStr.Contains("."))
            {
                appVersionParts = appVersionStr.Split('.');
            }
            else if (appVersionStr.Contains(","))
            {
                appVersionParts = appVersionStr.Split(',');
            }

            if (appVersionParts == null)
            {
                CommonFunctions.myassert(false, "");
                return 0;
            }

            if (appVersionParts.Length != 2)
            {
                CommonFunctions.myassert(false, "");
                return 0;
            }

            // the second part is a whole number (2.9 before 2.10), so one scale for every digit count
            int multForSecondPart = 10000;

            int appVersionFirstPart = 0;
            int appVersionSecondPart = 0;

            bool ok = Int32.TryParse(appVersionParts[0], out appVersionFirstPart);
            if (!ok)
            {
                CommonFunctions.myassert(false, "");
                return 0;
            }
            ok = Int32.TryParse(appVersionParts[1], out appVersionSecondPart);
            if (!ok)
            {
                CommonFunctions.myassert(false, "");
                return 0;
            }

            // Example: 3.12 gives 30012 and 3.9 gives 30009, so 3.12 compares as newer.
            return appVersionFirstPart * multForSecondPart + appVersionSecondPart;
        }
        else
        {
            int appVersionInt = 0;
            bool ok = Int32.TryParse(appVersionStr, out appVersionInt);
            CommonFunctions.myassert(ok, "");
            return appVersionInt;
        }
    }

    /// <summary>
    /// Schedules Android local notifications when the app loses focus, if notifications are enabled
    /// and this is not the amazon build. It sends four reminders for days 2 to 5, one for the next
    /// charged heart when hearts are empty, one for a full set of hearts, and one for a free
    /// roulette spin. Each uses text 0 as its title and a random text id from a small range.
    /// </summary>
    private void FireLocalNotifications()
    {
        if (this.User.GetFlag("notiff_enabled") != "yes")
        {
            return;
        }

        if (Globals.gAmazonBuild) //amazon
        {
            return;
        }

        for (int days = 2; days <= 5; days++)
        {
            DateTime curTime = System.DateTime.Now;
            DateTime dayFire = new DateTime(curTime.Year, curTime.Month, curTime.Day, 12, 00, 00);

            dayFire = dayFire.AddDays(days);
            // Random.Range with int arguments excludes the upper bound, so ids 560 to 565 are
            // possible.
            int notificationTextId = UnityEngine.Random.Range(560, 566);

            // dayFire is built at hour 12, so the factor is always 24 - 12 + 10 = 22; day 2 gives
            // 2 * 22 * 60 = 2640 minutes, sent as 158400 seconds, 44 hours from now.
            float notificationTime = (float)days * (float)(24 - dayFire.Hour + 10) * 60.0f;

            Assets.SimpleAndroidNotifications.NotificationManager.SendWithAppIcon(
                TimeSpan.FromSeconds(notificationTime * 60.0f),
                Globals.gGameApp.GetGameText(0),
                Globals.gGameApp.GetGameText(notificationTextId),
                new Color(0, 0.6f, 1),
                Assets.SimpleAndroidNotifications.NotificationIcon.Message);
            Debug.Log("FireLocalNotifications " + Globals.gGameApp.GetGameText(notificationTextId) + " " + (notificationTime * 60.0f).ToString());
        }
        // With no hearts left, a reminder fires one minute after the next heart charges, but only
        // when that moment falls between 09:00 and 21:59 local time; otherwise none is sent.
        if (this.User.m_hearts <= 0)
        {
            DateTime curTime = System.DateTime.Now;
            DateTime fillHeart = curTime.AddMinutes(this.User.m_timeToChargeHeart / 60.0f + 1.0f);
            if (fillHeart.Hour > 8 && fillHeart.Hour < 22)
            {
                int notificationTextId = UnityEngine.Random.Range(570, 574);
                Assets.SimpleAndroidNotifications.NotificationManager.SendWithAppIcon(
                    TimeSpan.FromSeconds(this.User.m_timeToChargeHeart + 60.0f),
                    Globals.gGameApp.GetGameText(0),
                    Globals.gGameApp.GetGameText(notificationTextId),
                    new Color(0, 0.6f, 1),
                    Assets.SimpleAndroidNotifications.NotificationIcon.Message);
                Debug.Log("FireLocalNotifications " + Globals.gGameApp.GetGameText(notificationTextId) + " " + (this.User.m_timeToChargeHeart + 60.0f).ToString());
            }
        }

        if (this.User.m_hearts < Globals.gMaxHeartsCount)
        {
            DateTime curTime = System.DateTime.Now;
            // Minutes until every heart is charged: the current heart's remaining seconds over 60
            // plus one, plus one full charge time for each further missing heart. E.g. 300 seconds
            // left, an 1800 second charge time, a maximum of 5 and 2 hearts give 5 + 1 + 60 = 66
            // minutes.
            float notificationMinutes = this.User.m_timeToChargeHeart / 60.0f + 1.0f + Globals.gHeartChargeTime * (Globals.gMaxHeartsCount - this.User.m_hearts - 1) / 60.0f;
            DateTime fillAllHearts = curTime.AddMinutes(notificationMinutes);
            // A time before 08:00 or in the 23:00 hour is pushed to the next 10:00 hour: at 23 the
            // shift is (24 - 23 + 10) % 24 = 11 hours, and at 02 it is 32 % 24 = 8 hours.
            if (fillAllHearts.Hour < 8 || fillAllHearts.Hour > 22)
            {
                notificationMinutes += (24 - fillAllHearts.Hour + 10) % 24 * 60;
                fillAllHearts = fillAllHearts.AddHours((24 - fillAllHearts.Hour + 10) % 24);
            }

            int notificationTextId = UnityEngine.Random.Range(580, 584);
            Assets.SimpleAndroidNotifications.NotificationManager.SendWithAppIcon(
                TimeSpan.FromSeconds(notificationMinutes * 60.0f + 60.0f),
                Globals.gGameApp.GetGameText(0),
                Globals.gGameApp.GetGameText(notificationTextId),
                new Color(0, 0.6f, 1),
                Assets.SimpleAndroidNotifications.NotificationIcon.Message);
            Debug.Log("FireLocalNotifications " + Globals.gGameApp.GetGameText(notificationTextId) + " " + (notificationMinutes * 60.0f + 60.0f).ToString());
        }

        if (CommonFunctions.IsRouletteAvailable())
        {
            DateTime curTime = System.DateTime.Now;
            // Minutes to the next free spin, at least 5, moved into the morning the same way as
            // the hearts reminder when it would land at night.
            int appearTimeMinutes = (int)(Globals.gGameApp.User.m_timeToFreeSpin / 60.0f);
            if (appearTimeMinutes < 5)
                appearTimeMinutes = 5;

            float notificationTime = appearTimeMinutes;
            DateTime appearTime = curTime.AddMinutes(appearTimeMinutes);
            if (appearTime.Hour < 8 || appearTime.Hour > 22)
            {
                notificationTime += (24 - appearTime.Hour + 10) % 24 * 60;
                appearTime = appearTime.AddHours((24 - appearTime.Hour + 10) % 24);
            }

            int notificationTextId = UnityEngine.Random.Range(600, 602);
            Assets.SimpleAndroidNotifications.NotificationManager.SendWithAppIcon(
                TimeSpan.FromSeconds(notificationTime * 60.0f + 60.0f),
                Globals.gGameApp.GetGameText(0),
                Globals.gGameApp.GetGameText(notificationTextId),
                new Color(0, 0.6f, 1),
                Assets.SimpleAndroidNotifications.NotificationIcon.Message);
            Debug.Log("FireLocalNotifications2 " + Globals.gGameApp.GetGameText(notificationTextId) + " " + (notificationTime * 60.0f + 60.0f).ToString());
        }
    }

    /// <summary>
    /// Cancels every scheduled local notification; skipped when no user is loaded yet, when
    /// notifications are off, or in the amazon build.
    /// </summary>
    private void ClearLocalNotifications()
    {
        if (this.User == null)
        {
            return;
        }

        if (this.User.GetFlag("notiff_enabled") != "yes")
        {
            return;
        }

        if (Globals.gAmazonBuild) //amazon
        {
            return;
        }

        Assets.SimpleAndroidNotifications.NotificationManager.CancelAll();
    }

    /// <summary>
    /// Collects the sprites listed on the prefab's AtlasedImagesSet into a name-keyed dictionary;
    /// null entries are skipped and a repeated name keeps the later sprite. A missing prefab
    /// asserts and returns an empty dictionary.
    /// </summary>
    public Dictionary<string, Sprite> GetAtlasedImagesFromPrefab(string prefabName)
    {
        Dictionary<string, Sprite> outSprites = new Dictionary<string, Sprite>();
        GameObject resObj = Resources.Load("prefabs/" + prefabName) as GameObject;
        if (resObj == null)
        {
            CommonFunctions.myassert(false, "");
            return outSprites;
        }

        AtlasedImagesSet atlasedImagesSet = resObj.GetComponent<AtlasedImagesSet>();
        for (int i = 0; i < atlasedImagesSet.m_spritesList.Count; i++)
        {
            if (atlasedImagesSet.m_spritesList[i] == null)
            {
                continue;
            }
                
            string name = atlasedImagesSet.m_spritesList[i].name;
            outSprites[name] = atlasedImagesSet.m_spritesList[i];
        }

        return outSprites;
    }

    /// <summary>
    /// Fills the card sprites from cards_set_1 by sprite name, then adds the first two sprites of
    /// closed_cards_set as card_closed and card_closed_key, overwriting any entries with those
    /// names.
    /// </summary>
    void InitCardsSprites()
    {
        m_cardsSprites = new Dictionary<string, Sprite>();
        GameObject resObj = Resources.Load("prefabs/cards_set_1") as GameObject;
        AtlasedImagesSet atlasedSprites = resObj.GetComponent<AtlasedImagesSet>();
        for (int i = 0; i < atlasedSprites.m_spritesList.Count; i++)
        {
            string name = atlasedSprites.m_spritesList[i].name;
            m_cardsSprites[name] = atlasedSprites.m_spritesList[i];
        }

        GameObject resObj2 = Resources.Load("prefabs/closed_cards_set") as GameObject;
        AtlasedImagesSet atlasedSprites2 = resObj2.GetComponent<AtlasedImagesSet>();
        m_cardsSprites["card_closed"] = atlasedSprites2.m_spritesList[0];
        m_cardsSprites["card_closed_key"] = atlasedSprites2.m_spritesList[1];
    }

    /// <summary>
    /// Chooses the game resolution, camera size and UI scales from the screen. Screens taller than
    /// gDefaultGameHeight are scaled down to that height keeping their aspect, and the game size is
    /// then capped by the screen. Aspects wider than 0.5625 (9:16) are sized from gDefaultGameWidth
    /// instead. Autorotation is limited to the two portrait orientations.
    /// </summary>
    private void InitScreenSize()
    {
        bool canCreateBlackBars = true;

        int maxScreenWidth = Screen.width;
        int maxScreenHeight = Screen.height;

        // Example, if gDefaultGameHeight were 1280: a 1080 by 2400 screen gives divModHeight 1.875
        // and a cap of 576 by 1280 with aspect 0.45, so the wide branch below is skipped.
        float divModHeight = (float)maxScreenHeight / (float)Globals.gDefaultGameHeight;
        if (divModHeight > 1.0f)
        {
            maxScreenHeight = Globals.gDefaultGameHeight;
            maxScreenWidth = (int)(Screen.width / divModHeight);
        }

        float needAspectRatio = (float)maxScreenWidth / (float)maxScreenHeight;

        if (canCreateBlackBars && Globals.gGameHeight > maxScreenHeight)
        {
            Globals.gGameHeight = maxScreenHeight;
        }
            

        Globals.gGameWidth = (int)(Globals.gGameHeight * needAspectRatio);
        if (canCreateBlackBars && Globals.gGameWidth > maxScreenWidth)
        {
            Globals.gGameWidth = maxScreenWidth;
        }
            

        float tabletAspect = 0.5625f;
        // In this branch needAspectRatio is reused as height over width, so the height follows
        // from the default width.
        if (needAspectRatio > tabletAspect)
        {
            needAspectRatio = (float)maxScreenHeight / (float)maxScreenWidth;
            Globals.gGameWidth = Globals.gDefaultGameWidth;
            if (canCreateBlackBars && Globals.gGameWidth > maxScreenWidth)
            {
                Globals.gGameWidth = maxScreenWidth;
            }

            Globals.gGameHeight = (int)(Globals.gGameWidth * needAspectRatio);
            if (canCreateBlackBars && Globals.gGameHeight > maxScreenHeight)
            {
                Globals.gGameHeight = maxScreenHeight;
            }
        }

        Globals.gCameraSize = Globals.gGameHeight / 2;
        ApplayCameraSettings(null);

        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;

        // A shorter game area scales dialogs and the HUD by height; a narrower one scales them by
        // width when the height fits, or sets the low resolution scale used by the global fade
        // when both are smaller.
        if (Globals.gGameHeight < Globals.gDefaultGameHeight)
        {
            Globals.gNeedDlgLayerScale = (float)Globals.gGameHeight / (float)Globals.gDefaultGameHeight;
            Globals.gNeedHudScale = Globals.gNeedDlgLayerScale;
        }

        if (Globals.gGameWidth < Globals.gDefaultGameWidth)
        {
            if (Globals.gGameHeight < Globals.gDefaultGameHeight)
            {
                Globals.gLowResolutionScale = (float)Globals.gGameWidth / (float)Globals.gDefaultGameWidth;
            }
            else
            {
                Globals.gNeedHudScale = (float)Globals.gGameWidth / (float)Globals.gDefaultGameWidth;
                Globals.gNeedDlgLayerScale = Globals.gNeedHudScale;
            }
        }

        bool useFullScreen = true;
        Screen.SetResolution(Globals.gGameWidth, Globals.gGameHeight, useFullScreen);
    }

    /// <summary>
    /// Reports a transfer while a scene is pending and during the first two Update calls after a
    /// load, which also covers the first frames after startup.
    /// </summary>
    public bool IsTransfertTo()
    {
        if (m_loadingScene.Length > 0)
        {
            return true;
        }

        if (m_updatesCntAfterLoadScene < 2) //серия после загрузки интро, нужно завершиться, чтобы загрузить игровую сцену
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Setting the scene also blocks board input and, on boards other than the loading board once
    /// GetLevelResult(1, 1) is positive, lets the board add tips text to the fade object.
    /// </summary>
    public string LoadingScene
    {
        get { return m_loadingScene; }
        set 
        {
            m_loadingScene = value;
            if (m_board)
            {
                m_board.BlockRaycastLayers();
                if (m_board.GetBoardType() != BoardType.LOADING_BOARD)
                {
                    if (Globals.gGameApp.User.GetLevelResult(1, 1) > 0.0f)
                    {
                        m_board.CreateTipsText(m_globalFade.gameObject);
                    }
                }
            }
        }
    }

    public Image Fade
    {
        get { return m_globalFade; }
    }

    /// <summary>
    /// Tweens the dialog backdrop alpha and returns the total seconds it will take, delay included,
    /// or 0 with no work when the alpha already matches and no tween runs. Fading in uses
    /// gLastDialogShowTime; fading to 0 uses gLastDialogHideTime after a 0.15 second delay; a
    /// positive changeAlphaTime overrides either. The backdrop is activated before a fade in and
    /// deactivated when a fade ends at 0.
    /// </summary>
    public float StartFadeDlgDarkColorTo(float alpha, float changeAlphaTime = -1.0f)
    {
        if (alpha == m_dialogsLayerDarkImage.color.a && m_activeDlgDarkFade == null)
        {
            return 0.0f;
        }

        if (alpha > 0)
        {
            m_dialogsLayerDarkImage.gameObject.SetActive(true);
        }

        // A running tween is cancelled so two tweens never write the colour at once; the new one
        // starts from the current alpha.
        if (m_activeDlgDarkFade != null)
        {
            LeanTween.cancel(m_activeDlgDarkFade.id);
            m_activeDlgDarkFade.reset();
        }

        float fadeTime = Globals.gLastDialogShowTime;
        float fadeDelay = 0.0f;
        if (alpha == 0.0f)
        {
            fadeTime = Globals.gLastDialogHideTime;
            fadeDelay = 0.15f;
        }

        if (changeAlphaTime > 0.0f)
        {
            fadeTime = changeAlphaTime;
        }

        m_activeDlgDarkFade = LeanTween.value(m_dialogsLayerDarkImage.gameObject, m_dialogsLayerDarkImage.color.a, alpha, fadeTime).setDelay(fadeDelay).setOnUpdate((float value) =>
        {
            // Only the alpha varies; the colour stays white.
            Color curColor = new Color(1.0f, 1.0f, 1.0f, value);
            m_dialogsLayerDarkImage.color = curColor;
        }).setOnComplete(() =>
        {
            m_activeDlgDarkFade = null;
            if (m_dialogsLayerDarkImage.color.a == 0.0f)
            {
                m_dialogsLayerDarkImage.gameObject.SetActive(false);
            }
            else
            {
                m_dialogsLayerDarkImage.gameObject.SetActive(true);
            }
        });

        return fadeTime + fadeDelay;
    }

    /// <summary>
    /// Sets the fade instantly and hides the object at 0 so it stops covering the screen.
    /// </summary>
    public void SetFadeAlpha(float alpha)
    {
        m_globalFade.gameObject.GetComponent<CanvasGroup>().alpha = alpha;
        if (alpha == 0.0f)
        {
            m_globalFade.gameObject.SetActive(false);
        }
        else
        {
            m_globalFade.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Tweens the fade over as many seconds as the alpha changes, at least 0.01, after a 0.01
    /// second delay, so going from 0 to 1 takes one second.
    /// </summary>
    public void StartFadeToAlpha(float alpha)
    {
        if (alpha > 0.0f)
        {
            m_globalFade.gameObject.SetActive(true);
        }
        m_inFadeAction = true;
        CanvasGroup canvasGroup = m_globalFade.gameObject.GetComponent<CanvasGroup>();

        float fadeTime = Math.Abs(canvasGroup.alpha - alpha);
        float realFadeTime = fadeTime;
        if (realFadeTime < 0.01f)
        {
            realFadeTime = 0.01f;
        }

        LeanTween.alphaCanvas(canvasGroup, alpha, realFadeTime).setOnComplete(EndFadeAction).setDelay(0.01f);
    }

    /// <summary>
    /// On reaching 0 the fade is hidden and the tips images added under it during the transfer are
    /// destroyed.
    /// </summary>
    private void EndFadeAction()
    {
        m_inFadeAction = false;
        if (m_globalFade.gameObject.GetComponent<CanvasGroup>().alpha == 0.0f)
        {
            m_globalFade.gameObject.SetActive(false);
            Transform tipsObjReversed = m_globalFade.gameObject.transform.Find("tips_image2");
            if (tipsObjReversed != null)
            {
                Destroy(tipsObjReversed.gameObject);
            }

            Transform tipsObj = m_globalFade.gameObject.transform.Find("tips_image");
            if (tipsObj != null)
            {
                Destroy(tipsObj.gameObject);
            }
        }
    }

    /// <summary>
    /// Starts a scene change: records the scene, fades to black and lets the current board prepare;
    /// the load itself happens in UpdateLoadingScene.
    /// </summary>
    public void StartLoadScene(string sceneName)
    {
        Globals.gGameApp.LoadingScene = sceneName;
        Globals.gGameApp.StartFadeToAlpha(1.0f);
        m_board.StartLoadingOtherScene();
    }

    private bool IsHaveDialogOnCloseProccess()
    {
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (m_dialogs[i].m_onClose)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts the post-load delay down once per frame and starts the board once, on the frame it
    /// crosses zero.
    /// </summary>
    private void UpdateAfterTransfertFade()
    {
        if (m_afterTransfertEndDelay <= 0.0f)
        {
            return;
        }

        m_afterTransfertEndDelay -= Time.deltaTime;
        if (m_afterTransfertEndDelay <= 0.0f)
        {
            m_board.MakeStartAction();
        }
    }

    /// <summary>
    /// Performs the pending scene load once the fade to black has ended, no wait remains and no
    /// dialog is closing, checking again every 0.1 seconds while one is. It ends the current board,
    /// loads the scene, resets the frame counter, drops leftover dialogs, unloads unused assets and
    /// sets the post-load delay.
    /// </summary>
    private void UpdateLoadingScene()
    {
        if (m_loadingScene.Length == 0)
        {
            return;
        }

        if (m_inFadeAction)
        {
            return;
        }

        if (m_fadeDelayLeft > 0.0f)
        {
            m_fadeDelayLeft -= Time.deltaTime;
            return;
        }

        if (IsHaveDialogOnCloseProccess())
        {
            m_fadeDelayLeft = 0.1f;
            return;
        }

        if (m_board)
        {
            m_prevBoardType = m_board.GetBoardType();
            m_board.EndLoadingOtherScene();
        } 
        else
        {
            CommonFunctions.myassert(false, "");
        }
            
        string prevSceneName = m_loadingScene;
        // The win prefab cache and the backdrop tween handle are dropped so nothing from the old
        // scene is reused.
        m_winDialogPrefab = null;
        m_activeDlgDarkFade = null;

        // SceneManager.LoadScene completes on a later frame, so m_board below still refers to the
        // board of the scene being left.
        SceneManager.LoadScene("Scenes/" + m_loadingScene);
        m_loadingScene = string.Empty;

        m_updatesCntAfterLoadScene = 0;

        // Every dialog should already be gone; any left are unparented and removed from the list
        // without being destroyed here.
        if (m_dialogs.Count != 0)
        {
            CommonFunctions.myassert(false, "");
            while (m_dialogs.Count != 0)
            {
                m_dialogs[0].transform.SetParent(null);
                m_dialogs.RemoveAt(0);
            }
        }

        Resources.UnloadUnusedAssets();
        // Leaving a normal board waits 3.2 seconds for the tips screen, 0.1 when tips are disabled
        // and 0.01 when leaving the map; leaving the loading board waits 0.01.
        if (m_board.GetBoardType() != BoardType.LOADING_BOARD)
        {
            m_afterTransfertEndDelay = 3.2f;
            if (!Globals.gTipsScreenCanBeEnabled)
            {
                m_afterTransfertEndDelay = 0.1f;
            }

            if (prevSceneName == "map")
            {
                m_afterTransfertEndDelay = 0.01f;
            }
        }
        else
        {
            m_afterTransfertEndDelay = 0.01f;
        }

    }

    /// <summary>
    /// Shows a free spin message at a world position: it starts a tenth of the game height lower,
    /// rises to the point in 1.2 seconds, fades in over 0.6 seconds, fades out from 1.6 seconds and
    /// then destroys itself. text2 formats the charge time in hours, e.g. 14400 seconds as 4.
    /// </summary>
    public void SpawnNextFreeSpinText(Vector3 spawnPos)
    {
        spawnPos = m_dialogsLayer.transform.InverseTransformPoint(spawnPos);
        spawnPos.z = 0;

        GameObject prefabFreeSpinText = Resources.Load("Prefabs/free_spin_text") as GameObject;
        GameObject freeSpinTextObj = Instantiate(prefabFreeSpinText);

        freeSpinTextObj.transform.SetParent(m_dialogsLayer.transform);
        freeSpinTextObj.transform.localPosition = new Vector3(spawnPos.x, spawnPos.y - Globals.gGameHeight / 10.0f, 0.0f);
        freeSpinTextObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        Text text = freeSpinTextObj.transform.Find("text").GetComponent<Text>();
        text.text = GetGameText(21);

        Text text2 = freeSpinTextObj.transform.Find("text2").GetComponent<Text>();
        text2.text = string.Format(GetGameText(22), Globals.gFreeSpinChargeTime / 3600);

        CanvasGroup canvasGroup = freeSpinTextObj.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;

        LeanTween.alphaCanvas(canvasGroup, 1.0f, 0.6f);
        LeanTween.alphaCanvas(canvasGroup, 0.0f, 0.6f).setDelay(1.6f).setOnComplete(() =>
        {
            Destroy(freeSpinTextObj);
        });
        LeanTween.moveLocal(freeSpinTextObj, new Vector3(spawnPos.x, spawnPos.y, 0.0f), 1.2f).setEase(LeanTweenType.easeInOutCubic);
    }

    /// <summary>
    /// Floats a message that fades in, rises a fifth of the game height, fades out and destroys
    /// itself; speedMult shortens the fades and the rise but not the one second fade-out delay,
    /// e.g. 2 gives 0.3 second fades and a 0.6 second rise. A zero start position stays at the
    /// layer origin instead of being converted from world space. Text 4 goes into the buy cards
    /// dialog's bubble when that dialog is open.
    /// </summary>
    public void SpawnNotEnoughtText(int textId, float startPositionX = 0.0f, float startPositionY = 0.0f, string text = null, float scale = 1.0f, float speedMult = 1.0f)
    {
        if (startPositionX != 0.0f || startPositionY != 0.0f)
        {
            Vector3 startPosTransformed = m_dialogsLayer.transform.InverseTransformPoint(new Vector3(startPositionX, startPositionY, 0.0f));
            startPositionX = startPosTransformed.x;
            startPositionY = startPosTransformed.y;
        }

        if (textId == 4) //not enough hearts - use dlg bubble
        {
            Dialog buyCardsDialog = GetDialog(DialogTypes.BUY_CARDS_DIALOG);
            if (buyCardsDialog != null)
            {
                BuyCardsDialog buyDialog = buyCardsDialog as BuyCardsDialog;
                buyDialog.ChangeBubbleTextForTip(Globals.gGameApp.GetGameText(textId), true);
                return;
            }
        }

        GameObject prefabNotEnoughtHearts = Resources.Load("Prefabs/not_enought_text") as GameObject;
        GameObject notEnoughtHeartsObj = Instantiate(prefabNotEnoughtHearts);

        notEnoughtHeartsObj.transform.SetParent(m_dialogsLayer.transform);
        notEnoughtHeartsObj.transform.localPosition = new Vector3(startPositionX, startPositionY, 0.0f);
        notEnoughtHeartsObj.transform.localScale = new Vector3(scale, scale, 1.0f);

        Text notEnoughTextText = notEnoughtHeartsObj.transform.Find("text").GetComponent<Text>();

        if (text == null)
        {
            notEnoughTextText.text = GetGameText(textId);
        }
        else
        {
            notEnoughTextText.text = text;
        }

        CanvasGroup canvasGroup = notEnoughtHeartsObj.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;

        LeanTween.alphaCanvas(canvasGroup, 1.0f, 0.6f / speedMult);
        LeanTween.alphaCanvas(canvasGroup, 0.0f, 0.6f / speedMult).setDelay(1.0f).setOnComplete(() =>
        {
            Destroy(notEnoughtHeartsObj);
        });
        LeanTween.moveLocal(notEnoughtHeartsObj, new Vector3(startPositionX, startPositionY + Globals.gGameHeight / 5.0f, 0.0f), 1.2f / speedMult).setEase(LeanTweenType.easeInOutCubic);
    }

    /// <summary>
    /// Shows text 5, sends an analytics event and opens the store 1.25 seconds later.
    /// </summary>
    public void SpawnNotEnoughtCoinsParticle()
    {
        DevToDevRealization.CustomEvent("was_spawn_not_enought_coins");
        SpawnNotEnoughtText(5);

        //open store dialog after seconds
        LeanTween.delayedCall(1.25f, () =>
        {
            CreateStoreDialog();
        });
    }

    //not enough hearts.
    public void SpawnNotEnoughtHeartsParticle()
    {
        // Shows text 4, which lands in the buy cards bubble when that dialog is open, and opens
        // the hearts buy dialog 1.25 seconds later.
        DevToDevRealization.CustomEvent("was_spawn_not_enought_hearts");
        SpawnNotEnoughtText(4);

        //open buy item dialog after seconds
        LeanTween.delayedCall(1.25f, () =>
        {
            CreateBuyItemDialog("hearts");
        });
    }

    /// <summary>
    /// A tap during the post-load wait cuts it to 0.05 seconds, skipping the tips screen; shorter
    /// waits are left alone.
    /// </summary>
    private void CheckIfNeedSkipTipsScreen()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (m_afterTransfertEndDelay > 0.05f)
            {
                m_afterTransfertEndDelay = 0.05f;
            }
        }
    }

    /// <summary>
    /// On the back key in a game, it closes an open exit dialog, or else an open options dialog, or
    /// else opens options, which will show the other dialogs again on close, and slides the rest
    /// away. On other boards it toggles the Android exit dialog the same way. It asserts and does
    /// nothing without a board.
    /// </summary>
    public void HandleAndroidBackButton()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!m_board)
            {
                CommonFunctions.myassert(false, "");
                return;
            }

            if (m_board.GetBoardType() == BoardType.GAME_BOARD)
            {
                Dialog exitDialog = Globals.gGameApp.GetDialog(DialogTypes.EXIT_DIALOG);
                if (exitDialog)
                {
                    exitDialog.Close(1.0f, 0.0f);
                }
                else
                {
                    Dialog optionsDialog = Globals.gGameApp.GetDialog(DialogTypes.OPTIONS_DIALOG);
                    if (optionsDialog)
                    {
                        optionsDialog.Close(1.0f, 0.0f);
                    }
                    else
                    {
                        optionsDialog = CreateOptionsDialog(true);
                        optionsDialog.m_needShowOtherDialogOnClose = true;
                        MakeAllDialogsCloseMovement(DialogTypes.OPTIONS_DIALOG);
                    }
                }

            }
            else
            {
                Dialog aExitDialog = Globals.gGameApp.GetDialog(DialogTypes.ANDROID_EXIT_DIALOG);
                if (!aExitDialog)
                {
                    CreateAndroidExitDialog();
                    MakeAllDialogsCloseMovement(DialogTypes.ANDROID_EXIT_DIALOG);
                }
                else
                {
                    aExitDialog.Close(1.0f, 0.0f);
                }
            }
        }
    }

    /// <summary>
    /// Starts the close movement on every dialog not of skipType, closing ones included, and
    /// reports whether any exist.
    /// </summary>
    private bool MakeAllDialogsCloseMovement(DialogTypes skipType)
    {
        bool result = false;
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (m_dialogs[i].Type == skipType)
            {
                continue;
            }

            m_dialogs[i].MakeCloseMovement(0.7f);
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Replays the show movement with each dialog's stored marker, for every dialog not of
    /// skipType.
    /// </summary>
    public void MakeAllDialogsShowMovement(DialogTypes skipType)
    {
        for (int i = 0; i < m_dialogs.Count; i++)
        {
            if (m_dialogs[i].Type == skipType)
            {
                continue;
            }

            m_dialogs[i].MakeShowMovement(0.7f, 0.0f, m_dialogs[i].m_dialogShowMovementSpecialMarker);
        }
    }

    /// <summary>
    /// Counts the active offer down; the first time it reaches zero it asks once for the offer
    /// dialog, guarded by m_wasEnabledNeedShowOnTimeLeft.
    /// </summary>
    private void UpdateActiveOffer(float timeDelta)
    {
        if (Globals.gActiveOffer == null)
        {
            return;
        }

        Globals.gActiveOffer.m_workTimeLeft -= timeDelta;
        if (Globals.gActiveOffer.m_workTimeLeft <= 0.0f && !Globals.gActiveOffer.m_wasEnabledNeedShowOnTimeLeft)
        {
            Globals.gActiveOffer.m_wasEnabledNeedShowOnTimeLeft = true;
            Globals.gActiveOffer.m_needShowOfferDialog = true;
        }
    }

    /// <summary>
    /// Per-frame driver. The post-load countdown runs before the pending-load check, so a load
    /// performed this frame starts its countdown on the next frame.
    /// </summary>
    private void Update()
    {
        m_updatesCntAfterLoadScene++;
        UpdateAfterTransfertFade();
        UpdateLoadingScene();
        UpdateActiveOffer(Time.deltaTime);
        CheckIfNeedSkipTipsScreen();
        HandleAndroidBackButton();

        if (m_user != null)
        {
            float timeDelta = Time.deltaTime;
            
            // A level tester running faster than real time gives the user timers unscaled time: a
            // timeScale of 4 with a 0.08 second deltaTime gives 0.02.
            if (Globals.gLevelTesterInfo.m_active && Time.timeScale > 1.0f)
            {
                timeDelta = Time.deltaTime / Time.timeScale;
            }

            m_user.Update(timeDelta);
        }

        if (m_focus && m_updatesToHandleGetFocus > 0)
        {
            m_updatesToHandleGetFocus--;
            if (m_updatesToHandleGetFocus <= 0)
            {
                DateTime now = UnbiasedTime.Instance.Now();
                long currentMilliseconds = now.Ticks / TimeSpan.TicksPerMillisecond;
                // Seconds since focus was lost: e.g. 1,000,000 ms to 1,090,000 ms gives 90
                // seconds, passed with the second argument true as at load.
                float timeDelta = (currentMilliseconds - Globals.gLostFocusTime) * 0.001f;

                m_user.Update(timeDelta, true);
            }
        }

        // The save-error info dialog opens once, and only when no dialog is open, no fade is
        // running and the board is not the loading board.
        if (Globals.gWasSaveProfileException && !Globals.gWasInfoDialogAboutSaveProfileException && m_board != null && !m_inFadeAction && GetDialogsCount() == 0 && m_board.GetBoardType() != BoardType.LOADING_BOARD)
        {
            Globals.gWasInfoDialogAboutSaveProfileException = true;
            CreateInfoDialog(-1);
        }
    }

    void OnDestroy()
    {
    }
}
