using GoogleMobileAds.Api;
using System;

namespace GoogleMobileAds.Common
{
    // This client interface defines the operations of the Mobile Ads SDK AdLoader.
    public interface IAdLoaderClient
    {
        // Occurs when an ad failed to load.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        // Occurs when a custom native template ad is loaded.
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        // Calls AdLoader.LoadAd().
        void LoadAd(AdRequest request);
    }
}
