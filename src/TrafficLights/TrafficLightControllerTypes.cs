/*
 * Gives position names to TrafficLightController's Red, Yellow and Green; being const, each holds
 * its source's value, fixed when compiled.
 */
namespace TrafficLights
{
    /// <summary>The light positions that TrafficLightController.CurrentLight takes.</summary>
    public static class TrafficLightControllerTypes
    {
        public const int RedPosition = TrafficLightController.Red;
        public const int YellowPosition = TrafficLightController.Yellow;
        public const int GreenPosition = TrafficLightController.Green;
    }
}
