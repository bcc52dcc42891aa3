/*
 * Turns this object on each physics step so that it faces the target.
 */
using UnityEngine;

namespace Common
{
    public class TopViewCamScript : MonoBehaviour
    {
        public Transform target;

        private void FixedUpdate()
        {
            transform.LookAt(target);
        }
    }
}
