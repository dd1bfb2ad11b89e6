using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Taps in level 1-1 as a new player who answers the skip-tutorial dialog with no: the level_1 tutorial runs.
public class InputTests
{
    static GameSession StartLevelOneTutorial()
    {
        GameSession game = new GameSession();
        game.Do("wait 8", "tap 540 300", "wait 1", "press button_no", "wait 3", "tap 540 300", "wait 2", "tap 540 300", "wait 2");
        return game;
    }

    static GameBoard Board { get { return (GameBoard)Globals.gGameApp.m_board; } }

    static Card CardOnBoard(string face) { return Board.m_cards.SingleOrDefault(c => c.m_name + "_" + c.m_suit == face); }

    static string UpperCard(GameSession game) { return game.Find("UpperCard").transform.Find("card_image").GetComponent<Image>().sprite.name; }

    [Fact]
    public void MatchingCardGoesToTheDeckAndOpensTheCardsItCovered()
    {
        using (GameSession game = StartLevelOneTutorial())
        {
            Assert.False(CardOnBoard("4_diamonds").IsOpened());
            game.Do("press 8_spades", "wait 2");
            Assert.Equal("8_spades", UpperCard(game));
            Assert.Null(CardOnBoard("8_spades"));
            Assert.True(CardOnBoard("4_diamonds").IsOpened());
            Assert.Empty(game.Exceptions);
        }
    }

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

    [Fact]
    public void DeckOpensItsNextCard()
    {
        using (GameSession game = StartLevelOneTutorial())
        {
            foreach (string face in new[] { "8_spades", "7_hearts", "6_clubs", "5_spades", "4_diamonds", "3_hearts" })
            {
                game.Do("press " + face, "wait 2");
            }
            int deckCards = Board.m_deck.GetCardsInDeckLeftCount();
            game.Do("press DecCardsCollider", "wait 2");
            Assert.Equal("9_clubs", UpperCard(game));
            Assert.Equal(deckCards - 1, Board.m_deck.GetCardsInDeckLeftCount());
            Assert.Empty(game.Exceptions);
        }
    }
}
