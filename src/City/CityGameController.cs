/*
 * Starts a parking level from its name. It hides every level, shows the chosen one, places the car
 * at its start point, hands the level's arrow objects to BasicCarControls and reads its time
 * limit. Each level object is expected to hold the start point, the minimap target and the arrows
 * as its first three children. The car's collision checker is replaced, the stats canvas is shown,
 * and the follow and minimap cameras are set up around the new car position.
 */
using Cameras;
using CarControllers;
using UnityEngine;
using UnityEngine.UI;

namespace City
{
    public class CityGameController : MonoBehaviour
    {
        public GameObject CarObject;
        public Image TimerImage;
        public Image HealthBar;
        public Image ParkMeter;
        public Canvas CarstatCanvas;

        public GameObject EngineSmokeParticleSystem;
        public Image[] CollisionIcon;

        public Camera MinimapCamera;

        private GameObject _carStartPoint;
        public GameObject[] ParkingLevels;
        private static CityGameController _instance;

        public int ParkingTimeLimit;

        public static CityGameController GetInstance()
        {
            return _instance == null ? FindObjectOfType<CityGameController>() : _instance;
        }

        void Awake()
        {
            _instance = this;
        }
        
        public void StartParkingLevel(string level)
        {
            CarObject.GetComponent<Rigidbody>().drag = 0.075f;
            DisableParkingLevels();

            GetLevel( level );

            // The previous level's checker is replaced, so starting several levels keeps one.
            Destroy(CarObject.GetComponent<CollisionTriggerDetection>());
            CarObject.AddComponent<CollisionTriggerDetection>();


            EnableCarStatCanvas();

            // Runs after GetLevel has moved the car, so the camera lands 25 units behind and 25
            // units above the car's start point.
            CameraFollow.GetInstance().OurCamera.transform.position = CarObject.transform.position + CarObject.transform.forward * -25f + CarObject.transform.up * 25f;

            MinimapCamera.gameObject.SetActive(true);
        }

        private void EnableCarStatCanvas()
        {
            CarstatCanvas.gameObject.SetActive(true);
        }

        public void DisableCarStatCanvas()
        {
            CarstatCanvas.gameObject.SetActive(false);
        }

        private void DisableParkingLevels()
        {
            for (var index = 0; index < ParkingLevels.Length; index++)
            {
                ParkingLevels[index].SetActive(false);
            }
        }

        private void GetLevel(string level)
        {
            // For example lev_b13 becomes 13 and then index 2; a name with any other extra text
            // makes int.Parse throw.
            int number = int.Parse( level.Replace( "lev_b", string.Empty ) ) - 11; // the first level has 11 at the end of its name. we want to jump to the 0 index of the parkingLevels array

            ParkingLevels[number].SetActive(true);
            _carStartPoint = ParkingLevels[number].transform.GetChild(0).gameObject; // retrieve car starting point

            SetCarToLevel();

            var arrows = ParkingLevels[number].transform.GetChild(2).gameObject; // arrows object
            int size = arrows.transform.childCount;

            AssignArrows( arrows, size );

            ParkingTimeLimit = ParkingLevels[number].GetComponent<Common.LevelTimeLimit>().TimeLimit;

            // Child 1 is the point the minimap pointer aims at.
            MinimapCamera.GetComponent<MiniMapCameraController>().Target = ParkingLevels[number].transform.GetChild(1).transform;
        }

        private void SetCarToLevel()
        {
            // Keeps the car's current height and takes only x, z and rotation from the start
            // point.
            CarObject.transform.position = new Vector3( _carStartPoint.transform.position.x, CarObject.transform.position.y, _carStartPoint.transform.position.z );
            CarObject.transform.eulerAngles = _carStartPoint.transform.eulerAngles;
        }

        private void AssignArrows(GameObject g, int size)
        {
            // Copies the arrow children, in order, into a new array that replaces
            // BasicCarControls' previous arrows.
            GameObject[] arrows = new GameObject[size];

            for (int i = 0; i < size; i++)
                arrows[i] = g.transform.GetChild(i).gameObject;

            BasicCarControls.GetInstance().Arrows = arrows;
        }
    }
}
