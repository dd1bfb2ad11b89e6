/*
 * Shows the text for Globals.gUpdateString under a header, with a single continue button that
 * closes the dialog. Init records the current update string in the user flag update_str, then
 * wires the button and fills both labels from game texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateInfoDialog : Dialog
{
    GameObject m_continueButton;

    // Use this for initialization
    public void Init()
    {

        // The value is stored as its ToString text and is written before any label is filled, so
        // it is saved even if the dialog is dismissed at once.
        Globals.gGameApp.User.SetFlag("update_str", Globals.gUpdateString.ToString());

        InitButtons();

        Text textLabel = transform.Find("text_label").gameObject.GetComponent<Text>();
        textLabel.text = Globals.gGameApp.GetGameText(Globals.gUpdateString);

        Text textHeader = transform.Find("header").gameObject.GetComponent<Text>();
        textHeader.text = Globals.gGameApp.GetGameText(500);
    }

    void Awake()
    {
        m_dialogType = DialogTypes.UPDATE_INFO_DIALOG;


    }
    void InitButtons()
    {
        m_continueButton = transform.Find("button_ok").gameObject;
        Button continueButton = m_continueButton.GetComponent<Button>();
        continueButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(continueButton);
        CommonFunctions.SetButtonText(m_continueButton, Globals.gGameApp.GetGameText(8));
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();
    }


    public override void HandleButtonPress(GameObject gameObj)
    {
        // Only the continue button is expected; any other object triggers the assert and nothing
        // else.
        if (gameObj == m_continueButton)
        {
            Close(1.0f, 0.0f);
        }
        else
        {
            CommonFunctions.myassert(false, string.Empty);
        }
    }
}
