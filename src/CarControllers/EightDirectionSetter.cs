/*
 * Shows one of two arrow sets depending on the side of entry. Entering a trigger tagged FromLeft
 * turns the left set on and the right set off, and FromRight does the reverse.
 */
using UnityEngine;

namespace CarControllers
{
    public class EightDirectionSetter : MonoBehaviour
    {
        public GameObject[] FromLeftArrows, FromRightArrows;

        private void OnTriggerEnter(Collider c)
        {
            if (c.gameObject.CompareTag("FromLeft"))
            {
                SetEntryFromLeft();
            }

            if (c.gameObject.CompareTag("FromRight"))
            {
                SetEntryFromRight();
            }
        }

        private void SetEntryFromLeft()
        {
            print("size = " + FromLeftArrows.Length);

            // The same index also addresses FromRightArrows, so that array needs at least as many
            // entries as FromLeftArrows.
            for (int i = 0; i < FromLeftArrows.Length; i++)
            {
                FromLeftArrows[i].SetActive(true);
                FromRightArrows[i].SetActive(false);
            }
        }

        private void SetEntryFromRight()
        {
            print("size = " + FromRightArrows.Length);

            // The same rule applies the other way: FromLeftArrows needs at least as many entries
            // as FromRightArrows.
            for (int i = 0; i < FromRightArrows.Length; i++)
            {
                FromRightArrows[i].SetActive(true);
                FromLeftArrows[i].SetActive(false);
            }
        }
    }
}
