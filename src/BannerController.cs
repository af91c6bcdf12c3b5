/*
 * Shows a single AdMob smart banner at the bottom of the screen while ads are not removed. Start
 * subscribes to GameController's ads-removed change and builds the banner. The banner stays hidden
 * until its AdLoaded callback sets the loaded flag, after which ShowBanner matches visibility to
 * that flag. Removing ads destroys the view and clears the initialized flag, and the mInitialized
 * guard stops Initialize and DestroyBanners from running twice in a row.
 */
using UnityEngine;
using System;

using GameAnalyticsSDK;

public class BannerController : MonoBehaviour
{
    public string adMobIosId;
    public string adMobAndroidId;

    public float minAdMobDuration = 60;

    GoogleMobileAds.Api.BannerView adMobBannerView;

    bool mAdMobBannerLoaded;
    bool _adMobVisible;
    bool mInitialized;

    #region GameSettings
    private string adMobID
    {
        get
        {
            return adMobAndroidId;
        }
    }
    #endregion

    /// <summary>
    /// Visibility reads true only while a view exists. The setter calls Show or Hide only when the
    /// value actually changes, and without a view it just forces the stored flag to false.
    /// </summary>
    private bool adMobVisible
    {
        get
        {
            return adMobBannerView != null && _adMobVisible;
        }

        set
        {
            if (adMobBannerView != null)
            {
                if (_adMobVisible != value)
                {
                    _adMobVisible = value;

                    if (_adMobVisible)
                    {
                        adMobBannerView.Show();
                    }
                    else
                    {
                        adMobBannerView.Hide();
                    }
                }
            }
            else
            {
                _adMobVisible = false;
            }
        }
    }

    private void Start()
    {
        // The subscription happens before the AdsRemoved check, so a later change in either
        // direction still reaches OnAdsRemovedChanged.
        GameController.Instance.onAdsRemovedChanged += OnAdsRemovedChanged;

        if (!GameController.Instance.AdsRemoved)
        {
            Initialize();
            ShowBanner();
        }
    }

    private void Initialize()
    {

        if (mInitialized)
        {
            return;
        }
        mInitialized = true;

        // Test-device ids from AdMobTestDevices are added to the request before it is built, so
        // requests from those devices are treated as test traffic.
        adMobBannerView = new GoogleMobileAds.Api.BannerView(adMobID, GoogleMobileAds.Api.AdSize.SmartBanner, GoogleMobileAds.Api.AdPosition.Bottom);
        GoogleMobileAds.Api.AdRequest.Builder builder = new GoogleMobileAds.Api.AdRequest.Builder();
        foreach(string deviceId in AdMobTestDevices.devices)
        {
            builder.AddTestDevice(deviceId);
        }
        GoogleMobileAds.Api.AdRequest request = builder.Build();
        adMobBannerView.LoadAd(request);

        adMobBannerView.AdLoaded += OnAdMobAdLoaded;
        adMobBannerView.AdFailedToLoad += OnAdMobAdFailedToLoad;
        adMobBannerView.AdOpened += OnAdMobAdOpened;
        adMobBannerView.AdClosing += OnAdMobAdClosing;
        adMobBannerView.AdClosed += OnAdMobAdClosed;
        adMobBannerView.AdLeftApplication += OnAdMobAdLeftApplication;
    }

    private void DestroyBanners()
    {
        if (!mInitialized)
        {
            return;
        }
        mInitialized = false;

        // The banner is hidden through the property first, which also resets _adMobVisible, and
        // only then is the view destroyed and dropped.
        adMobVisible = false;
        adMobBannerView.Destroy();
        adMobBannerView = null;
    }

    private void OnAdsRemovedChanged()
    {
        if (GameController.Instance.AdsRemoved)
        {
            DestroyBanners();
        }
        else
        {
            ShowBanner();
        }
    }

    private void ShowBanner()
    {
        if (!mInitialized)
        {
            return;
        }

        // Visibility follows the loaded flag, so a failed load (flag false) hides a banner that
        // was showing.
        adMobVisible = mAdMobBannerLoaded;
    }

    private void OnAdMobAdLoaded(object sender, EventArgs args)
    {
        Debug.Log("OnAdMobAdLoaded");
        mAdMobBannerLoaded = true;
        ShowBanner();
    }

    private void OnAdMobAdFailedToLoad(object sender, GoogleMobileAds.Api.AdFailedToLoadEventArgs args)
    {
        Debug.Log("OnAdMobAdFailedToLoad");
        mAdMobBannerLoaded = false;
        ShowBanner();
    }

    private void OnAdMobAdOpened(object sender, EventArgs args)
    {
        Debug.Log("OnAdMobAdOpened");
    }

    private void OnAdMobAdClosing(object sender, EventArgs args)
    {
        Debug.Log("OnAdMobAdClosing");
    }

    private void OnAdMobAdClosed(object sender, EventArgs args)
    {
        Debug.Log("OnAdMobAdClosed");
    }

    private void OnAdMobAdLeftApplication(object sender, EventArgs args)
    {
        Debug.Log("OnAdMobAdLeftApplication");
    }
}
