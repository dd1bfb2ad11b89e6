/*
 * Plays the card level through a GameSession driven by text commands ("wait", "press <object>",
 * "back") and then checks the board, deck, user and dialogs through Globals. LevelOne starts a new
 * player in level 1-1, and FromMap starts a player who has passed earlier levels and enters one
 * from the map; both return only after the deal has opened its cards. Board, Playable, CardNamed
 * and Tap read the live board on each call, so each one reflects the state left by the last Do.
 * Every check follows a fixed wait long enough for the animation it depends on. Most tests end by
 * asserting that the session recorded no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The level's jobs (deal, deck, undo, boosters, combos and stars, hints, bomb/rocket/joker and the crown, win,
// exit), each played from the host with taps through the game's own code, then the rules they rest on.
public class LevelTests
{
	/// <summary>
	/// Flags turns each name into "was_&lt;name&gt;_tutor" = "yes", so no tutorial opens and
	/// swallows the test's taps.
	/// </summary>
	static readonly string[] s_tutors = { "undo", "combo", "add_star", "buy_5_card", "show_cards", "replace_cards", "remove_cards", "mix_cards", "joker", "bomb", "rocket" };

	/// <summary>
	/// The cast throws while the app shows a board other than a GameBoard, such as the map. Call it
	/// only once a level is on screen; the deal tests poll for that first.
	/// </summary>
	static GameBoard Board { get { return (GameBoard)Globals.gGameApp.m_board; } }

	/// <summary>
	/// Builds the same "&lt;name&gt;_&lt;suit&gt;" string the deck uses for its upper card and the
	/// host uses in press commands, for example "8_spades".
	/// </summary>
	static string Face(Card card) { return card.m_name + "_" + card.m_suit; }

	/// <summary>
	/// Single throws when the face is missing or appears twice, so a call made after that card has
	/// left the board fails the test at once.
	/// </summary>
	static Card CardNamed(string face) { return Board.m_cards.Single(c => Face(c) == face); }

	/// <summary>The host line that taps this card where it shows its face (a joker shows "joker").</summary>
	static string Tap(Card card) { return "press " + card.m_cardImageObj.GetComponent<Image>().sprite.name; }

	/// <summary>
	/// The cards that can be played on the current upper card; an empty list means the player is
	/// stuck until the deck or a booster changes something.
	/// </summary>
	static List<Card> Playable() { return Board.GetPossibleTurnCards(Board.m_deck.m_upperCardNameAnSuit); }

	static (string, string)[] Flags(params (string, string)[] more)
	{
		// The tutorial flags come first and the caller's extra flags follow them in the same
		// array.
		return s_tutors.Select(t => ("was_" + t + "_tutor", "yes")).Concat(more).ToArray();
	}

	/// <summary>A new player in level 1-1, its tutorials seen, once the cards have opened.</summary>
	static GameSession LevelOne(int coins = 200, params (string, string)[] more)
	{
		// The coins come first; the level marker "1_1" is appended to the caller's flags.
		GameSession game = new GameSession(coins, 5, Flags(more.Append(("last_tutor_marker", "1_1")).ToArray()));
		// Fourteen seconds covers the deal and unfold animation; the assert below makes every
		// LevelOne test start with the cards open.
		game.Do("wait 14");
		Assert.True(Board.m_cardsUnfoldfinished);
		return game;
	}

	/// <summary>A returning player who has passed location 1 up to the level before this one plays it from the map.</summary>
	static GameSession FromMap(int level, int coins, params (string, string)[] more) { return FromMap(level, coins, new string[0], more); }

	/// <summary>The same, with taps in the level-start dialog before play.</summary>
	static GameSession FromMap(int level, int coins, string[] inDialog, params (string, string)[] more)
	{
		// Marks each earlier level of location 1 with result "3". For level 20 that is lr_1_1 to
		// lr_1_19; for level 1 the range is empty, so the caller passes lr_1_1 itself.
		List<(string, string)> flags = Enumerable.Range(1, level - 1).Select(l => ("lr_1_" + l, "3")).ToList();
		GameSession game = new GameSession(coins, 5, Flags(flags.Concat(more).ToArray()));
		// The "#" suffix selects the level's icon among the cloned map buttons. The extra taps in
		// inDialog run between the dialog opening and pressing play.
		game.Do("wait 5", "press level_icon_button(Clone)#" + level, "wait 2");
		game.Do(inDialog);
		game.Do("press button_play", "wait 15");
		// Confirms that the tap opened the requested level and not some other one.
		Assert.Equal(level, Globals.gGameBoardId);
		Assert.True(Board.m_cardsUnfoldfinished);
		return game;
	}

	/// <summary>
	/// The deal must bring in exactly the cards listed in the level file, at their file positions,
	/// and open only the ones left uncovered.
	/// </summary>
	[Fact]
	public void DealFliesTheLevelFileCardsInAndOpensTheTopOnes()
	{
		using (GameSession game = new GameSession(Flags(("last_tutor_marker", "1_1"))))
		{
			while (!(Globals.gGameApp.m_board is GameBoard) || Board.m_deck == null) game.Do("wait 0.03");
			// The copy is taken before the deal ends, while every card is still hidden.
			List<Card> cards = Board.m_cards.ToList();
			Assert.All(cards, c => Assert.False(c.m_cardImageObj.activeSelf));
			game.Do("wait 14");
			string xml = ((TextAsset)Resources.Load("data/game_boards/loc_1/level_1")).text;
			// Each card in the file starts with "<Object", so the number of split pieces minus one
			// is the card count.
			Assert.Equal(xml.Split("<Object").Length - 1, cards.Count);
			Assert.All(cards, c => Assert.True(c.m_cardImageObj.activeSelf));
			foreach (Card card in cards)
			{
				Vector3 p = card.transform.localPosition;
				// File positions use a top-left origin with y pointing down, while local positions
				// are centred. Local (90, 142) becomes "630 818". The match also depends on the
				// floats printing exactly as the file writes them.
				Assert.Contains("image=\"" + Face(card) + "\" center_pos=\"" + (p.x + 540) + " " + (960 - p.y) + "\"", xml);
				// A card is open exactly when nothing covers it.
				Assert.Equal(Board.IsUpperCard(card), card.IsOpened());
			}
			Assert.Equal(new[] { "10_diamonds", "6_clubs", "7_hearts", "8_spades" }, cards.Where(c => c.IsOpened()).Select(Face).OrderBy(f => f));
			Assert.Equal("9_hearts", Board.m_deck.m_upperCardNameAnSuit);
			Assert.Equal("9_hearts", game.Find("UpperCard").transform.Find("card_image").GetComponent<Image>().sprite.name);
			// With 9_hearts on top, only the open 10 and 8 are a rank away; 7_hearts and 6_clubs
			// are open but can't be played.
			Assert.Equal(new[] { "10_diamonds", "8_spades" }, Playable().Select(Face).OrderBy(f => f));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Drawing while moves exist shakes only the cards that could have been played, then turns over
	/// the next deck card.
	/// </summary>
	[Fact]
	public void DeckDrawsItsNextCardAndShakesTheCardsThatCouldHaveBeenPlayed()
	{
		using (GameSession game = LevelOne())
		{
			string next = Board.m_deck.m_deckCardNames[0];
			int left = Board.m_deck.GetCardsInDeckLeftCount();
			game.Do("press DecCardsCollider", "wait 0.3");
			Assert.Equal("missTurnTrigger", CardNamed("8_spades").GetComponent<Animator>().CurrentClip);
			Assert.Equal("missTurnTrigger", CardNamed("10_diamonds").GetComponent<Animator>().CurrentClip);
			Assert.NotEqual("missTurnTrigger", CardNamed("7_hearts").GetComponent<Animator>().CurrentClip);
			game.Do("wait 1");
			Assert.Equal(left - 1, Board.m_deck.GetCardsInDeckLeftCount());
			string drawn = Board.m_deck.m_upperCardNameAnSuit;
			// The drawn card is the deck's next name unless that would put a second 9 on a 9; in
			// that case a card of another rank comes instead.
			Assert.True(drawn == next || (next.StartsWith("9_") && !drawn.StartsWith("9_")));  // never the same rank twice
			Assert.Equal(drawn, game.Find("UpperCard").transform.Find("card_image").GetComponent<Image>().sprite.name);
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// With 10 coins, the first undo is free and the next one costs 10. A third undo at 0 coins
	/// changes nothing, shows the shortage text and then opens the store.
	/// </summary>
	[Fact]
	public void UndoTakesBackABoardCardThenADrawEachForItsCoinsAndSaysWhenCoinsAreShort()
	{
		using (GameSession game = LevelOne(10))
		{
			Card eight = CardNamed("8_spades"), four = CardNamed("4_diamonds");
			Assert.False(four.IsOpened());
			game.Do("press 8_spades", "wait 1.5");
			Assert.DoesNotContain(eight, Board.m_cards);
			Assert.True(four.IsOpened());
			Assert.Equal("8_spades", Board.m_deck.m_upperCardNameAnSuit);
			Assert.Equal("8_spades", game.Find("UpperCard").transform.Find("card_image").GetComponent<Image>().sprite.name);
			game.Do("press Undo", "wait 1.5");
			Assert.Contains(eight, Board.m_cards);
			// The card returns to its dealt position, the file's "630 818" converted back.
			Assert.Equal(new Vector3(90, 142, 0), eight.transform.localPosition);
			// Putting the 8 back covers the 4 again, so the 4 closes.
			Assert.False(four.IsOpened());
			Assert.Equal("9_hearts", Board.m_deck.m_upperCardNameAnSuit);
			Assert.Equal(10, game.User.m_coins);
			Assert.Equal("10", game.Find("UndoCost").transform.Find("text_label").GetComponent<Text>().text);

			int left = Board.m_deck.GetCardsInDeckLeftCount();
			game.Do("press DecCardsCollider", "wait 1");
			string drawn = Board.m_deck.m_upperCardNameAnSuit;
			game.Do("press Undo", "wait 1.5");
			Assert.Equal(left, Board.m_deck.GetCardsInDeckLeftCount());
			// An undone draw goes back to the front of the deck list, so the next draw gives the
			// same card again.
			Assert.Equal(drawn, Board.m_deck.m_deckCardNames[0]);
			Assert.Equal("9_hearts", Board.m_deck.m_upperCardNameAnSuit);
			Assert.Equal(0, game.User.m_coins);

			// At 0 coins this undo is refused, so the 8 stays on top.
			game.Do("press 8_spades", "wait 1.5", "press Undo", "wait 0.3");
			Assert.Equal("8_spades", Board.m_deck.m_upperCardNameAnSuit);
			Assert.Equal(Globals.gGameApp.GetGameText(5), game.Find("not_enought_text(Clone)").transform.Find("text").GetComponent<Text>().text);
			game.Do("wait 2");
			Assert.NotNull(Open(DialogTypes.STORE_DIALOG));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Taps the first playable card until none is left, and rereads Playable after each move
	/// because each play changes the upper card.
	/// </summary>
	static void PlayWhilePossible(GameSession game)
	{
		for (List<Card> playable = Playable(); playable.Count > 0; playable = Playable()) game.Do(Tap(playable[0]), "wait 0.6");
		game.Do("wait 1");
	}

	/// <summary>
	/// Reads the number label on a booster button; the tests expect "+" there once the booster's
	/// count has run out.
	/// </summary>
	static Text CountText(GameSession game, string booster) { return game.Find(booster).transform.Find("count_text").GetComponent<Text>(); }

	/// <summary>
	/// The counts come from the flags: one each of show, replace and remove, and two of mix.
	/// </summary>
	[Fact]
	public void BoostersMixShowReplaceAndRemoveCards()
	{
		using (GameSession game = LevelOne(200, ("show_cards", "1"), ("replace_cards", "1"), ("remove_cards", "1"), ("mix_cards", "2")))
		{
			List<string> faces = Board.m_cards.Select(Face).OrderBy(f => f).ToList();
			game.Do("press booster_mix_cards", "wait 3");
			// Mixing moves cards around but keeps the same faces and the same playable cards.
			Assert.Equal(faces, Board.m_cards.Select(Face).OrderBy(f => f));
			Assert.Equal(new[] { "10_diamonds", "8_spades" }, Playable().Select(Face).OrderBy(f => f));
			Assert.Equal("1", CountText(game, "booster_mix_cards").text);

			game.Do("press booster_show_cards", "wait 3");
			Assert.All(Board.m_cards, c => Assert.True(c.IsOpened()));
			Assert.Equal("+", CountText(game, "booster_show_cards").text);

			// The replace booster is tried only after the player is stuck, so its effect is seen
			// as playable cards appearing.
			PlayWhilePossible(game);
			Assert.NotEmpty(Board.m_cards);
			game.Do("press booster_replace_cards", "wait 3");
			Assert.NotEmpty(Playable());
			Assert.Equal(0, game.User.GetAbilitiesCount("replace_cards"));

			int cards = Board.m_cards.Count, scores = Board.m_scores;
			// The first press turns remove mode on: it shows info text 41 and the label reads "+".
			// The second press turns the mode off and puts "1" back, and the third press turns it
			// on again before the tap.
			game.Do("press booster_remove_cards", "wait 1");
			Assert.Equal(Globals.gGameApp.GetGameText(41), game.Find("info_string(Clone)").transform.Find("text_label").GetComponent<Text>().text);
			Assert.Equal("+", CountText(game, "booster_remove_cards").text);
			game.Do("press booster_remove_cards", "wait 1");
			Assert.Equal("1", CountText(game, "booster_remove_cards").text);
			Card upper = Board.m_cards.First(c => Board.IsUpperCard(c));
			game.Do("press booster_remove_cards", "wait 1", Tap(upper), "wait 3");
			Assert.Equal(cards - 1, Board.m_cards.Count);
			Assert.DoesNotContain(upper, Board.m_cards);
			// A removed card scores like a played one: the smaller score below the combo start
			// length, the combo score from that length on.
			Assert.Equal(scores + (Board.m_aciveComboLenght < Globals.gComboStartCardsCount ? Globals.gCardNotInComboScores : Globals.gCardInComboScores), Board.m_scores);
			Assert.Equal(0, game.User.GetAbilitiesCount("remove_cards"));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Plays level 20 down to one card. Every tap must lengthen the combo, even after the replace
	/// booster, and score the combo rate from the fifth card on.
	/// </summary>
	[Fact]
	public void CombosShowTheirTextScoreMoreAndStarsFillThePanelAndAddDeckCards()
	{
		using (GameSession game = FromMap(20, 200, ("replace_cards", "20"), ("update_str", "501")))
		{
			Image bar = game.Find("star_panel(Clone)").transform.Find("progress_bar/imageProgress").GetComponent<Image>();
			int deckCards = Board.m_deck.GetCardsInDeckLeftCount();
			float fill = bar.fillAmount;
			for (int played = 1; Board.m_cards.Count > 1; played++)
			{
				if (Playable().Count == 0) game.Do("press booster_replace_cards", "wait 3");
				int scores = Board.m_scores;
				game.Do(Tap(Playable()[0]), "wait 0.6");
				Assert.Equal(played, Board.m_aciveComboLenght);
				Assert.Equal(scores + (played < 5 ? Globals.gCardNotInComboScores : Globals.gCardInComboScores), Board.m_scores);
				// The star bar only grows, except once it is full at 1.
				Assert.True(bar.fillAmount > fill || fill == 1);
				fill = bar.fillAmount;
				GameObject text = game.Find("start_combo_text(Clone)");
				// Every fifth card shows game text 449 plus played / 5; for example, the tenth
				// card shows text 451.
				if (played % 5 == 0) Assert.Equal(Globals.gGameApp.GetGameText(449 + played / 5), text.transform.Find("text").GetComponent<Text>().text);
				if (played == 8) Assert.Null(text);
			}
			game.Do("wait 2");
			Assert.Equal(3, Board.m_starsPanel.GetCollectedStarsCount(Board.m_scores));
			// Three stars collected here add three cards to the deck, one for each star.
			Assert.Equal(deckCards + 3, Board.m_deck.GetCardsInDeckLeftCount());
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Calls the private bar builder with two four-pixel sprites cut from one atlas and a width of
	/// 10.
	/// </summary>
	[Fact]
	public void TheProgressBarImageTakesItsPixelsFromTheSpritesPlacesInTheirAtlas()
	{
		using (GameSession game = new GameSession())
		{
			game.Do("wait 8");
			Texture2D atlas = new Texture2D(64, 64);
			atlas.SetPixel(10, 20, Color.white);
			atlas.SetPixel(41, 30, Color.gray);
			// The left sprite starts at the white atlas pixel (10, 20). The right sprite's second
			// column is the gray pixel (41, 30).
			Sprite left = Sprite.Create(atlas, new Rect(10, 20, 4, 1), Vector2.zero);
			Sprite right = Sprite.Create(atlas, new Rect(40, 30, 4, 1), Vector2.zero);
			// The method is private and non-public instance members need reflection; if it is
			// renamed, GetMethod returns null and Invoke throws.
			MethodInfo build = typeof(GameStarPanel).GetMethod("BuildProgressBarImage", BindingFlags.NonPublic | BindingFlags.Instance);
			Texture2D bar = ((Sprite)build.Invoke(Board.m_starsPanel, new object[] { left, right, 10 })).texture;
			// The right sprite fills the last four columns, 6 to 9, of the 10-wide bar. Its second
			// column is gray at x 7, and x 6 is clear from atlas pixel (40, 30), which the test
			// leaves unset. Columns 0 and 5 come out white on the left part.
			Assert.Equal(new[] { Color.white, Color.white, Color.clear, Color.gray }, new[] { 0, 5, 6, 7 }.Select(x => bar.GetPixel(x, 0)));
		}
	}

	/// <summary>The largest x scale each object reaches while the game runs for that long.</summary>
	static float[] MaxScales(GameSession game, float seconds, params GameObject[] objects)
	{
		// Starts from each object's current x scale and samples every 0.1 s, about 45 samples for
		// 4.5 s.
		float[] max = objects.Select(o => o.transform.localScale.x).ToArray();
		for (float t = 0; t < seconds; t += 0.1f)
		{
			game.Do("wait 0.1");
			for (int i = 0; i < objects.Length; i++) max[i] = Mathf.Max(max[i], objects[i].transform.localScale.x);
		}
		return max;
	}

	/// <summary>
	/// Level 2 is a hint level. It pulses only the playable 5_diamonds, and once nothing is
	/// playable it pulses only the top deck card.
	/// </summary>
	[Fact]
	public void HintLevelPulsesThePlayableCardsAndTheDeckWhenStuck()
	{
		using (GameSession game = FromMap(2, 200))
		{
			Assert.True(Board.m_needHintPossibleMoves);
			Card five = CardNamed("5_diamonds");
			List<Card> others = Board.m_cards.Where(c => c != five).ToList();
			float[] scales = MaxScales(game, 4.5f, Board.m_cards.Select(c => c.gameObject).ToArray());
			Assert.True(scales[Board.m_cards.IndexOf(five)] > 1.05f);
			// Cards with no hint must never scale at all, not even slightly.
			Assert.All(others, c => Assert.Equal(1, scales[Board.m_cards.IndexOf(c)]));

			// Draws at most 20 times until no board card is playable.
			for (int i = 0; i < 20 && Playable().Count > 0; i++) game.Do("press DecCardsCollider", "wait 1");
			Assert.Empty(Playable());
			GameObject deckCard = Board.m_deck.m_deckCardObjects[0];
			scales = MaxScales(game, 4, Board.m_cards.Select(c => c.gameObject).Append(deckCard).ToArray());
			Assert.True(scales.Last() > 1.05f);
			Assert.All(scales.SkipLast(1), s => Assert.Equal(1, s));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Finds the only card that carries the named bomb or rocket effect.
	/// </summary>
	static Card CardWith(string booster) { return Board.m_cards.Single(c => c.AttachedBombOrRocket != null && c.AttachedBombOrRocket.m_name == booster); }

	/// <summary>
	/// Replays level 1 with crown flag "2" and a rocket bought in the level-start dialog. Both are
	/// spent at the start, and a joker, a bomb and a rocket sit on three different covered cards.
	/// </summary>
	[Fact]
	public void CrownAndLevelStartBoostersPutAJokerABombAndARocketUnderCards()
	{
		using (GameSession game = FromMap(1, 200, new[] { "press booster_rocket", "wait 1" }, ("lr_1_1", "3"), ("crown", "2"), ("booster_rocket", "1")))
		{
			Assert.Equal("0", game.User.GetFlag("crown"));
			Assert.Equal(0, game.User.GetAbilitiesCount("booster_rocket"));
			Card joker = Board.m_cards.Single(c => c.m_name == "joker");
			Card[] boosters = { CardWith("booster_bomb_fx"), CardWith("booster_rocket_fx") };
			Assert.Equal(3, boosters.Append(joker).Distinct().Count());
			Assert.All(boosters.Append(joker), c => Assert.False(Board.IsUpperCard(c)));
			// Plays for at most 40 turns, until the joker and both booster cards have left the
			// board.
			for (int turn = 0; turn < 40 && boosters.Append(joker).Any(c => Board.m_cards.Contains(c)); turn++)
			{
				Card booster = boosters.FirstOrDefault(c => Board.m_cards.Contains(c) && Board.IsUpperCard(c));
				if (booster != null)
				{
					string name = booster.AttachedBombOrRocket.m_name;
					// Before firing, the test records the uncovered cards the blast should take.
					// The bomb takes any within 350 layer units, and the rocket takes cards whose
					// x is within 160 units, its column. Both distances are scaled by the card
					// layer's scale.
					List<Card> around = Board.m_cards.Where(c => c != booster && c != joker && Board.IsUpperCard(c) && (name == "booster_bomb_fx"
						? (c.transform.position - booster.transform.position).magnitude < 350 * Board.m_cardsLayerScale
						: Mathf.Abs(c.transform.position.x - booster.transform.position.x) < 160 * Board.m_cardsLayerScale)).ToList();
					game.Do("press " + name, "wait 3");
					Assert.DoesNotContain(booster, Board.m_cards);
					// Firing also removes the booster's locker from the board's list.
					Assert.DoesNotContain(Board.m_cardLockers, l => l.m_name == name);
					Assert.All(around, c => Assert.DoesNotContain(c, Board.m_cards));
				}
				else if (Board.m_cards.Contains(joker) && Board.IsUpperCard(joker))
				{
					Assert.Contains(joker, Playable());
					game.Do("press joker", "wait 1.5");
					// The joker sets a wild upper card that makes every open, uncovered card
					// playable.
					Assert.Equal("joker_wild", Board.m_deck.m_upperCardNameAnSuit);
					Assert.Equal(Board.m_cards.Where(c => c.IsOpened() && Board.IsUpperCard(c)), Playable());
				}
				else game.Do(Playable().Count > 0 ? Tap(Playable()[0]) : "press DecCardsCollider", "wait 1");
			}
			Assert.DoesNotContain(Board.m_cards, c => boosters.Contains(c) || c == joker);
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Level 11 entered with crown 1 costs a heart (5 to 4). Clearing it first runs the deck
	/// carousel, then the win dialog saves 3 stars, raises the crown to 2, returns the heart and
	/// leads to the map.
	/// </summary>
	[Fact]
	public void WinRunsTheDeckCarouselThenTheWinDialogSavesStarsAndCrownReturnsTheHeartAndGoesToTheMap()
	{
		using (GameSession game = FromMap(11, 200, ("crown", "1"), ("replace_cards", "20")))
		{
			Assert.Equal(4, game.User.m_hearts);
			for (int turn = 0; turn < 30 && Board.m_cards.Count > 0; turn++)
			{
				// Twenty replace boosters keep the loop from stalling when no card is playable.
				if (Playable().Count == 0) game.Do("press booster_replace_cards", "wait 3");
				game.Do(Tap(Playable()[0]), "wait 0.6");
			}
			GameObject deckCard = Board.m_deck.m_deckCardObjects[0];
			game.Do("wait 0.5");
			Assert.Equal("deckCardFinalCaruselTrigger", deckCard.GetComponent<Animator>().CurrentClip);
			// The win dialog waits for the carousel to finish.
			Assert.Null(Globals.gGameApp.GetDialog(DialogTypes.WIN_DIALOG));
			game.Do("wait 6");
			Dialog win = Globals.gGameApp.GetDialog(DialogTypes.WIN_DIALOG);
			Assert.NotNull(win);
			Assert.Equal(3, win.transform.Cast<Transform>().Count(t => t.name == "win_dialog_star(Clone)" && t.gameObject.activeSelf));
			Assert.True(win.transform.Find("back/crown_full").gameObject.activeSelf);
			Assert.Equal(3, game.User.GetLevelResult(1, 11));
			Assert.Equal("2", game.User.GetFlag("crown"));
			Assert.Equal(5, game.User.m_hearts);
			game.Do("press button_continue", "wait 6");
			Assert.IsType<MapBoard>(Globals.gGameApp.m_board);
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Returns the open dialog of that type, or whatever GetDialog gives when none is open; the
	/// tests assert null for that case.
	/// </summary>
	static Dialog Open(DialogTypes type) { return Globals.gGameApp.GetDialog(type); }

	/// <summary>
	/// Going to the map from options first opens an exit dialog with text 37. The back key closes
	/// any open dialog, and with none open it opens options. Leaving keeps the heart spent on
	/// entry.
	/// </summary>
	[Fact]
	public void OptionsToMapAsksFirstAndTheBackKeyClosesWhatIsOpenOrOpensTheOptions()
	{
		using (GameSession game = LevelOne())
		{
			game.Do("press options", "wait 2");
			Assert.NotNull(Open(DialogTypes.OPTIONS_DIALOG));
			game.Do("press button_to_map", "wait 3");
			Assert.Null(Open(DialogTypes.OPTIONS_DIALOG));
			Assert.NotNull(Open(DialogTypes.EXIT_DIALOG));
			Assert.Equal(Globals.gGameApp.GetGameText(37), Open(DialogTypes.EXIT_DIALOG).transform.Find("bubble_root/bubble_text").GetComponent<Text>().text);
			game.Do("back", "wait 2");
			Assert.Equal(0, Globals.gGameApp.GetDialogsCount());
			// After back closes everything, play goes on normally.
			game.Do("press 8_spades", "wait 1");
			Assert.Equal("8_spades", Board.m_deck.m_upperCardNameAnSuit);

			game.Do("back", "wait 2");
			Assert.NotNull(Open(DialogTypes.OPTIONS_DIALOG));
			game.Do("back", "wait 2");
			Assert.Equal(0, Globals.gGameApp.GetDialogsCount());

			game.Do("press options", "wait 2", "press button_to_map", "wait 3", "press button_exit", "wait 6");
			Assert.IsType<MapBoard>(Globals.gGameApp.m_board);
			Assert.Equal(4, game.User.m_hearts);
			Assert.Empty(game.Exceptions);
		}
	}

	// ---------------------------------------------------------------- the rules the jobs rest on

	static readonly string[] s_levelOneRun = { "8_spades", "7_hearts", "6_clubs", "5_spades", "4_diamonds", "3_hearts" };

	/// <summary>
	/// Sets a top card with no match before the deal ends. The deal must then swap in a matching
	/// deck card and send 2_clubs back into the deck.
	/// </summary>
	[Fact]
	public void DealWithNoMatchingTopCardSwapsInADeckCardThatMatches()
	{
		using (GameSession game = new GameSession(Flags(("last_tutor_marker", "1_1"))))
		{
			while (!(Globals.gGameApp.m_board is GameBoard) || Board.m_deck == null) game.Do("wait 0.03");
			Board.m_deck.SetUpperCardNameAndSuit("2_clubs");
			game.Do("wait 14");
			Assert.NotEmpty(Playable());
			Assert.Contains("2_clubs", Board.m_deck.m_deckCardNames);
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Deals level 20 ten times and checks each deal holds 7_spades exactly once across board, deck
	/// and top card.
	/// </summary>
	[Fact]
	public void TenDealsOfALevelWithAForcedDeckCardHoldThatCardOnce()
	{
		using (GameSession game = FromMap(20, 200, ("update_str", "501")))
		{
			// Unlimited hearts let the test leave and re-enter ten times without running out.
			game.User.m_unlimitedHeartsTimeLeft = 3600;
			for (int deal = 0; deal < 10; deal++)
			{
				if (deal > 0) game.Do("press options", "wait 2", "press button_to_map", "wait 3", "press button_exit", "wait 12", "press level_icon_button(Clone)#20", "wait 2", "press button_play", "wait 15");
				Assert.Single(Board.m_cards.Select(Face).Concat(Board.m_deck.m_deckCardNames).Append(Board.m_deck.m_upperCardNameAnSuit), f => f == "7_spades");
			}
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// After the six-card run the player is stuck. The deck is then rewritten so that every draw
	/// gives a 5 or a 2 of clubs. Within three or four draws the deck must still turn up a playable
	/// card, a jack.
	/// </summary>
	[Fact]
	public void DrawsWithNoMoveEndInAForcedPlayableCard()
	{
		using (GameSession game = LevelOne())
		{
			foreach (string face in s_levelOneRun) game.Do("press " + face, "wait 0.6");
			game.Do("wait 1");
			Assert.Empty(Playable());
			for (int i = 0; i < Board.m_deck.m_deckCardNames.Count; i++) Board.m_deck.m_deckCardNames[i] = (i % 2 == 0 ? "5_" : "2_") + "clubs";
			int draws = 0;
			while (Playable().Count == 0 && draws < 10)
			{
				game.Do("press DecCardsCollider", "wait 1");
				draws++;
			}
			Assert.InRange(draws, 3, 4);
			Assert.Equal("jack", Board.m_deck.m_upperCardName);
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// An undo pressed while the played card is still flying is ignored. A later undo takes the 8
	/// back but leaves the 4 open, because the show-cards booster opened it.
	/// </summary>
	[Fact]
	public void UndoWaitsForTheCardToLandAndKeepsWhatTheShowCardsBoosterOpened()
	{
		using (GameSession game = LevelOne(200, ("show_cards", "1")))
		{
			game.Do("press booster_show_cards", "wait 3", "press 8_spades", "press Undo", "wait 1.5");
			Assert.DoesNotContain(Board.m_cards, c => Face(c) == "8_spades");
			Assert.Equal("8_spades", Board.m_deck.m_upperCardNameAnSuit);
			Assert.Equal(0, Board.m_deck.m_undoMakedCount);
			game.Do("press Undo", "wait 1.5");
			Assert.Equal("9_hearts", Board.m_deck.m_upperCardNameAnSuit);
			Assert.True(CardNamed("4_diamonds").IsOpened());
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// An undo followed at once by a move must still leave an undo button that takes back that
	/// move.
	/// </summary>
	[Fact]
	public void AMoveMadeRightAfterAnUndoKeepsItsUndoButton()
	{
		using (GameSession game = LevelOne())
		{
			game.Do("press 8_spades", "wait 1.5", "press Undo", "press 10_diamonds", "wait 1.5");
			Assert.NotNull(game.Find("Undo"));
			game.Do("press Undo", "wait 1.5");
			Assert.Contains(CardNamed("10_diamonds"), Board.m_cards);
			Assert.Empty(game.Exceptions);
		}
	}

	[Fact]
	public void UndoTakesADeckCardBackFromSpicesAndGivesThemTheirHitBack()
	{
		// Marks the first and last level of locations 1 to 13 as passed, so the map opens the
		// first level of location 14, which has a spices locker.
		List<(string, string)> flags = new List<(string, string)> { ("last_tutor_marker", "14_1"), ("level_chest", "13"), ("was_adv_tutor", "yes"), ("was_task_tutor", "yes") };
		for (int loc = 1; loc < 14; loc++)
		{
			flags.Add(("lr_" + loc + "_1", "3"));
			flags.Add(("lr_" + loc + "_" + CommonFunctions.GetLevelsInLocationCount(loc), "3"));
		}
		using (GameSession game = new GameSession(200, 5, Flags(flags.ToArray())))
		{
			game.Do("wait 20", "press level_icon_button(Clone)", "wait 2", "press button_play", "wait 15");
			CardsLocker spices = Board.m_cardLockers.Single(l => l.m_name == "spices_card");
			string deckCard = Board.m_deck.m_upperCardNameAnSuit;
			game.Do("press spices_card", "wait 3");
			// Tapping the locker costs it one hit out of two and draws a deck card.
			Assert.Equal(1, spices.m_health);
			Assert.NotEqual(deckCard, Board.m_deck.m_upperCardNameAnSuit);
			game.Do("press Undo", "wait 3");
			Assert.Equal(2, spices.m_health);
			// The undo also reattaches the locker to its card and restores the earlier top card,
			// and the undo cost is then shown as 10.
			Assert.Same(spices, spices.AttachedCard.AttachedLocker);
			Assert.Equal(deckCard, Board.m_deck.m_upperCardNameAnSuit);
			Assert.Equal("10", game.Find("UndoCost").transform.Find("text_label").GetComponent<Text>().text);
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Without the replace tutorial flag, the replace booster is locked in level 1. Pressing it
	/// shows info text 17, spends nothing and changes no card.
	/// </summary>
	[Fact]
	public void LockedBoosterSaysSoAndKeepsItsCount()
	{
		using (GameSession game = new GameSession(200, 5, ("last_tutor_marker", "1_1"), ("was_undo_tutor", "yes"), ("replace_cards", "1")))
		{
			game.Do("wait 14", "press booster_replace_cards", "wait 2");
			Assert.Equal(Globals.gGameApp.GetGameText(17), Open(DialogTypes.INFO_DIALOG).transform.Find("text_label").GetComponent<Text>().text);
			Assert.Equal(1, game.User.GetAbilitiesCount("replace_cards"));
			Assert.Equal("9_hearts", Board.m_deck.m_upperCardNameAnSuit);
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// While remove mode is on, deck taps and other boosters do nothing. Pressing remove again
	/// turns the mode off without spending the booster, and the deck draws again.
	/// </summary>
	[Fact]
	public void RemoveCardModeHoldsTheDeckAndTheOtherBoosters()
	{
		using (GameSession game = LevelOne(200, ("remove_cards", "1"), ("show_cards", "1")))
		{
			int left = Board.m_deck.GetCardsInDeckLeftCount();
			game.Do("press booster_remove_cards", "wait 1", "press DecCardsCollider", "wait 1", "press booster_show_cards", "wait 2");
			Assert.Equal(left, Board.m_deck.GetCardsInDeckLeftCount());
			Assert.Equal(1, game.User.GetAbilitiesCount("show_cards"));
			Assert.False(CardNamed("3_hearts").IsOpened());
			game.Do("press booster_remove_cards", "wait 1", "press DecCardsCollider", "wait 1");
			Assert.Equal(1, game.User.GetAbilitiesCount("remove_cards"));
			Assert.Equal(left - 1, Board.m_deck.GetCardsInDeckLeftCount());
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Level 10 deals seven closed cards, and the show booster opens five of them.
	/// </summary>
	[Fact]
	public void ShowCardsOpensFiveOfSevenClosedCards()
	{
		using (GameSession game = FromMap(10, 200, ("show_cards", "1")))
		{
			List<Card> closed = Board.m_cards.Where(c => !c.IsOpened()).ToList();
			Assert.Equal(7, closed.Count);
			game.Do("press booster_show_cards", "wait 3");
			Assert.Equal(5, closed.Count(c => c.IsOpened()));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// The fifth card of the run shows the combo bubble; the next draw sets the combo to 0 and
	/// removes the bubble.
	/// </summary>
	[Fact]
	public void ADrawEndsTheComboAndItsBubble()
	{
		using (GameSession game = LevelOne())
		{
			foreach (string face in s_levelOneRun.Take(5)) game.Do("press " + face, "wait 0.6");
			Assert.NotNull(game.Find("EndCombo"));
			game.Do("press DecCardsCollider", "wait 1");
			Assert.Equal(0, Board.m_aciveComboLenght);
			Assert.Null(game.Find("EndCombo"));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// For a new player in level 1-1, three stars add no deck cards.
	/// </summary>
	[Fact]
	public void StarsAddNoDeckCardsBeforeLevelTwoIsPassed()
	{
		using (GameSession game = LevelOne())
		{
			int deckCards = Board.m_deck.GetCardsInDeckLeftCount();
			foreach (string face in s_levelOneRun) game.Do("press " + face, "wait 0.6");
			game.Do("wait 3");
			Assert.Equal(3, Board.m_starsPanel.GetCollectedStarsCount(Board.m_scores));
			Assert.Equal(deckCards, Board.m_deck.GetCardsInDeckLeftCount());
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// With levels 1 and 2 passed, stars add deck cards. The first star comes after five cards, and
	/// the last two come while the drawn card turns over.
	/// </summary>
	[Fact]
	public void TwoStarsReachedWhileTheDrawnCardOpensAddTwoDeckCards()
	{
		using (GameSession game = FromMap(1, 200, ("lr_1_1", "3"), ("lr_1_2", "3")))
		{
			int deckCards = Board.m_deck.GetCardsInDeckLeftCount();
			foreach (string face in s_levelOneRun.Take(5)) game.Do("press " + face, "wait 0.6");
			Assert.Equal(1, Board.m_starsPanel.GetCollectedStarsCount(Board.m_scores));
			game.Do("press 3_hearts", "wait 1.2", "press DecCardsCollider", "wait 4");
			Assert.Equal(3, Board.m_starsPanel.GetCollectedStarsCount(Board.m_scores));
			Assert.Equal(deckCards + 3 - 1, Board.m_deck.GetCardsInDeckLeftCount());  // a card for each star, one drawn
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Four cards, a draw that ends the combo, then single plays keep every board card under the
	/// combo start: seven scored before the last tap. The win then adds the eighth card and a third
	/// of the combo score (integer division) for each of the 14 deck cards left.
	/// </summary>
	[Fact]
	public void EachDeckCardLeftAtTheWinAddsAThirdOfAComboCardToTheScore()
	{
		using (GameSession game = LevelOne(200, ("replace_cards", "3")))
		{
			foreach (string face in s_levelOneRun.Take(4)) game.Do("press " + face, "wait 0.6");
			game.Do("press DecCardsCollider", "wait 1");
			for (int turn = 0; turn < 10 && Board.m_cards.Count > 1; turn++)
			{
				if (Playable().Count == 0) game.Do("wait 1", "press booster_replace_cards", "wait 3");
				game.Do(Tap(Playable()[0]), "wait 0.6");
			}
			if (Playable().Count == 0) game.Do("wait 1", "press booster_replace_cards", "wait 3");
			Assert.Equal(7 * Globals.gCardNotInComboScores, Board.m_scores);
			game.Do(Tap(Playable()[0]), "wait 8");
			Assert.Equal(8 * Globals.gCardNotInComboScores + 14 * (Globals.gCardInComboScores / 3), Board.m_scores);
			Assert.Equal(3, Open(DialogTypes.WIN_DIALOG).transform.Cast<Transform>().Count(t => t.name == "win_dialog_star(Clone)" && t.gameObject.activeSelf));
			Assert.Equal(3, game.User.GetLevelResult(1, 1));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// The whole deck is drawn before the win, so no carousel runs and no deck bonus is added, and
	/// the level ends with one star.
	/// </summary>
	[Fact]
	public void AWinWithNoComboAndAnEmptyDeckEarnsOneStarWithoutACarousel()
	{
		using (GameSession game = LevelOne(200, ("replace_cards", "3")))
		{
			foreach (string face in s_levelOneRun.Take(4)) game.Do("press " + face, "wait 0.6");
			while (Board.m_deck.GetCardsInDeckLeftCount() > 0) game.Do("press DecCardsCollider", "wait 0.6");
			for (int turn = 0; turn < 10 && Board.m_cards.Count > 0; turn++)
			{
				if (Playable().Count == 0) game.Do("wait 1", "press booster_replace_cards", "wait 3");
				game.Do(Tap(Playable()[0]), "wait 0.6");
			}
			Assert.Empty(Board.m_cards);
			game.Do("wait 1.5");
			Dialog win = Open(DialogTypes.WIN_DIALOG);
			game.Do("wait 4");
			Assert.Equal(1, win.transform.Cast<Transform>().Count(t => t.name == "win_dialog_star(Clone)" && t.gameObject.activeSelf));
			Assert.Equal(1, game.User.GetLevelResult(1, 1));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Leaving a level that carries a crown shows warning text 18 and sets the crown flag to "0".
	/// </summary>
	[Fact]
	public void LeavingALevelWithACrownWarnsThatItIsLost()
	{
		using (GameSession game = FromMap(11, 200, ("crown", "1")))
		{
			game.Do("press options", "wait 2", "press button_to_map", "wait 3");
			Assert.Equal(Globals.gGameApp.GetGameText(18), Open(DialogTypes.EXIT_DIALOG).transform.Find("bubble_root/bubble_text").GetComponent<Text>().text);
			game.Do("press button_exit", "wait 6");
			Assert.Equal("0", game.User.GetFlag("crown"));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Once level 2 is passed, no card pulses as a hint.
	/// </summary>
	[Fact]
	public void APassedHintLevelGivesNoHints()
	{
		using (GameSession game = FromMap(2, 200, ("lr_1_2", "3")))
		{
			float[] scales = MaxScales(game, 4.5f, Board.m_cards.Select(c => c.gameObject).ToArray());
			Assert.All(scales, s => Assert.Equal(1, s));
			Assert.Empty(game.Exceptions);
		}
	}
}
