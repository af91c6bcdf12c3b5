/*
 * Drives a Host with text commands (taps, waits, direct handler calls, app pause and resume) and
 * checks the pause, continue, leave, restart and back-key flows. Each test builds a fresh Host,
 * most through PassedTutorial, so they begin at the tutorial-passed view. Assertions read two
 * things: the screen string returned by Execute, and shared singletons such as
 * GameController.Instance, Board.Instance and UserPrefs. Each assertion must follow straight after
 * the command whose effect it checks. Stored games are checked per mode with
 * UserPrefs.HasStoredGame.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class PauseTests
{
    // The first-launch tutorial played through, as a new user does; it ends in the tutorial-passed view.
    static readonly string[] Tutorial = { "tap 4 2", "tap 2 3", "press 4 4", "wait 1", "release 4 4", "tap 3 2", "wait 3" };

    /// <summary>
    /// Builds a host from the seed and optional data folder, then plays the script line by line. It
    /// fails at once unless the tutorial-passed view is reached. The caller owns the returned host
    /// and must dispose it.
    /// </summary>
    static Host PassedTutorial(int seed, string dataDir = null)
    {
        var host = new Host(seed, dataDir);
        foreach (string line in Tutorial)
        {
            host.Execute(line);
        }
        Assert.Contains("view: TutorialPassed", host.Render());
        return host;
    }

    // A move to the first tile the board marks movable.
    static string Move()
    {
        // Reads the board singleton of whichever host is current, so a game must be on screen.
        // First throws if no tile is movable.
        Tile tile = Board.Instance.GetAvailableTiles().First();
        return "tap " + tile.X + " " + tile.Y;
    }

    // The screen's board lines.
    static string BoardOf(string screen)
    {
        // Keeps only lines holding " | ". Two screens can then be compared by board alone while
        // their score and popup lines differ.
        return string.Join("\n", screen.Split('\n').Where(l => l.Contains(" | ")));
    }

    static string Popups(string screen)
    {
        // Cuts from the popups marker to the end. If the marker is missing, IndexOf gives -1 and
        // Substring throws.
        return screen.Substring(screen.IndexOf("popups:"));
    }

    [Fact]
    public void PauseStopsTheClockAndContinueResumesIt()
    {
        using (var host = PassedTutorial(3))
        {
            host.Execute("call TutorialView.OnGameView");
            host.Execute("tap Timed");
            host.Execute("tap Play");
            host.Execute(Move());
            host.Execute("wait 2");

            string paused = host.Execute("tap Pause");
            // The clock is read right after pausing. Three seconds of waiting must leave it
            // exactly equal, which holds only if no frame advances it.
            float time = GameController.Instance.TimeLeft;
            Assert.Contains("PausePopup: \"" + GameController.Instance.BestTimedScore + "\"", paused);
            host.Execute("wait 3");
            Assert.Equal(time, GameController.Instance.TimeLeft);

            Assert.Contains("popups: none", host.Execute("call PausePopup.OnContinueGame"));
            host.Execute("wait 2");
            // Two seconds after continuing, the clock must have fallen by more than 1.5, leaving
            // room for frame timing.
            Assert.True(GameController.Instance.TimeLeft < time - 1.5f);

            // In the background no frame runs, so the clock stands still.
            host.Execute("app pause");
            time = GameController.Instance.TimeLeft;
            host.Execute("wait 10");
            Assert.Equal(time, GameController.Instance.TimeLeft);
            host.Execute("app resume");

            host.Execute("tap Pause");
            // Restarting from pause zeroes score and moves. It keeps best 1 from the single move
            // made earlier and drops the stored Timed game.
            string restarted = host.Execute("call PausePopup.OnRestartGame");
            Assert.Contains("score: 0  best: 1  moves: 0", restarted);
            Assert.False(UserPrefs.HasStoredGame(GameController.GameMode.Timed));
        }
    }

    [Fact]
    public void LeaveAndPlayAgainRestoresTheBoardScoreAndMoves()
    {
        using (var host = PassedTutorial(1))
        {
            host.Execute("call TutorialView.OnGameView");
            host.Execute("tap Play");
            host.Execute(Move());
            string played = host.Execute(Move());
            // Two moves on seed 1 give score 2. This screen is kept to compare its board after
            // resuming.
            Assert.Contains("score: 2  best: 2  moves: 2", played);

            host.Execute("tap Pause");
            Assert.Contains("view: MainMenu", host.Execute("call PausePopup.OnLeaveGame"));
            Assert.True(UserPrefs.HasStoredGame(GameController.GameMode.Endless));

            // With an Endless game stored, Play resumes it instead of starting anew. Score, moves,
            // board and both flags match the game as it was left.
            string resumed = host.Execute("tap Play");
            Assert.Contains("score: 2  best: 2  moves: 2", resumed);
            Assert.Equal(BoardOf(played), BoardOf(resumed));
            Assert.True(GameController.Instance.BestScoreReached);
            Assert.False(GameController.Instance.GameWasFinished);
        }
    }

    [Fact]
    public void AStoredGameSurvivesANewStartOnTheSameDataFolder()
    {
        // One unique temp folder is shared by all three hosts, so each start reads what the
        // previous one saved.
        string dir = Path.Combine(Path.GetTempPath(), "pause-" + Guid.NewGuid().ToString("N"));
        string played;
        using (var host = PassedTutorial(2, dir))
        {
            // The menus hold no game: the tutorial's board is not stored as an Endless game.
            host.Execute("call TutorialView.OnGameView");
            host.Execute("app pause");
            host.Execute("app resume");
            host.Execute("quit");
            Assert.False(UserPrefs.HasStoredGame(GameController.GameMode.Endless));
        }

        using (var host = new Host(1, dir))
        {
            // The second start on this folder finds no stored game, so Play opens a fresh one at
            // zero.
            Assert.Contains("score: 0  best: 0  moves: 0", host.Execute("tap Play"));
            played = host.Execute(Move());
            // With no popup open, quit returns an empty screen and only sets QuitRequested. The
            // one-move game stays stored.
            Assert.Equal("", host.Execute("quit"));
            Assert.True(host.QuitRequested);
        }

        using (var host = new Host(5, dir))
        {
            // Going to the background in the menu of a new start keeps the stored game.
            Assert.Contains("view: MainMenu", host.Execute("app pause"));
            host.Execute("app resume");

            string resumed = host.Execute("tap Play");
            // The third start uses another seed yet restores the one-move game from the folder, so
            // the boards still match.
            Assert.Contains("score: 1  best: 1  moves: 1", resumed);
            Assert.Equal(BoardOf(played), BoardOf(resumed));
        }
    }

    [Fact]
    public void AFinishedGameIsClearedAndStaysCleared()
    {
        using (var host = PassedTutorial(4))
        {
            host.Execute("call TutorialView.OnGameView");
            host.Execute("tap Timed");
            host.Execute("tap Play");
            host.Execute("app pause");
            Assert.True(UserPrefs.HasStoredGame(GameController.GameMode.Timed));

            // Out of time with moves left: the end of the game is not stored again on leaving the app.
            host.Execute("app resume");
            // Waiting 35 seconds drives the clock to exactly zero while tiles are still movable.
            // The game therefore ends on time, not on a blocked board.
            host.Execute("wait 35");
            Assert.Equal(0f, GameController.Instance.TimeLeft);
            Assert.NotEmpty(Board.Instance.GetAvailableTiles());
            host.Execute("app pause");
            Assert.False(UserPrefs.HasStoredGame(GameController.GameMode.Timed));

            // After the game has ended the pause button does nothing.
            host.Execute("app resume");
            string ended = host.Execute("call GameController.GameOver");
            Assert.Contains("GameEndPopup", ended);
            // Only the popup sections are compared. Pausing by tap or by direct call must leave
            // the end-popup stack unchanged.
            Assert.Equal(Popups(ended), Popups(host.Execute("tap Pause")));
            Assert.Equal(Popups(ended), Popups(host.Execute("call GameView.Pause")));
            Assert.False(UserPrefs.HasStoredGame(GameController.GameMode.Timed));
        }
    }

    [Fact]
    public void TheBackKeyPausesContinuesLeavesAndOffersToQuit()
    {
        // No tutorial is played first, so the host starts inside the tutorial.
        using (var host = new Host(1))
        {
            // In the tutorial the back key offers to quit, and closes that popup again.
            Assert.Contains("QuitPopup", host.Execute("back"));
            Assert.Contains("popups: none", host.Execute("back"));
            foreach (string line in Tutorial)
            {
                host.Execute(line);
            }
            Assert.Contains("QuitPopup", host.Execute("back"));
            host.Execute("back");

            host.Execute("call TutorialView.OnGameView");
            Assert.Contains("QuitPopup", host.Execute("back"));
            host.Execute("back");

            host.Execute("tap Play");
            // During play, back opens the pause popup and GameWasFinished is set while it is open.
            // A second back closes it and clears the flag.
            Assert.Contains("PausePopup", host.Execute("back"));
            Assert.True(GameController.Instance.GameWasFinished);
            Assert.Contains("popups: none", host.Execute("back"));
            Assert.False(GameController.Instance.GameWasFinished);

            host.Execute("call GameController.GameOver");
            // After GameOver, one back leaves to the main menu and also closes the end popup.
            string left = host.Execute("back");
            Assert.Contains("view: MainMenu", left);
            Assert.Contains("popups: none", left);

            // In the menu, back opens the quit popup again. Confirming it only sets QuitRequested
            // on the host.
            host.Execute("back");
            host.Execute("call QuitPopup.OnQuitApplication");
            Assert.True(host.QuitRequested);
        }
    }
}
