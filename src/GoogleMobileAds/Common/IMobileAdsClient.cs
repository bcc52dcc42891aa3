using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    // This client defines the operations of the Mobile Ads SDK client.
    public interface IMobileAdsClient
    {
        // Initializes the Google Mobile Ads SDK.
        void Initialize(string appId);

        // Sets the global app volume.
        void SetApplicationVolume(float volume);

        // Sets the global app muted state. 
        // Set true to mute all ad sounds and false to unmute ad sounds.
        void SetApplicationMuted(bool muted);

        // Sets whether the app pauses on background.
        void SetiOSAppPauseOnBackground(bool pause);
    }
}
