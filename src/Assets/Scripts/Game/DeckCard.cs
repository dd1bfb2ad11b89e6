/*
 * A card object on the deck; Init must run first to store the board and deck and to find the card
 * image. The image switches between the card face named by m_cardNameAndSuit and a closed back. It
 * is tinted in grey, either at once or with a 0.5 second tween. The methods without parameters
 * only forward to the GameBoard or GameDeck; for example, OpenCardAnimFinished passes this object
 * and its card name to the deck.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeckCard : MonoBehaviour
{
    GameBoard m_gameBoard;
    GameDeck m_gameDeck;
    Image m_cardImage;

    public string m_cardNameAndSuit = "";
    /// <summary>
    /// The target tint, where 1 is full brightness. It changes at once even while a tween is
    /// running, so repeated calls are compared against the target.
    /// </summary>
    float m_cardImageColor = 1.0f;
    LTDescr m_changeCardColorTween;

    public bool m_needChangeUpperCardImageThenOpenFromDeck = true;
    public bool m_undoCard;
    public bool m_wasTakedCardFromGameBoardThenThisCardTurnFromDeckToUpper;

    public void Init(GameBoard gameBoard, GameDeck gameDeck)
    {
        m_gameBoard = gameBoard;
        m_gameDeck = gameDeck;
        m_cardImage = transform.Find("card_image").gameObject.GetComponent<Image>();
        GetComponent<Animator>().speed = Globals.gGamePlaySpeedMult;
    }

    public void SetCardImageColor(float color, bool smooth = true)
    {
        // If the target is unchanged there is nothing to do, even when a tween toward that target
        // is still running.
        if (m_cardImageColor == color)
            return;

        // A running tween is cancelled so that two tweens never write the image colour at the same
        // time.
        if (m_changeCardColorTween != null)
        {
            LeanTween.cancel(m_changeCardColorTween.id);
            m_changeCardColorTween = null;
        }

        float fromVal = m_cardImageColor;
        m_cardImageColor = color;
        if (! smooth)
        {
            m_cardImage.color = new Color(color, color, color, 1.0f);
        }
        else
        {
            m_changeCardColorTween = LeanTween.value(fromVal, color, 0.5f).setOnUpdate((float valueNow) =>
            {
                m_cardImage.color = new Color(valueNow, valueNow, valueNow, 1.0f);
            }).setOnComplete(() =>
            {
                m_changeCardColorTween = null;
            });
        }
    }

    public void ChangeImageToOpened()
    {
        m_cardImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit(m_cardNameAndSuit);
    }

    public void ChangeImageToClosed()
    {
        // A wild joker keeps its face image even when it is closed.
        if (m_cardNameAndSuit != "joker_wild") {
            m_cardImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit("card_closed");
        }
        else {
            m_cardImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit("joker_wild");
        }

    }

    public void FinalCaruselAnimFinished()
    {
        m_gameBoard.DeckCardFinalCaruselAnimFinished();
    }

    public void MakeDeckCardHitLightningAction()
    {
        m_gameBoard.MakeBoosterReplaceCardsAction();
    }

    public void OpenCardAnimFinished()
    {
        m_gameDeck.CardFromDeckOpened(gameObject, m_cardNameAndSuit);
    }

    public void AdditionCardStartFly()
    {
        // Turns on the card image child, which may be inactive before the card starts to fly.
        var objCardImage = gameObject.transform.Find("card_image");
        objCardImage.gameObject.SetActive(true);
    }

    public void CloseCardAnimFinished()
    {
        m_gameDeck.UndoCardFromDeckEndFly(gameObject);
    }
}
