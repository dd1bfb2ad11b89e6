/*
 * Each test opens a GameSession in a using block, drives it with scripted Do commands, then checks
 * shared state reached through Globals.gGameApp. The tests cover three things: no card is dealt
 * twice, the free-spin notification avoids night hours, and a tutorial dialog is placed above the
 * centre.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using Xunit;

public class SlipTests
{
    [Fact]
    public void DeckForcedCardIsNotDealtAgain()
    {
        using (GameSession game = new GameSession())
        {
            game.Do("wait 5");
            GameBoard board = (GameBoard)Globals.gGameApp.m_board;
            // The private card list is emptied by reflection before 8_hearts is marked as used, so
            // every draw below comes from the same known state.
            typeof(GameBoard).GetField("m_randomCardNames", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(board, new List<string>());
            board.DeleteCardNameAndSuitFromRandomList("8_hearts");
            // A fixed seed makes the 51 draws repeatable between runs.
            UnityEngine.Random.InitState(7);
            List<string> dealt = Enumerable.Range(0, 51).Select(i => board.GetRandomCardNameAndSuit()).ToList();
            Assert.DoesNotContain("8_hearts", dealt);
        }
    }

    [Fact]
    public void NotificationDueAtNightMovesToTheMorning()
    {
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            game.Do("wait 5");
            DateTime now = DateTime.Now;
            DateTime due = now.Date.AddHours(23.5);
            // With the current time at 23:25, 23:30 today is under ten minutes away, so the due
            // time moves to 23:30 tomorrow.
            if (due < now.AddMinutes(10)) due = due.AddDays(1);
            game.User.m_timeToFreeSpin = (float)(due - now).TotalSeconds;
            game.Do("focus 0");
            string[] freeSpinTexts = { Globals.gGameApp.GetGameText(600), Globals.gGameApp.GetGameText(601) };
            // Single requires that exactly one scheduled notification carries either free-spin
            // text.
            TimeSpan delay = NotificationManager.Scheduled.Single(n => freeSpinTexts.Contains(n.message)).delay;
            // InRange is inclusive, so the delivery hour may be anywhere from 8 to 22.
            Assert.InRange((now + delay).Hour, 8, 22);
        }
    }

    [Fact]
    public void ShowCardsBoosterTutorialStandsAtTheTop()
    {
        using (GameSession game = new GameSession())
        {
            game.Do("wait 8");
            TutorialDialog tutorial = Globals.gGameApp.CreateTutorialDialog("show_cards_booster");
            game.Do("wait 2");
            Assert.True(tutorial.transform.localPosition.y > 0);
        }
    }
}
