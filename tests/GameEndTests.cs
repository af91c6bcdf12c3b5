/*
 * Every test starts from Start, which plays the tutorial on a fresh Host, taps a mode, and taps
 * Play. Most tests then use PlayUntilBlocked to reach a blocked board before checking the popups
 * that follow. Assertions read the rendered screen, the Host's LastLines output tagged [ads],
 * [social], [url] and [share], and the GameController state. Some cases are set up by writing tile
 * states or counters directly, then calling game methods or popup handlers by name.
 */
using System.IO;
using System.Linq;
using Xunit;

// What happens when the player can't move: the blocked message, save me, rate us, the game-over
// popup, the ads after games and the banner.
public class GameEndTests
{
    /// <summary>
    /// The same tutorial inputs as in the Endless tests, followed by a call that leaves the
    /// tutorial for the normal view, so that Start can tap a mode next.
    /// </summary>
    static readonly string[] Tutorial = { "tap 4 2", "tap 2 3", "press 4 4", "wait 1", "release 4 4", "tap 3 2", "wait 3", "call TutorialView.OnGameView" };

    /// <summary>
    /// A new player: the tutorial played through, then a game of the mode started from the menu.
    /// </summary>
    static Host Start(string mode, string dataDir = null)
    {
        var host = new Host(1, dataDir);
        foreach (string line in Tutorial)
        {
            host.Execute(line);
        }
        host.Execute("tap " + mode);
        host.Execute("tap Play");
        return host;
    }

    /// <summary>
    /// Taps the first cell the player can jump to until none is left or a popup opens.
    /// </summary>
    static string PlayUntilBlocked(Host host)
    {
        string screen = host.Render();
        // Stops at the first popup, when no move is left, or after 300 taps, so a game that never
        // blocks cannot loop forever.
        for (int i = 0; i < 300 && PopupStack.CurrentPopup == null; i++)
        {
            Tile next = Board.Instance.GetAvailableTiles().FirstOrDefault();
            if (next == null)
            {
                break;
            }
            screen = host.Execute("tap " + next.X + " " + next.Y);
        }
        return screen;
    }

    static int Occupied()
    {
        // Passing true includes inactive tiles in the count.
        return Board.Instance.GetComponentsInChildren<Tile>(true).Count(t => t.State == TileState.OCCUPIED);
    }

    static GameController Game
    {
        get { return GameController.Instance; }
    }

    [Fact]
    public void SaveMeBurnsCellsOnThePlayersWayAndPlayGoesOn()
    {
        using (var host = Start("Endless"))
        {
            string screen = PlayUntilBlocked(host);
            Assert.Contains("message: " + Localization.Get("const_you_are_blocked"), screen);
            Assert.Empty(Board.Instance.GetAvailableTiles());
            // Snapshot of the board and score, so the effect of save me can be compared.
            int occupied = Occupied(), score = Game.Score;

            // Three seconds after the blocked message, save me appears with the current score.
            Assert.Contains("SaveMePopup: \"" + Localization.Get("lbl_score") + ": " + score + "\"", host.Execute("wait 3"));
            // Watching the ad plays the rewarded zone, closes the popup, burns some occupied
            // cells, keeps the game running, and lets the next move add one point.
            screen = host.Execute("call SaveMePopup.OnWatchAd");

            Assert.Contains("[ads] video shown: rewardedVideoZone", host.LastLines);
            Assert.Contains("popups: none", screen);
            Assert.True(Occupied() < occupied);
            Assert.False(Game.GameWasFinished);
            Tile next = Board.Instance.GetAvailableTiles().First();
            host.Execute("tap " + next.X + " " + next.Y);
            Assert.Equal(score + 1, Game.Score);
        }
    }

