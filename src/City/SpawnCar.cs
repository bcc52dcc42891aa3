/*
 * Activates the assigned object when any collider whose object name starts with "Car" enters this
 * trigger.
 */
using UnityEngine;

namespace City
{
    public class SpawnCar : MonoBehaviour
    {
        [Tooltip("The object to be set active on trigger enter")]
        public GameObject Object;

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.name.StartsWith("Car"))
            {
                Object.SetActive(true);
            }
        }
    }
}
