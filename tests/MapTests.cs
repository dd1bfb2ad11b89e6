/*
 * Drives the map screen through a GameSession built from profile flags, then waits, presses, drags
 * or taps and reads labels, dialogs, profile flags and globals. WonUpTo builds most profiles, and
 * NoStarterOffer is appended where an offer would otherwise open on its own. ReturnFromWonLevel
 * stands in for the game board: it writes Globals.gLastLevelInfo and the result, then reloads the
 * map, so the map's return logic runs without a level being played. Centred and AssertCentred find
 * the active level label closest to x 0 under HudLayer, which is where the map puts the level it
 * shows. Dialogs are looked up through GetDialog, which gives null when that dialog is not open.
 * One test plays a real level from the map, and GameTask is also checked directly without a
 * session.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The map screen's jobs, each run from the host as a player runs it.</summary>
public class MapTests
{
    /// <summary>Profile flags: every level up to this one won with three stars, and more flags.</summary>
    static (string, string)[] WonUpTo(int lastBack, int lastLevel, params (string, string)[] more)
    {
        // WonUpTo(2, 9) yields every level of location 1, its count taken from
        // GetLevelsInLocationCount(1), then lr_2_1 to lr_2_9, each "3". A lastBack of 0 yields
        // only the extra flags.
        List<(string, string)> flags = new List<(string, string)>();
        for (int back = 1; back <= lastBack; back++)
        {
            // Locations before the last count all their levels; the last stops at lastLevel.
            int levels = back < lastBack ? CommonFunctions.GetLevelsInLocationCount(back) : lastLevel;
            for (int level = 1; level <= levels; level++) flags.Add(("lr_" + back + "_" + level, "3"));
        }
        // The extra flags come after the won levels.
        flags.AddRange(more);
        return flags.ToArray();
    }

    /// <summary>The starter offer was shown before, so no offer comes by itself (it would after level 2-5).</summary>
    static readonly (string, string) NoStarterOffer = ("last_enabled_offer", "com.ixlera.solitaire2018starter");

    /// <summary>
    /// A missing child makes Find return null, so the GetComponent call throws rather than
    /// returning an empty text.
    /// </summary>
    static string Text(GameObject go, string path = "text_label")
    {
        return go.transform.Find(path).GetComponent<Text>().text;
    }

    /// <summary>
    /// Only for a dialog expected to be open: a closed one gives null and the gameObject access
    /// throws.
    /// </summary>
    static string DialogText(DialogTypes type, string path = "text_label") { return Text(OpenDialog(type).gameObject, path); }

    /// <summary>
    /// Counts direct children whose name starts with star_; deeper children are not counted.
    /// </summary>
    static int StarsOn(GameObject levelIcon) { return levelIcon.transform.Cast<Transform>().Count(t => t.name.StartsWith("star_")); }

    /// <summary>The number labels of the level icons on the path (moved to the HUD layer by the map).</summary>
    static IEnumerable<Transform> LevelLabels()
    {
        // Only active children named text_label directly under HudLayer count, in child order.
        return GameObject.Find("HudLayer").transform.Cast<Transform>().Where(t => t.name == "text_label" && t.gameObject.activeSelf);
    }

    /// <summary>The label nearest the middle of the screen, and how far it is from it.</summary>
    static (string level, float x) Centred()
    {
        // Orders by distance from x 0; First throws when no label is active.
        Transform label = LevelLabels().OrderBy(t => Mathf.Abs(t.position.x)).First();
        return (label.GetComponent<Text>().text, label.position.x);
    }

    /// <summary>That level's icon sits in the middle (to the pixel that the path's whole-pixel step leaves).</summary>
    static void AssertCentred(string level)
    {
        Assert.Equal(level, Centred().level);
        // The range allows one unit either side of 0.
        Assert.InRange(Centred().x, -1f, 1f);
    }

    /// <summary>
    /// The first child of BackLayerTransfered is named after the loaded background, e.g.
    /// map_back_02.
    /// </summary>
    static string Location() { return GameObject.Find("BackLayerTransfered").transform.GetChild(0).name; }

    /// <summary>What GameBoard does for a level: notes the level and its result when it starts, saves the
    /// stars when it is won, and goes back to the map.</summary>
    static void ReturnFromWonLevel(GameSession game, int back, int level, int stars)
    {
        Globals.gLastLevelInfo.m_mapBackId = back;
        Globals.gLastLevelInfo.m_levelId = level;
        // The old result has to be read before LevelFinsihed stores the new one; a negative result
        // becomes 0. The chest test shows the effect: level 1-1 going from 1 to 3 stars adds 2 to
        // the chest.
        Globals.gLastLevelInfo.m_prevResult = System.Math.Max(0, game.User.GetLevelResult(back, level));
        game.User.LevelFinsihed(back, level, stars);
        // Reloading the map scene is what runs the map's handling of the returned level.
        Globals.gGameApp.StartLoadScene("map");
    }

    static Dialog OpenDialog(DialogTypes type) { return Globals.gGameApp.GetDialog(type); }

    [Fact]
    public void DraggingThePathSlidesTheIconsAndSnapsToTheNearest()
    {
        // With 1-1 won and 1-2 played, the map opens centred on level 3.
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("lr_1_2", "2")))
        {
            game.Do("wait 6");
            AssertCentred("3");
            // The 400-pixel drag leaves icon 3 about 400 units right of the middle while the
            // finger is held, as the range 390 to 410 checks.
            game.Do("drag 540 380 940 380"); // the finger goes down on icon 3, which slides along under it
            Assert.InRange(LevelLabels().First(t => t.GetComponent<Text>().text == "3").position.x, 390f, 410f);
            // After release the path settles on level 1, and the tap on its number opens the
            // buy-cards dialog and sets gGameBoardId to 1.
            game.Do("wait 1");
            AssertCentred("1");
            Assert.Null(OpenDialog(DialogTypes.BUY_CARDS_DIALOG));
            game.Do("tap 540 359", "wait 2"); // a tap on the centred icon's number
            Assert.Equal(1, Globals.gGameBoardId);
            Assert.NotNull(OpenDialog(DialogTypes.BUY_CARDS_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheArrowsSwitchLocationAndALockedOneSaysSo()
    {
        // With these flags the map opens on the second background centred on 21, the arrow goes to
        // the first centred on 20, and a second press returns.
        using (GameSession game = new GameSession(WonUpTo(1, 20, ("level_chest", "1"), ("location_presentation", "2"), ("update_str", "501"))))
        {
            game.Do("wait 6");
            Assert.Equal("map_back_02", Location());
            AssertCentred("21");
            game.Do("press next_location_button", "wait 2");
            Assert.Equal("map_back_01", Location());
            AssertCentred("20");
            game.Do("press next_location_button", "wait 2");
            Assert.Equal("map_back_02", Location());
            Assert.Empty(game.Exceptions);
        }
        // Without level_chest and location_presentation the arrow leaves the first background in
        // place and shows info text 45.
        using (GameSession game = new GameSession(WonUpTo(1, 20, ("update_str", "501"))))
        {
            game.Do("wait 6", "press next_location_button", "wait 1");
            Assert.Equal("map_back_01", Location());
            Assert.Equal(Globals.gGameApp.GetGameText(45), DialogText(DialogTypes.INFO_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheMapButtonOpensTheLocationPickerWhereALockedLocationSaysSo()
    {
        using (GameSession game = new GameSession(WonUpTo(1, 20, ("level_chest", "1"), ("location_presentation", "2"), ("update_str", "501"))))
        {
            // The picker first shows text 51 with 0/60 stars; dragging left brings the next
            // miniature, with text 52 for its name and text 48 in place of a star count.
            game.Do("wait 6", "press hud_bottom_map", "wait 1");
            Assert.Equal(Globals.gGameApp.GetGameText(51), game.Find("location_name").GetComponent<Text>().text);
            Assert.Equal("0/60", game.Find("location_stars_count").GetComponent<Text>().text);
            game.Do("drag 700 960 300 960", "wait 2");
            Assert.Equal(Globals.gGameApp.GetGameText(52), game.Find("location_name").GetComponent<Text>().text);
            Assert.Equal(Globals.gGameApp.GetGameText(48), game.Find("location_stars_count").GetComponent<Text>().text);
            Assert.Null(OpenDialog(DialogTypes.INFO_DIALOG));
            // miniature_03 only shows info text 44; after it is closed, miniature_01 loads the
            // first background centred on 20 and the picker is gone.
            game.Do("press miniature_03", "wait 2");
            Assert.Equal(Globals.gGameApp.GetGameText(44), DialogText(DialogTypes.INFO_DIALOG));
            game.Do("press button_ok", "wait 2", "press miniature_01", "wait 2");
            Assert.Equal("map_back_01", Location());
            // Assert.False on a GameObject uses Unity's object-to-bool conversion, which is false
            // when the object is null or destroyed.
            Assert.False(GameObject.Find("BeforeBackLayer"));
            AssertCentred("20");
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void LevelIconsShowTheStarsWonAndALevelPastTheOpenOnesSaysSo()
    {
        // Icons 1 to 4 must carry 3, 1, 0 and 0 stars, icon 3 carries the active-level marker, and
        // pressing icon 4 gives info text 31.
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("lr_1_2", "1")))
        {
            game.Do("wait 6");
            int[] stars = Enumerable.Range(1, 4).Select(k => StarsOn(game.Find("level_icon_button(Clone)#" + k))).ToArray();
            Assert.Equal(new[] { 3, 1, 0, 0 }, stars);
            Assert.NotNull(game.Find("level_icon_button(Clone)#3").transform.Find("active_level(Clone)"));
            game.Do("press level_icon_button(Clone)#4", "wait 1");
            Assert.Equal(Globals.gGameApp.GetGameText(31), DialogText(DialogTypes.INFO_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void ReturningFromAWonLevelFliesTheStarsToTheChestMovesOnAndOpensTheNextDialogs()
    {
        // Level 1-12 comes back with 3 stars over a chest of 4, and m_timeToFreeSpin is 0 to show
        // that the roulette still does not open in its place.
        using (GameSession game = new GameSession(WonUpTo(1, 11, ("chest_stars", "4"))))
        {
            game.Do("wait 6");
            game.User.m_timeToFreeSpin = 0;
            ReturnFromWonLevel(game, 1, 12, 3);
            // Two seconds in, the stars are still in flight: the chest reads 4/20 and the path
            // still shows 12.
            game.Do("wait 2");
            Assert.Equal("4/20", Text(game.Find("map_chest(Clone)")));
            AssertCentred("12");
            // Three seconds later the 3 new stars have landed, 4 + 3 = 7, the rate dialog is open,
            // and one more second moves the path to 13.
            game.Do("wait 3");
            Assert.Equal("7/20", Text(game.Find("map_chest(Clone)")));
            Assert.Equal(3, StarsOn(game.Find("level_icon_button(Clone)#12")));
            Assert.NotNull(OpenDialog(DialogTypes.RAIT_DIALOG));
            Assert.Null(OpenDialog(DialogTypes.ROULETTE_DIALOG));
            game.Do("wait 1");
            AssertCentred("13");
            Assert.Empty(game.Exceptions);
            // Closing the rate dialog brings the buy-cards dialog for level 1-13.
            game.Do("press button_exit", "wait 4");
            Assert.NotNull(OpenDialog(DialogTypes.BUY_CARDS_DIALOG));
            Assert.Equal((1, 13), (Globals.gMapBackdId, Globals.gGameBoardId));
        }
    }

    [Fact]
    public void ALevelPlayedAndWonFromTheMapBringsItsStarsBackAndOffersTheNext()
    {
        using (GameSession game = new GameSession(("lr_1_1", "1"), ("was_undo_tutor", "yes"), ("was_add_star_tutor", "yes"), ("was_buy_5_card_tutor", "yes"), ("was_combo_tutor", "yes"),
            ("was_task_tutor", "yes"), ("task_info", "cssc_1_0_100_5_3000")))
        {
            // Plays level 1 for real: the map, the level dialog, then the board.
            game.Do("wait 6", "press level_icon_button(Clone)", "wait 2", "press button_play", "wait 12");
            GameBoard board = (GameBoard)Globals.gGameApp.m_board;
            // The spades and clubs are counted before play, because the assertions expect the
            // running task to count exactly these cards.
            int black = board.m_cards.Count(c => c.m_suit == "spades" || c.m_suit == "clubs");
            Globals.gGameBoardCheatsEnabled = true; // the game's own cheat: any open card matches the deck card
            // At most 80 presses: the first open upper card if there is one, else the deck; cheats
            // make every such card match.
            for (int i = 0; i < 80 && board.m_cards.Count > 0; i++)
            {
                Card card = board.m_cards.FirstOrDefault(c => c.IsOpened() && board.IsUpperCard(c));
                game.Do(card == null ? "press DecCardsCollider" : "press " + card.m_name + "_" + card.m_suit, "wait 0.5");
            }
            // Back on the map the chest reads 0/20 until the stars arrive; level 1 went from 1 to
            // 3 stars, so 2 arrive and it reads 2/20.
            game.Do("wait 12", "press button_continue", "wait 3");
            Assert.IsType<MapBoard>(Globals.gGameApp.m_board);
            Assert.Equal("0/20", Text(game.Find("map_chest(Clone)")));
            game.Do("wait 5");
            Assert.Equal(3, game.User.GetLevelResult(1, 1));
            Assert.Equal("2/20", Text(game.Find("map_chest(Clone)")));
            Assert.Equal(3, StarsOn(game.Find("level_icon_button(Clone)#1")));
            AssertCentred("2");
            Assert.NotNull(OpenDialog(DialogTypes.BUY_CARDS_DIALOG));
            Assert.Equal(2, Globals.gGameBoardId);
            // Keeps the task check meaningful: at least 2 black cards must have been taken.
            Assert.InRange(black, 2, 100);
            Assert.Equal(black, Globals.gActiveTask.m_have);
            // The bar width is expected at 216 times black over 100, e.g. 20 black cards give
            // 43.2, with a tolerance of 1.
            Assert.Equal(216f * black / 100, game.Find("task_button(Clone)").transform.Find("progress").GetComponent<RectTransform>().sizeDelta.x, 1);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheChestBelowTwentyStarsSaysSoAndAtTwentyOpensAndGivesItsPrize()
    {
        // At 19 stars a chest press gives info text 32; at 20 the chest plays chest_charged, opens
        // the chest dialog, and its prize raises coins above 50 while the chest resets to 0.
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("chest_stars", "19")))
        {
            game.Do("wait 6");
            Assert.Equal("19/20", Text(game.Find("map_chest(Clone)")));
            game.Do("press map_chest(Clone)", "wait 1");
            Assert.Equal(Globals.gGameApp.GetGameText(32), DialogText(DialogTypes.INFO_DIALOG));
            Assert.Empty(game.Exceptions);
        }
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("chest_stars", "20")))
        {
            game.Do("wait 6");
            Assert.Equal("chest_charged", game.Find("chest_root").GetComponent<Animator>().CurrentClip);
            game.Do("press map_chest(Clone)", "wait 1");
            Assert.NotNull(OpenDialog(DialogTypes.CHEST_DIALOG));
            game.Do("wait 1", "press button_ok", "wait 3");
            Assert.True(game.User.m_coins > 50);
            Assert.Equal(0, game.User.GetChestStarsCount());
            Assert.Equal("0/20", Text(game.Find("map_chest(Clone)")));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheTimedTaskGrowsFromLevelsPaysWhenDoneAndANewOneStarts()
    {
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("lr_1_2", "2"), ("lr_2_10", "3"), ("was_task_tutor", "yes"), ("task_info", "cs_1_8_10_5_3000")))
        {
            // The task dialog first shows 8/10 progress and text 810 filled with 10.
            game.Do("wait 6", "press task_button(Clone)", "wait 2");
            TaskDialog dialog = (TaskDialog)OpenDialog(DialogTypes.TASK_DIALOG);
            Assert.Equal("8/10", Text(dialog.gameObject, "text_label_progress"));
            Assert.Equal(string.Format(Globals.gGameApp.GetGameText(810), 10), Text(dialog.gameObject, "bubble_root/bubble_text"));
            game.Do("press button_ok", "wait 2");
            // After level 1-3 is won with 3 stars the bar is at its full 216 width and the task
            // dialog has opened by itself with header 802 and button text 34.
            ReturnFromWonLevel(game, 1, 3, 3);
            game.Do("wait 6");
            Assert.Equal(216f, game.Find("task_button(Clone)").transform.Find("progress").GetComponent<RectTransform>().sizeDelta.x, 1);
            dialog = (TaskDialog)OpenDialog(DialogTypes.TASK_DIALOG);
            Assert.Equal(Globals.gGameApp.GetGameText(802), Text(dialog.gameObject, "header"));
            Assert.Equal(Globals.gGameApp.GetGameText(34), Text(dialog.gameObject, "button_ok/text_label"));
            // Accepting pays out to 55 coins, shown in the HUD, and a new task starts at
            // difficulty 2, of a type other than COLLECT_STARS, with nothing counted.
            game.Do("press button_ok", "wait 3");
            Assert.Equal(55, game.User.m_coins);
            Assert.Equal("55", Text(game.Find("hud_top_coins(Clone)")));
            Assert.Equal(2, Globals.gActiveTask.m_difficulty);
            Assert.NotEqual(GameTaskType.COLLECT_STARS, Globals.gActiveTask.m_type);
            Assert.Equal(0, Globals.gActiveTask.m_have);
            Assert.NotNull(game.Find("task_button(Clone)"));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheAdventureButtonFadesToTheAdventureWithItsLevelsAndTimer()
    {
        (string, string)[] profile = WonUpTo(4, 10, ("was_adv_tutor", "yes"), ("was_task_tutor", "yes"), ("update_str", "501"), NoStarterOffer);
        // Four locations won up to 4-10 open the fourth background with an adventure button
        // reading 721 and a text starting with "1 ", text 720 and "23".
        using (GameSession game = new GameSession(profile))
        {
            game.Do("wait 6");
            Assert.Equal("map_back_04", Location());
            GameObject button = game.Find("adventure_button(Clone)");
            Assert.Equal(Globals.gGameApp.GetGameText(721), Text(button, "text_label_header"));
            Assert.StartsWith("1 " + Globals.gGameApp.GetGameText(720) + "23", Text(button));
            // The button moves to map_back_1000 with six level labels and a dragon icon, and its
            // header becomes 722.
            game.Do("press adventure_button(Clone)", "wait 2");
            Assert.Equal("map_back_1000", Location());
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, LevelLabels().Select(t => t.GetComponent<Text>().text));
            Assert.NotNull(game.Find("level_dragon_icon_button(Clone)"));
            Assert.Equal(Globals.gGameApp.GetGameText(722), Text(button, "text_label_header"));
            Assert.Equal("yes", game.User.GetFlag("was_adv_tutor"));
            // The dragon gives info text 27; pressing the button again returns to the fourth
            // background.
            game.Do("press level_dragon_icon_button(Clone)", "wait 1");
            Assert.Equal(Globals.gGameApp.GetGameText(27), DialogText(DialogTypes.INFO_DIALOG));
            game.Do("wait 1", "press button_ok", "wait 2", "press adventure_button(Clone)", "wait 2");
            Assert.Equal("map_back_04", Location());
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheOfferButtonShowsTheOfferAndOpensTheStore()
    {
        (string, string)[] profile = WonUpTo(1, 15, ("update_str", "400"), ("active_offer", "com.ixlera.solitaire2018starter|3000"));
        // The update dialog comes first here, so button_ok closes it, and neither it nor the store
        // remains open.
        using (GameSession game = new GameSession(profile))
        {
            game.Do("wait 6");
            GameObject button = game.Find("offer_button(Clone)");
            Assert.Equal(Globals.gGameApp.GetGameText(520), Text(button, "text_label_header"));
            // The button's timer text is expected to start with "49:".
            Assert.StartsWith("49:", Text(button));
            game.Do("press button_ok", "wait 2");
            Assert.Null(OpenDialog(DialogTypes.UPDATE_INFO_DIALOG));
            Assert.Null(OpenDialog(DialogTypes.STORE_DIALOG));
            game.Do("press offer_button(Clone)", "wait 1");
            Assert.NotNull(OpenDialog(DialogTypes.STORE_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheRouletteSpinsFreeThenForThirtyCoinsAndGivesThePrize()
    {
        // Fifteen hearts keep the hearts off the wheel and only the mix booster is open: the prize is known.
        using (GameSession game = new GameSession(100, 15, ("lr_1_1", "3"), ("was_mix_cards_tutor", "yes")))
        {
            // Zeroing m_timeToFreeSpin makes the next spin free, and the button reads text 592.
            game.Do("wait 6");
            game.User.m_timeToFreeSpin = 0;
            game.Do("wait 1");
            Assert.Equal(Globals.gGameApp.GetGameText(592), Text(game.Find("roulette_button(Clone)")));
            game.Do("press roulette_button(Clone)", "wait 2");
            Assert.Equal(Globals.gGameApp.GetGameText(591), Text(game.Find("button_spin"), "text_label_2"));
            // The free spin keeps coins at 100, gives one mix booster and recharges the free spin
            // to within 10 seconds of gFreeSpinChargeTime.
            game.Do("press button_spin", "wait 8");
            Assert.Equal(100, game.User.m_coins);
            Assert.Equal(1, game.User.GetIntFlag("mix_cards"));
            Assert.InRange(game.User.m_timeToFreeSpin, Globals.gFreeSpinChargeTime - 10, Globals.gFreeSpinChargeTime);
            game.Do("wait 1");
            // The next spin costs 30: 100 - 30 = 70 coins and a second mix booster.
            Assert.Equal("30", Text(game.Find("button_spin"), "text_label_2"));
            Assert.NotNull(game.Find("free_spin_text(Clone)"));
            game.Do("press button_spin", "wait 8");
            Assert.Equal(70, game.User.m_coins);
            Assert.Equal(2, game.User.GetIntFlag("mix_cards"));
            game.Do("press button_close", "wait 2");
            Assert.Null(OpenDialog(DialogTypes.ROULETTE_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void OptionsToggleMusicAndSoundSavedInTheProfileAndApplied()
    {
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            game.Do("wait 6", "press hud_bottom_options", "wait 2");
            // The options opened from the map have no button_to_map.
            Assert.False(game.Find("button_to_map"));
            Assert.Equal("option_music", game.Find("button_music").GetComponent<Image>().sprite.name);
            game.Do("press button_music", "wait 1", "press button_sound", "wait 1");
            Assert.Equal("option_music_disabled", game.Find("button_music").GetComponent<Image>().sprite.name);
            Assert.Equal("option_sound_disabled", game.Find("button_sound").GetComponent<Image>().sprite.name);
            // The first AudioSource on GameApp is taken as the music; the dialog sound is found by
            // its clip name.
            AudioSource[] sources = GameObject.Find("GameApp").GetComponents<AudioSource>();
            AudioSource music = sources[0], dialogSound = sources.Single(s => s.clip != null && s.clip.name == "show_dialog");
            Assert.Equal((0f, 0f), (music.volume, dialogSound.volume));
            // Both volumes are saved to profile.xml as "0" as soon as they are toggled.
            XElement saved = XElement.Load(Path.Combine(game.DataDir, "profile.xml"));
            Assert.Equal(("0", "0"), ((string)saved.Attribute("music_volume"), (string)saved.Attribute("sounds_volume")));
            // Turning music back on and closing saves "0.8" and raises the music volume above 0.
            game.Do("press button_music", "wait 1", "press button_close", "wait 2");
            Assert.True(music.volume > 0);
            Assert.Equal("0.8", (string)XElement.Load(Path.Combine(game.DataDir, "profile.xml")).Attribute("music_volume"));
            Assert.Null(OpenDialog(DialogTypes.OPTIONS_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void MoreGamesComesEveryTenStartsAndItsButtonsOpenTheStorePages()
    {
        // A counter of 9 brings the more-games dialog on this start and resets the counter to 0.
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("after_more_games", "9")))
        {
            game.Do("wait 6");
            Assert.Equal(Globals.gGameApp.GetGameText(20), DialogText(DialogTypes.MORE_GAMES_DIALOG, "ribbon/ribbon_text"));
            Assert.Equal(0, game.User.GetIntFlag("after_more_games"));
            // button_mahjong logs a store URL and sets more_games_click_mahjong.
            game.Do("press button_mahjong", "wait 1");
            Assert.Contains("log: OpenURL: http://play.google.com/store/apps/details?id=com.ixlera.mahjong", game.Log);
            Assert.Equal("yes", game.User.GetFlag("more_games_click_mahjong"));
            game.Do("press button_ok", "wait 2");
            Assert.Null(OpenDialog(DialogTypes.MORE_GAMES_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void RateOpensTheStorePageForFourOrFiveStarsAndOffersContactBelow()
    {
        (string, string)[] profile = WonUpTo(1, 11);
        // Level 1-12 won brings the rate dialog; 5 stars open the store page, set was_rate and
        // close it.
        using (GameSession game = new GameSession(profile))
        {
            game.Do("wait 6");
            ReturnFromWonLevel(game, 1, 12, 3);
            game.Do("wait 6", "press rate_5", "wait 3");
            Assert.Equal("yes", game.User.GetFlag("was_rate"));
            Assert.Contains("log: OpenURL: http://play.google.com/store/apps/details?id=com.ixlera.solitaire2018", game.Log);
            Assert.Null(OpenDialog(DialogTypes.RAIT_DIALOG));
            Assert.Empty(game.Exceptions);
        }
        // 2 stars instead show text 24 and open no URL; button_contact then opens a mailto URL and
        // closes the dialog.
        using (GameSession game = new GameSession(profile))
        {
            game.Do("wait 6");
            ReturnFromWonLevel(game, 1, 12, 3);
            game.Do("wait 6", "press rate_2", "wait 3");
            Assert.Equal(Globals.gGameApp.GetGameText(24), DialogText(DialogTypes.RAIT_DIALOG, "bubble_root/bubble_text"));
            Assert.DoesNotContain(game.Log, l => l.StartsWith("log: OpenURL"));
            game.Do("press button_contact", "wait 2");
            Assert.Contains(game.Log, l => l.StartsWith("log: OpenURL: mailto:"));
            Assert.Null(OpenDialog(DialogTypes.RAIT_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheNotificationRequestComesAfterLevelTenOfLocationTwoAndTurnsThemOn()
    {
        (string, string)[] profile = WonUpTo(2, 9, ("notiff_enabled", "no"), ("was_task_tutor", "yes"), NoStarterOffer);
        // With notifications off, returning from level 2-10 brings the request with text 46; yes
        // sets the flag and enables push notifications.
        using (GameSession game = new GameSession(profile))
        {
            game.Do("wait 6");
            ReturnFromWonLevel(game, 2, 10, 3);
            game.Do("wait 6");
            Assert.Equal(Globals.gGameApp.GetGameText(46), DialogText(DialogTypes.NOTIFICATION_REQUEST_DIALOG));
            game.Do("press button_yes", "wait 2");
            Assert.Equal("yes", game.User.GetFlag("notiff_enabled"));
            Assert.True(DevToDev.PushManager.PushNotificationsEnabled);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void UpdateInfoComesOnceAfterLevelFifteen()
    {
        (string, string)[] profile = WonUpTo(1, 15, ("update_str", "400"));
        // With update_str 400, won levels up to 1-15 bring update text 501 and the flag becomes
        // "501", so the dialog will not come again.
        using (GameSession game = new GameSession(profile))
        {
            game.Do("wait 6");
            Assert.Equal(Globals.gGameApp.GetGameText(501), DialogText(DialogTypes.UPDATE_INFO_DIALOG));
            Assert.Equal("501", game.User.GetFlag("update_str"));
            game.Do("press button_ok", "wait 2");
            Assert.Null(OpenDialog(DialogTypes.UPDATE_INFO_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void ANewLocationIsIntroducedOnFirstEntry()
    {
        // One second in, location_presentation is already "2".
        using (GameSession game = new GameSession(WonUpTo(1, 20, ("level_chest", "1"), ("update_str", "501"))))
        {
            game.Do("wait 1");
            Assert.Equal("2", game.User.GetFlag("location_presentation"));
            // At five seconds the intro shows text 51 and the level icons are fully transparent;
            // by ten seconds it is gone and they are opaque.
            game.Do("wait 4");
            GameObject intro = game.Find("new_location_intro(Clone)");
            Assert.Equal(Globals.gGameApp.GetGameText(51), Text(intro));
            Assert.Equal(0f, game.Find("level_icon_button(Clone)").GetComponent<CanvasGroup>().alpha);
            game.Do("wait 5");
            Assert.False(intro);
            Assert.Equal(1f, game.Find("level_icon_button(Clone)").GetComponent<CanvasGroup>().alpha);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheHudCountsHeartsAndCoinsWithTheTimeToTheNextHeartAndItsHeartsButtonOpensTheStore()
    {
        // 1250 coins show as "1 250" and 3 hearts show their count with a time under 30 minutes.
        using (GameSession game = new GameSession(1250, 3, ("lr_1_1", "3")))
        {
            game.Do("wait 6");
            GameObject hearts = game.Find("hud_top_hearts(Clone)");
            Assert.Equal("3", Text(hearts, "text_label_count"));
            Assert.Matches("^29:5[0-9]$", Text(hearts, "text_label_time"));
            Assert.Equal("1 250", Text(game.Find("hud_top_coins(Clone)")));
            // 5430 seconds is 1 h 30 min 30 s, so the label is expected to start with 1, text 723
            // and 30, with the count hidden and the infinity sign shown.
            game.User.m_unlimitedHeartsTimeLeft = 5430;
            game.Do("wait 1");
            Assert.False(hearts.transform.Find("text_label_count").gameObject.activeSelf);
            Assert.True(hearts.transform.Find("infinity_sign").gameObject.activeSelf);
            Assert.StartsWith("1 " + Globals.gGameApp.GetGameText(723) + " 30", Text(hearts, "text_label_time"));
            game.Do("press buy_hearts_button", "wait 1");
            Assert.NotNull(OpenDialog(DialogTypes.STORE_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheBackKeyAsksToQuitWhoseExitEndsTheProgramAndContinueCloses()
    {
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            // The back key asks with text 42; continue closes the dialog, while exit sets
            // Engine.QuitRequested.
            game.Do("wait 6", "back", "wait 2");
            Assert.Equal(Globals.gGameApp.GetGameText(42), DialogText(DialogTypes.ANDROID_EXIT_DIALOG));
            game.Do("press button_continue", "wait 2");
            Assert.Null(OpenDialog(DialogTypes.ANDROID_EXIT_DIALOG));
            game.Do("back", "wait 2", "press button_exit", "wait 1");
            Assert.True(Engine.QuitRequested);
            Assert.Empty(game.Exceptions);
        }
    }

    // The rules the jobs rest on.

    [Fact]
    public void APathDragFlingsOneIconFurtherWhenFastAndStopsAtTheEnds()
    {
        // The centred icon 3 is at full scale while icon 7, four steps away, is at 0.6.
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("lr_1_2", "2")))
        {
            game.Do("wait 6");
            Assert.Equal(1f, game.Find("level_icon_button(Clone)#3").transform.localScale.x, 3);
            Assert.Equal(0.6f, game.Find("level_icon_button(Clone)#7").transform.localScale.x, 3);
            // A 900-pixel drag to the left lands on 8; two drags to the right cannot go past 1.
            game.Do("drag 1000 960 100 960", "wait 2");
            AssertCentred("8");
            game.Do("drag 100 960 1000 960", "wait 2", "drag 100 960 1000 960", "wait 2");
            AssertCentred("1");
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void RouletteWithTooFewCoinsSpinsNotAndOpensTheStoreAndTheLastHeartWinsUnlimitedHearts()
    {
        // With 20 coins the 30-coin spin fails: text 5 shows, the store opens, and neither coins
        // nor boosters change.
        using (GameSession game = new GameSession(20, 15, ("lr_1_1", "3"), ("was_mix_cards_tutor", "yes")))
        {
            game.Do("wait 6", "press roulette_button(Clone)", "wait 2", "press button_spin", "wait 0.5");
            Assert.Equal(Globals.gGameApp.GetGameText(5), Text(game.Find("not_enought_text(Clone)"), "text"));
            game.Do("wait 1.5");
            Assert.NotNull(OpenDialog(DialogTypes.STORE_DIALOG));
            Assert.Equal((20, 0), (game.User.m_coins, game.User.GetIntFlag("mix_cards")));
            Assert.Empty(game.Exceptions);
        }
        // With one heart the paid spin is expected to win unlimited hearts for 2400 to 2460
        // seconds instead of a booster.
        using (GameSession game = new GameSession(100, 1, ("lr_1_1", "3"), ("was_mix_cards_tutor", "yes")))
        {
            game.Do("wait 6", "press roulette_button(Clone)", "wait 2", "press button_spin", "wait 8");
            Assert.Equal(70, game.User.m_coins);
            Assert.Equal("yes", game.User.GetFlag("roulette_unlim"));
            Assert.InRange(game.User.m_unlimitedHeartsTimeLeft, 2400, 2460);
            Assert.Equal(0, game.User.GetIntFlag("mix_cards"));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void ATaskCountsOnlyItsCardsOrStarsWhileItRuns()
    {
        (GameTaskType type, string[] counted, string[] notCounted)[] cases =
        {
            (GameTaskType.COLLECT_SUIT_HEARTS, new[] { "7 hearts", "ace hearts" }, new[] { "7 diamonds", "king spades" }),
            (GameTaskType.COLLECT_SUIT_SPADES_CLUBS, new[] { "2 spades", "queen clubs" }, new[] { "2 hearts", "9 diamonds" }),
            (GameTaskType.COLLECT_HIGHT_CARDS, new[] { "jack clubs", "ace hearts" }, new[] { "10 spades", "2 hearts" }),
            (GameTaskType.COLLECT_LOW_CARDS, new[] { "2 clubs", "10 hearts" }, new[] { "jack spades", "ace diamonds" }),
            (GameTaskType.COLLECT_STARS, new string[0], new[] { "5 hearts", "king clubs" }),
        };
        // m_need is 3 and at most 2 cards count per case, so the counts never reach the need.
        foreach ((GameTaskType type, string[] counted, string[] notCounted) in cases)
        {
            GameTask task = new GameTask { m_type = type, m_need = 3 };
            // Each entry splits into rank and suit, e.g. "ace hearts" into "ace" and "hearts".
            foreach (string card in counted.Concat(notCounted)) task.CardWasCollected(card.Split(' ')[0], card.Split(' ')[1]);
            Assert.Equal(counted.Length, task.m_have);
            // m_collectedLastTime must match m_have: each case counts from a fresh task.
            Assert.Equal(counted.Length, task.m_collectedLastTime);
        }
        GameTask stars = new GameTask { m_type = GameTaskType.COLLECT_STARS, m_need = 5 };
        // With m_need 5, 0 + 3 = 3 and 3 + 3 = 6; the third 3 adds nothing once the need is met.
        stars.WasEarnedStars(3);
        stars.WasEarnedStars(3);
        stars.WasEarnedStars(3);
        Assert.Equal(6, stars.m_have);
        // With m_activeTimeLeft 0 a matching card counts for nothing.
        GameTask over = new GameTask { m_type = GameTaskType.COLLECT_SUIT_HEARTS, m_need = 5, m_activeTimeLeft = 0 };
        over.CardWasCollected("7", "hearts");
        Assert.Equal(0, over.m_have);
    }

    [Fact]
    public void ATaskOnlyAfterLevelTwoTenAndOneTimedOutIsFollowedByAnEasierOfAnotherKind()
    {
        // Level 2-9 is not enough for a task: no button and no active task.
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("lr_2_9", "3")))
        {
            game.Do("wait 6");
            Assert.Null(game.Find("task_button(Clone)"));
            Assert.Null(Globals.gActiveTask);
        }
        // A timed-out task shows header 801 and text 813; accepting leaves coins at 50 and starts
        // an easier task at difficulty 1, of another type, with 7200 seconds less what the wait
        // used.
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("lr_2_10", "3"), ("was_task_tutor", "yes"), ("task_info", "cssc_2_40_200_10_0")))
        {
            game.Do("wait 6", "press task_button(Clone)", "wait 2");
            TaskDialog dialog = (TaskDialog)OpenDialog(DialogTypes.TASK_DIALOG);
            Assert.Equal(Globals.gGameApp.GetGameText(801), Text(dialog.gameObject, "header"));
            Assert.Equal(Globals.gGameApp.GetGameText(813), Text(dialog.gameObject, "bubble_root/bubble_text"));
            game.Do("press button_ok", "wait 3");
            Assert.Equal(50, game.User.m_coins);
            Assert.Equal(1, Globals.gActiveTask.m_difficulty);
            Assert.NotEqual(GameTaskType.COLLECT_SUIT_SPADES_CLUBS, Globals.gActiveTask.m_type);
            Assert.InRange(Globals.gActiveTask.m_activeTimeLeft, 7190f, 7200f);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheFirstTaskAndAdventureAreIntroducedAndATapOnTheirButtonGoesOn()
    {
        // With level 2-10 won and no task tutorial yet, the tutorial runs by itself, sets
        // was_task_tutor and shows a copy of the task button.
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("lr_2_10", "3")))
        {
            game.Do("wait 8");
            Assert.Equal("yes", game.User.GetFlag("was_task_tutor"));
            Assert.NotNull(game.Find("task_button(Clone)(Clone)"));
            // A press on the task button closes the tutorial and opens the task dialog.
            game.Do("press task_button(Clone)", "wait 3");
            Assert.Null(OpenDialog(DialogTypes.TUTORIAL_DIALOG));
            Assert.NotNull(OpenDialog(DialogTypes.TASK_DIALOG));
            Assert.Empty(game.Exceptions);
        }
        (string, string)[] profile = WonUpTo(4, 10, ("was_task_tutor", "yes"), ("update_str", "501"), NoStarterOffer);
        // Without was_adv_tutor the tutorial opens for the adventure, and pressing its button
        // closes it and moves to map_back_1000.
        using (GameSession game = new GameSession(profile))
        {
            game.Do("wait 8");
            Assert.NotNull(OpenDialog(DialogTypes.TUTORIAL_DIALOG));
            game.Do("press adventure_button(Clone)", "wait 3");
            Assert.Null(OpenDialog(DialogTypes.TUTORIAL_DIALOG));
            Assert.Equal("map_back_1000", Location());
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void ABetterResultAddsOnlyTheNewStarsToTheChestAndAnOldLevelKeepsThePathInPlace()
    {
        // Level 1-1 going from 1 to 3 stars adds only 2: 3 + 2 = 5.
        using (GameSession game = new GameSession(("lr_1_1", "1"), ("lr_1_2", "2"), ("chest_stars", "3")))
        {
            game.Do("wait 6");
            ReturnFromWonLevel(game, 1, 1, 3);
            game.Do("wait 6");
            Assert.Equal("5/20", Text(game.Find("map_chest(Clone)")));
            Assert.Equal(3, StarsOn(game.Find("level_icon_button(Clone)#1")));
            // An already played level keeps the path on itself and opens no buy-cards dialog for a
            // next level.
            AssertCentred("1");
            Assert.Null(OpenDialog(DialogTypes.BUY_CARDS_DIALOG));
            // A worse result for 1-2 adds nothing and keeps its 2 stars.
            ReturnFromWonLevel(game, 1, 2, 1);
            game.Do("wait 6");
            Assert.Equal("5/20", Text(game.Find("map_chest(Clone)")));
            Assert.Equal(2, game.User.GetLevelResult(1, 2));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void TheRateMoreGamesUpdateAndNotificationDialogsComeOnlyWhenTheirConditionsHold()
    {
        // With was_rate set, the buy-cards dialog comes where the rate dialog would.
        using (GameSession game = new GameSession(WonUpTo(1, 11, ("was_rate", "yes"))))
        {
            game.Do("wait 6");
            ReturnFromWonLevel(game, 1, 12, 3);
            game.Do("wait 6");
            Assert.Null(OpenDialog(DialogTypes.RAIT_DIALOG));
            Assert.NotNull(OpenDialog(DialogTypes.BUY_CARDS_DIALOG));
        }
        // Returning from 1-13 brings no rate dialog.
        using (GameSession game = new GameSession(WonUpTo(1, 12)))
        {
            game.Do("wait 6");
            ReturnFromWonLevel(game, 1, 13, 3);
            game.Do("wait 6");
            Assert.Null(OpenDialog(DialogTypes.RAIT_DIALOG));
        }
        // With the mahjong click flag, a counter of 13 becomes 14 without the dialog, and 14
        // brings it.
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("after_more_games", "13"), ("more_games_click_mahjong", "yes")))
        {
            game.Do("wait 6");
            Assert.Null(OpenDialog(DialogTypes.MORE_GAMES_DIALOG));
            Assert.Equal(14, game.User.GetIntFlag("after_more_games"));
        }
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("after_more_games", "14"), ("more_games_click_mahjong", "yes")))
        {
            game.Do("wait 6");
            Assert.NotNull(OpenDialog(DialogTypes.MORE_GAMES_DIALOG));
        }
        // Won up to 1-14 only, the update dialog stays away but the flag still becomes "501".
        using (GameSession game = new GameSession(WonUpTo(1, 14, ("update_str", "400"))))
        {
            game.Do("wait 6");
            Assert.Null(OpenDialog(DialogTypes.UPDATE_INFO_DIALOG));
            Assert.Equal("501", game.User.GetFlag("update_str"));
        }
        (string, string)[] notifications = WonUpTo(2, 9, ("was_task_tutor", "yes"), NoStarterOffer);
        // Without notiff_enabled set to no, returning from 2-10 brings no notification request.
        using (GameSession game = new GameSession(notifications))
        {
            game.Do("wait 6");
            ReturnFromWonLevel(game, 2, 10, 3);
            game.Do("wait 6");
            Assert.Null(OpenDialog(DialogTypes.NOTIFICATION_REQUEST_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void AnAdventureNotOpenYetSaysWhenAndOneTimedOutEndsWithItsButton()
    {
        // With only 2-5 won, the adventure button reads 725 and a press gives info text 726,
        // leaving no active adventure.
        using (GameSession game = new GameSession(WonUpTo(1, 20, ("lr_2_5", "3"), ("level_chest", "1"), ("location_presentation", "2"), ("update_str", "501"), NoStarterOffer)))
        {
            game.Do("wait 6");
            Assert.Equal(Globals.gGameApp.GetGameText(725), Text(game.Find("adventure_button(Clone)")));
            game.Do("press adventure_button(Clone)", "wait 1");
            Assert.Equal(Globals.gGameApp.GetGameText(726), DialogText(DialogTypes.INFO_DIALOG));
            Assert.Null(Globals.gActiveAdventure);
            Assert.Empty(game.Exceptions);
        }
        (string, string)[] timedOut = WonUpTo(4, 10, ("was_adv_tutor", "yes"), ("was_task_tutor", "yes"), ("update_str", "501"), NoStarterOffer,
            ("adventure_levels", "3_1_4_2_3_3_4_4_3_5_4_6_3_7"), ("adventure_time_left", "0"), ("adv_add_levels", "1"));
        // An adventure with 0 time left shows info text 595; accepting clears its levels to "",
        // zeroes adv_add_levels and removes its button.
        using (GameSession game = new GameSession(timedOut))
        {
            game.Do("wait 6");
            Assert.Equal(Globals.gGameApp.GetGameText(595), DialogText(DialogTypes.INFO_DIALOG));
            game.Do("press button_ok", "wait 3");
            Assert.Null(Globals.gActiveAdventure);
            Assert.Equal("", game.User.GetFlag("adventure_levels"));
            Assert.Equal(0, game.User.GetIntFlag("adv_add_levels"));
            Assert.Null(game.Find("adventure_button(Clone)"));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void AnOfferThatEndsShowsTheStoreOnceMoreAndItsButtonLeaves()
    {
        // The offer shows the store on start; once closed its button stays, and six seconds later
        // the store opens again, the active offer is null and the button is gone.
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("active_offer", "com.ixlera.solitaire2018starter|12")))
        {
            game.Do("wait 6");
            Assert.NotNull(OpenDialog(DialogTypes.STORE_DIALOG));
            game.Do("press button_close", "wait 3");
            Assert.Null(OpenDialog(DialogTypes.STORE_DIALOG));
            Assert.NotNull(game.Find("offer_button(Clone)"));
            game.Do("wait 6");
            Assert.NotNull(OpenDialog(DialogTypes.STORE_DIALOG));
            Assert.Null(Globals.gActiveOffer);
            Assert.Null(game.Find("offer_button(Clone)"));
            Assert.Empty(game.Exceptions);
        }
    }
}
