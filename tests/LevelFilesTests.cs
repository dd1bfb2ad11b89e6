using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LevelFilesTests
{
    /// <summary>Every level that the map can start (each location's levels and chest steps) and the four dragon
    /// levels go through the game's own parser (GameBoard.ParseXml on the running board) with no exception and no
    /// assert line, and deal at least one card.</summary>
    [Fact]
    public void EveryLevelLoadsThroughTheGameParser()
    {
        using (GameSession game = new GameSession())
        {
            // A new player starts straight in a level, so after 6 seconds the board is a GameBoard
            // whose parser can be reused.
            game.Do("wait 6");
            GameBoard board = Assert.IsType<GameBoard>(Globals.gGameApp.m_board);
            BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            MethodInfo parse = typeof(GameBoard).GetMethod("ParseXml", any);
            FieldInfo mapBack = typeof(GameBoard).GetField("m_mapBackObjId", any);
            // Set once, so every dragon load below finds the dragon HUD already made.
            typeof(GameBoard).GetField("m_wasCreatedDragonHud", any).SetValue(board, true);
            int Load(string level, int loc, int id, int chestStep)
            {
                // The previous level's cards and lockers are cleared first, so the count below is
                // this level's alone.
                foreach (Card c in board.m_cards) Object.Destroy(c.gameObject);
                foreach (CardsLocker l in board.m_cardLockers) Object.Destroy(l.gameObject);
                board.m_cards.Clear();
                board.m_cardLockers.Clear();
                mapBack.SetValue(board, loc);
                board.m_levelChestId = chestStep;
                Globals.gGameBoardId = id;
                int logLines = game.Log.Count;
                parse.Invoke(board, null);
                // Any log line written during the parse fails the test, and the message lists
                // those lines.
                Assert.True(game.Log.Count == logLines, level + ": " + string.Join("; ", game.Log.Skip(logLines)));
                Assert.True(board.m_cards.Count > 0, level + ": no card");
                int dealt = board.m_cards.Count;
                // One frame passes so the Destroy calls take effect before the next level.
                game.Do("wait 0.01");
                return dealt;
            }

            for (int loc = 1; loc <= Globals.gMapBacksCount; loc++)
            {
                int count = CommonFunctions.GetLevelsInLocationCount(loc);
                for (int id = 1; id <= count; id++) Load(loc + "-" + id, loc, id, -1);
                // Chest steps 1 to 3 load under the id one past the location's last level.
                for (int step = 1; step <= 3; step++) Load(loc + " chest " + step, loc, count + 1, step);
            }
            // a dragon level is picked at random: draw until each file (told apart by its object count) has come
            Globals.gActiveAdventure = null;
            // The four dragon files must differ in their count of "<Object"; that count is how a
            // random draw is recognised.
            HashSet<int> dragonCounts = new HashSet<int>(Enumerable.Range(1, 4).Select(i =>
                ((TextAsset)Resources.Load("data/game_boards/dragon_treasure/level_" + i)).text.Split("<Object").Length - 1));
            Assert.Equal(4, dragonCounts.Count);
            // Up to 200 random draws, until every file has been dealt once.
            for (int i = 0; i < 200 && dragonCounts.Count > 0; i++)
            {
                dragonCounts.Remove(Load("dragon", 1000, 1, -1));
                Assert.True(board.m_dragonLevel);
            }
            Assert.Empty(dragonCounts);
            Assert.Empty(game.Exceptions);
        }
    }
}
