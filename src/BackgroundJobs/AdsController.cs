/*
 * Keeps a single ads object alive across scene loads and handles a banner, an interstitial and the
 * shared rewarded video. Awake claims the static instance and marks it DontDestroyOnLoad, or
 * destroys a later copy before it subscribes to anything. The kept instance then hooks the video's
 * reward and close events and requests an interstitial and a video at once. The banner is made on
 * the first ShowBanner. Each ad is requested again after it closes, or when a show or check finds
 * it unloaded, so a failed load gets another try on the next call.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine;

namespace BackgroundJobs
{
    /// <summary>
    /// Single ads manager kept across scenes, like SoundController: the banner, the interstitial
    /// and the rewarded video whose reward continues the failed level.
    /// </summary>
    public class AdsController : MonoBehaviour
    {
        public string BannerAdUnitId = "ca-app-pub-3940256099942544/6300978111";
        public string InterstitialAdUnitId = "ca-app-pub-3940256099942544/1033173712";
        public string RewardedAdUnitId = "ca-app-pub-3940256099942544/5224354917";

        private static AdsController _instance;
        private BannerView _bannerView;
        private InterstitialAd _interstitial;
        private RewardBasedVideoAd _rewardBasedVideo;

        /// <summary>
        /// Falls back to FindObjectOfType while no Awake has set the instance, and returns null
        /// when no AdsController exists.
        /// </summary>
        public static AdsController GetInstance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<AdsController>();
            }
            return _instance;
        }

        void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                // A copy returns here, so the video handlers are attached only once, by the kept
                // instance.
                Destroy(this.gameObject);
                return;
            }

            _rewardBasedVideo = RewardBasedVideoAd.Instance;
            _rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
            _rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
            RequestInterstitial();
            RequestRewardBasedVideo();
        }

        private static AdRequest CreateAdRequest()
        {
            return new AdRequest.Builder().Build();
        }

        public void ShowBanner()
        {
            if (_bannerView == null)
            {
                // Made once and reused; later calls only reload it when it is not loaded, then
                // show it.
                _bannerView = new BannerView(BannerAdUnitId, AdSize.SmartBanner, AdPosition.Bottom);
            }
            // A banner that failed to load (offline) is requested again, like the other ads.
            if (!_bannerView.IsLoaded)
            {
                _bannerView.LoadAd(CreateAdRequest());
            }
            _bannerView.Show();
        }

        public void HideBanner()
        {
            if (_bannerView != null)
            {
                _bannerView.Hide();
            }
        }

        private void RequestInterstitial()
        {
            _interstitial = new InterstitialAd(InterstitialAdUnitId);
            // Each new interstitial requests its own replacement when closed, so a shown ad is
            // never shown a second time.
            _interstitial.OnAdClosed += (sender, args) => RequestInterstitial();
            _interstitial.LoadAd(CreateAdRequest());
        }

        public void ShowInterstitalAd()
        {
            if (_interstitial.IsLoaded())
            {
                _interstitial.Show();
            }
            else
            {
                // An unloaded interstitial is replaced rather than shown, so this call shows
                // nothing and a later call may find the new one ready.
                RequestInterstitial();
            }
        }

        private void RequestRewardBasedVideo()
        {
            _rewardBasedVideo.LoadAd(CreateAdRequest(), RewardedAdUnitId);
        }

        /// <summary>A video that is not loaded is requested again, so a later retry may find it ready.</summary>
        public bool IsRewardReady()
        {
            if (_rewardBasedVideo.IsLoaded())
            {
                return true;
            }
            RequestRewardBasedVideo();
            return false;
        }

        public void ShowRewaredVideoAd()
        {
            if (_rewardBasedVideo.IsLoaded())
            {
                _rewardBasedVideo.Show();
            }
        }

        private void HandleRewardBasedVideoRewarded(object sender, Reward args)
        {
            // A reward continues the failed level through the level-failed controller's instance.
            GameStates.LevelFailedController.GetInstance().ContinueGame();
        }

        private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
        {
            RequestRewardBasedVideo();
        }
    }
}
