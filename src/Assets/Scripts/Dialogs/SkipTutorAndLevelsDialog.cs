/*
 * Offers a new player, through a fairy and a speech bubble, the choice between skipping the
 * tutorial and first levels or playing them. Init builds the fairy, adds a hat when Halloween
 * effects are on, and keeps the yes and no buttons hidden. Update blinks a tap prompt until the
 * first mouse click, which fades the buttons in and swaps the bubble text. Yes closes the dialog
 * and one second later asks the GameBoard to skip ahead; no closes it and opens the level_1
 * tutorial after the same delay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkipTutorAndLevelsDialog : Dialog {
    private GameObject m_yesButton;
    private GameObject m_noButton;
    
    /// <summary>
    /// Countdown to the next tap-prompt blink. The first blink comes 3 s after creation and later
    /// ones every 1.4 s.
    /// </summary>
    private float m_timeToBlinkTapText = 3f;
    private GameObject m_fairyStartObj;

    private GameObject m_textObjTap;
    private Text m_bubbleText; 

    /// <summary>
    /// Set by the first click. From then on, blinks only hide the prompt.
    /// </summary>
    private bool m_needHideTapText;

    public void Init()
    {
        InitButtons();
        m_yesButton.SetActive(false);
        m_noButton.SetActive(false);

        // The fairy is a copy of the app's prefab, parented without keeping its world position and
        // then passed to ApplayScaleToPSObjects with the dialog layer scale.
        m_fairyStartObj = GameObject.Instantiate(Globals.gGameApp.m_fairyStartObj);
        m_fairyStartObj.transform.SetParent(gameObject.transform, false);
        m_fairyStartObj.transform.localPosition = new Vector3(-12f, 43f, 10f);
        m_fairyStartObj.transform.localScale = new Vector3(1f, 1f, 1f);
        CommonFunctions.ApplayScaleToPSObjects(m_fairyStartObj, Globals.gNeedDlgLayerScale);

        if (Globals.gHalloweenEffects)
        {
            Dictionary<string,Sprite> halloweenImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("halloween_dialog_images");

            // The hat hangs on the BoneFace bone, so it follows the head animation. Separate
            // canvases put the hat at sorting order 14 and its bottom part at order 4 in
            // DialogsLayer, so the two pieces draw at different depths.
            if (halloweenImages.ContainsKey("hat"))
            {
                GameObject hatObj = new GameObject("halloween_hat");
                Image hatImage = hatObj.AddComponent<Image>();
                hatImage.sprite = halloweenImages["hat"];
                hatImage.SetNativeSize();

                hatObj.transform.SetParent(m_fairyStartObj.transform.Find("BoneMain").Find("BoneBody").Find("BoneNeck").Find("BoneHead").Find("BoneFace"));
                hatObj.transform.localPosition = new Vector3(28f,144f,0);
                
                Vector3 angle = hatObj.transform.localEulerAngles;
                angle.z = -15f;
                hatObj.transform.localEulerAngles = angle; 

                Canvas hatCanvas = hatObj.AddComponent<Canvas>();
                hatCanvas.overrideSorting = true;
                hatCanvas.sortingLayerName = "DialogsLayer";
                hatCanvas.sortingOrder = 14;

                hatObj.layer = m_fairyStartObj.layer;
                
                GameObject hatBottomObj = new GameObject("halloween_hat_bottom");
                hatBottomObj.layer = m_fairyStartObj.layer;
                hatBottomObj.transform.SetParent(hatObj.transform);
                hatBottomObj.transform.localPosition = new Vector3(157f,15f,0);
                Image hatBottomImage = hatBottomObj.AddComponent<Image>();
                hatBottomImage.sprite = halloweenImages["hat_bottom"];
                hatBottomImage.SetNativeSize();
                
                Canvas hatBottomCanvas = hatBottomObj.AddComponent<Canvas>();
                hatBottomCanvas.overrideSorting = true;
                hatBottomCanvas.sortingLayerName = "DialogsLayer";
                hatBottomCanvas.sortingOrder = 4;

                hatBottomObj.transform.localEulerAngles = new Vector3(0, 0, 0);
            }
        }

        m_textObjTap = transform.Find("text_label_tap").gameObject;
        // The prompt starts invisible; the first blink fades it from 0 to 1.
        m_textObjTap.GetComponent<CanvasGroup>().alpha = 0f;
        m_textObjTap.GetComponent<Text>().text = Globals.gGameApp.GetGameText(15);
    
        m_bubbleText = transform.Find("bubble_root").Find("bubble_text").gameObject.GetComponent<Text>();
        m_bubbleText.text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(814), 2);
        
        CommonFunctions.ApplayScaleToPSObjects(gameObject, Globals.gNeedDlgLayerScale);
    }

    void Awake()
    {
        m_dialogType = DialogTypes.SKIP_TUTOR_AND_LEVELS_DIALOG;
    }

    /// <summary>
    /// m_onClose is set first so that ChangeBubbleText stops starting new tweens. The bubble hides
    /// with the same delay, and the base close waits 0.2 s.
    /// </summary>
    public override void Close(float time = 1f, float delay = 0f)
    {
        m_onClose = true;
        
        HideBubble(delay, false);

        LeanTween.delayedCall(0.2f, () => {
            base.Close(time, delay);
        });
    }

    /// <summary>
    /// The bubble appears 0.2 s after the show animation ends (delay + time).
    /// </summary>
    public override void Show(float time = 1f, float delay = 0f, string specialMarker = "")
    {
        base.Show(time, delay);
        
        ShowBubble(delay + time + 0.2f);
    }

    /// <summary>
    /// Cross-fade: the text fades out and shrinks to 0.9 over 0.25 s, then the new text is set and
    /// it grows back and fades in over another 0.25 s. Ignored once the dialog is closing.
    /// </summary>
    public void ChangeBubbleText(string tipTextStr)
    {
        if (m_onClose)
        {
            return;
        }

        float hideTextTime = 0.25f;
        
        LeanTween.alphaCanvas(m_bubbleText.GetComponent<CanvasGroup>(), 0f, hideTextTime);
        LeanTween.scale(m_bubbleText.gameObject, new Vector3(0.9f, 0.9f, 1f), hideTextTime);

        LeanTween.delayedCall(hideTextTime, () => {
            LeanTween.scale(m_bubbleText.gameObject, new Vector3(1f, 1f, 1f), hideTextTime);
            LeanTween.alphaCanvas(m_bubbleText.GetComponent<CanvasGroup>(), 1f, hideTextTime);
            
            m_bubbleText.text = CommonFunctions.AddSpacesForJapanesLangStr(tipTextStr, 2);
        });
    }

    private void InitButtons() {
        m_yesButton = transform.Find("button_yes").gameObject;
        Button btnYes = m_yesButton.GetComponent<Button>();
		btnYes.onClick.AddListener (ButtonPress);
		CommonFunctions.DisableButtonOverDownColors (btnYes);
        CommonFunctions.SetButtonText(m_yesButton, Globals.gGameApp.GetGameText(47), 0);

        m_noButton = transform.Find("button_no").gameObject;
        Button btnNo = m_noButton.GetComponent<Button>();
		btnNo.onClick.AddListener (ButtonPress);
		CommonFunctions.DisableButtonOverDownColors (btnNo);
        CommonFunctions.SetButtonText(m_noButton, Globals.gGameApp.GetGameText(815), 0);
    }

    public override void Update() {

        base.Update();
        
        // Counts down every frame; when it reaches zero, BlinkTapText resets it.
        m_timeToBlinkTapText -= Time.deltaTime;
        {
            if (m_timeToBlinkTapText <= 0f)
            {
                BlinkTapText();
            }
        }

        // Any left click anywhere counts, but only the first one acts. Setting the timer to 0.01
        // makes the next frame's blink hide the prompt.
        if (Input.GetMouseButtonDown(0))
        {
            if (m_needHideTapText == false)
            {
                m_needHideTapText = true;

                m_timeToBlinkTapText = 0.01f;
                
                m_yesButton.SetActive(true);
                CanvasGroup cg = m_yesButton.GetComponent<CanvasGroup>();
                cg.alpha = 0f;
                LeanTween.alphaCanvas(cg, 1f, 0.5f);
                
                m_noButton.SetActive(true);
                cg = m_noButton.GetComponent<CanvasGroup>();
                cg.alpha = 0f;
                LeanTween.alphaCanvas(cg, 1f, 0.5f);

                ChangeBubbleText(Globals.gGameApp.GetGameText(816));
            }
        }
    }

    /// <summary>
    /// Before the first click, each blink fades out over 0.3 s and back in over 0.3 s. After it,
    /// the prompt only fades out, and only if still visible. The timer is reset on every call, so
    /// blinks repeat every 1.4 s.
    /// </summary>
    private void BlinkTapText()
    {
        m_timeToBlinkTapText = 1.4f;

        CanvasGroup cg = m_textObjTap.GetComponent<CanvasGroup>();

        
        if (m_needHideTapText)
        {
            float textAlpha = cg.alpha;

            if (textAlpha > 0f)
            {
                LeanTween.alphaCanvas(cg, 0f, 0.3f);
            }
        }
        else
        {
            LeanTween.alphaCanvas(cg, 0f, 0.3f).setOnComplete(
            () => 
            {
                LeanTween.alphaCanvas(cg, 1f, 0.3f);
            });
        }
    }
    
    /// <summary>
    /// The buttons become active only after the first click. Both choices close the dialog first
    /// and wait 1 s before the next step. Yes expects m_board to be a GameBoard and asserts
    /// otherwise.
    /// </summary>
    public override void HandleButtonPress(GameObject gameObj) {
        if (gameObj == m_yesButton)
        {
            DevToDevRealization.CustomEvent("skip_tutor_and_first_levels");
            Close();
            
            GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
            if (gameBoard != null)
            {
                LeanTween.delayedCall(1f, () =>
                {
                    gameBoard.SkipTutorialAndFirstLevels();
                });
            }
            else
            {
                CommonFunctions.myassert(false);
            }
        }
        else if (gameObj == m_noButton)
        {
            Close();
            DevToDevRealization.CustomEvent("dont_skip_tutor_and_first_levels");
            
            LeanTween.delayedCall(1f, () =>
            {
                Globals.gGameApp.CreateTutorialDialog("level_1");
            });
        }
        else
        {
            // Asserts on a press from a button this dialog does not own.
            CommonFunctions.myassert(false);
        }
    }
}
