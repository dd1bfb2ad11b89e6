/*
 * Dialog for an ad reward. Init shows the board's fade image, fills the header and labels, shows
 * the reward coin count and wires the buttons. Either button flies the reward coins from the
 * dialog's coin icon to the HUD and closes the dialog. The store button also sets
 * Globals.gNeedStoreDialogAfterAdReward.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AdRewardDialog : Dialog
{
    GameObject m_continueButton;
    GameObject m_storeButton;
    GameObject m_coinIcon = null;
    GameObject m_overDlgFadeImage = null;

    /// <summary>
    /// Must run before any button press, because HandleButtonPress uses the m_coinIcon found at the
    /// end of this method.
    /// </summary>
    public void Init()
    {
        // The fade image belongs to the board and may be missing, which is why it is checked for
        // null.
        m_overDlgFadeImage = Globals.gGameApp.m_board.m_overDlgFadeImage;
        if (m_overDlgFadeImage != null)
            m_overDlgFadeImage.SetActive(true);

        InitButtons();

        Text headerText = transform.Find("header").gameObject.GetComponent<Text>();
        headerText.text = Globals.gGameApp.GetGameText(796);

        Text textLabel = transform.Find("text_label").gameObject.GetComponent<Text>();
        textLabel.text = Globals.gGameApp.GetGameText(797);

        Text textLabelForce = transform.Find("text_label_force").gameObject.GetComponent<Text>();
        // This label's text passes through AddSpacesForJapanesLangStr with the argument 3.
        textLabelForce.text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(795), 3);

        Text coinCount = transform.Find("back").Find("reward_root").Find("coin_count_text").gameObject.GetComponent<Text>();
        coinCount.text = CommonFunctions.GetAdRewardCoinsCount().ToString();

        m_coinIcon = transform.Find("back").Find("reward_root").Find("coin_icon").gameObject;
    }

    void Awake()
    {
        m_dialogType = DialogTypes.AD_REWARD_DIALOG;
    }

    void InitButtons()
    {
        m_continueButton = transform.Find("button_ok").gameObject;
        Button continueButton = m_continueButton.GetComponent<Button>();
        continueButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(continueButton);

        // The store button is optional in the prefab. Without it, m_storeButton stays null and
        // only the OK button is wired.
        if (transform.Find("button_store") != null)
        {
            m_storeButton = transform.Find("button_store").gameObject;
            Button storeButton = m_storeButton.GetComponent<Button>();
            storeButton.onClick.AddListener(ButtonPress);
            CommonFunctions.DisableButtonOverDownColors(storeButton);

            CommonFunctions.SetButtonText(m_storeButton, Globals.gGameApp.GetGameText(11));
        }
    }

    public override void Update()
    {
        base.Update();
    }

    public override void HandleButtonPress(GameObject gameObj)
    {
        if (gameObj == m_continueButton)
        {
            // The coin amount is read again here, so it matches the label only if
            // GetAdRewardCoinsCount returns the same value it returned during Init.
            Globals.gGameApp.m_board.StartFlyCoinToHud(m_coinIcon, CommonFunctions.GetAdRewardCoinsCount(), true);
            Close();
        }
        else if (gameObj == m_storeButton)
        {
            Globals.gGameApp.m_board.StartFlyCoinToHud(m_coinIcon, CommonFunctions.GetAdRewardCoinsCount(), true);
            Close();

            Globals.gNeedStoreDialogAfterAdReward = true;
        }
        else
        {
            // Any other sender is unexpected and trips the assertion.
            CommonFunctions.myassert(false);
        }
    }
}
