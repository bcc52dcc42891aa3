/*
 * When an object whose name starts with "Car" enters, all extra arrows are activated, and the
 * initial target jumps to the final target's position. InstructionController then shows a neutral
 * message keyed "goto_next_parking".
 */
using GameStates;
using UnityEngine;

namespace City
{
    public class TargetChanger : MonoBehaviour
    {
        [Tooltip("arrows that are inactive at start and get active on trigger")]
        public GameObject[] AdditionalArrows;
        [Tooltip("InitialTarget-->Actual Target, FinalTarget-->transform with position value of the final target position")]
        public GameObject InitialTarget;
        [Tooltip("InitialTarget-->Actual Target, FinalTarget-->transform with position value of the final target position")]
        public GameObject FinalTarget;
        private void OnTriggerEnter(Collider other)
        {

            if (other.gameObject.name.StartsWith("Car"))
            {
                for (int i = 0; i < AdditionalArrows.Length; i++)
                {
                    AdditionalArrows[i].SetActive(true);
                }


                // Only the position is copied, so InitialTarget keeps its own rotation.
                InitialTarget.transform.position = FinalTarget.transform.position;
                InstructionController.GetInstance().ShowNeutral("goto_next_parking", 3);
            }
        }
    }
}
