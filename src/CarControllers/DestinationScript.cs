/*
 * Detects arrival at the parking destination by polling twice a second, starting 4 seconds after
 * Start. It shows the green material when the car container is within 2 units and yellow
 * otherwise. When the car is close, the rear wheel is nearly still and no mistake is recorded, it
 * runs level completion.
 */
using System.Collections;
using BackgroundJobs;
using Common;
using GameStates;
using UnityEngine;

namespace CarControllers
{
    public class DestinationScript : MonoBehaviour
    {
        private static DestinationScript _instance;
        public GameObject CarContainer;
        public Renderer ParkingBox;
        public Material YellowP, GreenP;
        
        private float _carDist;

        public static DestinationScript GetInstance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DestinationScript>();
            }

            return _instance;
        }

        private void Start()
        {
            // The method is invoked by name as a string, so renaming UpdateDistance stops the
            // polling without a compile error.
            InvokeRepeating("UpdateDistance", 4, 0.5f);
        }

        private void UpdateDistance()
        {
            if (!GameStateController.GameComplete)
            {
                _carDist = Vector3.Distance(CarContainer.transform.position, transform.position);
                if (_carDist < 2.0f)
                {
                    ParkingBox.GetComponent<Renderer>().material = GreenP;

                    // GameComplete is set only at the end of LevelCompletion, about 0.1 s later,
                    // so the next 0.5 s poll normally sees it and stops.
                    if (Mathf.Abs(BasicCarControls.GetInstance().Wheelcolliders[2].rpm) < 5.0&&GameStateController.Mistake==0)
                    {
                        StartCoroutine(LevelCompletion());
                    }

                }
                else
                    ParkingBox.GetComponent<Renderer>().material = YellowP;
            }
        }
        IEnumerator LevelCompletion()
        {
            // The screenshot flag is set first, and the window only appears after the end of the
            // frame plus 0.1 s.
            ScreenshotCapture.screenshotTime = true;
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.1f);
                                    
            InstructionController.GetInstance().ShowSuccess("game_level_complete",300);
            GameStateController.GetInstance().ShowLevelCompleteWindow();
            GameStateController.GameComplete = true;
        }
    }
}
