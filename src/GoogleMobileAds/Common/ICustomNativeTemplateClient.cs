using GoogleMobileAds.Api;
using System.Collections.Generic;

namespace GoogleMobileAds.Common
{
    // This client interface defines the operations of the Mobile Ads SDK 
    // CustomNativeTemplate ad.
    public interface ICustomNativeTemplateClient
    {
        // Gets the Template ID for this ad.
        string GetTemplateId();

        // Returns the image's byte array for a given key.
        // This consults a cache internally for the image. 
        byte[] GetImageByteArray(string key);

        // Gets the available asset's name.
        List<string> GetAvailableAssetNames();

        // Returns the string value for a given textView key.
        string GetText(string key);

        // Performs click-through for a given assetName.
        void PerformClick(string assetName);

        // Records the impression for Active View viewability.
        void RecordImpression();
    }
}
