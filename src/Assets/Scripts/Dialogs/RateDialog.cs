/*
 * Asks the player to rate the game with one to five stars, next to a fairy figure and a speech
 * bubble. Picking a star reveals that star and every lower one, then locks input for 2 s. Four or
 * five stars close the dialog and later open the store rating page. One to three stars reveal a
 * contact button and change the bubble text; contact opens a prefilled email with device details.
 * Close sets m_onClose at once so bubble text changes stop while the closing is delayed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class RateDialog : Dialog
{
    /// <summary>
    /// Holds rate_1..rate_5 in order, so list index i is the star count minus one.
    /// </summary>
    List<GameObject> m_rateButtons = new List<GameObject>();
    /// <summary>
    /// Seconds left during which HandleButtonPress ignores presses. Update counts it down, and it
    /// may drop below zero.
    /// </summary>
    float m_lockMouseInputTime = 0.0f;

    GameObject m_exitButton = null;
    GameObject m_contactButton = null;
    
    Text m_bubbleText = null;

    GameObject m_fairyObj = null;

    public void Init()
    {
        // Cleared before InitButtons, which gives every rate button alpha 0 so they start
        // invisible.
        m_ignoreClicksOnAlphaHidedButtons = false;

        InitButtons();

        m_bubbleText = transform.Find("bubble_root").Find("bubble_text").gameObject.GetComponent<Text>();
        m_bubbleText.text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(43), 2, -1);

        m_fairyObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Dialogs/fairy_win"));
        m_fairyObj.transform.SetParent(gameObject.transform, false);
        m_fairyObj.transform.localPosition = new Vector3(3.0f, 92.0f, 50.0f);
        m_fairyObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        // Runs after the fairy is parented, so the fairy is included when
        // Globals.gNeedDlgLayerScale is applied to the dialog hierarchy.
        CommonFunctions.ApplayScaleToPSObjects(gameObject, Globals.gNeedDlgLayerScale);
    }

    void Awake()
    {
        m_dialogType = DialogTypes.RAIT_DIALOG;
    }

    /// <summary>
    /// m_onClose is set immediately so ChangeBubbleText becomes a no-op, but the base close starts
    /// only 0.2 s later.
    /// </summary>
    public override void Close(float time = 1f, float delay = 0f)
    {
        m_onClose = true;

        LeanTween.delayedCall(0.2f, () =>
        {
            base.Close(time, delay);
        });
    }

    /// <summary>
    /// specialMarker is ignored and an empty string is passed on. The bubble is timed to follow the
    /// show animation: time 1, delay 0 gives ShowBubble 1.2.
    /// </summary>
    public override void Show(float time = 1f, float delay = 0f, string specialMarker = "")
    {
        base.Show(time, delay, string.Empty);

        ShowBubble(delay + time + 0.2f);
    }

    void SendEmail()
    {
        string email = "support@game-studio.example";
        string subject = MyEscapeURL(Globals.gGameApp.GetGameText(780));
        // The body has the localized text followed by the device model and OS, separated by
        // underscore lines.
        string body = MyEscapeURL(Globals.gGameApp.GetGameText(781) + "\n\n\n\n________\n\nModel: " + SystemInfo.deviceModel + "\n\nOS: " + SystemInfo.operatingSystem + "\n\n________");
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    void InitButtons()
    {
        m_exitButton = transform.Find("button_exit").gameObject;
        Button button = m_exitButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);

        m_contactButton = transform.Find("button_contact").gameObject;
        button = m_contactButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.SetButtonText(m_contactButton, Globals.gGameApp.GetGameText(23));
        CommonFunctions.DisableButtonOverDownColors(button);
        // Hidden until a low rating is given.
        m_contactButton.SetActive(false);

        // Looks up rate_1 to rate_5 by name, so all five children must exist or .gameObject
        // throws.
        for (int i = 1; i <= 5; i++ )
        {
            GameObject rateButton = transform.Find("rate_" + i.ToString()).gameObject;
            Button but = rateButton.GetComponent<Button>();
            but.onClick.AddListener(() => ButtonPress());
            CommonFunctions.DisableButtonOverDownColors(but);
            m_rateButtons.Add(rateButton);
            var cg = rateButton.GetComponent<CanvasGroup>();
            cg.alpha = 0.0f;
        }
    }

    public override void Update()
    {
        base.Update();

        if (m_lockMouseInputTime > 0.0f)
        {
            m_lockMouseInputTime -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Reveals buttons 0..idx inclusive, staggered by 0.15 s, each fading in and scaling up from
    /// zero with an overshoot. For example, idx 2 animates three buttons with delays 0, 0.15 and
    /// 0.3 s. Higher buttons keep their current state.
    /// </summary>
    void EnableRateButtons(int idx)
    {
        for (int i = 0; i < m_rateButtons.Count; i++)
        {
            if (i > idx)
            {
                break;
            }

            CanvasGroup cg = m_rateButtons[i].GetComponent<CanvasGroup>();
            LeanTween.alphaCanvas(cg, 1.0f, 0.2f).setDelay(i * 0.15f);

            m_rateButtons[i].transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
            LeanTween.scale(m_rateButtons[i], new Vector3(1.0f, 1.0f, 1.0f), 0.2f).setDelay(i * 0.15f).setEase(LeanTweenType.easeOutBack);
        }
    }

    public void ChangeBubbleText(string textStr)
    {
        if (m_onClose == true) return;

        float hideTextTime = 0.25f;

        // Fades out and shrinks to 0.9 over 0.25 s; the text is swapped only after that, while it
        // is invisible, then restored.
        LeanTween.alphaCanvas(m_bubbleText.GetComponent<CanvasGroup>(), 0.0f, hideTextTime);
        LeanTween.scale(m_bubbleText.gameObject, new Vector3(0.9f, 0.9f, 1.0f), hideTextTime);

        LeanTween.delayedCall(hideTextTime, () =>
        {
            LeanTween.scale(m_bubbleText.gameObject, new Vector3(1.0f, 1.0f, 1.0f), hideTextTime);
            LeanTween.alphaCanvas(m_bubbleText.GetComponent<CanvasGroup>(), 1.0f, hideTextTime);

            m_bubbleText.text = textStr;
        });
    }

    void OpenRateUrl()
    {
        string link = string.Empty;
        
        // The store link is replaced when Globals.gAmazonBuild is set.
        link = "http://play.google.com/store/apps/details?id=com.ixlera.solitaire2018";

        if (Globals.gAmazonBuild)
        {
            link = "amzn://apps/android?p=com.ixlera.solitaire2018amazon";
        }


        if (link != string.Empty)
        {
            Application.OpenURL(link);
        }


    }

    public override void HandleButtonPress(GameObject gameObj)
    {
        if (m_lockMouseInputTime > 0.0f)
        {
            return;
        }

        if (gameObj == m_exitButton)
        {
            Close(1.0f, 0.0f);
            return;
        }

        if (gameObj == m_contactButton)
        {
            SendEmail();
            Close(1.0f, 0.0f);
            return;
        }

        for (int i = 0; i < m_rateButtons.Count; i++)
        {
            if (gameObj == m_rateButtons[i])
            {
                Globals.gGameApp.User.SetFlag("was_rate", "yes");

                // Marks the rating as given before any animation, so it is recorded even if the
                // dialog closes early.
                EnableRateButtons(i);
                m_lockMouseInputTime = 2.0f;
                // Grows with the star index so the close follows the reveal animation. Index 4
                // (five stars) gives 1.0 s to close and 2.0 s to open the store. Index 1 gives 0.4
                // s before the bubble changes.
                float hideTimeBubbleText = 0.2f * i + 0.2f;
                // Index 3 or 4 means four or five stars.
                if (i >= 3)
                {
                    LeanTween.delayedCall(hideTimeBubbleText + 1.0f, () =>
                    {
                        OpenRateUrl();
                    });

                    LeanTween.delayedCall(hideTimeBubbleText, () =>
                    {
                        Close(1.0f, 0.0f);
                    });
                }
                else
                {
                    // Made active with alpha 0 at once, and faded in later together with the new
                    // bubble text.
                    m_contactButton.SetActive(true);
                    var cg = m_contactButton.GetComponent<CanvasGroup>();
                    cg.alpha = 0.0f;

                    LeanTween.delayedCall(hideTimeBubbleText, () =>
                    {
                        LeanTween.alphaCanvas(cg, 1.0f, 0.5f);
                        ChangeBubbleText(Globals.gGameApp.GetGameText(24));
                    });
                }

                break;
            }
        }
    }
}
