/*
 * Static state that carries the junction entry side and indicator between trigger colliders.
 */
using UnityEngine;

namespace City
{
    public class CityIndicatorInfo : MonoBehaviour
    {
        public static int EntryValue;
        public static int IndicatorValue;
        public static bool EnteredJunction;
    }
}
