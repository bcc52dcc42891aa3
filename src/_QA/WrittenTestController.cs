/*
 * Shows either the MCQ panel or the sign panel on Start, chosen by the static TestMode, which
 * defaults to Mcq.
 */
using UnityEngine;

namespace _QA
{
    public class WrittenTestController : MonoBehaviour
    {
        public GameObject McqPanel;
        public GameObject SignPanel;

        public const int Sign = 1;
        public const int Mcq = 2;

        public static int TestMode = Mcq;

        void Start()
        {
            McqPanel.SetActive(TestMode == Mcq);
            SignPanel.SetActive(TestMode == Sign);
        }
    }
}
