/*
 * Decides when to show full-screen video ads through Unity Ads, with an AdMob interstitial as a
 * fallback. Show is the gated entry point: it checks ad removal, the network, a time cooldown and
 * a count of finished games fed by the "GameOver" message. It then either forces a rewardable
 * video every adsRewardableSequence shows or plays a plain one, and each show that does not fail
 * resets the cooldown and the game count. ShowRewardableAd is the path the player requests, and it
 * reports success by broadcasting "ShowRewardebleVideo". Limits come from GameSettings; ad removal
 * and the session come from GameController.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdsController : MonoBehaviour
{
    private const int gamesPlayedDelay = 3;

    private static UnityAdsController _instance;
    public string revardZoneId = "rewardedVideoZone";
    public string iosAppId;
    public string androidAppId;
    public bool testMode;

    public string adMobIosId;
    public string adMobAndroidId;

    #region Analitics
    public AnaliticsEventTrigger adsVideoNonRewardableShow;
    public AnaliticsEventTrigger adsVideoRewardableShow;
    public AnaliticsEventTrigger adsForcedRewardableShow;
    #endregion

    private int gamesPlayedCounter = 0;
    private int rewardableSequenceCounter = 0;
    private bool loaded = false;
    private bool allowShowInterstitial = false;

    GoogleMobileAds.Api.InterstitialAd adMobInterstitial;

    #region Instance

    /// <summary>
    /// Unlike the Awake check, this getter creates a persistent host object when none exists in the
    /// scene.
    /// </summary>
    public static UnityAdsController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (UnityAdsController)FindObjectOfType(typeof(UnityAdsController));
            }

            if (_instance == null)
            {
                GameObject singletonObject = new GameObject();
                _instance = singletonObject.AddComponent<UnityAdsController>();
                singletonObject.name = typeof(UnityAdsController).ToString();
                DontDestroyOnLoad(singletonObject);
            }

            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
        }

        // This also runs on duplicates, just before they are destroyed.
        InitializeConfig();
    }


    #endregion

    #region Game Settings

    private int FirstLaunchDelay
    {
        get
        {
            return GameSettings.Instance.adsFirstLaunchDelay;
        }
    }

    private int CooldownDelay
    {
        get
        {
            return GameSettings.Instance.adsCooldownDelay;
        }
    }

    /// <summary>
    /// Earliest timestamp, in TimeUtils.GetTimeStamp units, at which the time condition in
    /// CheckConditionalAfterShow passes. It is set to now plus FirstLaunchDelay in Start and to now
    /// plus CooldownDelay after each show that does not fail.
    /// </summary>
    private int NextTimeForAd { get; set; }

    private int adsGamesPlayedDelay
    {
        get
        {
            return GameSettings.Instance.adsGamesPlayedDelay;
        }
    }

    private int adsRewardableSequence
    {
        get
        {
            return GameSettings.Instance.adsRewardableSequence;
        }
    }

    private bool AdsRemoved
    {
        get
        {
            return GameController.Instance.AdsRemoved;
        }
    }

    private int GameSesion
    {
        get
        {
            return GameController.Instance.GameSession;
        }
    }

    private int adsStartShowAfterGame
    {
        get
        {
            return GameSettings.Instance.adsStartShowAfterGame;
        }
    }

    public bool IsAdsAvailable
    {
        get
        {
            return Advertisement.IsReady(revardZoneId);
        }
    }

    #endregion

    private string adMobID
    {
        get
        {
            return adMobAndroidId;
        }
    }

    private void InitializeConfig()
    {
        gamesPlayedCounter = 0;
        rewardableSequenceCounter = 0;
    }

    private void Start()
    {
        GameSettingsLoaded();

        if (Advertisement.isSupported)
        {
            // Only the Android app id is passed to Unity Ads.
            Advertisement.Initialize(androidAppId, testMode);
        }
        else
        {
            // platform not supported
        }

        // The interstitial is requested once at start and is shown only from the fallback in
        // ShowNotRewardableAd.
        adMobInterstitial = new GoogleMobileAds.Api.InterstitialAd(adMobID);
        GoogleMobileAds.Api.AdRequest.Builder builder = new GoogleMobileAds.Api.AdRequest.Builder();
        foreach (string deviceId in AdMobTestDevices.devices)
        {
            builder.AddTestDevice(deviceId);
        }
        GoogleMobileAds.Api.AdRequest request = builder.Build();

        adMobInterstitial.LoadAd(request);

    }

    private void GameSettingsLoaded()
    {
        NextTimeForAd = GetCurrentTime() + FirstLaunchDelay;
    }

    private int GetCurrentTime()
    {
        return TimeUtils.GetTimeStamp();
    }

    #region Events

    private void OnEnable()
    {
        // Each "GameOver" message counts one finished game; removing the listener in OnDisable
        // keeps a disabled or destroyed instance from receiving it.
        Messenger.AddListener("GameOver", OnGameCompleted);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener("GameOver", OnGameCompleted);
    }

    private void OnGameCompleted()
    {
        gamesPlayedCounter++;
    }

    #endregion

    public void Show(string zoneId = null)
    {
        // With ads removed or no network, Show returns without touching any counter.
        if (AdsRemoved || !DeviceUtils.IsNetworkReachable)
        {
            return;
        }

        // The first-session clause lets the first ad appear exactly when the count equals
        // adsStartShowAfterGame, even if the cooldown has not passed.
        if (CheckConditionalAfterShow() || (GameSesion == 1 && adsStartShowAfterGame == gamesPlayedCounter))
        {
            // A rewardable video is forced when this show would complete the sequence: with
            // adsRewardableSequence 3 and two plain shows counted, 3 <= 2 + 1 holds. A value of 0
            // turns forcing off.
            if (adsRewardableSequence != 0 && adsRewardableSequence <= rewardableSequenceCounter + 1)
            {
                // Forced videos use the zone id with "Rewardable" appended; with no zone id the
                // zone stays null.
                string zone = zoneId == null ? null : zoneId + "Rewardable";

                if (Advertisement.IsReady(zone))
                {
                    Advertisement.Show(zone, new ShowOptions
                    {
                        resultCallback = result =>
                        {
                            // Any result other than Failed, a skipped video included, counts as
                            // shown and resets the cooldown, the game count and the sequence.
                            if (result != ShowResult.Failed)
                            {
                                NextTimeForAd = GetCurrentTime() + CooldownDelay;

                                gamesPlayedCounter = 0;

                                rewardableSequenceCounter = 0;

                                if (adsForcedRewardableShow)
                                {
                                    adsForcedRewardableShow.TriggerEvent();
                                }
                            }
                        }
                    });
                }
                else
                {
                    DebugHelper.Log("ForseRewardableAd Advertisement.not ready" + (zone == null ? string.Empty : zone));

                    // show not rewardable
                    ShowNotRewardableAd(zoneId);
                }
            }
            else
            {
                // show not rewardable
                ShowNotRewardableAd(zoneId);
            }
        }
    }

    private void ShowNotRewardableAd(string zoneId = null)
    {
        if (Advertisement.IsReady(zoneId))
        {
            Advertisement.Show(zoneId, new ShowOptions
            {
                resultCallback = result =>
                {
                    if (result != ShowResult.Failed)
                    {
                        NextTimeForAd = GetCurrentTime() + CooldownDelay;

                        gamesPlayedCounter = 0;

                        // Plain shows move the sequence toward the next forced rewardable video.
                        rewardableSequenceCounter++;

                        if (adsVideoNonRewardableShow)
                        {
                            adsVideoNonRewardableShow.TriggerEvent();
                        }
                    }
                }
            });
        }
        else
        {
            DebugHelper.Log("Show Advertisement.not ready: " + (zoneId == null ? string.Empty : zoneId));

            // The AdMob fallback needs InitializeInterstitialAd to have been called first, a
            // reachable network and a loaded interstitial; otherwise nothing is shown.
            if (allowShowInterstitial && DeviceUtils.IsNetworkReachable && adMobInterstitial != null && adMobInterstitial.IsLoaded())
            {
                adMobInterstitial.Show();
            }
        }
    }

    private bool CheckConditionalAfterShow()
    {
        DebugHelper.Log("GetCurrentTime() > NextTimeForAd" + GetCurrentTime() + " >" + NextTimeForAd +
            " = " + (GetCurrentTime() > NextTimeForAd).ToString());
        DebugHelper.Log("gamesPlayedCounter > adsGamesPlayedDelay" + gamesPlayedCounter + " >" + adsGamesPlayedDelay + " = " + (gamesPlayedCounter > adsGamesPlayedDelay).ToString());

        // Any one condition is enough: the cooldown has passed, there is no game-count limit (0),
        // or more games were played than the limit. Example: a limit of 2 needs a count of 3,
        // unless the cooldown has already passed.
        if (GetCurrentTime() > NextTimeForAd || adsGamesPlayedDelay == 0 || (adsGamesPlayedDelay != 0 && gamesPlayedCounter > adsGamesPlayedDelay))
        {
            return true;
        }
        return false;
    }

    public void ShowRewardableAd(string zoneId = null)
    {
        if (string.IsNullOrEmpty(zoneId))
        {
            DebugHelper.Log("ShowRewardableAd zoneId is null");
        }

        if (Advertisement.IsReady(zoneId))
        {
            Advertisement.Show(zoneId, new ShowOptions
            {
                resultCallback = result =>
                {
                    // Only a result that did not fail sends the reward message, but the analytics
                    // trigger below fires for every result, failures included.
                    if (result != ShowResult.Failed)
                    {
                        Messenger.Broadcast("ShowRewardebleVideo");
                    }

                    if (adsVideoRewardableShow)
                    {
                        adsVideoRewardableShow.TriggerEvent();
                    }
                }
            });
        }
        else
        {
            DebugHelper.Log("ShowRewardableAd Advertisement.not ready: " + (zoneId == null ? string.Empty : zoneId));
            // When no video is ready the player sees a message instead, and no reward is
            // broadcast.
            PopupStack.Instance.ShowMessage("Video not ready");
        }
    }

    public bool IsRewaedabeleReady(string zoneId = null)
    {
        DebugHelper.Log("IsRewaedabeleReady: " + Advertisement.IsReady(zoneId));
        return Advertisement.IsReady(zoneId);
    }

    /// <summary>
    /// Enables the interstitial fallback.
    /// </summary>
    public void InitializeInterstitialAd()
    {
        // Once set, this flag is never cleared in this class, so the fallback stays enabled.
        allowShowInterstitial = true;
    }
}
