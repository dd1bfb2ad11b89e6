/*
 * Dialog that shows an extra level task. Init sets four localized labels, lets the
 * LevelAdditionalTask draw itself into this dialog's object, and wires a single OK button.
 * Pressing that button closes the dialog and, when the board is a game board, tells the GameBoard
 * the dialog was closed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AdditionalLevelTaskDialog : Dialog
{
    GameObject m_continueButton;

    public void Init(LevelAdditionalTask taskInfo)
    {
        InitButtons();

        {
            Text text = transform.Find("text_label_header").gameObject.GetComponent<Text>();
            text.text = Globals.gGameApp.GetGameText(787);
        }

        {
            Text text = transform.Find("text_label_up").gameObject.GetComponent<Text>();
            text.text = Globals.gGameApp.GetGameText(788);
        }

        {
            Text text = transform.Find("text_label_down").gameObject.GetComponent<Text>();
            text.text = Globals.gGameApp.GetGameText(789);
        }

        {
            Text text = transform.Find("header").gameObject.GetComponent<Text>();
            text.text = Globals.gGameApp.GetGameText(790);
        }

        // The task fills in its own visuals inside this dialog's object, after the labels above
        // have been set.
        taskInfo.SetVisualizationInDialog(gameObject);
    }

    void Awake()
    {
        m_dialogType = DialogTypes.ADDITIONAL_LEVEL_TASK_DIALOG;
    }

    void InitButtons()
    {
        m_continueButton = transform.Find("button_ok").gameObject;
        Button continueButton = m_continueButton.GetComponent<Button>();
        continueButton.onClick.AddListener(ButtonPress);
        CommonFunctions.DisableButtonOverDownColors(continueButton);
        CommonFunctions.SetButtonText(m_continueButton, Globals.gGameApp.GetGameText(3));
    }

    public override void Update()
    {
        base.Update();
    }

    public override void HandleButtonPress(GameObject gameObj)
    {
        if (gameObj == m_continueButton)
        {
            // The dialog closes before the board is notified.
            Close();

            // Only a game board gets the notification; on any other board type the dialog simply
            // closes. A board that reports GAME_BOARD but is not a GameBoard trips the assertion.
            if (Globals.gGameApp.m_board.GetBoardType () == BoardType.GAME_BOARD) {
                GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
                if (gameBoard != null) {
                    gameBoard.AdditionalTaskDialogWasClosed ();
                } else {
                    CommonFunctions.myassert(false);
                }

            }
        }
        else
        {
            CommonFunctions.myassert(false);
        }
    }
}
