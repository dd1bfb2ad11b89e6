/*
 * Shows a dialog saying an update is available, with a download button and a close button that
 * both route through HandleButtonPress. Init must be called after Awake has set the dialog type.
 * Init clears Globals.gNeedUpdateAvailableDialog, wires both buttons and fills the localized
 * label. Download closes the dialog and opens a store page after a short delay, while close only
 * closes it; each path passes its own event name to DevToDevRealization.CustomEvent.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateAvailableDialog : Dialog
{
    GameObject m_downloadButton;
    GameObject m_closeButton;

    // Use this for initialization
    public void Init()
    {
        DevToDevRealization.CustomEvent("update_available_dialog");
        // Cleared as soon as the dialog initializes, before the player responds, so either button
        // leaves it false.
        Globals.gNeedUpdateAvailableDialog = false;
        InitButtons();
        Text textLabel = transform.Find("text_label").gameObject.GetComponent<Text>();
        textLabel.text = Globals.gGameApp.GetGameText(785);
    }

    void Awake()
    {
        m_dialogType = DialogTypes.UPDATE_AVAILABLE_DIALOG;
        m_needShowOtherDialogOnClose = true;
    }

    void InitButtons()
    {
        m_closeButton = transform.Find("button_close").gameObject;
        Button closeButton = m_closeButton.GetComponent<Button>();
        // Both buttons share the same ButtonPress listener; HandleButtonPress tells them apart by
        // comparing the pressed object with the stored fields.
        closeButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(closeButton);
        
        m_downloadButton = transform.Find("button_download").gameObject;
        Button downloadButton = m_downloadButton.GetComponent<Button>();
        downloadButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(downloadButton);
        CommonFunctions.SetButtonText(m_downloadButton, Globals.gGameApp.GetGameText(786));
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();
    }
    
    void OpenAppStorePage()
    {
        string updateUrl = string.Empty;
        updateUrl = "http://play.google.com/store/apps/details?id=com.ixlera.solitaire2018";
        // Amazon builds replace the default web link with a separate app-store scheme URL.
        if(Globals.gAmazonBuild)
        {
            updateUrl = "amzn://apps/android?p=com.ixlera.solitaire2018amazon";
        }
        if(updateUrl != string.Empty)
        {
            Application.OpenURL(updateUrl);
        }
        else
        {
            CommonFunctions.myassert(false, string.Empty);
        }
    }
    
    public override void HandleButtonPress(GameObject gameObj)
    {
        if (gameObj == m_downloadButton)
        {
            DevToDevRealization.CustomEvent("update_available_download");
            Close(1.0f, 0.0f);
            // The store opens 0.6 seconds after Close starts, so the close animation is already
            // running when Application.OpenURL is called.
            LeanTween.delayedCall(0.6f, () =>
            {
                OpenAppStorePage();
            });
        }
        else if (gameObj == m_closeButton)
        {
            DevToDevRealization.CustomEvent("update_available_close");
            Close(1.0f, 0.0f);
        }
        else
        {
            // Only the two stored buttons are expected; any other object triggers the assert and
            // nothing else.
            CommonFunctions.myassert(false, string.Empty);
        }
    }
}
