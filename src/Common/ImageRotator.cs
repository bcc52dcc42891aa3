/*
 * Turns this object -10 degrees about world z through itself every frame.
 */
using UnityEngine;

namespace Common
{
    public class ImageRotator : MonoBehaviour
    {
        void Update()
        {
            this.gameObject.transform.RotateAround(this.gameObject.transform.position, Vector3.forward, -10);

        }
    }
}
