// Stand-in for the Google Mobile Ads SDK's API types (GoogleMobileAds.Api) that the game's plug-in folder and its
// ads controller use; an ad service that is not rebuilt. A request fills when the device is online and fails
// when it is not; showing a rewarded video rewards and closes it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string id) => this;
            public Builder SetGender(Gender gender) => this;
            public Builder AddKeyword(string keyword) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs { public string Message { get; set; } }
    public class CustomNativeEventArgs : EventArgs { }
    public class Reward : EventArgs { public string Type { get; set; } public double Amount { get; set; } }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public static readonly AdSize SmartBanner = new AdSize(0, 0);
        public AdSize(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
    }

    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    internal static class AdNetwork
    {
        /// <summary>Fills a request when the device is online, and tells the ad's listeners either way.</summary>
        public static bool Load(object ad, EventHandler<EventArgs> loaded, EventHandler<AdFailedToLoadEventArgs> failed)
        {
            var fills = Application.internetReachability != NetworkReachability.NotReachable;
            if (fills) loaded?.Invoke(ad, EventArgs.Empty);
            else failed?.Invoke(ad, new AdFailedToLoadEventArgs { Message = "No fill: network unavailable" });
            return fills;
        }
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        /// <summary>Every banner made since the last reset, for a look at what the screen shows.</summary>
        public static readonly List<BannerView> All = new List<BannerView>();

        public BannerView(string adUnitId, AdSize size, AdPosition position) { AdUnitId = adUnitId; All.Add(this); }
        public string AdUnitId { get; }
        public bool IsLoaded { get; private set; }
        public bool IsShown { get; private set; }

        public void LoadAd(AdRequest request)
        {
            IsShown = IsLoaded = AdNetwork.Load(this, OnAdLoaded, OnAdFailedToLoad);
        }

        public void Show() { if (IsLoaded) IsShown = true; }
        public void Hide() => IsShown = false;
        public void Destroy() { IsShown = IsLoaded = false; }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public InterstitialAd(string adUnitId) { AdUnitId = adUnitId; }
        public string AdUnitId { get; }
        public int TimesShown { get; private set; }
        /// <summary>Interstitials shown by any ad since the last reset.</summary>
        public static int TotalShown;
        bool _loaded;

        public void LoadAd(AdRequest request)
        {
            _loaded = AdNetwork.Load(this, OnAdLoaded, OnAdFailedToLoad);
        }

        public bool IsLoaded() => _loaded;

        public void Show()
        {
            if (!_loaded) return;
            _loaded = false;
            TimesShown++; TotalShown++;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy() => _loaded = false;
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; private set; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdStarted, OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;

        bool _loaded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            _loaded = AdNetwork.Load(this, OnAdLoaded, OnAdFailedToLoad);
        }

        public bool IsLoaded() => _loaded;

        public void Show()
        {
            if (!_loaded) return;
            _loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Drops the listeners and state, for a new start of the game.</summary>
        public static void Reset() { Instance = new RewardBasedVideoAd(); BannerView.All.Clear(); InterstitialAd.TotalShown = 0; }
    }
}
