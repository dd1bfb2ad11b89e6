// Texts: the game's own text manager reads data/game_texts_en and finds the ids of the first screens.
using Xunit;

public class TextsTests
{
    [Fact]
    public void FirstScreensFindTheirTexts()
    {
        Globals.gLangPostfix = "_en";
        GameTextManager texts = new GameTextManager();
        // tap text, skip-tutorial dialog, level 1 tutorial, hearts HUD, a loading tip
        foreach (int id in new[] { 15, 814, 816, 47, 815, 300, 301, 302, 16, 1, 100 })
            Assert.False(string.IsNullOrEmpty(texts.GetGameText(id)), "text " + id);
        Assert.Equal("in 24 hours", string.Format(texts.GetGameText(22), 24));
        // MapBoard and TaskDialog glue the time units straight to the next number
        Assert.Equal("2 d 05 h ", "2 " + texts.GetGameText(720) + "05 " + texts.GetGameText(723));
    }
}
