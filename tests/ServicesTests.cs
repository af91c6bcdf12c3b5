/*
 * Checks what each service writes. GameAnalytics.Events holds one string per sent event.
 * host.LastLines holds the output of the last command. The social object keeps progress by
 * achievement id. Events is global and grows across tests, so every check first records its count
 * and then reads only later entries through NewEvents. PassTutorial brings a host to the main
 * menu, and PlayUntilBurn brings it into a game with a burned line, before the singletons are
 * inspected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// Analytics, social, Facebook, orientation, the banner click, the developer log, the message popup
// and the themes, each run through the host's scene.
public class ServicesTests
{
    // The tutorial of a new data folder (seed 1): a burn at step 4 and one at step 6, then the menu.
    static readonly string[] Tutorial = { "tap 4 2", "tap 2 3", "press 4 4", "wait 1", "release 4 4", "tap 2 5", "wait 3" };

    /// <summary>
    /// Checks only the final screen of the script, then leaves the tutorial-passed view for the
    /// main menu.
    /// </summary>
    static void PassTutorial(Host host)
    {
        string screen = null;
        foreach (string line in Tutorial)
        {
            screen = host.Execute(line);
        }
        Assert.Contains("view: TutorialPassed", screen);
        Assert.Contains("view: MainMenu", host.Execute("call TutorialView.OnGameView"));
    }

    // Plays the marked move into the fullest line until a line burns; a blocked game is ended and
    // restarted.
    static void PlayUntilBurn(Host host)
    {
        // Stops at the first burned line or after 300 rounds. If no line burns by then, the
        // assertion after the loop fails rather than the test hanging.
        for (int i = 0; i < 300 && GameController.Instance.LinesBurned == 0; i++)
        {
            // Lists the 6 by 6 board row by row. For example, n = 7 gives tile (7 % 6, 7 / 6) =
            // (1, 1).
            var tiles = Enumerable.Range(0, 36).Select(n => Board.Instance.GetTile(n % 6, n / 6)).ToList();
            // Counts occupied tiles on the line a predicate selects. Same X selects a column, same
            // Y a row.
            Func<Func<Tile, bool>, int> occupied = line => tiles.Count(t => line(t) && t.State == TileState.OCCUPIED);
            // A movable tile counts as marked only if its marker's alpha is at least 0.5. The
            // marked tile whose row or column holds the most occupied tiles is chosen, steering
            // play toward filling a line.
            Tile tile = tiles.Where(t => t.State == TileState.MOVABLE && t.movableCellSprite.alpha >= 0.5f)
                .OrderByDescending(m => Math.Max(occupied(t => t.X == m.X), occupied(t => t.Y == m.Y))).FirstOrDefault();
            // No marked tile means the game is blocked. The wait lets the save-me popup appear,
            // which is cancelled, and the game is restarted from the end popup.
            if (tile == null)
            {
                host.Execute("wait 3");
                host.Execute("call SaveMePopup.OnCancel");
                host.Execute("call GameEndPopup.OnRestartGame");
                continue;
            }
            host.Execute("tap " + tile.X + " " + tile.Y);
        }
        Assert.True(GameController.Instance.LinesBurned > 0);
    }

    static List<string> NewEvents(int from)
    {
        return GameAnalytics.Events.Skip(from).ToList();
    }

    [Fact]
    public void EventsReachGameAnalyticsWithTheGameParameters()
    {
        // The count is taken before the host exists, so events sent during start-up are included.
        int from = GameAnalytics.Events.Count;
        using (var host = new Host(1))
        {
            host.Execute("tap 4 2");
            Assert.Contains("design Tutorial:Step2:Complete:Tutorial:score = 0", NewEvents(from));
            // Seven events in all have been sent by the time the first tutorial tap is done.
            Assert.Equal(7, NewEvents(from).Count);

            PassTutorial(host);
            Assert.Contains("design Tutorial:Step7:Play:Tutorial:gameDuration = 0", NewEvents(from));
            // Tutorial events include no PlayGame event and no empty colon-separated part.
            Assert.DoesNotContain(NewEvents(from), e => e.Contains("PlayGame") || e.Contains("::"));

            from = GameAnalytics.Events.Count;
            host.Execute("tap Play");
            Assert.Contains("design PlayGame:Start:Endless:Endless:movesMade = 0", NewEvents(from));

            host.Execute("wait 5");
            host.Execute("call GameController.GameOver");
            from = GameAnalytics.Events.Count;
            host.Execute("call GameEndPopup.OnShareGame");
            Assert.Contains("design Share:Endless:Endless:bestScoreEndless = 0", NewEvents(from));
            string duration = NewEvents(from).First(e => e.Contains("Share:Endless:Endless:gameDuration"));
            // The duration is the number after the last space. Five seconds were waited, and up to
            // two more are allowed for the other commands.
            Assert.InRange(int.Parse(duration.Substring(duration.LastIndexOf(' ') + 1)), 5, 7);
            host.Execute("call GameEndPopup.OnOpenShopPopup");
            host.Execute("call ShopPopup.OnPurchaseNoAds");
            Assert.Contains("design Shop:Purchase:Start:Endless:score = 0", NewEvents(from));
        }
    }

    [Fact]
    public void LogEventTakesTheLastTextValueAsLabelAndSendsBoolsAsNumbers()
    {
        using (var host = new Host(1))
        {
            var ga = GameAnalyticsManager.Instance;
            int from = GameAnalytics.Events.Count;

            // Worked example: Timed is the only non-numeric value, so it becomes the label and
            // each other entry is sent as Ev:Timed:key. true and False become 1 and 0, 2.5 passes
            // as is, and the label entry itself is not sent.
            ga.LogEvent("Ev", new Dictionary<string, string> { { "mode", "Timed" }, { "won", "true" }, { "n", "2.5" }, { "lost", "False" } });
            ga.LogEvent("Plain", new Dictionary<string, string> { { "a", "3" } });
            // A null dictionary sends the bare event name.
            ga.LogEvent("Named", null);
            Assert.Equal(new[] { "design Ev:Timed:won = 1", "design Ev:Timed:n = 2.5", "design Ev:Timed:lost = 0",
                "design Plain:a = 3", "design Named" }, NewEvents(from));

            // Two text values: the last is the label, the first is no number and is not sent.
            from = GameAnalytics.Events.Count;
            ga.LogEvent("Two", new Dictionary<string, string> { { "a", "x" }, { "b", "y" }, { "c", "4" } });
            Assert.Equal(new[] { "design Two:y:c = 4" }, NewEvents(from));

            // A trigger without a name sends nothing.
            from = GameAnalytics.Events.Count;
            // Empties the name on the game controller's event object before triggering it.
            host.Scene.gameController.gameEvent.eventName = "";
            host.Scene.gameController.gameEvent.TriggerEvent();
            Assert.Empty(NewEvents(from));
        }
    }

    [Fact]
    public void BusinessProgressionAndErrorEventsAreSentOnlyWithNameAndAmount()
    {
        using (var host = new Host(1))
        {
            var ga = GameAnalyticsManager.Instance;
            int from = GameAnalytics.Events.Count;

            // Calls without a source, including the AnaliticsManager one, are sent with Shop as
            // source. The $ and € symbols become USD and EUR, while RUB passes through. An empty
            // product, a null currency or a zero amount sends nothing. The progression number 7 is
            // sent as 007. An error with an empty message is dropped.
            AnaliticsManager.Instance.LogGA_BusinessEvent("no_ads", "$", 99);
            ga.GA_BusinessEvent("no_ads", "€", 199, "GameEnd");
            ga.GA_BusinessEvent("no_ads", "RUB", 5000);
            ga.GA_BusinessEvent("", "$", 99);
            ga.GA_BusinessEvent("no_ads", null, 99);
            ga.GA_BusinessEvent("no_ads", "$", 0);
            ga.SubmitProgressEvent(7, GA_Progression.GAProgressionStatus.Complete, 12);
            ga.SubmitErrorEvent(GA_Error.GAErrorSeverity.Warning, "disk full");
            ga.SubmitErrorEvent(GA_Error.GAErrorSeverity.Error, "");

            Assert.Equal(new[] { "business no_ads:no_ads 99 USD (Shop)", "business no_ads:no_ads 199 EUR (GameEnd)",
                "business no_ads:no_ads 5000 RUB (Shop)", "progression Complete:007 score 12", "error Warning: disk full" },
                NewEvents(from));
        }
    }

    [Fact]
    public void SocialSignsInReportsScoresAndAchievementsAndShowsThem()
    {
        using (var host = new Host(1))
        {
            // Social.Active must be a GoogleSocial that is already signed in once the host has
            // started.
            var social = (GoogleSocial)Social.Active;
            Assert.True(social.authenticated && SocialManager.Autentificate);

            // Lines burned in the tutorial count for no achievement.
            PassTutorial(host);
            Assert.Empty(social.Progress);

            host.Execute("tap Play");
            PlayUntilBurn(host);
            int lines = GameController.Instance.LinesBurned;
            Assert.Equal(lines, PlayerPrefs.GetInt("AchievementLinesBurned"));
            // Each burned line adds 10 to the burn-10-lines progress. For example, three lines
            // report 30, and the same count is kept in PlayerPrefs.
            Assert.Equal(lines * 10.0, social.Progress["achievement_burn_10_lines"]);

            int best = GameController.Instance.BestScore;
            host.Execute("call GameController.GameOver");
            // GameOver reports the current best score to the endless leaderboard.
            Assert.Contains("[social] score " + best + " to leaderboard_endless", host.LastLines);
            host.Execute("call GameEndPopup.OnLeaveGame");

            host.Execute("call MainMenuView.OnLiderBoardShow");
            Assert.Equal(new[] { "[social] leaderboards: leaderboard_endless " + best }, host.LastLines);
            host.Execute("call BottomPanelController.OnLeaderboard");
            // The menu and the bottom panel entry points print the same leaderboard line.
            Assert.Equal(new[] { "[social] leaderboards: leaderboard_endless " + best }, host.LastLines);
            host.Execute("call MainMenuView.OnAchievementsShow");
            // Achievements show the same progress as a percentage.
            Assert.StartsWith("[social] achievements: achievement_burn_10_lines " + lines * 10 + "%", host.LastLines.Single());

            host.Execute("call SocialManager.ShowShareDialog Beat me");
            // The share line carries the message and an empty url.
            Assert.Equal(new[] { "[share] Beat me | url " }, host.LastLines);
        }
    }

    [Fact]
    public void FacebookStartsOrientationStaysPortraitAndTheBannerOpensTheStudioPage()
    {
        using (var host = new Host(1))
        {
            // Facebook init is logged while the host is built, and the screen starts in portrait.
            Assert.Contains("[facebook] init", StandIn.Lines);
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);

            Screen.orientation = ScreenOrientation.LandscapeLeft;
            host.Execute("app pause");
            // Pausing leaves a changed orientation alone; only resuming forces portrait again.
            Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
            host.Execute("app resume");
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);

            // The banner click produces a single url-open line.
            host.Execute("call MainViewManager.OnBannerClick");
            Assert.Equal(new[] { "[url] open http://www.game-studio.example/" }, host.LastLines);
        }
    }

    [Fact]
    public void DeveloperLogShowsTheLinesLoggedAndHides()
    {
        using (var host = new Host(1))
        {
            // Hiding before it was ever shown keeps it hidden.
            Assert.DoesNotContain("log:", host.Execute("call DeveloperController.OnHideLog"));

            Debug.Log("checkpoint one");
            string screen = host.Execute("call DeveloperController.OnShowLog");
            Assert.Contains("log:\n", screen);
            Assert.Contains("  Log: InitFacebookController\n", screen);
            // Exactly one line holds the checkpoint message, so showing the log does not repeat
            // entries.
            Assert.Single(screen.Split('\n'), l => l == "  Log: checkpoint one");

            // OnShowLog toggles: a second call hides the log and a third shows it. OnHideLog hides
            // it from either state.
            Assert.DoesNotContain("log:", host.Execute("call DeveloperController.OnShowLog"));
            Assert.Contains("log:", host.Execute("call DeveloperController.OnShowLog"));
            Assert.DoesNotContain("log:", host.Execute("call DeveloperController.OnHideLog"));
            Assert.Contains("log:", host.Execute("call DeveloperController.OnShowLog"));
        }
    }

    [Fact]
    public void MessagePopupShowsTheTextAndItsButtonClosesIt()
    {
        // isInitialized is static and is set by reflection so the ad counts as not ready. The
        // finally block restores it so the change does not leak into other tests.
        var ready = typeof(Advertisement).GetProperty("isInitialized");
        using (var host = new Host(1))
        {
            ready.SetValue(null, false);
            try
            {
                string screen = host.Execute("call UnityAdsController.ShowRewardableAd");
                Assert.Contains("popups: 1\n  ConfirmPopup: \"Video not ready\"\n", screen);
            }
            finally
            {
                ready.SetValue(null, true);
            }
            // The message popup's yes handler closes it and leaves no current popup.
            Assert.Contains("popups: none", host.Execute("call ConfirmPopup.SM_OnYes"));
            Assert.Null(PopupStack.CurrentPopup);

            // A countdown with only a cancel handler runs it and closes the popup at zero.
            bool cancelled = false;
            PopupStack.Instance.ShowMessage("Wait");
            var popup = PopupStack.CurrentPopup.GetComponent<ConfirmPopup>();
            popup.onCancel = () => cancelled = true;
            // A 0.05 second lifetime runs out within the first 0.1 second wait. The 1000-round cap
            // keeps the loop from hanging if the cancel handler never runs.
            popup.Lifetime = 0.05f;
            for (int i = 0; i < 1000 && !cancelled; i++)
            {
                host.Execute("wait 0.1");
            }
            Assert.True(cancelled);
            Assert.Contains("popups: none", host.Render());
        }
    }

    [Fact]
    public void BurnedLinesMoveThroughTheThemesAndThemedWidgetsFollow()
    {
        using (var host = new Host(1))
        {
            var themes = host.Scene.themes.themes;
            var frame = UnityEngine.Object.FindObjectOfType<UIIngameFrame>();
            var background = UnityEngine.Object.FindObjectOfType<UIGradientTexture>();
            Assert.Contains("theme: 0", host.Render());
            Assert.Equal(themes[0].color1, frame.color);

            // The first tutorial tap leaves theme 0, and the second switches to theme 1.
            host.Execute("tap 4 2");
            int postFillOffset = -1;
            // Records the offset passed to the post-fill hook. The starting -1 shows whether the
            // hook was ever called.
            background.onPostFill = (w, offset, v, u, c) => postFillOffset = offset;
            Assert.Contains("theme: 1", host.Execute("tap 2 3"));
            Assert.Equal(themes[1].color1, frame.color);
            Assert.Same(themes[1].gradient1, background.gradient);
            Assert.Equal(0, postFillOffset);

            // One edge of two vertices a key, the inner key closing one quad and opening the next.
            var verts = background.geometry.verts;
            var cols = background.geometry.cols;
            GradientColorKey[] keys = themes[1].gradient1.colorKeys;
            Assert.Equal(8, verts.size);
            // Eight vertices for three keys: two at -50, four at 0, two at 50. cols[2] is the
            // first vertex at 0, coloured by the middle key, and cols[7] is the last at 50,
            // coloured by the end key.
            Assert.Equal(new[] { -50f, -50f, 0f, 0f, 0f, 0f, 50f, 50f }, Enumerable.Range(0, 8).Select(i => verts[i].x));
            Assert.Equal((Color32)keys[1].color, cols[2]);
            Assert.Equal((Color32)keys[2].color, cols[7]);

            // The frame: nine quads, the border 8 in from each side.
            Assert.Equal(36, frame.geometry.verts.size);
            // -42 = -50 + 8, a corner of the inner border quads.
            Assert.Contains(new Vector3(-42f, -42f), Enumerable.Range(0, 36).Select(i => frame.geometry.verts[i]));

            host.Execute("call ThemeController.SetNextTheme");
            // Two SetNextTheme calls from theme 1 wrap around to theme 0, and the frame colour
            // follows.
            Assert.Contains("theme: 0", host.Execute("call ThemeController.SetNextTheme"));
            Assert.Equal(themes[0].color1, frame.color);
        }
    }
}
