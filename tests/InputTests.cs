/*
 * Starts level 1-1 as a new player going through the tutorial, then checks that a tapped card
 * which cannot be played runs the wrongClickTrigger clip and stays on the board.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Taps in level 1-1 as a new player who answers the skip-tutorial dialog with no: the level_1 tutorial runs.
public class InputTests
{
    static GameSession StartLevelOneTutorial()
    {
        // No flags are passed, so no profile is written. The taps at 540 300 move the opening
        // dialogs on, and button_no declines the skip.
        GameSession game = new GameSession();
        game.Do("wait 8", "tap 540 300", "wait 1", "press button_no", "wait 3", "tap 540 300", "wait 2", "tap 540 300", "wait 2");
        return game;
    }

    static GameBoard Board { get { return (GameBoard)Globals.gGameApp.m_board; } }

    /// <summary>
    /// Null once the card has left the board.
    /// </summary>
    static Card CardOnBoard(string face) { return Board.m_cards.SingleOrDefault(c => c.m_name + "_" + c.m_suit == face); }

    static string UpperCard(GameSession game) { return game.Find("UpperCard").transform.Find("card_image").GetComponent<Image>().sprite.name; }

    [Fact]
    public void CardThatDoesNotMatchShakesAndStays()
    {
        using (GameSession game = StartLevelOneTutorial())
        {
            game.Do("press 8_spades", "wait 2", "press 6_clubs", "wait 0.1");
            Assert.Equal("wrongClickTrigger", CardOnBoard("6_clubs").GetComponent<Animator>().CurrentClip);
            game.Do("wait 2");
            Assert.NotNull(CardOnBoard("6_clubs"));
            Assert.Equal("8_spades", UpperCard(game));
        }
    }
}
