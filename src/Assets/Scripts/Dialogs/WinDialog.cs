/*
 * Builds the level-win dialog: a fairy with a star-count applause animation, up to three stars
 * that appear one after another, a speech bubble with a fairy phrase, and an optional crown. Init
 * schedules nearly everything through LeanTween delayed calls timed from when it runs. It keeps
 * the star tweens in fields so that AccelerateShowingStars can fire them at once if continue is
 * pressed early. Continue closes the dialog, which starts hiding the bubble before the base close,
 * and then loads the map scene. Init drops music volume to zero, and a delayed call after the last
 * star restores it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class WinDialog : Dialog
{
    GameObject m_continueButton;
    GameObject m_fairyObj;
    float m_ignoreInputTimeLeft;

    LTDescr m_showStar1Tween;
    LTDescr m_showStar2Tween;
    LTDescr m_showStar3Tween;

    // Use this for initialization
    public void Init(int starsCount, bool crownEarned, int crownValueOnPassedLevel)
    {
        // Counts above 3 are clamped because only three star objects exist. Lower values are not
        // raised, so 0 shows no star and leaves the bubble and crown time at 0.
        if (starsCount > 3)
        {
            starsCount = 3;
        }

        // The delayed call scheduled for the last star sets this multiplier back to 1.
        MusicManager.Instance.m_needMusicVolumeMult2 = 0.0f;

        InitButtons();

        m_fairyObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Dialogs/fairy_win"));
        m_fairyObj.transform.SetParent(gameObject.transform, false);
        m_fairyObj.transform.localPosition = new Vector3(35, 115, 0);
        m_fairyObj.transform.localScale = new Vector3(1, 1, 1);
        CommonFunctions.ApplayScaleToPSObjects(m_fairyObj, Globals.gNeedDlgLayerScale);

        // When the halloween atlas has a hat sprite, a hat is attached under the fairy's face
        // bone. The hat and its bottom part each get their own Canvas with override sorting in
        // DialogsLayer, at order 14 and 4, so each is ordered apart from its parent.
        if (Globals.gHalloweenEffects)
        {
            Dictionary<string, Sprite> halloweenImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("halloween_dialog_images");
            if (halloweenImages.ContainsKey("hat"))
            {
                GameObject hatObj = new GameObject("halloween_hat");
                Image image = hatObj.AddComponent<Image>();
                image.sprite = halloweenImages["hat"];
                image.SetNativeSize();
                // This bone path must exist in the fairy_win prefab; Transform.Find returns null
                // for a missing name, and the next Find in the chain then throws.
                hatObj.transform.SetParent(m_fairyObj.transform.Find("BoneMain").Find("BoneBody").Find("BoneNeck").Find("BoneHead").Find("BoneFace"));
                hatObj.transform.localPosition = new Vector3(52, 134, 0);
                Vector3 locEul = hatObj.transform.localEulerAngles;
                locEul.z = -15;
                hatObj.transform.localEulerAngles = locEul;

                Canvas canvas = hatObj.AddComponent<Canvas>();
                canvas.overrideSorting = true;
                canvas.sortingLayerName = "DialogsLayer";
                canvas.sortingOrder = 14;
                hatObj.layer = m_fairyObj.layer;

                GameObject hatBottomObj = new GameObject("halloween_hat_bottom");
                hatBottomObj.layer = m_fairyObj.layer;
                hatBottomObj.transform.SetParent(hatObj.transform);
                hatBottomObj.transform.localPosition = new Vector3(157, 15, 0);
                Image imageBottom = hatBottomObj.AddComponent<Image>();
                imageBottom.sprite = halloweenImages["hat_bottom"];
                imageBottom.SetNativeSize();
                Canvas canvasBottom = hatBottomObj.AddComponent<Canvas>();
                canvasBottom.overrideSorting = true;
                canvasBottom.sortingLayerName = "DialogsLayer";
                canvasBottom.sortingOrder = 4;

                hatBottomObj.transform.localEulerAngles = new Vector3(0, 0, 0);
            }
        }

        // Sets how long applause runs before the idle trigger: 2.3 s for one star, 2.8 s for
        // three, and 3.1 s for any other count, which covers two.
        float animAddTime = 3.1f;
        if (starsCount == 1)
        {
            animAddTime = 2.3f;
        }
        else if (starsCount == 3)
        {
            animAddTime = 2.8f;
        }

        // Applause starts 1.4 s in, through the trigger fairy_applause_1, _2 or _3. The null
        // checks skip the work if the fairy has been destroyed before the call fires.
        LeanTween.delayedCall(1.4f, () =>
        {
            if (m_fairyObj != null)
            {
                m_fairyObj.GetComponent<Animator>().SetTrigger("fairy_applause_" + starsCount);
            }
        });

        // For two stars the idle trigger fires at 1.4 + 3.1 = 4.5 s; only from then on may
        // WinDialogFairy pick random idle variants.
        LeanTween.delayedCall(1.4f + animAddTime, () =>
        {
            if (m_fairyObj != null)
            {
                m_fairyObj.GetComponent<Animator>().SetTrigger("fairy_stay");

                WinDialogFairy winDialogFairy = m_fairyObj.GetComponent<WinDialogFairy>();
                if (winDialogFairy != null)
                {
                    winDialogFairy.m_canStartRandomStay = true;
                }
            }
        });

        Text textBubble = transform.Find("bubble_root").Find("bubble_text").gameObject.GetComponent<Text>();

        // A first earned crown can replace this text further down.
        if (starsCount == 3)
        {
            textBubble.text = CommonFunctions.AddSpacesForJapanesLangStr(FairyPhrases.GetPhraseText(FairyPhrasesTypes.LEVEL_PASSED_3_STAR), 2);
        }
        else
        {
            textBubble.text = CommonFunctions.AddSpacesForJapanesLangStr(FairyPhrases.GetPhraseText(FairyPhrasesTypes.LEVEL_PASSED_NOT_3_STAR), 2);
        }

        // Star n appears at 2.0 + (n-1) * 0.35 s, so stars 1, 2 and 3 appear at 2.0, 2.35 and 2.7
        // s.
        float starAnimDelay = 2.0f;
        float starAnimInterval = 0.35f;

        var starResource = Resources.Load("prefabs/Dialogs/win_dialog_star") as GameObject;

        // All three stars are created even when fewer are earned; unused ones stay inactive.
        var leftStarObj = GameObject.Instantiate(starResource);
        leftStarObj.transform.SetParent(transform);
        var rightStarObj = GameObject.Instantiate(starResource);
        rightStarObj.transform.SetParent(transform);
        var middleStarObj = GameObject.Instantiate(starResource);
        middleStarObj.transform.SetParent(transform);

        middleStarObj.SetActive(false);
        leftStarObj.SetActive(false);
        rightStarObj.SetActive(false);

        float bubbleAndCrownShowTime = 0;

        Dictionary<string, Sprite> winDialogImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("win_dialog_atlased_images");

        // Star 1 is the middle star, star 2 the left and star 3 the right, so two stars show
        // middle and left.
        for (int starNum = 1; starNum <= starsCount; ++starNum)
        {
            GameObject starObj = null;
            if (starNum == 1)
            {
                starObj = middleStarObj;
            }
            else if (starNum == 2)
            {
                starObj = leftStarObj;
            }
            else if (starNum == 3)
            {
                starObj = rightStarObj;
            }

            starObj.SetActive(false);
            starObj.transform.localScale = new Vector3(1, 1, 1);
            GameObject imageObj = starObj.transform.Find("GameObject").gameObject;
            Image image = imageObj.GetComponent<Image>();

            if (starNum == 1)
            {
                image.sprite = winDialogImages["star"];
                starObj.transform.Find("particle_star").gameObject.SetActive(true);
            }
            else if (starNum == 2)
            {
                image.sprite = winDialogImages["star_left"];
                starObj.transform.Find("particle_star_left").gameObject.SetActive(true);
            }
            else if (starNum == 3)
            {
                image.sprite = winDialogImages["star_right"];
                // Besides enabling its own particle, the right star turns the shared particle_star
                // by 20 degrees.
                starObj.transform.Find("particle_star").localEulerAngles = new Vector3(0, 0, 20);
                starObj.transform.Find("particle_star_right").gameObject.SetActive(true);
            }

            image.SetNativeSize();
            CommonFunctions.ApplayScaleToPSObjects(starObj, Globals.gNeedDlgLayerScale);

            float showStarTime = starAnimDelay + (starNum - 1) * starAnimInterval;
            if (starNum == 1)
            {
                // Each tween field is cleared inside its own callback, so a non-null field means
                // that star has not appeared yet; AccelerateShowingStars relies on this. The check
                // on starObj skips a star destroyed before the call fires.
                m_showStar1Tween = LeanTween.delayedCall(showStarTime, () =>
                {
                    m_showStar1Tween = null;
                    if (starObj)
                    {
                        starObj.SetActive(true);
                        SoundsManager.Instance.PlaySound("star_achieved");
                    }
                });

                starObj.transform.localPosition = new Vector3(-3, -168, 0);
            }
            else if (starNum == 2)
            {
                m_showStar2Tween = LeanTween.delayedCall(showStarTime, () =>
                {
                    m_showStar2Tween = null;
                    if (starObj)
                    {
                        starObj.SetActive(true);
                    }
                });

                starObj.transform.localPosition = new Vector3(-129, -179, 0);
            }
            else if (starNum == 3) //3
            {
                m_showStar3Tween = LeanTween.delayedCall(showStarTime, () =>
                {
                    m_showStar3Tween = null;
                    if (starObj)
                    {
                        starObj.SetActive(true);
                    }
                });

                starObj.transform.localPosition = new Vector3(123, -181, 0);
            }

            if (starNum == 2 || starNum == 3)
            {
                // Only the side stars get image canvas order 6; the middle star keeps the order
                // from the prefab.
                imageObj.GetComponent<Canvas>().sortingOrder = 6;
            }

            // The last earned star sets the timing for the bubble, crown and music. With two stars
            // showStarTime is 2.35, so the crown time is 2.7 s and music returns at 5.2 s.
            if (starNum == starsCount)
            {
                bubbleAndCrownShowTime = showStarTime + starAnimInterval;

                LeanTween.delayedCall(showStarTime + starAnimInterval + 2.5f, () =>
                {
                    MusicManager.Instance.m_needMusicVolumeMult2 = 1.0f;
                });

                GameObject bubbleObj = transform.Find("bubble_root").gameObject;
                bubbleObj.transform.localScale = new Vector3(0, 0, 0);
                // The bubble starts growing from zero scale when the last star appears, but fades
                // in one interval later. For three stars that is scaling from 2.7 s and fading
                // from 3.05 s.
                LeanTween.scale(bubbleObj, new Vector3(1, 1, 1), 0.8f).setDelay(showStarTime).setEase(LeanTweenType.easeInOutExpo);
                CanvasGroup canvasGroup = bubbleObj.GetComponent<CanvasGroup>();
                canvasGroup.alpha = 0.0f;
                LeanTween.alphaCanvas(canvasGroup, 1.0f, 0.8f).setDelay(showStarTime + starAnimInterval);
            }
        }

        GameObject crownObj = transform.Find("back").Find("crown_full").gameObject;
        // When the crown is disabled, both crown images are hidden and the continue button keeps
        // its prefab position; otherwise the button moves down to y = -505.
        if (!CommonFunctions.IsCrownCanBeEnabled(0))
        {
            transform.Find("back").Find("crown").gameObject.SetActive(false);
            crownObj.SetActive(false);
        }
        else
        {
            Vector3 contButLocPos = m_continueButton.transform.localPosition;
            contButLocPos.y = -505;
            m_continueButton.transform.localPosition = contButLocPos;

            crownObj.gameObject.SetActive(false);
            // The earned crown appears at bubbleAndCrownShowTime, the same moment the bubble
            // starts fading in.
            if (crownEarned)
            {
                LeanTween.delayedCall(bubbleAndCrownShowTime, () =>
                {
                    crownObj.SetActive(true);
                });

                // The first time a crown is earned, the bubble shows a one-off text instead of the
                // phrase and the flag prevents repeats. Input is blocked for 2.6 s: Update counts
                // the time down and HandleButtonPress ignores presses until it runs out.
                if (Globals.gGameApp.User.GetFlag("was_windlg_crown_tut") != "yes")
                {
                    textBubble.text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(510), 2);
                    Globals.gGameApp.User.SetFlag("was_windlg_crown_tut", "yes");
                    m_ignoreInputTimeLeft = 2.6f;
                }
            }
        }

        CreateNewYearImagesIfNeed();
    }

    void Awake()
    {
        m_dialogType = DialogTypes.WIN_DIALOG;

        m_needShowDialogSound = false; //already played with star 1 sound
    }

    /// <summary>
    /// Cancels each pending star tween first, so it will not fire again later, then runs its
    /// completion callback at once, which shows the star and clears the field. Returns true if any
    /// star was still waiting.
    /// </summary>
    bool AccelerateShowingStars()
    {
        bool starsAccelerated = false;

        if (m_showStar1Tween != null)
        {
            LeanTween.cancel(m_showStar1Tween.id);
            m_showStar1Tween.callOnCompletes();
            starsAccelerated = true;
        }

        if (m_showStar2Tween != null)
        {
            LeanTween.cancel(m_showStar2Tween.id);
            m_showStar2Tween.callOnCompletes();
            starsAccelerated = true;
        }

        if (m_showStar3Tween != null)
        {
            LeanTween.cancel(m_showStar3Tween.id);
            m_showStar3Tween.callOnCompletes();
            starsAccelerated = true;
        }

        return starsAccelerated;
    }

    /// <summary>
    /// The bubble starts hiding with the caller's delay, and the base close runs 0.2 s later.
    /// </summary>
    public override void Close(float time = 1.0f, float delay = 0.0f)
    {
        m_onClose = true;
        HideBubble(delay, true);
        LeanTween.delayedCall(0.2f, () =>
        {
            base.Close(time, delay);
        });
    }

    public override void Show(float time = 1.0f, float delay = 0.0f, string specialMarker = "")
    {
        base.Show(time, delay);
    }

    void InitButtons()
    {
        m_continueButton = transform.Find("button_continue").gameObject;
        Button continueButton = m_continueButton.GetComponent<Button>();
        continueButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(continueButton);
        CommonFunctions.SetButtonText(m_continueButton, Globals.gGameApp.GetGameText(3));

        CreateNewYearImageOnButton(m_continueButton);
    }

    // Update is called once per frame
    public override void Update()
    {
        if (m_ignoreInputTimeLeft > 0)
        {
            // The counter can end slightly below zero; only its sign is checked.
            m_ignoreInputTimeLeft -= Time.deltaTime;
        }
        base.Update();
    }

    public override void HandleButtonPress(GameObject gameObj)
    {
        // Presses during the lockout are dropped, not queued.
        if (m_ignoreInputTimeLeft > 0)
        {
            return;
        }
        if (gameObj == m_continueButton)
        {
            float delay = 0;
            // If stars were still pending they are forced visible and the close waits 0.5 s. The
            // scene load shifts by the same amount, for example to 1.3 s instead of 0.8 s.
            if (AccelerateShowingStars())
            {
                delay = 0.5f;
            }
            Close(1.0f, delay);

            Globals.gGameApp.m_board.m_needHideDialogDarkImageOnCloseAllDialogs = false;

            LeanTween.delayedCall(0.8f + delay, () =>
            {
                Globals.gGameApp.StartLoadScene("map");
            });
        }
        else
        {
            CommonFunctions.myassert(false, string.Empty);
        }
    }
}
