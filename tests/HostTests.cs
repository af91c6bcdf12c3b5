using Xunit;

// The game keeps static singletons: tests run one at a time, each on a fresh engine world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HostTests
{
    [Fact]
    public void NewDataFolderStartsTheTutorialBoardInTheGameView()
    {
        using (var host = new Host(1))
        {
            string screen = host.Render();

            Assert.Contains("view: Game", screen);
            Assert.Contains("mode: Tutorial", screen);
            Assert.Contains("board 6x6", screen);
            Assert.Equal(TileState.PLAYER, Board.Instance.GetTile(2, 1).State);
            Assert.Equal(TileState.OCCUPIED, Board.Instance.GetTile(0, 0).State);
            Assert.Equal(TileState.FREE, Board.Instance.GetTile(1, 0).State);
            Assert.Contains(Localization.Get("lbl_tutorialTitleStep2"), screen);
            Assert.Contains("2 | # # # . * # |", screen);

            // Not a knight's move from the player: nothing changes, and a bad command changes nothing.
            Assert.Equal(screen, host.Execute("tap 0 4"));
            Assert.StartsWith("unknown command", host.Execute("jump 1 2"));
            Assert.Equal(screen, host.Execute("show"));

            // Hidden in the middle of a fade and shown again, the views start over from the menu.
            MainViewManager.Instance.OnMainMenu();
            host.Scene.views.gameObject.SetActive(false);
            host.Scene.views.gameObject.SetActive(true);
            Assert.Contains("view: MainMenu", host.Execute("wait 1"));
        }
    }
}
