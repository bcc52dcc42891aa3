/*
 * Singleton holder for a set of next waypoint transforms and a Junction flag, with no behaviour
 * beyond the instance lookup.
 */
using CarControllers;
using UnityEngine;

namespace City
{
    public class NextWayPointSelection : MonoBehaviour
    {
        private static NextWayPointSelection _instance;
        public Transform[] NextWayPoints;

        public bool Junction;

        public static NextWayPointSelection GetInstance()
        {
            return _instance == null ? FindObjectOfType<NextWayPointSelection>() : _instance;
        }
    }
}
