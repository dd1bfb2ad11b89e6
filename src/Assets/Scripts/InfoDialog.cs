/*
 * Dialog with one OK button: Init shows a game text chosen by id and wires the button to the base
 * delayed press. Pressing it closes the dialog; when the text id was 595, it also runs the
 * adventure time-left action on the map board.
 */
using UnityEngine;
using UnityEngine.UI; //for access to ui componetns
using UnityEngine.EventSystems; // for interaction with mouse click event on buttons, to detect which button was clicked!

public class InfoDialog : Dialog
{
	GameObject m_continueButton;

	void Awake()
	{
		m_dialogType = DialogTypes.INFO_DIALOG;
	}

	/// <summary>
	/// Set only when Init receives text id 595.
	/// </summary>
	bool m_adventureTimeLeftInfoDialog = false;
    
    public void Init(int textId)
	{
		InitButtons();	

		Text infoText = transform.Find("text_label").gameObject.GetComponent<Text>();
		infoText.text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(textId), 4, 12);

		if (textId == 595)
		{
			m_adventureTimeLeftInfoDialog = true;
		}
	}

	void InitButtons()
	{
		m_continueButton = transform.Find("button_ok").gameObject;
		Button continueButton = m_continueButton.GetComponent<Button>();
		continueButton.onClick.AddListener(() => { base.ButtonPress(); } );
		CommonFunctions.DisableButtonOverDownColors(continueButton);
		CommonFunctions.SetButtonText(m_continueButton, Globals.gGameApp.GetGameText(8));
	}
	
	public override void Update()
	{
		base.Update();
	}
	
	/// <summary>
	/// Close starts before the map action runs; if the board is not a MapBoard, it asserts.
	/// </summary>
	override public void HandleButtonPress(GameObject gameObj)
	{
		if (gameObj == m_continueButton)
		{
			Close();

			if (m_adventureTimeLeftInfoDialog)
			{
				MapBoard mapBoard = Globals.gGameApp.m_board as MapBoard;
				if (mapBoard != null)
				{
					mapBoard.MakeAdventureTimeLeftAction();
				}
				else
				{
					CommonFunctions.myassert(false, string.Empty);
				}
			}
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
	}
}
