/*
 * Hides this object once its target is more than five units away, checked on each physics step.
 * Once the object is inactive it gets no more FixedUpdate calls, so it stays hidden until
 * something else turns it back on.
 */
using UnityEngine;

namespace Common
{
    public class StartPointManager : MonoBehaviour
    {
        [Header("Target Vehicle")]
        public GameObject target;

        // Use this for initialization
        private void Start()
        {
            gameObject.SetActive(true);
        }

        private void FixedUpdate()
        {
            if (gameObject.activeInHierarchy)
            {
                var distance = Vector3.Distance(transform.position, target.transform.position);
                if (distance > 5)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
