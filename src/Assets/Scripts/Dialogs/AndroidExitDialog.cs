/*
 * Exit confirmation dialog with two buttons: continue closes the dialog, passing 1.0 to Close, and
 * exit calls Application.Quit.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AndroidExitDialog : Dialog
{
    GameObject m_continueButton;
    GameObject m_exitButton;

    public void Init()
    {
        InitButtons();

        Text textLabel = transform.Find("text_label").gameObject.GetComponent<Text>();
        textLabel.text = Globals.gGameApp.GetGameText(42);
    }

    void Awake()
    {
        m_dialogType = DialogTypes.ANDROID_EXIT_DIALOG;
        // Set in Awake, so the flag is already in place before Init runs.
        m_needShowOtherDialogOnClose = true;
    }

    void InitButtons()
    {
        m_exitButton = transform.Find("button_exit").gameObject;
        Button exitButton = m_exitButton.GetComponent<Button>();
        exitButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(exitButton);
        // Only the exit button's text is set; the continue button keeps the label from its prefab.
        CommonFunctions.SetButtonText(m_exitButton, Globals.gGameApp.GetGameText(35));

        m_continueButton = transform.Find("button_continue").gameObject;
        Button continueButton = m_continueButton.GetComponent<Button>();
        continueButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(continueButton);
    }

    public override void Update()
    {
        base.Update();
    }

    public override void HandleButtonPress(GameObject gameObj)
    {
        if (gameObj == m_continueButton)
        {
            Close(1.0f);
        }
        else if (gameObj == m_exitButton)
        {
            // Application.Quit ends the player on a device but does nothing in the Unity editor.
            Application.Quit();
        }
        else
        {
            CommonFunctions.myassert(false);
        }
    }
}
