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
        using (GameSession game = new GameSession())
        {
            game.Do("wait 10");
            GameBoard board = Assert.IsType<GameBoard>(Globals.gGameApp.m_board);
            int levelObjects = ((TextAsset)Resources.Load("data/game_boards/loc_1/level_1")).text.Split("<Object").Length - 1;
            Card[] cards = GameObject.Find("CardsLayer").transform.Cast<Transform>().Select(t => t.GetComponent<Card>()).Where(c => c != null).ToArray();
            Assert.Equal(levelObjects, cards.Length);
            Assert.Contains(cards, c => c.IsOpened() && board.IsUpperCard(c));
            Assert.DoesNotContain(cards, c => c.IsOpened() && !board.IsUpperCard(c));
            Assert.NotEqual("card_closed", game.Find("UpperCard").transform.Find("card_image").GetComponent<Image>().sprite.name);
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
            Assert.Equal(3, game.Find("level_icon_button(Clone)").transform.Cast<Transform>().Count(t => t.name.StartsWith("star_")));
            Assert.Empty(game.Exceptions);
        }
    }
}
