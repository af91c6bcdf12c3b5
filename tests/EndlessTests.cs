/*
 * Each test opens a Host with seed 1 on a fresh copy of the data that the tutorial run left
 * behind. It then drives the Host with text commands (tap, press, wait, release, call) or calls
 * view methods directly. Execute and Render return the screen as text, which the tests search with
 * Contains, while the singletons Board.Instance, GameController.Instance, GameSettings.Instance
 * and ThemeController.Instance give access to the live state. Opening a second Host on the same
 * folder checks what the first one saved.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The main menu and the Endless game, through the host's scene on a data folder whose tutorial was
// played through. With seed 1 the first Endless board has the player at (0,3); the moves 2 2, 4 1,
// 5 3, 3 4, 5 5, 4 3 end in a full row 3.
public class EndlessTests
{
    /// <summary>
    /// Runs the tutorial only once, the first time a test asks for Value, and every later caller
    /// gets the same folder. Lazy's default mode also caches an exception, so a failed assert here
    /// makes every test that needs the folder fail in the same way.
    /// </summary>
    static readonly Lazy<string> passed = new Lazy<string>(() =>
    {
        using (var host = new Host(1))
        {
            foreach (var line in new[] { "tap 4 2", "tap 2 3", "press 4 4", "wait 1", "release 4 4", "tap 3 2", "wait 3" })
            {
                host.Execute(line);
            }
            Assert.True(GameController.Instance.TutorialPassed);
            // The folder is read after this Host is disposed, so its saved files have to outlive
            // the Host.
            return host.DataDir;
        }
    });

    // A new data folder holding what the tutorial run saved.
    static string PassedDataDir()
    {
        // The N format gives 32 hex digits without dashes, so each call gets a folder of its own
        // and no test sees another test's saves. Only the files at the top of the folder are
        // copied, because GetFiles does not look into subfolders.
        string dir = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        foreach (var f in Directory.GetFiles(passed.Value))
        {
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        }
        return dir;
    }

    /// <summary>
    /// Callers such as the arrow test treat a null result as a cell off the board.
    /// </summary>
    static Tile T(int x, int y)
    {
        return Board.Instance.GetTile(x, y);
    }

    /// <summary>
    /// Reads the UILabel on the first object of type T in the scene, so only one such label may be
    /// live for the result to be the one meant.
    /// </summary>
    static string Text<T>() where T : Component
    {
        return Object.FindObjectOfType<T>().GetComponent<UILabel>().text;
    }

    static string Moves()
    {
        return Object.FindObjectOfType<MovesMadeLabel>().label.text;
    }

    [Fact]
    public void MainMenuTogglesChooseTheModeAndTheChoiceIsKeptForTheNextStart()
    {
        string dir = PassedDataDir();
        using (var host = new Host(1, dir))
        {
            var menu = host.Scene.mainMenu;
            Assert.Contains("view: MainMenu", host.Render());
            Assert.True(menu.endlessToggle.value);

            // Tapping Timed saves the mode as 1 under LastGameMode, sets the play button
            // background to the first theme's color2, and turns the Timed icon to 180 degrees.
            // Mathf.Round absorbs float noise in eulerAngles.
            Assert.Contains("mode: Timed", host.Execute("tap Timed"));
            Assert.Equal(1, PlayerPrefs.GetInt("LastGameMode"));
            Assert.Equal(ThemeController.Instance.themes[0].color2, menu.playBackground.color);
            Assert.Equal(180f, Mathf.Round(menu.iconTimed.transform.localRotation.eulerAngles.z));
        }
        // A second Host on the same folder has to restore the Timed choice from the prefs the
        // first one saved.
        using (var host = new Host(1, dir))
        {
            var menu = host.Scene.mainMenu;
            Assert.Contains("mode: Timed", host.Render());
            Assert.True(menu.timedToggle.value && !menu.endlessToggle.value);
            Assert.Contains("mode: Endless", host.Execute("tap Endless"));
            Assert.Equal(0, PlayerPrefs.GetInt("LastGameMode"));
        }
    }

    [Fact]
    public void PlaySpawnsTheEndlessBoardWithAPlayerThatCanMoveAndMarksItsMoves()
    {
        using (var host = new Host(1, PassedDataDir()))
        {
            // The view is opened directly, then single frames are stepped until the first
            // free-cell sprite has a scale above zero while the board is busy. That catches the
            // start of the pop-in, with at most 30 frames tried. Take(0) only gives grown an empty
            // start.
            host.Scene.mainMenu.OnGameView();
            var tiles = Enumerable.Range(0, 36).Select(i => T(i % 6, i / 6)).ToList();
            var grown = tiles.Take(0);
            for (int i = 0; i < 30 && !grown.Any(); i++)
            {
                Engine.Frame();
                grown = tiles.Where(t => Board.Instance.IsBusy && t.freeCellSprite.transform.localScale.x > 0f).ToList();
            }
            // The free cells pop in from one corner.
            Tile corner = Assert.Single(grown);
            // On a 6 by 6 board, X % 5 == 0 holds only for 0 and 5, so both checks together mean a
            // corner.
            Assert.True(corner.X % 5 == 0 && corner.Y % 5 == 0);
            host.Settle();
            string screen = host.Render();

            Assert.Contains("view: Game", screen);
            Assert.Contains("mode: Endless  score: 0  best: 0  moves: 0", screen);
            // P at the far left of row 3 matches the seed-1 player at (0,3).
            Assert.Contains("3 | P # # # . . |", screen);
            int occupied = tiles.Count(t => t.State == TileState.OCCUPIED);
            // The fill is bounded by the start percentage of 36 cells and truncated. With 30
            // percent, for example, 30 * 36 / 100 = 10.8 gives at most 10 occupied cells.
            Assert.InRange(occupied, 1, (int)(GameSettings.Instance.fillStartPersentEndless * 36 / 100));
            Assert.Same(GameController.Instance.GetPlayer(), tiles.Single(t => t.State == TileState.PLAYER));
            Assert.All(tiles, t => Assert.NotEqual(TileState.NONE, t.State));
            // A fresh board must not hold a row or column that is already full.
            Assert.DoesNotContain(tiles, t => Board.Instance.CanBurnRow(t.Y) || Board.Instance.CanBurnColumn(t.X));
            var movable = tiles.Where(t => t.State == TileState.MOVABLE).ToList();
            Assert.NotEmpty(movable);
            // The MOVABLE cells must be exactly those GetAvailableTiles returns. Both lists are
            // sorted by name because neither order is fixed.
            Assert.Equal(Board.Instance.GetAvailableTiles().OrderBy(t => t.name), movable.OrderBy(t => t.name));
            // Every movable cell is drawn as one asterisk, so the counts must match.
            Assert.Equal(movable.Count, screen.Count(c => c == '*'));
            Assert.Equal("0 0 0", host.Scene.gameView.lblScore1.text + " " + host.Scene.gameView.bestScoreLbl.text + " " + Moves());
        }
    }

    [Fact]
    public void AKnightMoveFillsTheOldCellAndCountsAWrongTapChangesNothing()
    {
        using (var host = new Host(1, PassedDataDir()))
        {
            string screen = host.Execute("call MainMenuView.OnGameView");

            // From (0,3), neither (3,3) nor (4,3) is a knight jump. Each tap leaves the screen
            // unchanged but plays the wrong-tile effect, hence the count of 2.
            Assert.Equal(screen, host.Execute("tap 3 3"));
            Assert.Equal(screen, host.Execute("tap 4 3"));
            Assert.Equal(2, GameController.Instance.wrongTileEffect.PlayCount);

            // (0,3) to (2,2) is two columns and one row, a knight jump. Score and best both become
            // 1, and the cell left behind becomes OCCUPIED.
            screen = host.Execute("tap 2 2");
            Assert.Contains("score: 1  best: 1  moves: 1", screen);
            Assert.Equal(TileState.PLAYER, T(2, 2).State);
            Assert.Equal(TileState.OCCUPIED, T(0, 3).State);
            Assert.Equal("1 1", host.Scene.gameView.lblScore1.text + " " + Moves());
        }
    }

    [Fact]
    public void ALongPressShowsTheArrowsOfTheNextMovesAndTheReleaseMoves()
    {
        using (var host = new Host(1, PassedDataDir()))
        {
            host.Execute("call MainMenuView.OnGameView");
            // Holding the press for a second shows the arrows of the pressed cell, and the
            // asterisk markers go away meanwhile.
            host.Execute("press 2 2");
            string screen = host.Execute("wait 1");

            Assert.DoesNotContain("*", screen);
            var from = T(2, 2);
            foreach (var arrow in from.arrowList)
            {
                // Each arrow's name carries its offset. Trim drops A and the brackets at both
                // ends, and the rest is split at the semicolon: a name such as A(1;2) gives [1, 2]
                // and aims at (3,4).
                var to = Array.ConvertAll(arrow.name.Trim('A', '(', ')').Split(';'), int.Parse);
                var target = T(2 + to[0], 2 + to[1]);
                bool shown = target != null && GameController.Instance.CanMoveFromTo(from, target);
                // An arrow is fully shown exactly when its target exists and the move from the
                // pressed cell to it is allowed, and hidden otherwise.
                Assert.Equal(shown ? 1f : 0f, arrow.alpha);
            }
            Assert.Contains(from.arrowList, a => a.alpha == 1f);

            // Releasing on the pressed cell makes the move, the arrows fade out, and the player
            // ends on that cell.
            Assert.Contains("score: 1  best: 1  moves: 1", host.Execute("release 2 2"));
            Assert.Same(from, GameController.Instance.GetPlayer());
            Assert.DoesNotContain(from.arrowList, a => a.alpha > 0f);
        }
    }

    [Fact]
    public void AFullRowBurnsShiftsTheFarLinesRefillsTheEdgeAndChangesTheTheme()
    {
        using (var host = new Host(1, PassedDataDir()))
        {
            host.Execute("call MainMenuView.OnGameView");
            foreach (var move in new[] { "2 2", "4 1", "5 3", "3 4", "5 5" })
            {
                host.Execute("tap " + move);
            }
            // The player leaves (5,5) filled.
            var above = Enumerable.Range(0, 6).Select(x => T(x, 4).State == TileState.OCCUPIED).ToList();
            var top = Enumerable.Range(0, 6).Select(x => !T(x, 5).IsEmpty).ToList();

            string screen = host.Execute("tap 4 3");

            Assert.Contains("score: 12  best: 12  moves: 6  lines: 1", screen);
            var player = GameController.Instance.GetPlayer();
            Assert.Same(player, T(4, 3));
            for (int x = 0; x < 6; x++)
            {
                if (x != 4)
                {
                    Assert.Equal(above[x], T(x, 3).State == TileState.OCCUPIED);
                }
                Assert.Equal(top[x], T(x, 4).State == TileState.OCCUPIED);
            }
            var refilled = Enumerable.Range(0, 6).Select(x => T(x, 5)).Where(t => t.State == TileState.OCCUPIED).ToList();
            // Only the top row is refilled, with between one cell and the endless fill percentage
            // of its 6 cells.
            Assert.InRange(refilled.Count, 1, (int)(GameSettings.Instance.fillPersentEndless * 6 / 100));
            // No refilled cell may lie within an L move of the player.
            Assert.DoesNotContain(refilled, t => GameController.Instance.CanLMove(player, t));

            // The first burned line switches to the second theme, which the in-game frame color
            // and the background gradient must both follow.
            var theme = ThemeController.Instance.themes[1];
            Assert.Contains("theme: 1", screen);
            Assert.Equal(theme.color1, Object.FindObjectOfType<UIIngameFrame>().color);
            Assert.Same(theme.gradient1, Object.FindObjectOfType<UIGradientTexture>().gradient);
        }
    }

    [Fact]
    public void ABurnThatCompletesAnotherLineBurnsItToo()
    {
        using (var host = new Host(1, PassedDataDir()))
        {
            host.Execute("call MainMenuView.OnGameView");
            // Rows 3 and 4 full but for x=2; the player at (0,2) jumps to (2,3). Row 4 shifts into
            // row 3 around the player, which fills it.
            Board.Instance.ForeachTile(t => t.State = (t.Y == 3 || t.Y == 4) && t.X != 2 ? TileState.OCCUPIED : TileState.FREE);
            T(0, 2).State = TileState.PLAYER;
            GameController.Instance.SetPlayer(T(0, 2));
            Board.Instance.MarkMovableTiles(true);

            // (0,2) to (2,3) is a knight jump that completes row 3. The burn then fills row 3
            // again, so the move counts two lines.
            string screen = host.Execute("tap 2 3");

            Assert.Contains("score: 13  best: 13  moves: 1  lines: 2", screen);
            Assert.Equal(TileState.PLAYER, T(2, 3).State);
            Assert.Contains("theme: 1", screen);
        }
    }

    [Fact]
    public void ANewBestIsCrownedThenTheBestLabelFollowsTheScoreAndTheBestIsKept()
    {
        string dir = PassedDataDir();
        using (var host = new Host(1, dir))
        {
            // Two moves here raise the best score to 2, and the second Host on the same folder has
            // to load it.
            host.Execute("call MainMenuView.OnGameView");
            host.Execute("tap 2 2");
            host.Execute("tap 4 1");
        }
        using (var host = new Host(1, dir))
        {
            var view = host.Scene.gameView;
            Assert.Contains("mode: Endless  score: 0  best: 2", host.Execute("call MainMenuView.OnGameView"));
            Assert.Equal("2", view.bestScoreLbl.text);
            host.Execute("tap 2 2");
            // Equalling the old best with scores 1 and 2 keeps the label at 2 and does not play
            // the crown effect.
            Assert.Equal("2", view.bestScoreLbl.text);
            host.Execute("tap 4 1");
            Assert.Equal(0, view.bestScoreEffect.PlayCount);

            // Score 3 beats the stored 2, so the effect plays once, and once it is done the
            // label's parent is back to scale one.
            Assert.Contains("score: 3  best: 3", host.Execute("tap 5 3"));
            Assert.Equal(1, view.bestScoreEffect.PlayCount);
            Assert.Equal("3", view.bestScoreLbl.text);
            Assert.Equal(Vector3.one, view.bestScoreLbl.transform.parent.localScale);
            // From then on the best label follows the score without playing the effect again.
            host.Execute("tap 3 4");
            Assert.Equal("4", view.bestScoreLbl.text);
            Assert.Equal(1, view.bestScoreEffect.PlayCount);
        }
        using (var host = new Host(1, dir))
        {
            // A third Host shows the kept endless best of 4, while the timed best is still 0.
            Assert.Equal(4, GameController.Instance.BestEndlessScore);
            Assert.Equal("4", Text<BestEndlessScoreLabel>());
            Assert.Equal("0", Text<BestTimedScoreLabel>());
        }
    }

    [Fact]
    public void BoardLineChecksCountOccupiedAndPlayerCells()
    {
        // The tutorial board: player at (2,1), row 0 full but for (1,0), column 0 but for (0,4).
        using (var host = new Host(1))
        {
            var board = Board.Instance;
            // The gaps at (1,0) and (0,4) block both lines, yet moving the player into either gap
            // completes its line, while (4,4) completes none.
            Assert.False(board.CanBurnRow(0));
            Assert.False(board.CanBurnColumn(0));
            Assert.True(board.PlayerMakesFullLine(T(1, 0)));
            Assert.True(board.PlayerMakesFullLine(T(0, 4)));
            Assert.False(board.PlayerMakesFullLine(T(4, 4)));

            T(1, 0).State = TileState.OCCUPIED;
            // A MOVABLE cell does not count toward a full line, so column 0 burns only once (0,4)
            // is OCCUPIED.
            T(0, 4).State = TileState.MOVABLE;
            Assert.True(board.CanBurnRow(0));
            Assert.False(board.CanBurnColumn(0));
            T(0, 4).State = TileState.OCCUPIED;
            Assert.True(board.CanBurnColumn(0));

            foreach (int x in new[] { 1, 4, 5 })
            {
                T(x, 1).State = TileState.OCCUPIED;
            }
            // Row 1 becomes burnable with the player's cell at (2,1) among its cells, which is
            // what the test name means by counting player cells.
            Assert.True(board.CanBurnRow(1));
        }
    }

    [Fact]
    public void MoveRulesAllowKnightJumpsToEmptyCellsAndLMovesOverOccupiedOnes()
    {
        using (var host = new Host(1))
        {
            var gc = GameController.Instance;
            // The player is at (2,1). (4,2) is a knight jump to an empty cell. (3,3) is also a
            // jump shape but is refused, (2,3) is not a jump at all, and the player's own cell and
            // null are refused too.
            Assert.True(gc.CanMoveTo(T(4, 2)));
            Assert.False(gc.CanMoveTo(T(3, 3)));
            Assert.False(gc.CanMoveTo(T(2, 3)));
            Assert.False(gc.CanMoveTo(T(2, 1)));
            Assert.False(gc.CanMoveTo(null));
            T(4, 2).State = TileState.UNAVAILABLE;
            Assert.False(gc.CanMoveTo(T(4, 2)));
            // Once (4,2) is UNAVAILABLE nothing is left to move to, so it was the only target.
            Assert.Empty(Board.Instance.GetAvailableTiles());

            // The first pair is the one L move the test expects to be allowed. The two refused
            // pairs start from a non-player cell or are not a knight shape.
            Assert.True(gc.CanLMove(T(2, 1), T(3, 3)));
            Assert.False(gc.CanLMove(T(0, 0), T(2, 1)));
            Assert.False(gc.CanLMove(T(2, 1), T(2, 3)));
        }
    }
}
