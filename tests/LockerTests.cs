/*
 * Plays chosen levels through a GameSession and checks what each card locker does. PlayLevel must
 * run first in every test: it builds a returning player's profile, starts level 1 of a location
 * from the map, and leaves Globals.gGameApp.m_board holding the GameBoard. Board, CardsWith,
 * CardNamed and Lives all read that shared global board, so each call sees the state after the
 * last tap. Each test presses cards by their object names, asserts which lockers remain in
 * m_cardLockers and which cards are upper or opened, and ends by checking that the session logged
 * no exceptions. Bomb and rocket counts are set through globals between opening the level dialog
 * and pressing play. One test swaps in its own level XML through the Resources cache before the
 * level loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The card lockers, one test per rule family, each through the level of data/game_boards that introduces the
// locker, played from the map with taps. Cards with lockers get random names, so most tests switch the game's
// cheat on (any card matches the deck card): what is tested is what the locker lets through.
public class LockerTests
{
	// a returning player whose furthest location is loc (its level 1 new, its tutorial seen) taps level 1 and plays
	static GameSession PlayLevel(int loc, int bombs = 0, int rockets = 0, string levelFile = null)
	{
		// The marker names level 1 of the location, e.g. loc 4 gives "4_1".
		List<(string, string)> flags = new List<(string, string)> { ("last_tutor_marker", loc + "_1") };
		// Each listed tutorial is flagged as seen, so the level plays without tutorial steps.
		foreach (string tutor in new[] { "adv", "task", "add_star", "bomb", "rocket", "buy_5_card", "combo", "mix_cards", "remove_cards", "replace_cards", "show_cards", "undo" })
			flags.Add(("was_" + tutor + "_tutor", "yes"));
		// For loc 1 no level_chest flag is written; for loc 5 it is "4".
		if (loc > 1)
			flags.Add(("level_chest", (loc - 1).ToString()));
		// Every earlier location k gets three stars on its first and last level; loc 3 adds
		// lr_1_1, lr_1_<last of 1>, lr_2_1 and lr_2_<last of 2>.
		for (int k = 1; k < loc; k++)
		{
			flags.Add(("lr_" + k + "_1", "3"));
			flags.Add(("lr_" + k + "_" + CommonFunctions.GetLevelsInLocationCount(k), "3"));
		}
		// 500 coins and 5 hearts, as the coin and heart checks in MapTests read these two numbers.
		GameSession game = new GameSession(500, 5, flags.ToArray());
		// The XML is written into the private static s_cache dictionary under the key the level
		// load uses, so loading data/game_boards/loc_N/level_1 returns this text; it has to be in
		// place before button_play builds the board.
		if (levelFile != null) // the level's file as the game's Resources hold it
			((Dictionary<string, UnityEngine.Object>)typeof(Resources).GetField("s_cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
				["text:data/game_boards/loc_" + loc + "/level_1"] = new TextAsset(Encoding.UTF8.GetBytes(levelFile));
		// The first level_icon_button(Clone) is pressed, which the profile makes level 1 of loc.
		game.Do("wait 20", "press level_icon_button(Clone)", "wait 2");
		// Both counts are set after the level dialog opens and before play, so the board built on
		// play reads them; 0 is passed when the test wants no boosters.
		Globals.gNeedBombCardsOnGameBoard = bombs;
		Globals.gNeedRocketCardsOnGameBoard = rockets;
		game.Do("press button_play", "wait 12");
		// Fails the test here when play did not reach a game board, instead of failing later
		// inside a cast.
		Assert.IsType<GameBoard>(Globals.gGameApp.m_board);
		game.Log.Clear(); // what the map logged is not the level's
		return game;
	}

	/// <summary>
	/// The cast throws InvalidCastException once the app has left the board, e.g. back on the map.
	/// </summary>
	static GameBoard Board { get { return (GameBoard)Globals.gGameApp.m_board; } }

	/// <summary>
	/// Gives the name a card is pressed by, e.g. rank 8 of spades is "8_spades".
	/// </summary>
	static string Face(Card card) { return card.m_name + "_" + card.m_suit; }

	/// <summary>
	/// Cards without a locker are skipped; the list is a snapshot, so tests call it again to see
	/// later changes.
	/// </summary>
	static List<Card> CardsWith(string locker) { return Board.m_cards.Where(c => c.AttachedLocker != null && c.AttachedLocker.m_name == locker).ToList(); }

	/// <summary>
	/// Single throws when the face is missing or occurs twice, so it only suits faces that are
	/// unique on the board.
	/// </summary>
	static Card CardNamed(string face) { return Board.m_cards.Single(c => Face(c) == face); }

	/// <summary>
	/// True while at least one locker of that name is still in the board's list, whatever card it
	/// sits on.
	/// </summary>
	static bool Lives(string locker) { return Board.m_cardLockers.Any(l => l.m_name == locker); }

	/// <summary>
	/// Level 2: taking 8_spades leaves the holder covering 10_diamonds, taking 9_clubs removes it
	/// and opens the card, after which the last card clears the board.
	/// </summary>
	[Fact]
	public void HolderCoversItsCardUntilTheCardsOnItAreTakenThenFalls()
	{
		using (GameSession game = PlayLevel(2))
		{
			Card under = CardNamed("10_diamonds");
			game.Do("press 8_spades", "wait 1");
			Assert.True(Lives("holder_card"));
			Assert.False(Board.IsUpperCard(under));
			game.Do("press 9_clubs", "wait 2");
			Assert.False(Lives("holder_card"));
			Assert.True(Board.IsUpperCard(under) && under.IsOpened());
			game.Do("press 10_diamonds", "wait 3");
			Assert.Empty(Board.m_cards);
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Level 4 with cheats: pressing a stone and 9_clubs leaves both stones closed; only taking
	/// 8_spades opens them, and both stone cards can then be taken.
	/// </summary>
	[Fact]
	public void StoneCardsStayClosedUntilTheHammerUnderACardIsUncovered()
	{
		using (GameSession game = PlayLevel(4))
		{
			Globals.gGameBoardCheatsEnabled = true;
			List<Card> stones = CardsWith("stone_card");
			Assert.Equal(2, stones.Count);
			// The stone press is tried first to show that a locked stone ignores a tap even with
			// cheats on.
			game.Do("press stone_card", "press 9_clubs", "wait 2");
			Assert.Equal(2, CardsWith("stone_card").Count);
			Assert.All(stones, c => Assert.False(c.IsOpened()));
			game.Do("press 8_spades", "wait 3");
			Assert.Empty(CardsWith("stone_card"));
			Assert.All(stones, c => Assert.True(c.IsOpened()));
			game.Do("press " + Face(stones[0]), "press " + Face(stones[1]), "wait 3");
			Assert.Empty(Board.m_cards);
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Level 3 starts with the deck card one rank from the swamp card, so a tap on it removes the
	/// locker but keeps the card, and the deck's top changes.
	/// </summary>
	[Fact]
	public void DeckCardOneRankApartWashesTheSwampOffAndAnUndoPutsItBack()
	{
		using (GameSession game = PlayLevel(3))
		{
			Card swamp = CardsWith("swamp_card").Single();
			CardsLocker locker = swamp.AttachedLocker;
			Assert.True(swamp.IsOpened() && Board.IsUpperCard(swamp));
			Assert.True(CommonFunctions.IsNearCardsNames(Board.m_deck.m_upperCardName, swamp.m_name));
			string deckCard = Board.m_deck.m_upperCardNameAnSuit;
			game.Do("press swamp_card", "wait 3");
			Assert.Null(swamp.AttachedLocker);
			Assert.DoesNotContain(locker, Board.m_cardLockers);
			// The card stays on the board: only its locker goes.
			Assert.Contains(swamp, Board.m_cards);
			Assert.NotEqual(deckCard, Board.m_deck.m_upperCardNameAnSuit);
			// Undo must give back the same locker object, attached again and listed again, and
			// restore the deck card that was on top before.
			game.Do("press Undo", "wait 3");
			Assert.Equal(locker, swamp.AttachedLocker);
			Assert.Contains(locker, Board.m_cardLockers);
			Assert.Equal(deckCard, Board.m_deck.m_upperCardNameAnSuit);
			// After the undo the swamp can be washed off a second time.
			game.Do("press swamp_card", "wait 2");
			Assert.Null(swamp.AttachedLocker);
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Level 5 with cheats: the waterfall locker stays after the first of its cards is taken and
	/// goes after the second, uncovering 10_diamonds.
	/// </summary>
	[Fact]
	public void WaterfallGoesWhenEveryWaterfallCardIsTaken()
	{
		using (GameSession game = PlayLevel(5))
		{
			Globals.gGameBoardCheatsEnabled = true;
			Card under = CardNamed("10_diamonds");
			List<Card> drops = CardsWith("waterfall_card");
			game.Do("press " + Face(drops[0]), "wait 2");
			Assert.True(Lives("waterfall_card_locker"));
			Assert.False(Board.IsUpperCard(under));
			game.Do("press " + Face(drops[1]), "wait 2");
			Assert.False(Lives("waterfall_card_locker"));
			Assert.True(Board.IsUpperCard(under) && under.IsOpened());
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Level 8: after 8_spades both runa lockers remain; after 9_clubs none remain and both cards
	/// under them are open.
	/// </summary>
	[Fact]
	public void RunesGoTogetherOnceNoCardLiesOnAnyOfThem()
	{
		using (GameSession game = PlayLevel(8))
		{
			Card under = CardNamed("10_diamonds");
			game.Do("press 8_spades", "wait 3");
			Assert.Equal(2, Board.GetAllCardLockersByName("runa").Count);
			Assert.False(Board.IsUpperCard(under));
			game.Do("press 9_clubs", "wait 4");
			Assert.Empty(Board.GetAllCardLockersByName("runa"));
			Assert.True(under.IsOpened() && CardNamed("jack_hearts").IsOpened());
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Level 17 with cheats: the wineskin stays after one wineskin card and goes after the second,
	/// opening jack_hearts.
	/// </summary>
	[Fact]
	public void WineskinCoversItsCardsUntilTwoWineskinCardsAreTaken()
	{
		using (GameSession game = PlayLevel(17))
		{
			Globals.gGameBoardCheatsEnabled = true;
			Card under = CardNamed("jack_hearts");
			List<Card> wine = CardsWith("wineskin_card");
			game.Do("press " + Face(wine[0]), "wait 2");
			Assert.True(Lives("wineskin"));
			Assert.False(Board.IsUpperCard(under));
			game.Do("press " + Face(wine[1]), "wait 2");
			Assert.False(Lives("wineskin"));
			Assert.True(under.IsOpened());
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Level 10: the slug keeps its start position while still covered, and once 8_spades is taken
	/// both it and the mushroom are gone.
	/// </summary>
	[Fact]
	public void SlugUnderACardCrawlsToTheMushroomOnceUncoveredAndEatsIt()
	{
		using (GameSession game = PlayLevel(10))
		{
			Card under = CardNamed("10_diamonds");
			CardsLocker slug = Board.GetAllCardLockersByName("swamp_slug").Single();
			Vector3 slugStart = slug.transform.position;
			// Three seconds of waiting without a tap prove the slug does not move while covered.
			game.Do("wait 3");
			Assert.Equal(slugStart, slug.transform.position);
			Assert.True(Lives("swamp_mushroom"));
			game.Do("press 8_spades", "wait 3");
			Assert.False(Lives("swamp_mushroom") || Lives("swamp_slug"));
			Assert.True(under.IsOpened() && Board.IsUpperCard(under));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Level 4 with one bomb placed on 8_spades or 9_clubs; the check runs before any wait, so both
	/// open cards go at once, the two stone cards stay and the deck top becomes 7_hearts.
	/// </summary>
	[Fact]
	public void BombTakesTheUncoveredCardsAroundItButNotLockedOnes()
	{
		using (GameSession game = PlayLevel(4, bombs: 1))
		{
			Card bombCard = Board.m_cards.Single(c => c.AttachedBombOrRocket != null);
			Assert.Contains(bombCard, new[] { CardNamed("8_spades"), CardNamed("9_clubs") });
			game.Do("press " + Face(bombCard));
			Assert.Equal(2, Board.m_cards.Count);
			Assert.Equal(2, CardsWith("stone_card").Count);
			Assert.Equal("7_hearts", Board.m_deck.m_upperCardNameAnSuit);
			// One second later the bomb's effect locker is gone too.
			game.Do("wait 1");
			Assert.False(Lives("booster_bomb_fx"));
			Assert.Empty(game.Exceptions);
		}
	}

	/// <summary>
	/// Level 22 with one rocket on 8_spades or 9_clubs; the other of the two stays on the board
	/// after the rocket card is taken.
	/// </summary>
	[Fact]
	public void RocketTakesTheUncoveredCardsOfItsColumnOnly()
	{
		using (GameSession game = PlayLevel(22, rockets: 1))
		{
			Card rocketCard = Board.m_cards.Single(c => c.AttachedBombOrRocket != null);
			Card other = CardNamed(Face(rocketCard) == "8_spades" ? "9_clubs" : "8_spades");
			game.Do("press " + Face(rocketCard), "wait 2");
			Assert.DoesNotContain(rocketCard, Board.m_cards);
			Assert.Contains(other, Board.m_cards);
			Assert.False(Lives("booster_rocket_fx"));
			Assert.Empty(game.Exceptions);
		}
	}

	[Fact]
	public async Task LockersThatTheLevelFileSaysMustStayStayWhenTheyAreMoreThanTheirTargetsNeed()
	{
		// one leaf card for two brooms, a coral of one hit for two fish, a lizzard of one bite for two foods
		string level = "<level force_opened_card=\"7_hearts\">"
			+ "<Object image=\"random_card_leaf\" center_pos=\"270 450\"/><Object image=\"coral\" center_pos=\"540 450\"/>"
			+ "<Object image=\"10_diamonds\" center_pos=\"810 450\" command_2=\"closed\"/><Object image=\"lizzard_big\" center_pos=\"810 450\"/>"
			+ string.Concat(new[] { "broom_leaf_remover", "coral_fish", "lizzard_food" }.Select((name, i) =>
				"<Object image=\"" + name + "_must\" center_pos=\"" + (200 + 300 * i) + " 900\"/><Object image=\"" + name + "_must\" center_pos=\"" + (350 + 300 * i) + " 900\"/>"))
			+ "<Object image=\"8_spades\" center_pos=\"540 1200\"/></level>";
		// PlayLevel runs on a pool thread so that the wait beside it can bound a level start that
		// never finishes.
		Task<GameSession> start = Task.Run(() => PlayLevel(16, levelFile: level));
		Assert.Same(start, await Task.WhenAny(start, Task.Delay(TimeSpan.FromMinutes(3)))); // else the level's start hangs
		using (GameSession game = await start)
		{
			// The Select placed each name twice on y 900, at x 200+300i and 350+300i, e.g.
			// coral_fish (i=1) at 500 and 650; both copies must survive the start although one
			// target would need only one.
			foreach (string name in new[] { "broom_leaf_remover", "coral_fish", "lizzard_food" })
				Assert.Equal(2, Board.m_cardLockers.Count(l => l.m_name == name));
			Assert.Empty(game.Exceptions);
		}
	}
}