    [Fact]
    public void GameOverPopupShowsTheScoreAndRestartResetsIt()
    {
        using (var host = Start("Endless"))
        {
            PlayUntilBlocked(host);
            host.Execute("wait 3");
            int best = Game.Score;
            // Declining save me opens the game-over popup. In this first game the score is the new
            // best, so the popup shows only that number, which the newline after it confirms, and
            // the score goes to the endless leaderboard.
            string screen = host.Execute("call SaveMePopup.OnCancel");
            Assert.Contains("GameEndPopup: \"" + best + "\"\n", screen);
            Assert.Contains("[social] score " + best + " to leaderboard_endless", host.LastLines);

            // Restart clears score, moves and lines but keeps the best. The second game's popup
            // then shows the score label followed by the best.
            screen = host.Execute("call GameEndPopup.OnRestartGame");
            Assert.Contains("mode: Endless  score: 0  best: " + best + "  moves: 0  lines: 0", screen);
            Assert.Contains("popups: none", screen);
            Assert.NotEmpty(Board.Instance.GetAvailableTiles());

            PlayUntilBlocked(host);
            screen = host.Execute("wait 3");
            Assert.Contains("GameEndPopup: \"" + Localization.Get("lbl_score") + ": " + Game.Score + "\" \"" + best + "\"", screen);

            host.Execute("call GameEndPopup.OnShareGame");
            // Sharing writes BestScore.png into the data folder and logs a share line containing
            // the best.
            Assert.True(File.Exists(Path.Combine(host.DataDir, "BestScore.png")));
            Assert.Contains(host.LastLines, l => l.StartsWith("[share] ") && l.Contains(" " + best + " "));
            // The shop opens on top of the game-over popup and is closed before leaving to the
            // menu.
            Assert.Contains("ShopPopup:", host.Execute("call GameEndPopup.OnOpenShopPopup"));
            host.Execute("call ShopPopup.SM_ClosePopup");
            screen = host.Execute("call GameEndPopup.OnLeaveGame");
            Assert.Contains("view: MainMenu", screen);
            Assert.Contains("popups: none", screen);
        }
    }

    [Fact]
    public void RateUsIsAskedAfterEnoughGamesOnceInAGapAndNeverAfterRating()
    {
        using (var host = Start("Endless"))
        {
            // Games 3 and 4; game 4 offers save me, so game 5 may not and asks for a rating.
            host.Execute("call GameController.Restart");
            host.Execute("call GameController.Restart");
            PlayUntilBlocked(host);
            Assert.Contains("SaveMePopup:", host.Execute("wait 3"));
            host.Execute("call SaveMePopup.OnCancel");
            host.Execute("call GameEndPopup.OnRestartGame");
            // The game count reaches rateUsAfterGames at this game, so its end asks for a rating
            // instead of offering save me.
            Assert.Equal(GameSettings.Instance.rateUsAfterGames, Game.GameGount);
            PlayUntilBlocked(host);
            string screen = host.Execute("wait 3");
            Assert.Contains("RateUsPopup: \"" + Localization.Get("lbl_score") + ": " + Game.Score + "\"", screen);
            Assert.DoesNotContain("SaveMePopup", screen);

            // Declining the rating moves on to the game-over popup without opening the store page.
            screen = host.Execute("call RateUsPopup.OnCancel");
            Assert.Contains("GameEndPopup:", screen);
            Assert.DoesNotContain("RateUsPopup", screen);
            Assert.DoesNotContain(host.LastLines, l => l.StartsWith("[url]"));

            // Not again within rateUsGap games; after them it asks, and rating opens the store page.
            Assert.False(RateUsAlertManager.Instance.CheckRateUs(false, GameController.GameMode.Endless));
            for (int i = 0; i < GameSettings.Instance.rateUsGap; i++)
            {
                Game.GameGount++;
            }
            Assert.True(RateUsAlertManager.Instance.CheckRateUs(false, GameController.GameMode.Endless));
            // Rating opens the Android share URL and then shows the game-over popup. After another
            // gap the check still refuses, because the player has rated.
            screen = host.Execute("call RateUsPopup.OnRateUs");
            Assert.Contains("[url] open " + GameSettings.Instance.shareAndroidUrl, host.LastLines);
            Assert.Contains("GameEndPopup:", screen);
            Assert.DoesNotContain("RateUsPopup", screen);
            for (int i = 0; i < GameSettings.Instance.rateUsGap; i++)
            {
                Game.GameGount++;
            }
            Assert.False(RateUsAlertManager.Instance.CheckRateUs(true, GameController.GameMode.Endless));
        }
    }

    [Fact]
    public void TimedSaveMeOutOfTimeWithMovesLeftRestartsTheClock()
    {
        using (var host = Start("Timed"))
        {
            for (int i = 0; i < 3; i++)
            {
                Tile next = Board.Instance.GetAvailableTiles().First();
                host.Execute("tap " + next.X + " " + next.Y);
            }
            // Forty seconds with no move run the clock down to exactly zero while moves are still
            // possible, which offers save me.
            Assert.Contains("SaveMePopup:", host.Execute("wait 40"));
            Assert.Equal(0f, Game.TimeLeft);
            // Nothing on any way of the player to burn.
            foreach (Tile tile in Board.Instance.GetComponentsInChildren<Tile>(true).Where(t => t.State == TileState.OCCUPIED))
            {
                tile.State = TileState.FREE;
            }

            // Here save me has nothing to burn, so it restores time. The check allows anything
            // from 5 seconds up to the timed bonus plus half a second, the clock keeps running,
            // and the next move is the fourth.
            host.Execute("call SaveMePopup.OnWatchAd");
            float left = Game.TimeLeft;
            Assert.InRange(left, 5f, GameSettings.Instance.saveMeTimedBonus + 0.5f);
            host.Execute("wait 1");
            Assert.True(Game.TimeLeft < left);
            Tile free = Board.Instance.GetAvailableTiles().First();
            host.Execute("tap " + free.X + " " + free.Y);
            Assert.Equal(4, Game.MovesMade);
        }
    }

