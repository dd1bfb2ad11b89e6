/*
 * Each test reaches a dialog by playing as a returning player and presses its buttons through host
 * lines. It then checks coins, hearts, flags and the board. Labels are read by their path under
 * the dialog that GetDialog returns for a type, and the log must hold no exception at the end.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DialogTests
{
    /// <summary>
    /// Level 1-1 won with three stars, and each listed tutorial flagged as seen.
    /// </summary>
    static readonly (string, string)[] s_inLevelFlags =
    {
        ("lr_1_1", "3"), ("was_undo_tutor", "yes"), ("was_add_star_tutor", "yes"), ("was_buy_5_card_tutor", "yes"),
        ("was_show_cards_tutor", "yes"), ("was_replace_cards_tutor", "yes"), ("was_remove_cards_tutor", "yes"), ("was_mix_cards_tutor", "yes"),
    };

    static string DialogText(DialogTypes type, string path)
    {
        // This throws if no dialog of that type is open or the path is wrong, and the throw fails
        // the test.
        return Globals.gGameApp.GetDialog(type).transform.Find(path).GetComponent<Text>().text;
    }

    static void StartLevelOne(GameSession game)
    {
        game.Do("wait 5", "press level_icon_button(Clone)", "wait 2", "press button_play", "wait 15");
    }

    static void EmptyTheDeck(GameSession game)
    {
        // Draws from the deck one press at a time until the BUY_CARDS dialog opens. The bound of
        // 40 presses ends the loop if it never opens, and the assert below then fails.
        for (int i = 0; i < 40 && Globals.gGameApp.GetDialog(DialogTypes.BUY_CARDS_DIALOG) == null; i++)
        {
            game.Do("press DecCardsCollider", "wait 1");
        }
        game.Do("wait 1");
        Assert.NotNull(Globals.gGameApp.GetDialog(DialogTypes.BUY_CARDS_DIALOG));
    }

    [Fact]
    public void LevelIconOpensTheLevelStartDialogWithTheIconsNumberAndPlayStartsTheLevel()
    {
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("lr_1_20", "3"), ("lr_2_1", "3"), ("lr_2_2", "3")))
        {
            // With 1-1, 1-20, 2-1 and 2-2 won, the third icon must give a header of Level 23 and,
            // once played, board ids (2, 3).
            game.Do("wait 5", "press level_icon_button(Clone)#3", "wait 2");
            Assert.Equal("Level 23", DialogText(DialogTypes.BUY_CARDS_DIALOG, "header"));
            Assert.NotEqual("", DialogText(DialogTypes.BUY_CARDS_DIALOG, "bubble_root/bubble_text"));
            game.Do("press button_play", "wait 6");
            Assert.IsType<GameBoard>(Globals.gGameApp.m_board);
            Assert.Equal((2, 3), (Globals.gMapBackdId, Globals.gGameBoardId));
            // Starting the level takes one of the 5 hearts.
            Assert.Equal(4, game.User.m_hearts);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void PlayWithNoHeartsOpensTheHeartsDialog()
    {
        // With 200 coins and no hearts, play opens the hearts dialog instead of the level. Buying
        // fills the hearts to the maximum for 100 coins and leaves the player on the map.
        using (GameSession game = new GameSession(200, 0, ("lr_1_1", "3")))
        {
            game.Do("wait 5", "press level_icon_button(Clone)", "wait 2", "press button_play", "wait 4");
            Assert.Equal("Hearts", DialogText(DialogTypes.BUY_ITEM_DIALOG, "header"));
            game.Do("press button_buy", "wait 3");
            Assert.Equal(Globals.gMaxHeartsCount, game.User.m_hearts);
            Assert.Equal(100, game.User.m_coins);
            Assert.IsType<MapBoard>(Globals.gGameApp.m_board);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void EmptyDeckOpensTheLoseDialogAndBuyingAddsFiveCards()
    {
        using (GameSession game = new GameSession(200, 5, s_inLevelFlags))
        {
            StartLevelOne(game);
            EmptyTheDeck(game);
            // Five more cards cost the 50 the button shows: 200 - 50 = 150, and the deck then
            // holds gBuyCardsOnEndCount cards.
            Assert.Equal("50", DialogText(DialogTypes.BUY_CARDS_DIALOG, "button_buy/text_label_2"));
            game.Do("press button_buy", "wait 4");
            Assert.Null(Globals.gGameApp.GetDialog(DialogTypes.BUY_CARDS_DIALOG));
            Assert.Equal(150, game.User.m_coins);
            Assert.Equal(Globals.gBuyCardsOnEndCount, ((GameBoard)Globals.gGameApp.m_board).m_deck.GetCardsInDeckLeftCount());
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void GivingUpTheLevelCountsTheLossAndGoesBackToTheMap()
    {
        using (GameSession game = new GameSession(200, 5, s_inLevelFlags))
        {
            StartLevelOne(game);
            EmptyTheDeck(game);
            // Giving up sets level_los_sequence to "1" and spends no coins, so 200 remain after
            // returning to the map.
            game.Do("press button_give_up", "wait 2");
            Assert.Equal("1", game.User.GetFlag("level_los_sequence"));
            game.Do("press button_close", "wait 6");
            Assert.IsType<MapBoard>(Globals.gGameApp.m_board);
            Assert.Equal(200, game.User.m_coins);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void BoosterWithNoneLeftOpensTheBuyItemDialog()
    {
        using (GameSession game = new GameSession(200, 5, s_inLevelFlags))
        {
            StartLevelOne(game);
            // No show_cards booster is left, so pressing it opens the buy dialog. Buying costs 50
            // (200 - 50 = 150) and gives one booster.
            game.Do("press booster_show_cards", "wait 2");
            Assert.Equal("Show cards", DialogText(DialogTypes.BUY_ITEM_DIALOG, "header"));
            game.Do("press button_buy", "wait 3");
            Assert.Equal(150, game.User.m_coins);
            Assert.Equal(1, game.User.GetAbilitiesCount("show_cards"));
            Assert.Empty(game.Exceptions);
        }
    }
}
