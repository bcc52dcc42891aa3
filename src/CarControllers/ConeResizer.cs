/*
 * On level start, adjusts track props to the vehicle type. For any vehicle whose id does not start
 * with "lev_b", every cone container shrinks to 75% and every ramp railing is lowered to height
 * 0.725. For "lev_b" vehicles it restores scale one and height 1.225.
 */
using Common;
using UnityEngine;

namespace CarControllers
{
    public class ConeResizer : MonoBehaviour
    {
        [Tooltip("all the cone containters of car(and other 4+ wheelers) track")]
        public GameObject[] Cones;
        [Tooltip("all(left and right) the ramp railing of car(and other 4+ wheelers) track")]
        public GameObject[] RampRailings;
        void Start()
        {

            if (!Settings.GetCurrentVehicle().StartsWith("lev_b"))
            {
                DecreaseConeSize();
                LowerRampRailingPosition();
            }
            else
            {
                RestoreConeSize();
                RestoreRampRailingPosition();
            }
        }

    
        private void RestoreConeSize()
        {
            foreach (var cone in Cones)
            {
                // Absolute values are set rather than relative ones, so running this again gives
                // the same result.
                cone.transform.localScale=Vector3.one;
            }
        }

        private void DecreaseConeSize()
        {
            foreach (var cone in Cones)
            {
                cone.transform.localScale=Vector3.one*0.75f;
            }
        }

        private void RestoreRampRailingPosition()
        {
            foreach (var railing in RampRailings)
            {
                // Only the world Y changes; x and z are kept. The two heights differ by 0.5 units.
                var position = new Vector3(railing.transform.position.x, 1.225f, railing.transform.position.z);
                railing.transform.position = position;
            }
        }

        private void LowerRampRailingPosition()
        {
            foreach (var railing in RampRailings)
            {
                var position = new Vector3(railing.transform.position.x, .725f, railing.transform.position.z);
                railing.transform.position = position;
            }
        }
    }
}