    [Fact]
    public void NoWayOutEndsTheGameAndSaveMeBurnsOnlyCellsOnAWay()
    {
        using (var host = Start("Endless"))
        {
            // The player in a corner, its two jumps and every cell two jumps away occupied.
            int[] occupied = { 1, 2, 2, 1, 3, 3, 3, 1, 2, 4, 0, 4, 2, 0, 0, 2, 1, 3, 4, 2, 4, 0 };
            // Every tile but the player's clone is freed first, so only the listed cells stay
            // occupied.
            foreach (Tile tile in Board.Instance.GetComponentsInChildren<Tile>(true).Where(t => t.name != "Tile PlayerClone"))
            {
                tile.State = TileState.FREE;
            }
            for (int i = 0; i < occupied.Length; i += 2)
            {
                Board.Instance.GetTile(occupied[i], occupied[i + 1]).State = TileState.OCCUPIED;
            }
            Tile corner = Board.Instance.GetTile(0, 0);
            corner.State = TileState.PLAYER;
            Game.SetPlayer(corner);
            Assert.False(Board.Instance.IsWay(corner));

            // With no way out, the blocked message leads straight to the game-over popup, and save
            // me is never offered.
            Game.CheckCanBurnLine();
            Assert.Contains("message: " + Localization.Get("const_you_are_blocked"), host.Render());
            string screen = host.Execute("wait 3");
            Assert.Contains("GameEndPopup:", screen);
            Assert.DoesNotContain("SaveMePopup", screen);

            // A free cell two jumps away through (2, 1) only: a way, and save me burns (2, 1), not (1, 2).
            Board.Instance.GetTile(4, 2).State = TileState.FREE;
            Assert.True(Board.Instance.IsWay(corner));
            Board.Instance.ClearPlayersWay(corner);
            host.Execute("wait 1");
            Assert.Equal(TileState.OCCUPIED, Board.Instance.GetTile(1, 2).State);
            Assert.NotEqual(TileState.OCCUPIED, Board.Instance.GetTile(2, 1).State);
        }
    }

    [Fact]
    public void RemovedAdsTakeTheBannerAwayAndNoVideoFollowsAGame()
    {
        string dir;
        using (var host = Start("Endless"))
        {
            // The data folder is kept for the second Host, which must load the removed-ads flag.
            dir = host.DataDir;
            Assert.Contains("banner: shown", host.Render());
            // After the flag is set, the banner is destroyed within 0.1 seconds, and no later game
            // over plays a video.
            Game.AdsRemoved = true;
            Assert.Contains("banner: none", host.Execute("wait 0.1"));
            Assert.Contains("[ads] banner destroyed", host.LastLines);
            for (int i = 0; i < 3; i++)
            {
                host.Execute("call GameController.GameOver");
                Assert.DoesNotContain(host.LastLines, l => l.StartsWith("[ads] video"));
            }
        }
        using (var host = new Host(1, dir))
        {
            Assert.True(Game.AdsRemoved);
            Assert.Contains("banner: none", host.Render());
        }
    }

    [Fact]
    public void InTheFirstSessionEverySecondGameOverShowsAVideoAndEveryThirdVideoIsRewarded()
    {
        using (var host = Start("Endless"))
        {
            // In the first session the second of each pair of game overs plays a video, and every
            // third video is tagged Forced instead of NonRewardable.
            string[] expected = { "Ads:Video:NonRewardable", "Ads:Video:NonRewardable", "Ads:Video:Forced" };
            foreach (string video in expected)
            {
                host.Execute("call GameController.GameOver");
                Assert.DoesNotContain(host.LastLines, l => l.StartsWith("[ads] video"));
                host.Execute("call GameController.GameOver");
                Assert.Contains("[ads] video shown: default", host.LastLines);
                Assert.Contains(host.LastLines, l => l.Contains(video));
            }

            // Offline: no video when one is due.
            host.Execute("net off");
            host.Execute("call GameController.GameOver");
            host.Execute("call GameController.GameOver");
            Assert.DoesNotContain(host.LastLines, l => l.StartsWith("[ads] video"));
        }
    }
}
