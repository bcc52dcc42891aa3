/*
 * When a car with an OpponentController enters this trigger, its body turns kinematic at once so
 * physics stops moving it, and the controller is destroyed two seconds later.
 */
using UnityEngine;

namespace City
{
    public class RemoveScript : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.GetComponent<OpponentController>() != null)
            {
                Destroy(other.gameObject.GetComponent<OpponentController>(), 2);
                other.gameObject.GetComponent<Rigidbody>().isKinematic = true;
            }
        }
    }
}
