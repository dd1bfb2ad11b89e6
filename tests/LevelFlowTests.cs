using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The level's jobs that rest on its flow: chest levels, the dragon level, the extra level task, tutorials and
// the skip-tutorial dialog, the level tester. Each is played from the host's lines as a player plays it.
public class LevelFlowTests
{
	/// <summary>
	/// Null when the board is not a level.
	/// </summary>
	static GameBoard Board { get { return Globals.gGameApp.m_board as GameBoard; } }

	static Dialog Open(DialogTypes type) { return Globals.gGameApp.GetDialog(type); }

	static string Face(Card card) { return card.m_name + "_" + card.m_suit; }

	static string TutorialText()
	{
		Dialog tutorial = Open(DialogTypes.TUTORIAL_DIALOG);
		// Null when no tutorial is open.
		return tutorial == null ? null : tutorial.transform.Find("text_label").GetComponent<Text>().text;
	}

	static IEnumerable<string> DialogTexts()
	{
		// All objects are searched, but only active ones under DialogsLayer that carry a Text
		// count.
		return Engine.AllObjects(true).Where(o => o.activeInHierarchy && o.transform.root.name == "DialogsLayer")
			.Select(o => o.GetComponent<Text>()).Where(t => t != null).Select(t => t.text);
	}

	// a tap on an object as the player's finger does it; the object must be on the screen
	static void Press(GameSession game, string name, float wait = 1)
	{
		// A press that finds its object prints nothing, so any output fails here instead of later.
		Assert.Equal("", game.Do("press " + name));
		// Invariant, so the number is written with a dot whatever the culture.
		game.Do("wait " + wait.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// The cards that can be played on the current deck card.
	/// </summary>
	static List<Card> Playable() { return Board.GetPossibleTurnCards(Board.m_deck.m_upperCardNameAnSuit); }

	static T Field<T>(object obj, string name)
	{
		return (T)obj.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(obj);
	}

	static int LevelsIn(int loc) { return CommonFunctions.GetLevelsInLocationCount(loc); }

	// a returning player: every level of the locations before loc won with 3 stars (and their chests opened),
	// the tutorials of the map and of the level's first moves seen, no starter offer
	static List<(string, string)> Reached(int loc, string unseenTutor = null)
	{
		List<(string, string)> flags = new List<(string, string)>
		{
			("was_adv_tutor", "yes"), ("was_task_tutor", "yes"), ("update_str", "501"), ("location_presentation", loc.ToString()),
			("last_enabled_offer", "com.ixlera.solitaire2018starter"),
		};
		foreach (string tutor in new[] { "combo", "undo", "add_star", "buy_5_card", "show_cards", "replace_cards", "remove_cards", "mix_cards", "bomb", "rocket", "joker" })
		{
			// The tutorial under test stays unseen, so it can open.
			if (tutor != unseenTutor) flags.Add(("was_" + tutor + "_tutor", "yes"));
		}
		for (int l = 1; l < loc; l++)
		{
			for (int level = 1; level <= LevelsIn(l); level++) flags.Add(("lr_" + l + "_" + level, "3"));
		}
		// The chests of all earlier locations count as opened; for example, loc 4 gives
		// level_chest 3.
		if (loc > 1) flags.Add(("level_chest", (loc - 1).ToString()));
		return flags;
	}

	// from the map: the level's icon, the level-start dialog's play, the level dealt and the tips screen gone
	static void PlayFromMap(GameSession game, string icon)
	{
		game.Do("wait 8");
		Press(game, icon, 2);
		// The 15-second wait covers the deal and the tips screen.
		Press(game, "button_play", 15);
		Assert.IsType<GameBoard>(Globals.gGameApp.m_board);
	}

	// with the cheat (any card matches the deck card), takes open cards from the top until done
	static int TakeCardsUntil(GameSession game, Func<int, bool> done, Func<Card, bool> which = null, int max = 60)
	{
		int taken = 0;
		// The cheat stays on for the rest of the session.
		Globals.gGameBoardCheatsEnabled = true;
		// A round with no pressable card waits a second and still counts toward max.
		for (int i = 0; i < max && !done(taken); i++)
		{
			// Only opened upper cards that press can find and that pass the filter.
			List<Card> open = Board.GetAllUpperOpenedCards(false, false).Where(c => c.IsOpened() && game.Find(Face(c)) != null && (which == null || which(c))).ToList();
			if (open.Count == 0) { game.Do("wait 1"); continue; }
			Press(game, Face(open[0]));
			taken++;
		}
		// Fails when done is not reached within max rounds.
		Assert.True(done(taken));
		return taken;
	}

	// --- 12. Tutorials and the skip-tutorial dialog ---

	[Fact]
	public void SkipTutorialYesPassesLocationOneAndGoesToTheMap()
	{
		using (GameSession game = new GameSession())
		{
			game.Do("wait 8");
			Assert.NotNull(Open(DialogTypes.SKIP_TUTOR_AND_LEVELS_DIALOG));
			// The yes button is not on screen until the dialog is tapped.
			Assert.Null(game.Find("button_yes"));
			game.Do("tap 540 1200", "wait 1");
			Press(game, "button_yes", 8);
			Assert.IsType<MapBoard>(Globals.gGameApp.m_board);
			// Yes marks all 20 levels of location 1 won with 3 stars and its chest opened; the map
			// moves on to the second back.
			Assert.All(Enumerable.Range(1, 20), level => Assert.Equal(3, game.User.GetLevelResult(1, level)));
			Assert.Equal("1", game.User.GetFlag("level_chest"));
			Assert.Equal("map_back_02", GameObject.Find("BackLayerTransfered").transform.GetChild(0).name);
			// Skipping spends no heart.
			Assert.Equal(5, game.User.m_hearts);
			Assert.Empty(game.Exceptions);
		}
	}

	[Fact]
	public void SkipTutorialNoOpensTheFirstTutorialWhichLeadsThroughTheLevelShowingRealTexts()
	{
		using (GameSession game = new GameSession())
		{
			List<string> shown = new List<string>();
			void Look() { shown.AddRange(DialogTexts()); } // the texts the dialogs show now
			game.Do("wait 8");
			Look();
			game.Do("tap 540 1200", "wait 1");
			Look();
			Press(game, "button_no", 3);
			Assert.Null(Open(DialogTypes.SKIP_TUTOR_AND_LEVELS_DIALOG));
			// Texts 300, 301 and 302 in turn, one tap each.
			Assert.Equal(Globals.gGameApp.GetGameText(300), TutorialText());
			Look();
			game.Do("tap 540 1200", "wait 1");
			Assert.Equal(Globals.gGameApp.GetGameText(301), TutorialText());
			Look();
			game.Do("tap 540 1200", "wait 1");
			Assert.Equal(Globals.gGameApp.GetGameText(302), TutorialText());

			// it asks for one of the highlighted cards: the deck does nothing, a highlighted card is played
			int deckLeft = Board.m_deck.GetCardsInDeckLeftCount();
			// The deck must not draw while the tutorial asks for a card.
			Press(game, "DecCardsCollider");
			Assert.Equal(deckLeft, Board.m_deck.GetCardsInDeckLeftCount());
			Assert.Equal(Globals.gGameApp.GetGameText(302), TutorialText());
			List<Card> playable = Playable();
			// At this point the level has exactly two playable cards.
			Assert.Equal(2, playable.Count);
			int cards = Board.m_cards.Count;
			Press(game, Face(playable[0]), 2);
			Assert.Equal(cards - 1, Board.m_cards.Count);

			// then every playable card, until none is left: it asks for the deck
			for (int i = 0; i < 10 && Playable().Count > 0; i++)
			{
				Look();
				Press(game, Face(Playable()[0]), 2);
			}
			// When no card plays, the tutorial asks for the deck with text 304, then shows 305
			// after the draw.
			Assert.Equal(Globals.gGameApp.GetGameText(304), TutorialText());
			Look();
			Press(game, "DecCardsCollider", 2);
			Assert.Equal(Globals.gGameApp.GetGameText(305), TutorialText());

			// and the level is played to its end through the tutorial
			for (int i = 0; i < 40 && Board.m_cards.Count > 0; i++)
			{
				Look();
				Press(game, Playable().Count > 0 ? Face(Playable()[0]) : "DecCardsCollider", 2);
			}
			game.Do("wait 3");
			Assert.Empty(Board.m_cards);
			Assert.Null(Open(DialogTypes.TUTORIAL_DIALOG));
			game.Do("wait 10");
			Assert.NotNull(Open(DialogTypes.WIN_DIALOG));
			Look();
			// No text lookup may log "Text not found", no dialog may show an empty text, and text
			// 814 must have been seen.
			Assert.DoesNotContain(game.Log, l => l.Contains("Text not found"));
			Assert.DoesNotContain(shown, t => t == "");
			Assert.Contains(Globals.gGameApp.GetGameText(814), shown);
			Assert.Empty(game.Exceptions);
		}
	}

	// a tap on an object's screen point, as a finger does it
	static void TapOn(GameSession game, GameObject target)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(target.transform.position);
		// Invariant, so the coordinates are written with dots.
		game.Do(FormattableString.Invariant($"tap {screen.x} {screen.y}"), "wait 1.5");
	}

	static object Phrase(Dialog tutorial)
	{
		int id = Field<int>(tutorial, "m_phraseId");
		System.Collections.IList phrases = Field<System.Collections.IList>(tutorial, "m_phrases");
		// Null past the last phrase, as while the dialog closes.
		return id < phrases.Count ? phrases[id] : null;
	}

	/// <summary>
	/// Phrases with no target that go on at any tap even without m_skipByClick.
	/// </summary>
	static readonly string[] s_anyTapMarkers = { "holder_card_tutor", "first_combo", "add_star" };

	// what a phrase that waits for a tap on its target asks to be tapped
	static GameObject TutorialTarget(TutorialDialogPhrase phrase)
	{
		switch (phrase.m_specialMarker)
		{
			case "swamp_card_tutor": return phrase.m_highlitedObjects[0].m_gameObject;
			case "snow_card_remover_tutor":
			case "show_cards_booster_tutor": return Board.m_boosterShowCardsButton;
			case "replace_cards_booster_tutor": return Board.m_boosterReplaceCardsButton;
			case "remove_cards_booster_tutor": return Board.m_boosterRemoveCardsButton;
			case "mix_cards_booster_tutor": return Board.m_boosterMixCardsButton;
			case "hightlight_undo": return Board.m_deck.m_undoObj;
			case "bomb_tutor":
			case "rocket_tutor":
			case "joker_tutor_step_1": return phrase.m_tutorialCard1.gameObject;
			// Step 2 of the joker tutorial targets the first playable card.
			case "joker_tutor_step_2": return Playable()[0].gameObject;
			case "buy_5_cards": return Open(DialogTypes.BUY_CARDS_DIALOG).transform.Find("button_buy").gameObject;
			default: return null;
		}
	}

	// walks the open tutorial as a player: each phrase that waits for a tap on its target is first tapped
	// beside it (it must stay), then on it (it must go on); the others go on at a tap anywhere
	static List<string> WalkTutorial(GameSession game)
	{
		List<string> markers = new List<string>();
		game.Do("wait 2"); // shown
		// At most 10 phrases per walk.
		for (int i = 0; i < 10 && Open(DialogTypes.TUTORIAL_DIALOG) != null; i++)
		{
			Dialog tutorial = Open(DialogTypes.TUTORIAL_DIALOG);
			TutorialDialogPhrase phrase = (TutorialDialogPhrase)Phrase(tutorial);
			if (phrase == null) break; // closing
			markers.Add(phrase.m_specialMarker);
			GameObject target = TutorialTarget(phrase);
			// The top of the screen is away from every target.
			game.Do("tap 540 1850", "wait 1.5"); // beside any target: at the top of the screen
			if (target == null)
			{
				Assert.True(phrase.m_skipByClick || s_anyTapMarkers.Contains(phrase.m_specialMarker), phrase.m_specialMarker);
			}
			else
			{
				// A phrase with a target must not have moved on at the tap beside it.
				Assert.Same(phrase, Phrase(tutorial));
				TapOn(game, target);
				game.Do("wait 1.5");
			}
			// After the taps the phrase must have changed, or the dialog must be closing.
			Assert.True(tutorial.m_onClose || !ReferenceEquals(phrase, Phrase(tutorial)), phrase.m_specialMarker + " stays");
		}
		game.Do("wait 2");
		Assert.Null(Open(DialogTypes.TUTORIAL_DIALOG));
		return markers;
	}

	[Theory]
	[InlineData(2, 1, "holder_card_tutor")]
	[InlineData(3, 1, "swamp_card_tutor")]
	[InlineData(4, 1, "stone_card_tutor_1 stone_card_tutor_2")]
	[InlineData(5, 1, "waterfall_card_tutor_1 waterfall_card_tutor_2")]
	[InlineData(6, 1, "snow_card_tutor")]
	[InlineData(6, 2, "snow_card_remover_tutor")]
	[InlineData(7, 1, "lava_card_tutor_1 lava_card_tutor_2")]
	[InlineData(8, 1, "runa_tutor")]
	[InlineData(9, 1, "liana_tutor_1 liana_tutor_2")]
	[InlineData(10, 1, "swamp_slug_tutor_1 swamp_slug_tutor_2")]
	[InlineData(11, 1, "broom_leaf_tutor")]
	[InlineData(12, 1, "flower_bee_tutor_1 flower_bee_tutor_2")]
	[InlineData(13, 1, "flashlight_tutor_1 flashlight_tutor_2")]
	[InlineData(16, 1, "lizzard_big_tutor")]
	[InlineData(16, 4, "lizzard_small_tutor")]
	[InlineData(17, 1, "wineskin_tutor")]
	[InlineData(18, 1, "crystal_tutor")]
	[InlineData(19, 1, "crab_tutor")]
	[InlineData(20, 1, "barrel_tutor_1")]
	[InlineData(21, 1, "coral_tutor")]
	[InlineData(22, 1, "geyser_tutor")]
	[InlineData(23, 1, "peacock_tutor peacock_tutor_2")]
	public void LocationTutorialOpensOnItsLevelAndGoesOnAtTheTapsItAsks(int loc, int level, string phrases)
	{
		List<(string, string)> flags = Reached(loc);
		// Every earlier level of loc is won, so the level's icon is number #level on the map.
		for (int won = 1; won < level; won++) flags.Add(("lr_" + loc + "_" + won, "3"));
		using (GameSession game = new GameSession(500, 5, flags.ToArray()))
		{
			PlayFromMap(game, "level_icon_button(Clone)#" + level);
			Assert.Equal(level, Globals.gGameBoardId);
			Assert.NotNull(Open(DialogTypes.TUTORIAL_DIALOG));
			Assert.Equal(phrases, string.Join(" ", WalkTutorial(game)));
			// The marker is "loc_level", e.g. "6_2".
			Assert.Equal(loc + "_" + level, game.User.GetFlag("last_tutor_marker"));
			// The message lists every error line of the log.
			Assert.True(!game.Exceptions.Any(), string.Join("\n", game.Log.Where(l => l.StartsWith("error"))));
		}
	}

	// the tutorials that a level's first moves open, each once: on a level of location 1 not won yet, by the
	// player's moves (a run of five, a draw with a card to play, a draw with none, the deck run out, the first
	// star) or at the deal (the boosters given on the level-start dialog of 1-4, 1-6, 1-8; the last booster)
	[Theory]
	[InlineData("joker", 4, "", "joker_tutor_step_1 joker_tutor_step_2")]
	[InlineData("bomb", 6, "", "bomb_tutor")]
	[InlineData("rocket", 8, "", "rocket_tutor")]
	[InlineData("show_cards", 5, "", "show_cards_booster_tutor")]
	[InlineData("combo", 2, "play", "first_combo")]
	[InlineData("undo", 5, "draw", "hightlight_undo")]
	[InlineData("replace_cards", 5, "draw", "replace_cards_booster_tutor")]
	[InlineData("remove_cards", 5, "draw", "remove_cards_booster_tutor")]
	[InlineData("mix_cards", 5, "draw", "mix_cards_booster_tutor")]
	[InlineData("buy_5_card", 5, "draw", "buy_5_cards")]
	[InlineData("add_star", 5, "take", "add_star")]
	public void MoveTutorialOpensAtItsMoveAndGoesOnAtTheTapsItAsks(string tutor, int level, string moves, string phrases)
	{
		List<(string, string)> flags = Reached(1, tutor);
		for (int won = 1; won < level; won++) flags.Add(("lr_1_" + won, "3"));
		// the boosters unlock in turn: replace, remove, mix, then show
		string[] boosters = { "replace_cards", "remove_cards", "mix_cards", "show_cards" };
		// -1 when the tutorial is not a booster's. Otherwise that booster and those after it are
		// unseen; for example, "remove_cards" also unsets mix and show.
		int unlocking = Array.IndexOf(boosters, tutor);
		if (unlocking >= 0) flags.RemoveAll(f => boosters.Skip(unlocking).Any(b => f.Item1 == "was_" + b + "_tutor"));
		using (GameSession game = new GameSession(500, 5, flags.ToArray()))
		{
			PlayFromMap(game, "level_icon_button(Clone)#" + level);
			// With no moves the loop does nothing, so the tutorial must already be open at the
			// deal.
			for (int i = 0; i < 40 && Open(DialogTypes.TUTORIAL_DIALOG) == null; i++)
			{
				if (moves == "take") TakeCardsUntil(game, n => n > 0);
				else if (moves == "play" && Playable().Count > 0) Press(game, Face(Playable()[0]));
				else if (moves != "") Press(game, "DecCardsCollider", 2);
			}
			Assert.Equal(phrases, string.Join(" ", WalkTutorial(game)));
			Assert.Equal("yes", game.User.GetFlag("was_" + tutor + "_tutor"));
			Assert.Empty(game.Exceptions);
		}
	}

	// the key tutorials of the first two chest steps: at location 1's chest, or at location 2's after the skip
	[Theory]
	[InlineData(1, false)]
	[InlineData(2, true)]
	public void KeyTutorialsOpenOnTheFirstTwoChestSteps(int loc, bool skipped)
	{
		List<(string, string)> flags = Reached(loc);
		// Every level of loc is won, so the chest icon is on the map.
		for (int level = 1; level <= LevelsIn(loc); level++) flags.Add(("lr_" + loc + "_" + level, "3"));
		if (skipped) flags.Add(("skip_tutor_and_levels", "yes"));
		using (GameSession game = new GameSession(500, 5, flags.ToArray()))
		{
			PlayFromMap(game, "level_chest_icon_button(Clone)");
			Assert.Equal("key_card_tutor_text key_card_tutor", string.Join(" ", WalkTutorial(game)));
			TakeCardsUntil(game, n => Board.GetAllCardLockersByName("key_card").Count == 0);
			// Time for the step to end and the next board to be dealt.
			game.Do("wait 12");
			Assert.Equal(2, Board.m_levelChestId);
			Assert.Equal("key_card_tutor_2", string.Join(" ", WalkTutorial(game)));
			// The chest is numbered one past the location's last level, and this is its step 2.
			Assert.Equal(loc + "_" + (LevelsIn(loc) + 1) + "_2", game.User.GetFlag("last_tutor_marker"));
			TakeCardsUntil(game, n => Board.GetAllCardLockersByName("key_card").Count == 0);
			game.Do("wait 12");
			Assert.Equal(3, Board.m_levelChestId);
			// The third step opens no key tutorial.
			Assert.Null(Open(DialogTypes.TUTORIAL_DIALOG));
			Assert.Empty(game.Exceptions);
		}
	}

	// --- 9. Chest levels ---

	static int ObjectsIn(string level)
	{
		// Counts the file's top-level Object elements, to compare with the cards dealt.
		return System.Xml.Linq.XDocument.Parse(((TextAsset)Resources.Load("data/game_boards/" + level)).text).Root.Elements("Object").Count();
	}

	[Fact]
	public void ChestLevelStepsRebuildTheBoardKeepTheDeckAndTheLastOpensTheChest()
	{
		List<(string, string)> flags = Reached(2);
		for (int level = 1; level <= LevelsIn(2); level++) flags.Add(("lr_2_" + level, "3"));
		using (GameSession game = new GameSession(500, 5, flags.ToArray()))
		{
			PlayFromMap(game, "level_chest_icon_button(Clone)");
			GameDeck deck = Board.m_deck;
			for (int step = 1; step <= 3; step++)
			{
				Assert.Equal(step, Board.m_levelChestId);
				Assert.Null(Open(DialogTypes.CHEST_DIALOG));
				// One heart pays for all three steps: 5 at the start, 4 throughout, and 5 again
				// once the chest opens.
				Assert.Equal(4, game.User.m_hearts); // one heart for the three steps
				Assert.Equal(ObjectsIn("loc_2/level_chest_" + step), Board.m_cards.Count);
				// The same deck object carries through every step.
				Assert.Same(deck, Board.m_deck);
				TakeCardsUntil(game, n => Board.GetAllCardLockersByName("key_card").Count == 0);
				int deckLeft = deck.GetCardsInDeckLeftCount();
				game.Do("wait 6");
				// Every step but the last adds five cards to the deck.
				if (step < 3) Assert.Equal(deckLeft + 5, deck.GetCardsInDeckLeftCount());
			}
			game.Do("wait 3");
			Assert.NotNull(Open(DialogTypes.CHEST_DIALOG));
			// The chest is stored as the level one past the last, with 3 stars.
			Assert.Equal(3, game.User.GetLevelResult(2, LevelsIn(2) + 1));
			Assert.Equal(5, game.User.m_hearts);
			int coins = game.User.m_coins;
			Press(game, "button_ok", 8);
			Assert.IsType<MapBoard>(Globals.gGameApp.m_board);
			Assert.True(game.User.m_coins > coins);
			Assert.Equal("2", game.User.GetFlag("level_chest"));
			Assert.Equal("map_back_03", GameObject.Find("BackLayerTransfered").transform.GetChild(0).name);
			Assert.Empty(game.Exceptions);
		}
	}

	// --- 10. The dragon level (an adventure's treasure) ---

	// a player on an adventure of six levels with their extra tasks, some of them won; its first level is 1-1,
	// whose cards are all named: 9 of hearts on the deck, 6 clubs 7 hearts 8 spades 10 diamonds open on
	// 3 hearts 5 spades 4 diamonds jack hearts; its task: a heart, then a diamond
	static (string, string)[] OnAdventure(int won, params (string, string)[] more)
	{
		List<(string, string)> flags = Reached(4);
		for (int level = 1; level <= 10; level++) flags.Add(("lr_4_" + level, "3"));
		flags.Add(("adventure_levels", "1_1_4_2_3_3_4_4_3_5_4_6"));
		flags.Add(("adventure_tasks", "shd_n23_sch_scd_n456_sdh"));
		flags.Add(("adventure_time_left", "7200"));
		// The first `won` adventure levels are stored as won under lr_1000_.
		for (int level = 1; level <= won; level++) flags.Add(("lr_1000_" + level, "3"));
		flags.AddRange(more);
		return flags.ToArray();
	}

	[Fact]
	public void DragonLevelRefillsColumnsStonesHitTheDragonOnCombosAndAllStarsWin()
	{
		using (GameSession game = new GameSession(500, 5, OnAdventure(6, ("was_dragon_tutor", "yes"), ("was_dragon_tutor2", "yes"))))
		{
			game.Do("wait 8");
			Press(game, "adventure_button(Clone)", 3);
			PlayFromMap(game, "level_dragon_icon_button(Clone)");
			Assert.True(Board.m_dragonLevel);
			Animator dragon = Board.m_dragon.GetComponent<Animator>();

			// a column taken to its last card is dealt again at its places
			float x = Board.GetAllUpperOpenedCards().First().m_posFromXml.x;
			// A column is the cards with the same x in the level file.
			List<Card> column = Board.m_cards.Where(c => c.m_posFromXml.x == x).ToList();
			// Every place, sorted, for comparison after the refill.
			List<Vector3> places = Board.m_cards.Select(c => c.m_posFromXml).OrderBy(p => p.x).ThenBy(p => p.y).ToList();
			int taken = TakeCardsUntil(game, n => !column.Any(Board.m_cards.Contains), c => column.Contains(c));
			game.Do("wait 2");
			// The refill must put cards back at the same places, as many as the column had.
			Assert.Equal(places, Board.m_cards.Select(c => c.m_posFromXml).OrderBy(p => p.x).ThenBy(p => p.y));
			Assert.Equal(column.Count, Board.m_cards.Count(c => c.m_posFromXml.x == x));

			// a deck card drawn after a combo of five throws a stone at the dragon
			TakeCardsUntil(game, n => taken + n >= 5);
			Press(game, "DecCardsCollider");
			Assert.NotNull(game.Find("dragon_hit(Clone)"));
			game.Do("wait 3");
			Assert.StartsWith("damage_", dragon.CurrentClip);

			// a short combo throws nothing
			Press(game, Face(Board.GetAllUpperOpenedCards().First()));
			// A run of one card, then a draw: no stone.
			Press(game, "DecCardsCollider", 3);
			Assert.Null(game.Find("dragon_hit(Clone)"));

			// all the stars collected: the next stone kills the dragon and the adventure's chest opens
			GameStarPanel stars = Board.m_starsPanel;
			// Cards are taken until the score reaches the last star.
			TakeCardsUntil(game, n => stars.GetCollectedStarsCount(Field<int>(Board, "m_scores")) >= stars.m_starsObjects.Count);
			Press(game, "DecCardsCollider", 10);
			Assert.Equal("die", dragon.CurrentClip);
			Assert.NotNull(Open(DialogTypes.CHEST_DIALOG));
			Press(game, "button_ok", 8);
			Assert.IsType<MapBoard>(Globals.gGameApp.m_board);
			// The adventure is over: the flag is cleared and the map shows the fourth back.
			Assert.Null(Globals.gActiveAdventure);
			Assert.Equal("", game.User.GetFlag("adventure_levels"));
			Assert.Equal("map_back_04", GameObject.Find("BackLayerTransfered").transform.GetChild(0).name);
			Assert.Empty(game.Exceptions);
		}
	}

	// --- 11. The extra task of adventure levels ---

	static bool[] Ticks()
	{
		Transform panel = Board.m_overCardsAndHudLayer.transform.Find("level_additional_task_2(Clone)");
		// The checkers of the task panel's two symbols.
		return Enumerable.Range(1, 2).Select(i => panel.Find("symbol_" + i + "/checker").gameObject.activeSelf).ToArray();
	}

	[Fact]
	public void ExtraTaskDialogProgressAndCompletingItForCoinsFromTheLoseDialog()
	{
		using (GameSession game = new GameSession(500, 5, OnAdventure(0)))
		{
			game.Do("wait 8");
			Press(game, "adventure_button(Clone)", 3);
			PlayFromMap(game, "level_icon_button(Clone)");
			Dialog task = Open(DialogTypes.ADDITIONAL_LEVEL_TASK_DIALOG);
			Assert.NotNull(task);
			Assert.Equal(new[] { "task_hearts", "task_diamonds" }, new[] { 1, 2 }.Select(i => task.transform.Find("task_back_2/back_" + i + "/suit_image").GetComponent<Image>().sprite.name));
			Press(game, "button_ok", 2);
			Assert.Null(Open(DialogTypes.ADDITIONAL_LEVEL_TASK_DIALOG));

			// a heart ticks the first symbol; a club breaks the order and the ticks go
			Press(game, "8_spades");
			Assert.Equal(new[] { false, false }, Ticks());
			Press(game, "7_hearts");
			Assert.Equal(new[] { true, false }, Ticks());
			Press(game, "6_clubs");
			Assert.Equal(new[] { false, false }, Ticks());

			// the board cleared with the task undone: the lose dialog offers to complete it for coins, not five cards
			Globals.gGameBoardCheatsEnabled = true;
			// With the cheat the rest is cleared in any order, leaving the task broken.
			foreach (string card in new[] { "5_spades", "4_diamonds", "10_diamonds", "3_hearts", "jack_hearts" }) Press(game, card);
			game.Do("wait 2");
			Dialog lose = Open(DialogTypes.BUY_CARDS_DIALOG);
			Assert.NotNull(lose);
			// With the task undone, the lose dialog does not offer the five-card buy.
			Assert.Null(game.Find("button_buy"));
			Assert.Equal(CommonFunctions.GetSkipTaskCost(2).ToString(), lose.transform.Find("button_skip_task/text_label_2").GetComponent<Text>().text);
			Press(game, "button_skip_task", 3);
			// 500 minus the skip cost for two symbols.
			Assert.Equal(500 - CommonFunctions.GetSkipTaskCost(2), game.User.m_coins);
			Assert.Equal(new[] { true, true }, Ticks());
			game.Do("wait 10");
			Assert.NotNull(Open(DialogTypes.WIN_DIALOG));
			Assert.True(game.User.GetLevelResult(1000, 1) > 0);
			Assert.Empty(game.Exceptions);
		}
	}

	[Fact]
	public void DragonTutorialsOpenAtTheStartAndAtTheFirstRefill()
	{
		using (GameSession game = new GameSession(500, 5, OnAdventure(6)))
		{
			game.Do("wait 8");
			Press(game, "adventure_button(Clone)", 3);
			PlayFromMap(game, "level_dragon_icon_button(Clone)");
			Assert.Equal("dragon_tutor_1", string.Join(" ", WalkTutorial(game)));
			float x = Board.GetAllUpperOpenedCards().First().m_posFromXml.x;
			List<Card> column = Board.m_cards.Where(c => c.m_posFromXml.x == x).ToList();
			TakeCardsUntil(game, n => !column.Any(Board.m_cards.Contains), c => column.Contains(c));
			game.Do("wait 3");
			Assert.Equal("dragon_tutor_2", string.Join(" ", WalkTutorial(game)));
			Assert.Equal("yes", game.User.GetFlag("was_dragon_tutor2"));
			Assert.Empty(game.Exceptions);
		}
	}

	static GameSession PlayAdventureLevelOne()
	{
		GameSession game = new GameSession(500, 5, OnAdventure(0));
		game.Do("wait 8");
		Press(game, "adventure_button(Clone)", 3);
		PlayFromMap(game, "level_icon_button(Clone)");
		Press(game, "button_ok", 2);
		return game;
	}

	[Fact]
	public void AnUndoneDrawGivesTheExtraTaskItsProgressBack()
	{
		using (GameSession game = PlayAdventureLevelOne())
		{
			Press(game, "8_spades");
			Press(game, "7_hearts");
			Press(game, "DecCardsCollider", 2);
			// The draw resets the ticks; undoing it brings the heart's tick back.
			Assert.Equal(new[] { false, false }, Ticks());
			Press(game, "Undo", 2);
			Assert.Equal(new[] { true, false }, Ticks());
			Assert.Empty(game.Exceptions);
		}
	}

	[Fact]
	public void ExtraTaskDoneByItsCardsWinsWithoutTheLoseDialog()
	{
		using (GameSession game = PlayAdventureLevelOne())
		{
			Globals.gGameBoardCheatsEnabled = true;
			// After the club resets the task, the 3 of hearts and then the 10 of diamonds complete
			// it.
			foreach (string card in new[] { "8_spades", "7_hearts", "6_clubs", "5_spades", "4_diamonds", "3_hearts", "10_diamonds" }) Press(game, card);
			Assert.Equal(new[] { true, true }, Ticks());
			Press(game, "jack_hearts", 10);
			Assert.Null(Open(DialogTypes.BUY_CARDS_DIALOG));
			Assert.NotNull(Open(DialogTypes.WIN_DIALOG));
			// Winning this way spends no coins.
			Assert.Equal(500, game.User.m_coins);
			Assert.Empty(game.Exceptions);
		}
	}

	[Fact]
	public void AnAdventureLevelWhoseSavedTaskIsEmptyGetsANewTaskOfTwoSymbols()
	{
		// The first level's saved task is empty; the game must make a new one of two symbols.
		using (GameSession game = new GameSession(500, 5, OnAdventure(0, ("adventure_tasks", "_n23_sch_scd_n456_sdh"))))
		{
			game.Do("wait 8");
			Press(game, "adventure_button(Clone)", 3);
			PlayFromMap(game, "level_icon_button(Clone)");
			Assert.NotNull(Open(DialogTypes.ADDITIONAL_LEVEL_TASK_DIALOG));
			Assert.Equal(new[] { false, false }, Ticks());
			Assert.Empty(game.Exceptions);
		}
	}

	// --- 14. The level tester (a tester's build: the cheat buttons are there) ---

	static GameObject ButtonWithText(string text)
	{
		// Found by label; Single fails when no button or more than one has it.
		return Board.m_overCardsAndHudLayer.transform.Cast<Transform>().Select(t => t.gameObject)
			.Single(b => b.GetComponent<Button>() != null && b.transform.Find("text_label").GetComponent<Text>().text == text);
	}

	[Fact]
	public void TestLevelButtonPlaysTheLevelByItselfRepeatsItAndWritesTheResults()
	{
		string folder = Path.Combine(Path.GetTempPath(), "level_tester_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		string was = Directory.GetCurrentDirectory();
		List<(string, string)> flags = Reached(1);
		flags.Add(("lr_1_1", "3"));
		try
		{
			// The tester writes level_test_result.txt into the current folder, which is restored
			// in finally.
			Directory.SetCurrentDirectory(folder);
			using (GameSession game = new GameSession(500, 5, flags.ToArray()))
			{
				Globals.gNeedCheatButtons = true;
				// Three plays of the level.
				LevelTesterInfo.m_iterationsCount = 3;
				PlayFromMap(game, "level_icon_button(Clone)#2");
				int hearts = game.User.m_hearts;
				Press(game, "options", 2);
				Press(game, "button_close", 2);
				TapOn(game, ButtonWithText("test Level"));
				Assert.True(Globals.gLevelTesterInfo.m_active);
				// Up to 300 seconds for the tester to finish and move on to level 3.
				for (int i = 0; i < 300 && Globals.gGameBoardId == 2; i++) game.Do("wait 1");
				Assert.Equal(3, Globals.gGameBoardId);
				string[] results = File.ReadAllLines(Path.Combine(folder, "level_test_result.txt"));
				// A header line plus one result line.
				Assert.Equal(2, results.Length);
				Assert.Matches(@"^Level - 1 2 lose - (\d) win - (\d) ", results[1]);
				System.Text.RegularExpressions.Match counts = System.Text.RegularExpressions.Regex.Match(results[1], @"lose - (\d) win - (\d)");
				// Losses plus wins make up the three plays.
				Assert.Equal(3, int.Parse(counts.Groups[1].Value) + int.Parse(counts.Groups[2].Value));
				// The tester's plays spend no hearts.
				Assert.Equal(hearts, game.User.m_hearts);
				Assert.Empty(game.Exceptions);
			}
		}
		finally
		{
			Directory.SetCurrentDirectory(was);
			Directory.Delete(folder, true);
		}
	}
}
