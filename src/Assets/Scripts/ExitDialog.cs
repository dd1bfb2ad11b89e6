/*
 * Exit confirmation dialog with a continue button and an exit button. Init wires both buttons to
 * the base delayed press, sets the fairy's bubble text by crown value, spawns the fairy and adds
 * holiday decorations. Show adds the bubble after the slide-in, and Close hides the bubble before
 * starting the base close. Choosing exit plays the fairy's exit animation, closes the dialog at
 * 1.7 s and loads the "map" scene at 2.5 s.
 */
using UnityEngine;
using UnityEngine.UI; //for access to ui componetns
using UnityEngine.EventSystems; // for interaction with mouse click event on buttons, to detect which button was clicked!

public class ExitDialog : Dialog
{
	GameObject m_continueButton;
	GameObject m_exitButton;

	GameObject m_fairyObj;
	
	void Awake()
	{
		m_dialogType = DialogTypes.EXIT_DIALOG;
	}
    
    /// <summary>
    /// Set once exit is chosen so later presses are ignored during the exit sequence; no shown code
    /// clears it.
    /// </summary>
    bool m_ignoreButtons = false;
    
    /// <summary>
    /// m_onClose is set at once so ButtonPress rejects clicks during the 0.2 s before base.Close
    /// runs.
    /// </summary>
    public override void Close(float time = 1.0f, float delay = 0.0f)
	{
		m_onClose = true;

		HideBubble(delay);

		LeanTween.delayedCall(0.2f, ()=>
		                      {
			                  	base.Close(time, delay);
			});			
	}

	/// <summary>
	/// The special marker is not passed on, so the dialog is centered; the bubble appears 0.2 s
	/// after the slide-in ends.
	/// </summary>
	public override void Show(float time = 1.0f, float delay = 0.0f, string specialMarker = "")
	{
		base.Show(time, delay);

		ShowBubble(delay + time + 0.2f);
	}

	/// <summary>
	/// Must run before any click. It expects the children bubble_root/bubble_text, button_continue
	/// and button_exit. Text 18 is used when the crown value is at least 1, and text 37 otherwise.
	/// </summary>
	public void Init()
	{
		InitButtons();	

		Transform phraseTextTransform = transform.Find("bubble_root").Find("bubble_text");
		Text currentPhraseText = phraseTextTransform.gameObject.GetComponent<Text>();

		int crownValue = CommonFunctions.GetCrownValueOnStartLevel();
		if (crownValue >= 1)
		{
			currentPhraseText.text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(18), 2);
		}
		else
		{
			currentPhraseText.text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(37), 2);
		}

		m_fairyObj = Instantiate(Globals.gGameApp.m_fairyLoseObj);
		m_fairyObj.transform.SetParent(gameObject.transform, false);
		m_fairyObj.transform.localPosition = new Vector3(-15, -10, 10);
		m_fairyObj.transform.localScale = new Vector3(1, 1, 1);
		CommonFunctions.ApplayScaleToPSObjects(m_fairyObj, Globals.gNeedDlgLayerScale);
		CommonFunctions.EnableNeedCrownImageOnLoseExitFairy(m_fairyObj, crownValue);

		CreateNewYearImagesIfNeed();
	}

	void InitButtons()
	{
		m_continueButton = transform.Find("button_continue").gameObject;
		Button continueButton = m_continueButton.GetComponent<Button>();
		continueButton.onClick.AddListener(() => { base.ButtonPress(); } );
		CommonFunctions.DisableButtonOverDownColors(continueButton);

		m_exitButton = transform.Find("button_exit").gameObject;
		Button exitButton = m_exitButton.GetComponent<Button>();
		exitButton.onClick.AddListener(() => { base.ButtonPress(); } );
		CommonFunctions.DisableButtonOverDownColors(exitButton);

		CommonFunctions.SetButtonText(m_exitButton, Globals.gGameApp.GetGameText(35));

		CreateNewYearImageOnButton(m_exitButton);
	}
	
	public override void Update()
	{
		base.Update();
	}
	
	override public void HandleButtonPress(GameObject gameObj)
	{
		if (m_ignoreButtons)
		{
			return;
		}
		
		if (gameObj == m_continueButton)
		{
			Close();
		}
		else if (gameObj == m_exitButton)
		{
			SoundsManager.Instance.PlaySound("level_failed");
			// Cleared so that Close skips refreshing the dark fade during the exit sequence.
			Globals.gGameApp.m_board.m_needHideDialogDarkImageOnCloseAllDialogs = false;

			m_ignoreButtons = true;
			m_fairyObj.GetComponent<Animator>().SetTrigger("NeedFairyLoseExit");
			LeanTween.delayedCall(1.7f, ()=>
			{
				Close();
			});
			LeanTween.delayedCall(2.5f, ()=>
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
