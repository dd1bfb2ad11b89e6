/*
 * Starts the game through GameSession, once with no saved values and once with a saved level, then
 * checks the active board, the UI objects, the HUD texts and the profile file. Each session sits
 * in a using block, so it ends with its test.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewPlayerStartsInLevelOneWithTheSkipTutorialDialog()
    {
        // No saved values are passed, so the session starts as a first launch.
        using (GameSession game = new GameSession())
        {
            Assert.IsType<LoadingBoard>(Globals.gGameApp.m_board);
            Assert.NotNull(game.Find("Splash"));
            game.Do("wait 10");
            Assert.IsType<GameBoard>(Globals.gGameApp.m_board);
            // A new player lands on map backdrop 1 and game board 1.
            Assert.Equal((1, 1), (Globals.gMapBackdId, Globals.gGameBoardId));
            Assert.NotNull(game.Find("star_panel(Clone)"));
            Assert.NotNull(game.Find("skip_tutor_and_levels(Clone)"));
            Assert.True(File.Exists(Path.Combine(game.DataDir, "profile.xml")));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void ReturningPlayerStartsOnTheMapWithHeartsAndCoins()
    {
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            game.Do("wait 6");
            Assert.IsType<MapBoard>(Globals.gGameApp.m_board);
            Assert.Equal("5", game.Find("hud_top_hearts(Clone)").transform.Find("text_label_count").GetComponent<Text>().text);
            Assert.Equal("50", game.Find("hud_top_coins(Clone)").transform.Find("text_label").GetComponent<Text>().text);
            // The saved value "3" for lr_1_1 appears as three star_ children on the level icon.
            Assert.Equal(3, game.Find("level_icon_button(Clone)").transform.Cast<Transform>().Count(t => t.name.StartsWith("star_")));
            Assert.Empty(game.Exceptions);
        }
    }
}
