/*
 * Checks fetching, caching and pricing of shop products and the purchase, restore, settings and
 * language flows. It works against the host's server, which records each request with its path,
 * fields and status code. Outcomes are read from four places: the rendered popups, billing lines
 * in host.LastLines, the server's request list and GameController.Instance.AdsRemoved. The store
 * is reset around every test. Start gives a host already past the tutorial, and passing its data
 * folder to a second Start checks what survives a restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ShopTests : IDisposable
{
    public ShopTests()
    {
        // Runs before each test, as Dispose does after it, so a paid flag set by one test does not
        // reach the next.
        GoogleIAB.ResetStore();
    }

    public void Dispose()
    {
        GoogleIAB.ResetStore();
    }

    /// <summary>
    /// A player past the tutorial on a new data folder, or a second start on dataDir.
    /// </summary>
    static Host Start(string dataDir = null)
    {
        // A new folder is created and made the data path, and the tutorial flag is saved so the
        // host opens in the main menu. A given folder is reused as it stands.
        if (dataDir == null)
        {
            dataDir = Path.Combine(Path.GetTempPath(), "shop-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDir);
            Application.persistentDataPath = dataDir;
            PlayerPrefs.SetInt("TutorialPassed", 1);
            PlayerPrefs.Save();
        }
        return new Host(1, dataDir);
    }

    static bool BlockerShown()
    {
        // True while any active object carries a BlockerPopup.
        return Engine.AllObjects.Any(go => go.activeInHierarchy && go.GetComponent<BlockerPopup>() != null);
    }

    static void ForgetSettings()
    {
        // Nulls the private static _instance, so the next GameSettings.Instance is built anew.
        typeof(GameSettings).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void ProductsAreFetchedSignedCachedAndPriced()
    {
        using (var host = Start())
        {
            // Exactly one shop request is made at start. Its fields carry the platform, the
            // language name and z.
            var shop = host.Server.Requests.Single(r => r.Path == ShopManager.METHOD_SHOP);
            Assert.Equal(200, shop.Code);
            Assert.Equal("android", shop.Fields["platform"]);
            Assert.Equal("English", shop.Fields["ll"]);
            Assert.Equal("0", shop.Fields["z"]);
            Assert.Contains("\"no_ads\"", PlayerPrefs.GetString("inventory_cached"));
            Assert.NotEqual(0, host.Scene.shop.currentInventory.lastUpdate);
            Assert.Contains("[billing] inventory: 1 of 1 products priced, 0 owned", StandIn.Lines);

            Assert.Contains("ShopPopup: \"0.99 USD\"", host.Execute("call BottomPanelController.OnNoAds"));
        }
    }

    [Fact]
    public void UnpaidPurchaseFromMenuShopOrPauseShowsTheErrorAndChangesNothing()
    {
        using (var host = Start())
        {
            int requests = host.Server.RequestCount;
            // Called directly instead of through Execute, so the blocker is visible before Settle
            // lets the declined purchase finish.
            host.Scene.mainMenu.OnPurchaseNoAds();
            Assert.True(BlockerShown());
            host.Settle();
            string screen = host.Render();
            Assert.False(BlockerShown());
            Assert.Contains("ErrorPopup: \"" + Localization.Get("const_error_connection") + "\"", screen);
            Assert.Contains("[billing] purchase no_ads: declined", host.LastLines);
            host.Execute("call PopupStack.ClosePopup");

            host.Execute("call BottomPanelController.OnNoAds");
            screen = host.Execute("call ShopPopup.OnPurchaseNoAds");
            Assert.Contains("ShopPopup: \"0.99 USD\"\n  ErrorPopup: \"" + Localization.Get("const_error_connection"), screen);
            host.Execute("call PopupStack.CloseAllPopup");

            host.Execute("call MainMenuView.OnGameView");
            host.Execute("call GameView.Pause");
            screen = host.Execute("call PausePopup.OnPurchaseNoAds");
            Assert.Contains("ErrorPopup: \"" + Localization.Get("const_error_connection"), screen);

            Assert.False(GameController.Instance.AdsRemoved);
            Assert.Contains("banner: shown", screen);
            // The request count is unchanged: declined purchases send nothing to the server.
            Assert.Equal(requests, host.Server.RequestCount);
        }
    }

    [Fact]
    public void OfflinePurchaseAndRestoreShowNoAccessWithoutARequest()
    {
        using (var host = Start())
        {
            int requests = host.Server.RequestCount;
            string noAccess = "ErrorPopup: \"" + Localization.Get("const_error_noAccess") + "\"";
            // With the network off, every path fails before billing starts, so there is no billing
            // line and no request.
            host.Execute("net off");
            Assert.Contains(noAccess, host.Execute("call MainMenuView.OnPurchaseNoAds"));
            host.Execute("call PopupStack.ClosePopup");
            host.Execute("call BottomPanelController.OnNoAds");
            Assert.Contains(noAccess, host.Execute("call ShopPopup.OnPurchaseNoAds"));
            host.Execute("call PopupStack.ClosePopup");
            Assert.Contains(noAccess, host.Execute("call ShopPopup.OnRestorePurchases"));

            Assert.DoesNotContain(host.LastLines, l => l.StartsWith("[billing]"));
            Assert.Equal(requests, host.Server.RequestCount);
        }
    }

    [Fact]
    public void RestoreWithNothingOwnedShowsTheBlockerThenNoItem()
    {
        using (var host = Start())
        {
            host.Execute("call BottomPanelController.OnNoAds");
            Assert.Contains("BlockerPopup", host.Execute("call ShopPopup.OnRestorePurchases"));
            Assert.Contains("[billing] inventory: 1 of 1 products priced, 0 owned", host.LastLines);

            // The blocker stays until the wait lets the restore finish, then gives way to the
            // no-item error.
            string screen = host.Execute("wait 20");
            Assert.DoesNotContain("BlockerPopup", screen);
            Assert.Contains("ErrorPopup: \"" + Localization.Get("const_all_purchase_no_item") + "\"", screen);
        }
    }

    [Fact]
    public void PaidPurchaseIsSentForValidationWhichRefusesIt()
    {
        using (var host = Start())
        {
            GoogleIAB.SetPaid(true);
            string screen = host.Execute("call MainMenuView.OnPurchaseNoAds");

            // The last request is the validation call. It carries the purchase data and the
            // signature field, and the server refuses it with 403.
            var validate = host.Server.Requests.Last();
            Assert.Equal(ShopGoogle.METHOD_GOOGLEVERIFY, validate.Path);
            Assert.Equal(403, validate.Code);
            Assert.Contains("\"productId\":\"no_ads\"", validate.Fields["signedData"]);
            Assert.Equal("unsigned", validate.Fields["signature"]);
            Assert.Contains("ErrorPopup: \"" + Localization.Get("const_transaction_not_valid") + "\"", screen);
            Assert.DoesNotContain("BlockerPopup", screen);
            Assert.False(GameController.Instance.AdsRemoved);
            Assert.Contains("banner: shown", screen);
        }
    }

    [Fact]
    public void PaidPurchaseWithTheServerOutOfReachRemovesTheAdsForGood()
    {
        string dataDir;
        using (var host = Start())
        {
            dataDir = host.DataDir;
            GoogleIAB.SetPaid(true);
            // With the server disposed, validation cannot be reached. The purchase is still
            // granted, sent as a business event and kept in the data folder, as the second Start
            // shows.
            host.Server.Dispose();
            string screen = host.Execute("call MainMenuView.OnPurchaseNoAds");

            Assert.True(GameController.Instance.AdsRemoved);
            Assert.Contains("banner: none", screen);
            Assert.DoesNotContain("Popup", screen.Replace("popups: none", ""));
            Assert.Contains(host.LastLines, l => l.StartsWith("[analytics] business no_ads:no_ads 99 USD"));
        }
        using (var host = Start(dataDir))
        {
            Assert.True(GameController.Instance.AdsRemoved);
            Assert.Contains("banner: none", host.Render());
        }
    }

    [Fact]
    public void SettingsFromTheServerAreApplied()
    {
        string file = Path.Combine(GameServer.DefaultDataDir, "settings.json");
        string shipped = File.ReadAllText(file);
        try
        {
            // Raises the Timed limit from 30 to 45 in the settings file. The finally block
            // restores the file and forgets the settings again so other tests see the shipped
            // values.
            File.WriteAllText(file, shipped.Replace("\"timeModeLimit\": 30", "\"timeModeLimit\": 45"));
            ForgetSettings();
            using (var host = Start())
            {
                Assert.Equal(200, host.Server.Requests.Single(r => r.Path == GameSettings.METHOD_SETTINGS).Code);
                Assert.Equal(40f, GameSettings.Instance.fillPersentTimed);
                host.Execute("tap Timed");
                // The Timed game then starts with 45 seconds on the clock.
                Assert.Contains("time: 00:45", host.Execute("call MainMenuView.OnGameView"));
            }
        }
        finally
        {
            File.WriteAllText(file, shipped);
            ForgetSettings();
        }
    }

    [Fact]
    public void LanguageButtonCyclesTheLanguagesAndTheRequestsFollow()
    {
        using (var host = Start())
        {
            UILabel label = host.Scene.mainMenu.GetComponentInChildren<LangSwitcher>().langLabel;
            Assert.Equal("EN", label.text);

            // One press switches the language from EN to DE. The no-connection error and the next
            // product fetch follow the new language.
            Assert.Contains("LangLabel \"DE\"", host.Execute("call LangSwitcher.OnLanguageChange"));
            host.Execute("net off");
            Assert.Contains("Keine Internetverbindung", host.Execute("call MainMenuView.OnPurchaseNoAds"));
            host.Execute("net on");
            host.Execute("call ShopManager.FetchProducts");
            Assert.Equal("German", host.Server.Requests.Last().Fields["ll"]);

            // Starting at 1 makes Length - 1 more presses. Together with the first press that is
            // Length presses, which wraps back to EN.
            for (int i = 1; i < Localization.knownLanguages.Length; i++)
            {
                host.Execute("call LangSwitcher.OnLanguageChange");
            }
            Assert.Equal("EN", label.text);
            Assert.Equal("en", Localization.language);
        }
    }
}
