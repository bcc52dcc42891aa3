/*
 * Declares two private GameObject fields and has no behavior of its own.
 */
using UnityEngine;

namespace Common
{
    public class SpeedBreakerScript : MonoBehaviour
    {
        private GameObject _car;
        private GameObject _scooter;
    }
}
