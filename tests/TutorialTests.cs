/*
 * Exercises the first-launch tutorial on a 6x6 board through Host text commands: the rendered
 * board, the step texts, the long press highlights and the analytics events it sends. Helpers
 * build the expected tutorial line and board text, reduce the analytics log to distinct tutorial
 * events, and tap a tile by pressing and releasing it through UICamera. The tests cover a full
 * walkthrough whose passed state persists to a second host, taps that are ignored on wrong cells
 * or while a move or burn runs, and replays with the skip button.
 */
using System;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    // The walkthrough on TutorialController's tables: step 2 move, step 4 move (burns column 2),
    // step 5 long press and release, step 6 last move (burns row 5).
    static readonly string[] Walk = { "tap 4 2", "tap 2 3", "press 4 4", "wait 1", "release 4 4", "tap 2 5" };

    static string Texts(int step)
    {
        // Builds the exact tutorial line the render shows for a step: the localized title and
        // message joined by " | " and ending in a newline, so Texts(2) matches step 2 only.
        return "tutorial: " + Localization.Get("lbl_tutorialTitleStep" + step) + " | " + Localization.Get("lbl_tutorialMessageStep" + step) + "\n";
    }

    static string Board6(params string[] rows)
    {
        // Rows are given top first and labelled from 5 down to 0, so Board6(a, b, ...) yields
        // "board 6x6:", then "5 | a |", "4 | b |" and so on.
        return "board 6x6:\n" + string.Concat(rows.Select((r, i) => (5 - i) + " | " + r + " |\n"));
    }

    static string[] TutorialEvents(int since)
    {
        // Only events logged after index since count; each is cut before its first ":Tutorial:",
        // only "design Tutorial:" prefixes are kept, and repeats are removed so a step logged
        // twice appears once.
        return GameAnalytics.Events.Skip(since).Select(e => e.Split(new[] { ":Tutorial:" }, StringSplitOptions.None)[0])
            .Where(e => e.StartsWith("design Tutorial:")).Distinct().ToArray();
    }

    static void Tap(int x, int y)
    {
        // Press then release on the tile's game object goes through the same input path as a
        // player's tap, bypassing the Host's command parser.
        GameObject go = Board.Instance.GetTile(x, y).gameObject;
        UICamera.Press(go);
        UICamera.Release(go);
    }

    [Fact]
    public void FirstLaunchWalksThroughTheTutorialAndKeepsItPassed()
    {
        string dir;
        // The event count is taken before the host starts, so only this run's tutorial events are
        // compared at the end.
        int events = GameAnalytics.Events.Count;
        using (var host = new Host(1))
        {
            dir = host.DataDir;
            var tc = host.Scene.tutorial;
            string screen = host.Render();
            Assert.Contains(Texts(2), screen);
            Assert.Contains(Board6("# . # # # #", ". . # # . #", "# # . # . #", "# # # . * #", "# . P # . .", "# . # # # #"), screen);
            // During a first run the HUD header and the skip button stay hidden; the replay test
            // shows skip appearing.
            Assert.False(host.Scene.gameController.hudHeader.activeInHierarchy);
            Assert.False(tc.skipTutorialBtn.gameObject.activeInHierarchy);

            screen = host.Execute("tap 4 2");
            Assert.Contains(Texts(4), screen);
            Assert.Contains(Board6("# . # # # #", ". . # # . #", "# # * # . #", "# # # . P #", "# . # # . .", "# . # # # #"), screen);

            // Column 2 burns: columns 0 and 1 shift in, the new column 0 holds upcomingTiles (-1, 2/4/5).
            screen = host.Execute("tap 2 3");
            Assert.Contains(Texts(5), screen);
            Assert.Contains("lines: 1", screen);
            Assert.Contains(Board6("# # . # # #", "# . . # * #", ". # P # . #", "# # # . # #", ". # . # . .", ". # . # # #"), screen);
            // The tap-and-hold hint sits on tile (4, 4), the cell step 5 asks the player to press.
            Assert.Equal(Board.Instance.GetTile(4, 4).transform.position, tc.tapHoldAlpha.transform.position);
            Assert.True(tc.tapHoldAlpha.gameObject.activeInHierarchy);

            // A long press lights the cells reachable from the pressed one, with arrows to them.
            host.Execute("press 4 4");
            Assert.Contains(Board6("# # + # # #", "# . . # . #", ". # P # . #", "# # # + # #", ". # . # . .", ". # . # # #"), host.Execute("wait 1"));
            // Only arrows at full alpha count, and their names give the offsets from (4, 4) to the
            // lit cells.
            Assert.Equal(new[] { "A(-1;-2)", "A(-2;1)" }, Board.Instance.GetTile(4, 4).arrowList.Where(a => a.alpha == 1f).Select(a => a.name));
            screen = host.Execute("release 4 4");
            Assert.Contains(Texts(6), screen);
            Assert.Contains("4 | # . . # P # |", screen);
            Assert.False(tc.tapHoldAlpha.gameObject.activeInHierarchy);

            screen = host.Execute("tap 2 5");
            Assert.Contains("tutorial: " + Localization.Get("lbl_tutorialMessageStep6_Great") + "\n", screen);
            Assert.Contains("5 | . . P . . . |", screen);
            Assert.Contains("view: TutorialPassed", host.Execute("wait 3"));
            Assert.Contains("view: MainMenu", host.Execute("call TutorialView.OnGameView"));
            Assert.Equal(new[] { "Step2:Complete", "Step4:Complete", "Step5:Complete", "Step6:Complete", "Step7:Play" }
                .Select(e => "design Tutorial:" + e), TutorialEvents(events));
        }
        // A second host on the saved folder skips the tutorial and opens on the menu in Endless
        // mode.
        using (var host = new Host(1, dir))
        {
            Assert.True(GameController.Instance.TutorialPassed);
            Assert.StartsWith("view: MainMenu\nmode: Endless", host.Render());
        }
    }

    [Fact]
    public void WrongTapsAndTapsWhileBusyChangeNothing()
    {
        using (var host = new Host(1))
        {
            var wrong = host.Scene.gameController.wrongTileEffect;
            string screen = host.Render();
            // A tap on a cell the piece cannot reach leaves the screen unchanged and plays the
            // wrong tile effect once.
            Assert.Equal(screen, host.Execute("tap 3 2"));
            Assert.Equal(1, wrong.PlayCount);

            // While the piece moves and while the column burns, a tap on a free cell is ignored.
            Tap(4, 2);
            // Frames run until the move starts, capped at 100, so the tap on (2, 3) lands while
            // the piece is still moving.
            for (int i = 0; i < 100 && !GameController.Instance.IsPlayerMoving; i++) Engine.Frame();
            Tap(2, 3);
            host.Settle();
            // This tap is the real step 4 move that burns column 2; the loop then waits until the
            // burn starts, so the tap on (4, 4) lands during it.
            Tap(2, 3);
            for (int i = 0; i < 100 && !Board.Instance.HasBurningTiles(); i++) Engine.Frame();
            Tap(4, 4);
            host.Settle();

            screen = host.Render();
            Assert.Contains("moves: 2  lines: 1", screen);
            Assert.Contains("3 | . # P # . # |", screen);
            Assert.Contains("4 | # . . # * # |", screen);
            // The taps ignored while busy did not play the wrong tile effect, so the count stays
            // at 1.
            Assert.Equal(1, wrong.PlayCount);
        }
    }

    [Fact]
    public void ReplayShowsSkipAndSkipReturnsToTheMenuLeavingNothingBehind()
    {
        using (var host = new Host(1))
        {
            var tc = host.Scene.tutorial;
            string great = "tutorial: " + Localization.Get("lbl_tutorialMessageStep6_Great");
            // The whole tutorial is played first, so the later runs are replays and show the skip
            // button.
            foreach (string line in Walk) host.Execute(line);
            host.Execute("wait 3");
            int events = GameAnalytics.Events.Count;

            string screen = host.Execute("call TutorialView.OnHowToPlay");
            Assert.Contains(Texts(2), screen);
            Assert.True(tc.skipTutorialBtn.gameObject.activeInHierarchy);
            host.Execute("tap 4 2");
            host.Execute("tap 2 3");
            Assert.Contains("view: MainMenu", host.Execute("tap SkipTutorial"));
            Assert.False(tc.tapHoldAlpha.gameObject.activeInHierarchy);

            // Skipped on "Great": the next replay starts without it.
            host.Execute("call MainViewManager.OnHowToPlay");
            foreach (string line in Walk) host.Execute(line);
            Assert.Contains(great, host.Render());
            host.Execute("tap SkipTutorial");
            screen = host.Execute("call MainViewManager.OnHowToPlay");
            Assert.Contains(Texts(2), screen);
            Assert.DoesNotContain(great, screen);
            host.Execute("tap SkipTutorial");
            // Across both replays only one distinct tutorial event is logged, the Step7 replay
            // one.
            Assert.Equal(new[] { "design Tutorial:Step7:Replay" }, TutorialEvents(events));

            // The replay is over: back in an Endless game pauses it.
            Assert.Contains("mode: Endless", host.Execute("call MainMenuView.OnGameView"));
            // "back" from a running Endless game opens the pause popup.
            Assert.Contains("  PausePopup", host.Execute("back"));
        }
    }
}
