/*
 * Asks the player whether to turn on push notifications. Init wires the yes and exit buttons and
 * fills the prompt text. Choosing yes closes the dialog, stores the "notiff_enabled" flag and
 * calls EnablePushNotifications. Exit only closes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class NotificationRequestDialog : Dialog
{
    GameObject m_yesButton = null;
    GameObject m_exitButton = null;

    public void Init()
    {
        InitButtons();

        Text textLabel = transform.Find("text_label").gameObject.GetComponent<Text>();
        textLabel.text = Globals.gGameApp.GetGameText(46);
    }

    void Awake()
    {
        m_dialogType = DialogTypes.NOTIFICATION_REQUEST_DIALOG;
        // Set in Awake, before Init, so the base Dialog sees from the start that another dialog
        // may follow when this one closes.
        m_needShowOtherDialogOnClose = true;
    }

    void InitButtons()
    {
        m_exitButton = transform.Find("button_exit").gameObject;
        Button button = m_exitButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);
        
        m_yesButton = transform.Find("button_yes").gameObject;
        button = m_yesButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);
        CommonFunctions.SetButtonText(m_yesButton, Globals.gGameApp.GetGameText(47));
    }

    public override void Update()
    {
        base.Update();
    }

    public override void HandleButtonPress(GameObject gameObj)
    {
        // The yes path closes first, then records the choice and enables notifications. The flag
        // is written before EnablePushNotifications is called.
        if (gameObj == m_yesButton)
        {
            Close(1.0f, 0.0f);
            Globals.gGameApp.User.SetFlag("notiff_enabled", "yes");
            Globals.gGameApp.EnablePushNotifications();
        }
        else if (gameObj == m_exitButton)
        {
            Close(1.0f, 0.0f);
        }
        else
        {
            CommonFunctions.myassert(false);
        }
    }
}
