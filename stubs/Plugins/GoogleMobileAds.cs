// Stand-in for GoogleMobileAds.Api (AdMob, an ad service): no ad network; loads finish on a later
// frame and each effect is printed "[ads] ...".
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId)
            {
                // The device ID is dropped here, whereas the library's builder records it so that
                // requests get test ads.
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition
    {
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class InterstitialAd
    {
        private readonly string adUnitId;
        private bool loaded;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            PluginLoop.Later(() => loaded = true);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (loaded)
            {
                loaded = false;
                StandIn.Print("ads", "interstitial shown: " + adUnitId);
            }
        }
    }

    public class BannerView
    {
        private readonly string adUnitId;
        private readonly AdPosition position;
        private bool destroyed;

        public event EventHandler<EventArgs> AdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
        public event EventHandler<EventArgs> AdOpened;
        public event EventHandler<EventArgs> AdClosing;
        public event EventHandler<EventArgs> AdClosed;
        public event EventHandler<EventArgs> AdLeftApplication;

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
            this.adUnitId = adUnitId;
            this.position = position;
        }

        public void LoadAd(AdRequest request)
        {
            // Loading always succeeds a frame later here, so AdFailedToLoad, AdOpened, AdClosing,
            // AdClosed and AdLeftApplication are never raised, unlike the library.
            PluginLoop.Later(() =>
            {
                if (destroyed)
                {
                    return;
                }
                StandIn.Print("ads", "banner loaded: " + adUnitId);
                if (AdLoaded != null)
                {
                    AdLoaded(this, EventArgs.Empty);
                }
            });
        }

        public void Show()
        {
            StandIn.Print("ads", "banner shown at " + position);
        }

        public void Hide()
        {
            StandIn.Print("ads", "banner hidden");
        }

        public void Destroy()
        {
            destroyed = true;
            StandIn.Print("ads", "banner destroyed");
        }
    }
}
