namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Native template type enumaration.
    /// </summary>
    public enum NativeAdType
    {
        /// <summary>
        /// Specifies a Native Custom Template Ad.
        /// </summary>
        CustomTemplate,
    }

    public enum Gender
    {
        Unknown,
        Male,
        Female,
    }

    /// <summary>
    /// Explicit values keep each position's number fixed even if members are reordered or added.
    /// </summary>
    public enum AdPosition
    {
        Top = 0,
        Bottom = 1,
        TopLeft = 2,
        TopRight = 3,
        BottomLeft = 4,
        BottomRight = 5,
        Center = 6
    }
}
