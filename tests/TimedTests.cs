/*
 * Drives Timed mode end to end through a Host that runs text commands and renders the screen as
 * text. StartTimed plays the tutorial on a fresh data folder and disposes that host. It then
 * starts a second host on the same folder, which opens on the main menu and can start a Timed
 * game. The tests check the countdown label and the time bonus badge. They also check the bonus a
 * line burn adds, and the end of a game when the clock reaches zero, including that the Timed best
 * survives a restart.
 */
using UnityEngine;
using Xunit;

public class TimedTests
{
    // A new player's first start plays the tutorial through (TutorialController's tables), Play
    // leads to the main menu; the second start on that data folder picks Timed and plays.
    static Host StartTimed(int seed)
    {
        // dir carries the data folder out of the using block so the second host reads what the
        // first one saved.
        string dir;
        using (var first = new Host(seed))
        {
            dir = first.DataDir;
            foreach (var line in new[] { "tap 4 2", "tap 2 3", "press 4 4", "wait 1", "release 4 4", "tap 3 2", "wait 3", "call TutorialView.OnGameView" })
            {
                first.Execute(line);
            }
        }
        // This host is not disposed here: the caller owns it and disposes it in its own using
        // block.
        var host = new Host(seed, dir);
        host.Execute("tap Timed");
        host.Execute("tap Play");
        return host;
    }

    static string Label()
    {
        return TimeLeftLabel.Instance.label.text;
    }

    [Fact]
    public void TimedGameCountsDownFromTheLimitOnAFourByFourBoard()
    {
        using (var host = StartTimed(1))
        {
            var gc = GameController.Instance;
            var view = host.Scene.gameView;
            string screen = host.Render();
            Assert.Contains("mode: Timed", screen);
            Assert.Contains("board 4x4", screen);
            Assert.Equal(30, GameSettings.Instance.timeModeLimit);
            // The 30 second limit is shown as minutes and seconds, so 30 renders as 00:30.
            Assert.Equal("00:30", Label());
            Assert.True(view.timeBonus.activeInHierarchy);
            Assert.Equal("+3", view.timeBonusLbl.text);

            float before = gc.TimeLeft;
            host.Execute("wait 2");
            // After waiting 2 seconds the clock must have dropped by at least 2 and at most 2.2
            // seconds.
            Assert.InRange(before - gc.TimeLeft, 2f, 2.2f);
            Assert.Equal("00:28", Label());
        }
    }

    [Fact]
    public void BurnedLineAddsTheBonusAndShowsIt()
    {
        using (var host = StartTimed(1))
        {
            var gc = GameController.Instance;
            var view = host.Scene.gameView;
            foreach (var line in new[] { "tap 3 1", "tap 1 2", "tap 2 0", "tap 3 2" })
            {
                host.Execute(line);
            }
            // last follows every change of TimeLeft, and jump keeps the size of a rise, which
            // marks the bonus against the falling countdown.
            float last = gc.TimeLeft, jump = 0f;
            gc.onTimeLeftChanged += () =>
            {
                if (gc.TimeLeft > last) jump = gc.TimeLeft - last;
                last = gc.TimeLeft;
            };

            // The move to (1, 1) fills column 1: the bonus comes as the burn starts.
            GameObject tile = Board.Instance.GetTile(1, 1).gameObject;
            UICamera.Press(tile);
            UICamera.Release(tile);
            // Frames run until a rise is seen, capped at 100, so a missing bonus fails the assert
            // below instead of looping forever.
            for (int i = 0; i < 100 && jump == 0f; i++)
            {
                Engine.Frame();
            }
            // The rise must equal timeModeLineBurnBonus plus 0.5, compared to three decimal
            // places.
            Assert.Equal(GameSettings.Instance.timeModeLineBurnBonus + 0.5f, jump, 3);
            Assert.True(view.timeBonus.activeInHierarchy);
            Assert.Equal("+3", view.timeBonusLbl.text);
            Assert.True(view.timeBonus.GetComponent<TweenScale>().enabled);
            Assert.Equal(Vector3.zero, view.timeBonus.GetComponent<TweenScale>().from);
            Assert.InRange(gc.TimeLeft, 0f, GameSettings.Instance.timeModeLimit + 1f);

            // One more second lets the burn finish and count as a line, and by then the bonus
            // badge has faded to alpha 0.
            Assert.Contains("lines: 1", host.Execute("wait 1"));
            Assert.Equal(0f, view.timeBonus.GetComponent<UIWidget>().alpha);
        }
    }

    [Fact]
    public void RunningOutOfTimeEndsTheGameAndKeepsTheTimedBest()
    {
        string dir;
        using (var host = StartTimed(1))
        {
            dir = host.DataDir;
            var gc = GameController.Instance;
            host.Execute("tap 3 1");
            host.Execute("tap 1 2");
            // Two moves give a score of 2, and the Timed best already follows it, while the
            // Endless best stays 0.
            Assert.Equal(2, gc.BestTimedScore);
            Assert.Equal(0, gc.BestEndlessScore);

            // Waiting 29 more seconds drains the rest of the limit: the game ends with the out of
            // time message, but no popup shows yet.
            string screen = host.Execute("wait 29");
            Assert.Contains("time: 00:00", screen);
            Assert.Contains("message: " + Localization.Get("const_out_of_time"), screen);
            Assert.True(gc.GameWasFinished);
            Assert.Contains("popups: none", screen);

            // After gameOverDelay the blocked flow takes over: save me, as the score is the best.
            screen = host.Execute("wait " + gc.gameOverDelay);
            Assert.Contains("SaveMePopup", screen);
            Assert.Contains("GameEndPopup", host.Execute("call SaveMePopup.OnCancel"));
            Assert.Equal(0f, gc.TimeLeft);
            Assert.Contains("view: MainMenu", host.Execute("call GameEndPopup.OnLeaveGame"));
        }
        // A new host with another seed on the same folder checks that both bests were stored and
        // shown on the menu labels.
        using (var host = new Host(2, dir))
        {
            Assert.Contains("mode: Timed  score: 0  best: 2", host.Render());
            Assert.Equal("2", host.Scene.mainMenu.GetComponentInChildren<BestTimedScoreLabel>().GetComponent<UILabel>().text);
            Assert.Equal("0", host.Scene.mainMenu.GetComponentInChildren<BestEndlessScoreLabel>().GetComponent<UILabel>().text);
            Assert.Contains("best: 0", host.Execute("tap Endless"));

            // No game runs on the menu: the Timed clock stays halted, nothing ends.
            host.Execute("tap Timed");
            Assert.Contains("popups: none", host.Execute("wait 3"));
        }
    }
}
