/*
 * Each test starts a GameSession in its own data folder and drives the game with host lines such
 * as "wait 6". It then checks the result through Globals.gGameApp, the session's User and the
 * files the game writes. The profile comes either from flags, written with 50 coins and 5 hearts,
 * or from a callback that writes raw files first.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The app's own jobs: the profile and its backups, hearts over time, the music.
public class AppTests
{
    [Fact]
    public void BrokenProfileLoadsFromItsBackup()
    {
        GameSession game = new GameSession(dir =>
        {
            // The main profile is cut off before its tag closes, so it cannot be read, and only
            // the backup can supply the 320 coins checked below.
            File.WriteAllText(Path.Combine(dir, "profile.xml"), "<root coins=\"7\"");
            File.WriteAllText(Path.Combine(dir, "profile_backup.xml"), "<root coins=\"320\" hearts=\"5\"><flags><flag name=\"lr_1_1\" value=\"3\"/></flags></root>");
        });
        using (game)
        {
            game.Do("wait 6");
            Assert.IsType<MapBoard>(Globals.gGameApp.m_board);
            Assert.Equal(320, game.User.m_coins);
            // Loading from the backup must also be reported as the analytics event
            // load_from_backup.
            Assert.Contains("load_from_backup", DevToDev.Analytics.Events);
        }
    }

    [Fact]
    public void ProfileIsSavedWithItsBackup()
    {
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            game.Do("wait 6");
            // The session starts with 50 coins, so adding 25 must reach the file as 75 once the
            // wait of 65 has let the game write the profile.
            game.User.AddCoins(25);
            game.Do("wait 65");
            string profile = File.ReadAllText(Path.Combine(game.DataDir, "profile.xml"));
            Assert.Contains("coins=\"75\"", profile);
            // Either backup file name satisfies the test.
            Assert.True(File.Exists(Path.Combine(game.DataDir, "profile_backup.xml")) || File.Exists(Path.Combine(game.DataDir, "profile_backup_2.xml")));
        }
    }

    [Fact]
    public void HeartsRefillOverTime()
    {
        // Three hearts with time_to_heart at 4: after the wait of 6 one heart has come back,
        // making 4.
        GameSession game = new GameSession(dir => File.WriteAllText(Path.Combine(dir, "profile.xml"),
            "<root coins=\"50\" hearts=\"3\" time_to_heart=\"4\"><flags><flag name=\"lr_1_1\" value=\"3\"/></flags></root>"));
        using (game)
        {
            game.Do("wait 6");
            Assert.Equal(4, game.User.m_hearts);
            // The extra wait gives the top HUD time to show the new count.
            game.Do("wait 1");
            Assert.Equal("4", game.Find("hud_top_hearts(Clone)").transform.Find("text_label_count").GetComponent<Text>().text);
        }
    }

    [Fact]
    public void MusicPlaysThemesOneAfterAnotherNeverTheSameTwice()
    {
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            AudioSource music = Globals.gGameApp.GetComponent<AudioSource>();
            // After 12 a theme clip plays, and after 36 more a different theme plays, so a theme
            // must not follow itself.
            game.Do("wait 12");
            Assert.True(music.isPlaying);
            string first = music.clip.name;
            Assert.StartsWith("theme_", first);
            game.Do("wait 36");
            Assert.StartsWith("theme_", music.clip.name);
            Assert.NotEqual(first, music.clip.name);
        }
    }

    [Fact]
    public void LevelLoadsBehindTheFadeWithATip()
    {
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            game.Do("wait 5", "press level_icon_button(Clone)#2", "wait 2", "press button_play", "wait 2.5");
            string tip = game.Find("GlobalFade").transform.Find("tips_text").GetComponent<Text>().text;
            // The tip must be one of the game texts 100 to 112, that is 13 ids from 100, and the
            // fade must be fully opaque while the level loads.
            Assert.Contains(tip, Enumerable.Range(100, 13).Select(id => Globals.gGameApp.GetGameText(id)));
            Assert.Equal(1, game.Find("GlobalFade").GetComponent<CanvasGroup>().alpha);
            game.Do("wait 6");
            Assert.IsType<GameBoard>(Globals.gGameApp.m_board);
            Assert.Equal(0, Globals.gGameApp.Fade.GetComponent<CanvasGroup>().alpha);
        }
    }
}
