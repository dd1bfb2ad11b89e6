/*
 * Fills the task dialog from the global active task and drives its button. Init reads children of
 * the dialog by name and fills them: the goal text, the progress count and bar, the reward coins,
 * the task icon, the complete and failed marks, and the time-left header. Awake sets the dialog
 * type, and Init must run before Show so that the header text reference and button exist. Show and
 * Close wrap the base dialog with the bubble animation. Pressing continue closes the dialog and
 * can fly coins to the HUD and hide the map's task button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;



public class TaskDialog : Dialog
{
    /// <summary>
    /// Set in InitButtons. HandleButtonPress compares the pressed object against it.
    /// </summary>
    private GameObject m_continueButton;
    private Text  m_headerText;
    private GameObject m_coinIcon;
    private GameObject m_overDlgFadeImage;
    
    public TaskDialog()
    {
        
    }


    public void Init()
    {
        // The board's fade image is turned on behind the dialog whenever the board provides one.
        m_overDlgFadeImage = Globals.gGameApp.m_board.m_overDlgFadeImage;
		if (m_overDlgFadeImage != null)
			m_overDlgFadeImage.SetActive(true);
		InitButtons();
        
        // Cached because UpdateHeaderText writes to it, and that method can also be called from
        // outside Init.
        m_headerText = transform.Find("header").gameObject.GetComponent<Text>();
        // Kept as the starting point of the coin fly animation when the reward is paid in
        // HandleButtonPress.
        m_coinIcon = transform.Find("back").Find("reward_root").Find("coin_icon").gameObject;
        transform.Find("text_label_down").GetComponent<Text>().text = Globals.gGameApp.GetGameText(803);
        
        if (Globals.gActiveTask != null)
        {
            // Text id for the goal sentence, chosen by task type. An unlisted type asserts and
            // leaves the id at 0.
            int taskTextNum = 0;
            if (Globals.gActiveTask.m_type == GameTaskType.COLLECT_STARS)
            {
                taskTextNum = 810;
            }
            else if (Globals.gActiveTask.m_type == GameTaskType.COLLECT_SUIT_CLUBS)
            {
                taskTextNum = 806;
            }
            else if (Globals.gActiveTask.m_type == GameTaskType.COLLECT_SUIT_DIAMONDS)
            {
                taskTextNum = 807;
            }
            else if (Globals.gActiveTask.m_type == GameTaskType.COLLECT_SUIT_HEARTS)
            {
                taskTextNum = 804;
            }
            else if (Globals.gActiveTask.m_type == GameTaskType.COLLECT_SUIT_HEARTS_DIAMONDS)
            {
                taskTextNum = 808;
            }
            else if (Globals.gActiveTask.m_type == GameTaskType.COLLECT_SUIT_SPADES)
            {
                taskTextNum = 805;
            }
            else if (Globals.gActiveTask.m_type == GameTaskType.COLLECT_SUIT_SPADES_CLUBS)
            {
                taskTextNum = 809;
            }
            else if (Globals.gActiveTask.m_type == GameTaskType.COLLECT_LOW_CARDS)
            {
                taskTextNum = 812;
            }
            else if (Globals.gActiveTask.m_type == GameTaskType.COLLECT_HIGHT_CARDS)
            {
                taskTextNum = 811;
            }
            else
            {
				CommonFunctions.myassert (false);
            }
            // The chosen text is a format string whose {0} receives m_need, the amount the task
            // requires.
            string actualText = CommonFunctions.AddSpacesForJapanesLangStr(string.Format(Globals.gGameApp.GetGameText(taskTextNum), Globals.gActiveTask.m_need), 2);
            // While the task is still running and not yet complete, the bubble shows text 813
            // instead of the goal sentence.
            if (!Globals.gActiveTask.IsTaskComplete() && Globals.gActiveTask.IsTimeLeft())
            {
                actualText = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(813), 2);
            }
            transform.Find("bubble_root").transform.Find("bubble_text").gameObject.GetComponent<Text>().text = actualText;
            transform.Find("text_label_progress").GetComponent<Text>().text = string.Format("{0}/{1}", Globals.gActiveTask.m_have, Globals.gActiveTask.m_need);
            
            
            // The bar fill is the fraction have/need, capped at 1 and scaled to a width of 408.
            // For example, have 3 and need 6 gives 0.5 and a width of 204.
            float scale_progress = (float)Globals.gActiveTask.m_have / (float)Globals.gActiveTask.m_need;
            scale_progress = CommonFunctions.ClampUp(scale_progress, 1.0f);
            int progressWidth = (int)(scale_progress * 408f);
            transform.Find("back").Find("progress").GetComponent<RectTransform>().sizeDelta = new Vector2((float)progressWidth, 51f);
            // The end image sits at -204 + width, so it tracks the right edge of the fill. With
            // width 204 it lands at 0, and a full bar puts it at 204.
            transform.Find("back").Find("progress").Find("image").transform.localPosition = new Vector3(-204 + progressWidth, 0, 0);
        }
        
        UpdateHeaderText();
        CommonFunctions.ApplayScaleToPSObjects(transform.Find("fairy").gameObject, Globals.gNeedDlgLayerScale);
        

        GameObject taskImage = transform.Find("back").Find("task_icon").gameObject;
        if (Globals.gActiveTask != null)
        {
            Dictionary<string, Sprite> atlasedSprites = Globals.gGameApp.GetAtlasedImagesFromPrefab("task_dialog_atlased_images");
            string taskIconStr = GameTask.GetTaskTypeStrByType(Globals.gActiveTask.m_type);
            // When the atlas has no sprite for the task type string, the icon keeps its prefab
            // sprite.
            if (atlasedSprites.ContainsKey(taskIconStr))
            {
                taskImage.GetComponent<Image>().sprite = atlasedSprites[taskIconStr];
            }
            transform.Find("back").Find("reward_root").Find("coin_count_text").gameObject.GetComponent<Text>().text = Globals.gActiveTask.m_coinsReward.ToString();

            // Expired and incomplete hides both marks. Complete after expiry hides only failed.
            // Running and incomplete hides only complete. Running and complete leaves both marks
            // as they are in the prefab.
            if (!Globals.gActiveTask.IsTimeLeft() && !Globals.gActiveTask.IsTaskComplete())
            {
                transform.Find("back").Find("failed").gameObject.SetActive(false);
                transform.Find("back").Find("complete").gameObject.SetActive(false);    
            }
            else if (!Globals.gActiveTask.IsTimeLeft() && Globals.gActiveTask.IsTaskComplete())
            {
                transform.Find("back").Find("failed").gameObject.SetActive(false);
            }
            else if (Globals.gActiveTask.IsTimeLeft() && !Globals.gActiveTask.IsTaskComplete())
            {
                transform.Find("back").Find("complete").gameObject.SetActive(false);
            }
        }
    }

    void Awake()
    {
        m_dialogType = DialogTypes.TASK_DIALOG;
    }

    void InitButtons()
    {
        m_continueButton = transform.Find("button_ok").gameObject;
        Button continueButton = m_continueButton.GetComponent<Button>();
        // The click goes to ButtonPress rather than straight to HandleButtonPress.
        continueButton.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(continueButton);
        CommonFunctions.SetButtonText(m_continueButton, Globals.gGameApp.GetGameText(8), 0);
        // A completed task swaps the default label (text 8) for text 34.
        if (Globals.gActiveTask != null && Globals.gActiveTask.IsTaskComplete())
        {
            CommonFunctions.SetButtonText(m_continueButton, Globals.gGameApp.GetGameText(34), 0);
        }
    }

    public override void Update()
    {
        base.Update();
    }

    public override void Close(float time = 1f, float delay = 0f)
    {
        // Marks the dialog as closing before any animation starts.
        m_onClose = true;
        HideBubble(delay, false);
        // The base close runs 0.2 seconds after the bubble hide has been started.
        LeanTween.delayedCall(0.2f, () => {
			base.Close(time, delay);
		});
    }

    public override void Show(float time = 1f, float delay = 0f, string specialMarker = "")
    {
        base.Show(time, delay);
		// The bubble appears once the delay plus the show time has passed.
		ShowBubble(delay + time);
    }

    public void UpdateHeaderText()
    {
        if (Globals.gActiveTask == null)
            return;
        // The time left is truncated to whole seconds. Days, hours and minutes are derived from
        // that value.
        int seconds_left = (int)(Globals.gActiveTask.m_activeTimeLeft);
        int hours_left = seconds_left / 3600;
        if (hours_left >= 24)
        {
            // For example, 100000 seconds gives 27 hours, which is 1 day plus 3 hours and shows as
            // "1 …03 …".
            int days_left = hours_left / 24;
            int hours_left_new = hours_left - days_left * 24;
            this.m_headerText.text = days_left.ToString() + " " + Globals.gGameApp.GetGameText(720) + hours_left_new.ToString("D2") + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT);
        }
        else if (hours_left >= 1)
        {
            // Minutes within the current hour. For example, 5400 seconds gives 1 hour and 90 - 60
            // = 30 minutes.
            int minutes_left = (int)(seconds_left / 60.0f) - hours_left * 60;
            this.m_headerText.text = hours_left.ToString() + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT) + minutes_left.ToString("D2") + " " + Globals.gGameApp.GetGameText(724);
        }
        else
        {
            this.m_headerText.text = CommonFunctions.ConvertFloatToTimeStr(seconds_left);
        }
        // These override the countdown text. Completion takes priority over expiry, and expiry
        // applies when 0 or fewer seconds are left.
        if (Globals.gActiveTask.IsTaskComplete())
        {
            this.m_headerText.text = Globals.gGameApp.GetGameText(802);
        }
        else if (seconds_left <= 0)
        {
            this.m_headerText.text = Globals.gGameApp.GetGameText(801);
        }
    }

    public override void HandleButtonPress(GameObject gameObj)
    {
        if (gameObj == m_continueButton)
        {
            Close();
            // The task button is hidden when the task is complete (after the coins are paid) or
            // still running. An expired, incomplete task leaves it in place.
            bool needHideTaskButton = false;
            if (Globals.gActiveTask != null)
            {
                if (Globals.gActiveTask.IsTaskComplete())
                {
                    Globals.gGameApp.m_board.StartFlyCoinToHud(m_coinIcon, Globals.gActiveTask.m_coinsReward, false);
                    needHideTaskButton = true;
                }
                else if (Globals.gActiveTask.IsTimeLeft())
                {
                    needHideTaskButton = true;
                }
            }
            if (needHideTaskButton)
            {
                // Only a map board is expected here. Any other board, or a failed cast, asserts
                // without hiding anything.
                if (Globals.gGameApp.m_board.GetBoardType() == BoardType.MAP_BOARD)
                {
                    MapBoard mboard = Globals.gGameApp.m_board as MapBoard;
                    if (mboard != null)
                    {
                        mboard.SmoothHideTaskButton();
                    }
                    else
                    {
						CommonFunctions.myassert (false);
                    }
                }
                else
                {
					CommonFunctions.myassert (false);
                }
            }
        }
        else
        {
			// No button other than continue is expected on this dialog.
			CommonFunctions.myassert (false);
        }
    }
}
