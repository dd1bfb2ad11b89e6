using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The map screen's jobs, each run from the host as a player runs it.</summary>
public class MapTests
{
    /// <summary>Profile flags: every level of these locations won with three stars.</summary>
    static (string, string)[] Won(int fromBack, int toBack, params (string, string)[] more)
    {
        List<(string, string)> flags = new List<(string, string)>();
        for (int back = fromBack; back <= toBack; back++)
        {
            for (int level = 1; level <= CommonFunctions.GetLevelsInLocationCount(back); level++) flags.Add(("lr_" + back + "_" + level, "3"));
        }
        flags.AddRange(more);
        return flags.ToArray();
    }

    static string Text(GameObject go, string path = "text_label")
    {
        return go.transform.Find(path).GetComponent<Text>().text;
    }

    /// <summary>The number labels of the level icons on the path (moved to the HUD layer by the map).</summary>
    static IEnumerable<Transform> LevelLabels()
    {
        return GameObject.Find("HudLayer").transform.Cast<Transform>().Where(t => t.name == "text_label" && t.gameObject.activeSelf);
    }

    /// <summary>The label nearest the middle of the screen, and how far it is from it.</summary>
    static (string level, float x) Centred()
    {
        Transform label = LevelLabels().OrderBy(t => Mathf.Abs(t.position.x)).First();
        return (label.GetComponent<Text>().text, label.position.x);
    }

    static string Location() { return GameObject.Find("BackLayerTransfered").transform.GetChild(0).name; }

    static Dialog OpenDialog(DialogTypes type) { return Globals.gGameApp.GetDialog(type); }

    [Fact]
    public void DraggingThePathSlidesTheIconsAndSnapsToTheNearest()
    {
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("lr_1_2", "2")))
        {
            game.Do("wait 6");
            Assert.Equal(("3", 0f), Centred());
            game.Do("drag 800 960 400 960");
            Assert.InRange(LevelLabels().First(t => t.GetComponent<Text>().text == "3").position.x, -410f, -390f);
            game.Do("wait 1");
            (string level, float x) = Centred();
            Assert.Equal("5", level);
            Assert.InRange(x, -1f, 1f);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheArrowsSwitchLocationAndALockedOneSaysSo()
    {
        using (GameSession game = new GameSession(Won(1, 1, ("level_chest", "1"), ("location_presentation", "2"), ("update_str", "501"))))
        {
            game.Do("wait 6");
            Assert.Equal("map_back_02", Location());
            Assert.Equal("21", Centred().level);
            game.Do("press next_location_button", "wait 2");
            Assert.Equal("map_back_01", Location());
            Assert.Equal(("20", 0f), Centred());
            game.Do("press next_location_button", "wait 2");
            Assert.Equal("map_back_02", Location());
            Assert.Empty(game.Exceptions);
        }
        using (GameSession game = new GameSession(Won(1, 1, ("update_str", "501"))))
        {
            game.Do("wait 6", "press next_location_button", "wait 1");
            Assert.Equal("map_back_01", Location());
            Assert.Equal(Globals.gGameApp.GetGameText(45), Text(OpenDialog(DialogTypes.INFO_DIALOG).gameObject));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheMapButtonOpensTheLocationPickerWhereALockedLocationSaysSo()
    {
        using (GameSession game = new GameSession(Won(1, 1, ("level_chest", "1"), ("location_presentation", "2"), ("update_str", "501"))))
        {
            game.Do("wait 6", "press hud_bottom_map", "wait 1");
            Assert.Equal(Globals.gGameApp.GetGameText(51), game.Find("location_name").GetComponent<Text>().text);
            Assert.Equal("0/60", game.Find("location_stars_count").GetComponent<Text>().text);
            game.Do("press miniature_03", "wait 2");
            Assert.Equal(Globals.gGameApp.GetGameText(44), Text(OpenDialog(DialogTypes.INFO_DIALOG).gameObject));
            game.Do("press button_ok", "wait 2", "press miniature_01", "wait 2");
            Assert.Equal("map_back_01", Location());
            Assert.False(GameObject.Find("BeforeBackLayer"));
            Assert.Equal(("20", 0f), Centred());
            Assert.Empty(game.Exceptions);
        }
    }
}
