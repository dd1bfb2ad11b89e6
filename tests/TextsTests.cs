// Texts: a new player's first level reads every text it shows from data/game_texts_en.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TextsTests
{
    static IEnumerable<string> DialogTexts()
    {
        return Engine.AllObjects(true).Where(o => o.activeInHierarchy && o.transform.root.name == "DialogsLayer")
            .Select(o => o.GetComponent<Text>()).Where(t => t != null).Select(t => t.text);
    }

    [Fact]
    public void FirstLevelDialogsShowRealTexts()
    {
        using (GameSession game = new GameSession())
        {
            List<string> shown = new List<string>();
            game.Do("wait 8");
            shown.AddRange(DialogTexts());
            game.Do("tap 540 300", "wait 1");
            shown.AddRange(DialogTexts());
            game.Do("press button_no", "wait 3");
            foreach (string step in new[] { "tap 540 300", "tap 540 300", "press 8_spades", "press 7_hearts", "press 6_clubs", "press 5_spades", "press 4_diamonds", "press 3_hearts", "press DecCardsCollider", "press 10_diamonds", "press jack_hearts" })
            {
                shown.AddRange(DialogTexts());
                game.Do(step, "wait 2");
            }
            game.Do("wait 6");
            shown.AddRange(DialogTexts());
            Assert.NotNull(Globals.gGameApp.GetDialog(DialogTypes.WIN_DIALOG));
            Assert.DoesNotContain(game.Log, l => l.Contains("Text not found"));
            Assert.DoesNotContain(shown, t => t == "");
            Assert.Contains(Globals.gGameApp.GetGameText(814), shown);
        }
    }
}
