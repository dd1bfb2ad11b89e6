/*
 * Shows a panel of links to other games and opens the chosen one's store page. Init records an
 * opening event, resets the "after_more_games" user flag to "0", wires the four buttons and fills
 * the ribbon text. HandleButtonPress tells the buttons apart by comparing the passed object with
 * the stored fields. A game button records a click event and a per-game flag, then opens that
 * game's link half a second later. The OK button only closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class MoreGamesDialog : Dialog
{
    private GameObject m_okButton = null;

    private GameObject m_mahjongButton = null;
    private GameObject m_emerlandButton = null;
    private GameObject m_tripeakButton = null;

    /// <summary>
    /// Default store links, used as they are unless Init replaces them for the alternate build;
    /// they are read only when a game button is pressed.
    /// </summary>
    private string m_mahjongLink = "http://play.google.com/store/apps/details?id=com.ixlera.mahjong";
    private string m_emerlandLink = "http://play.google.com/store/apps/details?id=com.ixlera.solitaire.google";
    private string m_tripeakLink = "http://play.google.com/store/apps/details?id=com.ixlera.tripeak";

    public void Init()
    {
        DevToDevRealization.CustomEvent("more_games_opened");
        // The flag is stored as the string "0", not a number.
        Globals.gGameApp.User.SetFlag("after_more_games", "0");
        
        InitButtons();

        Text textLabel = transform.Find("ribbon").Find("ribbon_text").gameObject.GetComponent<Text>();
        textLabel.text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(20), 2, -1);

        // The links are swapped after the buttons are wired, which still works because
        // HandleButtonPress reads the fields only at press time. Init must therefore run before
        // any press.
        if (Globals.gAmazonBuild)
        {
            m_tripeakLink = "amzn://apps/android?asin=B07DC96PQH";
            m_emerlandLink = "amzn://apps/android?asin=B014T2RXYK";
            m_mahjongLink = "amzn://apps/android?asin=B072XNQJRZ";
        }
    }

    void Awake()
    {
        m_dialogType = DialogTypes.MORE_GAMES_DIALOG;
    }

    /// <summary>
    /// Every listener calls the same ButtonPress; only the OK button gets a localized caption here.
    /// </summary>
    void InitButtons()
    {
        m_okButton = transform.Find("button_ok").gameObject;
        Button button = m_okButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);
        CommonFunctions.SetButtonText(m_okButton, Globals.gGameApp.GetGameText(30));

        m_mahjongButton = transform.Find("button_mahjong").gameObject;
        button = m_mahjongButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);

        m_emerlandButton = transform.Find("button_emerland").gameObject;
        button = m_emerlandButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);
        
        m_tripeakButton = transform.Find("button_tripeaks").gameObject;
        button = m_tripeakButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);
    }

    public override void Update()
    {
        base.Update();
    }

    public override void HandleButtonPress(GameObject gameObj)
    {
        // Stays empty for the OK button and for an unknown object, so the length check below opens
        // nothing in those cases.
        string linkToOpen = string.Empty;

        if (gameObj == m_okButton)
        {
            Close(1.0f, 0.0f);
        }
        else if (gameObj == m_mahjongButton)
        {
            linkToOpen = m_mahjongLink;
            DevToDevRealization.CustomEvent("more_games_click_mahjong");
            Globals.gGameApp.User.SetFlag("more_games_click_mahjong", "yes");
        }
        else if (gameObj == m_emerlandButton)
        {
            linkToOpen = m_emerlandLink;
            DevToDevRealization.CustomEvent("more_games_click_emerland");
            Globals.gGameApp.User.SetFlag("more_games_click_emerland", "yes");
        }
        else if (gameObj == m_tripeakButton)
        {
            linkToOpen = m_tripeakLink;
            DevToDevRealization.CustomEvent("more_games_click_tripeak");
            Globals.gGameApp.User.SetFlag("more_games_click_tripeak", "yes");
        }
        else
        {
            CommonFunctions.myassert(false);
        }


        // Copying the link into a local before the delayed call means the lambda opens the link
        // chosen at press time.
        if (linkToOpen.Length > 0)
        {
            // Opening is delayed 0.5 s, so the button press completes before the app hands off to
            // the store.
            LeanTween.delayedCall(0.5f, () =>
            {
                Application.OpenURL(linkToOpen);
            });
        }
    }
}
