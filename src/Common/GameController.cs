/*
 * Sets up the scene for one level when it starts. It reads the level id from Settings and switches
 * off every numbered checkpoint group and the bike, scooter and element sets. It then picks a
 * branch by id prefix: "lev_a" for bike, "lev_k" for scooter, "lev_g" for bus, and any other id
 * for car. Each branch enables its element set and canvas, moves the shared start and end markers
 * onto that level's markers, and enables that level's checkpoints. It then places the vehicle on
 * the moved start marker, so loading has to come before placement. Ids with no numbered match turn
 * on the static LearningMode.
 */
using CarControllers;
using UnityEngine;

namespace Common
{
    /// <summary>
    /// This class is mostly based on selecting proper elements for the game
    /// </summary>
    public class GameController : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is one value shared by every instance. It is reset to false on each level
        /// load, and only the fallback branches of the four Load methods set it true, for example
        /// for "lev_a0" or "lev_b0".
        /// </summary>
        public static bool LearningMode = false;
        /// <summary>
        /// CarCanvas serves both car and bus levels, and BikeScooterCanvas serves both bike and
        /// scooter levels.
        /// </summary>
        [Header("Canvas")]
        public GameObject CarCanvas;
        public GameObject BikeScooterCanvas;

        /// <summary>
        /// Both sets are switched off in DeactivateAllVehicles, and each branch of
        /// LoadElementsForLevel switches one back on.
        /// </summary>
        [Header("Object Element Sets")]
        public GameObject CarElements;
        public GameObject BikeScooterElements;

        /// <summary>
        /// Bike and scooter are switched off in DeactivateAllVehicles. Car and bus are set
        /// explicitly only in the car and bus branches, where one is enabled and the other
        /// disabled.
        /// </summary>
        [Header("Vehicles")]
        public GameObject CarObject;
        public GameObject BikeObject;
        public GameObject ScooterObject;
        public GameObject BusObject;

        /// <summary>
        /// Exactly one rider of each pair is enabled, chosen by the gender stored in Settings.
        /// </summary>
        [Header("Characters for Bike")]
        [Tooltip("use the male character for bike")]
        public GameObject MaleBike;
        public GameObject FemaleBike;

        [Header("Characters for Scooter")]
        public GameObject MaleScooter;
        public GameObject FemaleScooter;

        /// <summary>
        /// These two markers are not fixed. Each bike or scooter load moves them onto one of the
        /// per-level markers below, and the vehicle is then placed on BikeStartPoint.
        /// </summary>
        [Header("Start and End points")]
        [Tooltip("for both; bike and scooter")]
        public GameObject BikeStartPoint;
        public GameObject BikeEndPoint;

        /// <summary>
        /// The level-0 markers are used only by the learning fallback. Levels 1 to 8 match ids
        /// ending in that digit for both bike ("lev_aN") and scooter ("lev_kN").
        /// </summary>
        [Header("Bike Scooter Level Start points")]
        public GameObject BikeLevel0StartPoint;
        public GameObject BikeLevel1StartPoint;
        public GameObject BikeLevel2StartPoint;
        public GameObject BikeLevel3StartPoint;
        public GameObject BikeLevel4StartPoint;
        public GameObject BikeLevel5StartPoint;
        public GameObject BikeLevel6StartPoint;
        public GameObject BikeLevel7StartPoint;
        public GameObject BikeLevel8StartPoint;

        [Header("Bike Scooter Level End points")]
        public GameObject BikeLevel0EndPoint;
        public GameObject BikeLevel1EndPoint;
        public GameObject BikeLevel2EndPoint;
        public GameObject BikeLevel3EndPoint;
        public GameObject BikeLevel4EndPoint;
        public GameObject BikeLevel5EndPoint;
        public GameObject BikeLevel6EndPoint;
        public GameObject BikeLevel7EndPoint;
        public GameObject BikeLevel8EndPoint;

        /// <summary>
        /// Each group is switched off at start, and only the current level's group is switched back
        /// on. There is no group for level 0, so learning mode runs with none.
        /// </summary>
        [Header("Checkpoints for bike, scooter Levels")]
        public GameObject BikeLevel1Checkpoints;
        public GameObject BikeLevel2Checkpoints;
        public GameObject BikeLevel3Checkpoints;
        public GameObject BikeLevel4Checkpoints;
        public GameObject BikeLevel5Checkpoints;
        public GameObject BikeLevel6Checkpoints;
        public GameObject BikeLevel7Checkpoints;
        public GameObject BikeLevel8Checkpoints;

        /// <summary>
        /// Enabled only for car level "lev_b2" and bus level "lev_g2", and switched off at the
        /// start of every car or bus load.
        /// </summary>
        [Header("Cones for car level 2")]
        public GameObject CarLevel2Cones;

        /// <summary>
        /// Bus levels "lev_g1" to "lev_g10" also use these markers. Level 0 is only for the
        /// learning fallback.
        /// </summary>
        [Header("Car level Start Points")]
        public GameObject carLevel0StartPoint;
        public GameObject carLevel1StartPoint;
        public GameObject carLevel2StartPoint;
        public GameObject carLevel3StartPoint;
        public GameObject carLevel4StartPoint;
        public GameObject carLevel5StartPoint;
        public GameObject carLevel6StartPoint;
        public GameObject carLevel7StartPoint;
        public GameObject carLevel8StartPoint;
        public GameObject carLevel9StartPoint;
        public GameObject carLevel10StartPoint;

        [Header("Car level End Points")]
        public GameObject carLevel0EndPoint;
        public GameObject carLevel1EndPoint;
        public GameObject carLevel2EndPoint;
        public GameObject carLevel3EndPoint;
        public GameObject carLevel4EndPoint;
        public GameObject carLevel5EndPoint;
        public GameObject carLevel6EndPoint;
        public GameObject carLevel7EndPoint;
        public GameObject carLevel8EndPoint;
        public GameObject carLevel9EndPoint;
        public GameObject carLevel10EndPoint;

        [Header("Car level CheckPoints")]
        public GameObject carLevel1CheckPoint;
        public GameObject carLevel2CheckPoint;
        public GameObject carLevel3CheckPoint;
        public GameObject carLevel4CheckPoint;
        public GameObject carLevel5CheckPoint;
        public GameObject carLevel6CheckPoint;
        public GameObject carLevel7CheckPoint;
        public GameObject carLevel8CheckPoint;
        public GameObject carLevel9CheckPoint;
        public GameObject carLevel10CheckPoint;

        [Header("Parking Level Start Points")]
        public GameObject ParkingLevel1StartPoint;
        public GameObject ParkingLevel2StartPoint;

        [Header("Parking Level End Points")]
        public GameObject ParkingLevel1EndPoint;
        public GameObject ParkingLevel2EndPoint;

        [Header("Parking Level CheckPoints")]
        public GameObject ParkingLevel1CheckPoints;
        public GameObject ParkingLevel2CheckPoints;

        /// <summary>
        /// CarStartPoint is moved onto a car level marker for both car and bus levels and is then
        /// used to place whichever of the two is driven.
        /// </summary>
        [Header("Car Level Start and End points")]
        public GameObject CarStartPoint;
        public GameObject CarEndPoint;

        /// <summary>
        /// In bus levels this, not CarEndPoint, is moved onto the car level's end marker.
        /// </summary>
        [Header("Bus level End Point")]
        [Tooltip("Bus uses car's start point")]
        public GameObject BusEndPoint;

        /// <summary>
        /// Each array is shown only in its own level and is handed to BasicCarControls as its
        /// Arrows. All three are hidden at the start of every car or bus load.
        /// </summary>
        [Header("Directional Arrows for Car Level")]
        public GameObject[] arrowsLevel6;
        public GameObject[] arrowsLevel9;
        public GameObject[] arrowsLevel10;

        /// <summary>
        /// The traffic light is moved onto the car position for car and bus levels and onto the
        /// bike position for bike and scooter levels. The zebra crossing is only switched off, in
        /// level 9.
        /// </summary>
        [Header("Zebra Crossing")]
        public GameObject CarZebraCrossing;
        public GameObject CarTrafficLightPosition;
        public GameObject BikeTrafficLightPosition;
        public GameObject TrafficLight;

        [Header("SpeedBreaker")]
        public GameObject speedBreaker;

        /// <summary>
        /// Overwritten from Settings at the top of Start, so this initial value is never read by
        /// the loading code.
        /// </summary>
        private string _currentLevel = "lev_b1";

        /// <summary>
        /// Order matters: the level id is read first, everything is switched off, and then the
        /// level's own objects are switched on. Quality, game state and background sound start only
        /// after the scene objects are configured.
        /// </summary>
        private void Start()
        {
            // Caps rendering at 30 frames per second for the whole application, not just this
            // scene.
            Application.targetFrameRate = 30;

            _currentLevel = Settings.GetCurrentLevel();

            // Both deactivations run before LoadElementsForLevel. That way the checkpoint group
            // and vehicle a branch enables stay on, while every other numbered group starts off.
            DeactivateAllCheckPoints();
            DeactivateAllVehicles();

            LoadElementsForLevel();
            MainMenu.PreferencesController.SetQualityLevel();
            GameStates.GameStateController.GetInstance().OnGameStart();
            BackgroundJobs.SoundController.GetInstance().PlayContinuous(BackgroundJobs.SoundController.SOUND_BG_GAME);
        }

        /// <summary>
        /// Prefixes are tested in the order a, k, g. Every other id, including one that does not
        /// start with "lev_", falls into the car branch and reaches int.Parse there.
        /// </summary>
        private void LoadElementsForLevel()
        {
            // Reset first so a value from an earlier load does not carry over; only a fallback
            // branch can set it true again.
            LearningMode = false;

            if (_currentLevel.StartsWith("lev_a"))
            {
                // Stores the prefix rather than the full level id as the current vehicle; the
                // scooter branch does the same with "lev_k".
                Settings.SetCurrentVehicle("lev_a");

                BikeScooterElements.SetActive(true);
                BikeScooterCanvas.SetActive(true);
                BikeScooterControllers.BikeUiController.GetInstance().ShowUi(true);

                CarCanvas.SetActive(false);
                BikeObject.SetActive(true);

                LoadBikeElements();
                // Placement reads BikeStartPoint after LoadBikeElements has moved it, so swapping
                // these two calls would place the bike on the marker's earlier pose.
                InitializeVehiclePosition(BikeObject, BikeStartPoint);
                // The traffic light is moved onto the bike position, keeping its own height.
                CopyPositionRotation(TrafficLight, BikeTrafficLightPosition);

            } else if (_currentLevel.StartsWith("lev_k"))
            {
                Settings.SetCurrentVehicle("lev_k");

                BikeScooterElements.SetActive(true);
                BikeScooterCanvas.SetActive(true);
                BikeScooterControllers.BikeUiController.GetInstance().ShowUi(true);

                CarCanvas.SetActive(false);
                ScooterObject.SetActive(true);

                LoadScooterElements();
                InitializeVehiclePosition(ScooterObject, BikeStartPoint);
                CopyPositionRotation(TrafficLight, BikeTrafficLightPosition);

            } else if (_currentLevel.StartsWith("lev_g"))
            {
                // Bus levels reuse the car element set, canvas and UI. The bus object is enabled
                // in place of the car object.
                CarElements.SetActive(true);
                CarCanvas.SetActive(true);
                CarControllers.CarUiController.GetInstance().ShowUi(true);

                BusObject.SetActive(true);
                CarObject.SetActive(false);

                City.CityGameController.GetInstance().DisableCarStatCanvas();

                LoadBusElements();
                // The bus starts from CarStartPoint, which LoadBusElements has just moved onto a
                // car level marker.
                InitializeVehiclePosition(BusObject, CarStartPoint);
                CopyPositionRotation(TrafficLight, CarTrafficLightPosition);
            }
            else
            {
                CarElements.SetActive(true);
                CarCanvas.SetActive(true);
                CarControllers.CarUiController.GetInstance().ShowUi(true);

                BikeScooterCanvas.SetActive(false);
                CarObject.SetActive(true);
                BusObject.SetActive(false);

                City.CityGameController.GetInstance().DisableCarStatCanvas();

                // Strips "lev_b" and parses the rest, e.g. "lev_b7" gives "7" and then 7. If the
                // remainder is not an integer, as with "lev_x1", int.Parse throws a
                // FormatException and the rest of the set-up does not run.
                var level = int.Parse(_currentLevel.Replace("lev_b", string.Empty));
                // Levels above 10, e.g. "lev_b11", are parking levels handed to
                // CityGameController. The return skips car markers, checkpoints, vehicle placement
                // and the traffic light.
                if(level > 10)
                {
                    City.CityGameController.GetInstance().StartParkingLevel(_currentLevel);
                    return;
                }

                // As in the other branches, the markers are moved first and the car is placed on
                // the moved start marker afterwards.
                LoadCarElements();
                InitializeVehiclePosition(CarObject, CarStartPoint);
                CopyPositionRotation(TrafficLight, CarTrafficLightPosition);
            }
        }

        /// <summary>
        /// Puts a vehicle on a marker and records that pose as the last checkpoint through
        /// CheckPointUpdates.SetLastCheckpoint. The recorded pose includes any 180 degree turn, so
        /// a later return to this checkpoint faces the same way.
        /// </summary>
        private void InitializeVehiclePosition(GameObject vehicle, GameObject target)
        {
            // Only x and z come from the target; the vehicle keeps its own y. For example, a
            // target at (5, 0, 8) and a vehicle at height 1.2 give (5, 1.2, 8).
            vehicle.transform.position = new Vector3(target.transform.position.x,
                        vehicle.transform.position.y, target.transform.position.z);

            vehicle.transform.rotation = target.transform.rotation;

            // Only car level 2 and bus level 2 are turned around. Bike and scooter level 2 keep
            // the marker's heading. A marker yaw of 90 gives the vehicle 270.
            if (_currentLevel == "lev_b2" || _currentLevel == "lev_g2")
            {
                // we reverse the vehicle for level 2
                vehicle.transform.eulerAngles = new Vector3(
                    target.transform.eulerAngles.x, target.transform.eulerAngles.y + 180f, target.transform.eulerAngles.z);
            }

            // this is the last checkpoint that had been touched
            CheckPointUpdates.SetLastCheckpoint(vehicle.transform.position, vehicle.transform.rotation);
        }

        /// <summary>
        /// Reads the level id from Settings again instead of using _currentLevel. Both come from
        /// Settings.GetCurrentLevel, since Start fills _currentLevel from it.
        /// </summary>
        void LoadBikeElements()
        {
            
            // Any stored value other than "M" selects the female rider.
            bool male = Settings.GetGender() == "M";
            MaleBike.SetActive(male);
            FemaleBike.SetActive(!male);

            // Each numbered branch moves the shared start and end markers onto that level's
            // markers and enables its checkpoint group. Only the exact ids "lev_a1" to "lev_a8"
            // match.
            if (Settings.GetCurrentLevel() == "lev_a1")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel1StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel1EndPoint);
                BikeLevel1Checkpoints.SetActive(true);

            } else if (Settings.GetCurrentLevel() == "lev_a2")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel2StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel2EndPoint);
                BikeLevel2Checkpoints.SetActive(true);

            } else if (Settings.GetCurrentLevel() == "lev_a3")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel3StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel3EndPoint);
                BikeLevel3Checkpoints.SetActive(true);

            } else if (Settings.GetCurrentLevel() == "lev_a4")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel4StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel4EndPoint);
                BikeLevel4Checkpoints.SetActive(true);

            } else if (Settings.GetCurrentLevel() == "lev_a5")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel5StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel5EndPoint);
                BikeLevel5Checkpoints.SetActive(true);

            } else if (Settings.GetCurrentLevel() == "lev_a6")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel6StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel6EndPoint);
                BikeLevel6Checkpoints.SetActive(true);

            } else if (Settings.GetCurrentLevel() == "lev_a7")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel7StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel7EndPoint);
                BikeLevel7Checkpoints.SetActive(true);

            } else if (Settings.GetCurrentLevel() == "lev_a8")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel8StartPoint);
                // Level 8 of the bike and of the scooter tags its end point. The tag is set before
                // the end point moves onto the level-8 marker.
                BikeEndPoint.tag = "EndOfTrial";
                CopyPositionRotation(BikeEndPoint, BikeLevel8EndPoint);
                BikeLevel8Checkpoints.SetActive(true);

            } else
            {
                // Any other bike id, e.g. "lev_a0" or "lev_a9", uses the level-0 markers, hides
                // the start marker and turns on learning mode, with no checkpoint group enabled.
                CopyPositionRotation(BikeStartPoint, BikeLevel0StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel0EndPoint);
                // The marker is deactivated after it has been moved. InitializeVehiclePosition
                // still reads its transform afterwards, which works on an inactive object.
                BikeStartPoint.SetActive(false);
                LearningMode = true;
            }
        }

        /// <summary>
        /// Mirrors LoadBikeElements for "lev_k" ids, reusing the bike markers and checkpoint
        /// groups, so bike and scooter level N share the same route.
        /// </summary>
        void LoadScooterElements()
        {
            // Any stored value other than "M" selects the female scooter rider.
            bool male = Settings.GetGender() == "M";
            MaleScooter.SetActive(male);
            FemaleScooter.SetActive(!male);

            if (Settings.GetCurrentLevel() == "lev_k1")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel1StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel1EndPoint);
                BikeLevel1Checkpoints.SetActive(true);

            }
            else if (Settings.GetCurrentLevel() == "lev_k2")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel2StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel2EndPoint);
                BikeLevel2Checkpoints.SetActive(true);

            }
            else if (Settings.GetCurrentLevel() == "lev_k3")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel3StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel3EndPoint);
                BikeLevel3Checkpoints.SetActive(true);

            }
            else if (Settings.GetCurrentLevel() == "lev_k4")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel4StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel4EndPoint);
                BikeLevel4Checkpoints.SetActive(true);

            }
            else if (Settings.GetCurrentLevel() == "lev_k5")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel5StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel5EndPoint);
                BikeLevel5Checkpoints.SetActive(true);

            }
            else if (Settings.GetCurrentLevel() == "lev_k6")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel6StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel6EndPoint);
                BikeLevel6Checkpoints.SetActive(true);

            }
            else if (Settings.GetCurrentLevel() == "lev_k7")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel7StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel7EndPoint);
                BikeLevel7Checkpoints.SetActive(true);

            }
            else if (Settings.GetCurrentLevel() == "lev_k8")
            {
                CopyPositionRotation(BikeStartPoint, BikeLevel8StartPoint);
                // As in bike level 8, the tag is set on the shared end marker before it is moved
                // onto the level-8 marker.
                BikeEndPoint.tag = "EndOfTrial";
                CopyPositionRotation(BikeEndPoint, BikeLevel8EndPoint);
                BikeLevel8Checkpoints.SetActive(true);

            }
            else
            {
                // Any other scooter id, e.g. "lev_k0", falls back to the level-0 markers and
                // learning mode, the same as the bike fallback.
                CopyPositionRotation(BikeStartPoint, BikeLevel0StartPoint);
                CopyPositionRotation(BikeEndPoint, BikeLevel0EndPoint);
                BikeStartPoint.SetActive(false);
                LearningMode = true;
            }
        }

        /// <summary>
        /// Handles "lev_b0" to "lev_b10" only, since ids above 10 return before this is called.
        /// </summary>
        void LoadCarElements()
        {
            string level = _currentLevel;

            // Arrows and cones are cleared first, so only the branch for the current level turns
            // its own set back on.
            DeactivateAllArrows();
            CarLevel2Cones.SetActive(false);

            if (level == "lev_b1")
            {
                CopyPositionRotation(CarStartPoint, carLevel1StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel1EndPoint);
                carLevel1CheckPoint.SetActive(true);

            } else if (level == "lev_b2")
            {
                CopyPositionRotation(CarStartPoint, carLevel2StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel2EndPoint);
                carLevel2CheckPoint.SetActive(true);
                CarLevel2Cones.SetActive(true);

                // Started on this component, so the coroutine stops if this object is destroyed or
                // deactivated.
                StartCoroutine(Util.RepeatAnimation(CarControllers.GearController.GetInstance().GearTutAnimation, "PlayGearRTut", true, 2, 2f));

            } else if (level == "lev_b3")
            {
                CopyPositionRotation(CarStartPoint, carLevel3StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel3EndPoint);
                carLevel3CheckPoint.SetActive(true);

            } else if (level == "lev_b4")
            {
                CopyPositionRotation(CarStartPoint, carLevel4StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel4EndPoint);
                carLevel4CheckPoint.SetActive(true);

            } else if (level == "lev_b5")
            {
                CopyPositionRotation(CarStartPoint, carLevel5StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel5EndPoint);
                carLevel5CheckPoint.SetActive(true);

            } else if (level == "lev_b6")
            {
                // enable arrows
                foreach (var arrow in arrowsLevel6)
                    arrow.SetActive(true);

                // The arrows are shown before the array is handed to BasicCarControls. Levels
                // without arrows leave its Arrows field as it already was.
                BasicCarControls.GetInstance().Arrows = arrowsLevel6;
                CopyPositionRotation(CarStartPoint, carLevel6StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel6EndPoint);
                carLevel6CheckPoint.SetActive(true);

            }
            else if (level == "lev_b7")
            {
                CopyPositionRotation(CarStartPoint, carLevel7StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel7EndPoint);
                carLevel7CheckPoint.SetActive(true);

            }
            else if (level == "lev_b8")
            {
                CopyPositionRotation(CarStartPoint, carLevel8StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel8EndPoint);
                carLevel8CheckPoint.SetActive(true);

            }
            else if (level == "lev_b9")
            {
                // Level 9 switches off the zebra crossing and the speed breaker, and no branch in
                // this class switches them back on.
                CarZebraCrossing.SetActive(false);
                speedBreaker.SetActive(false);
                // enable arrows
                foreach (var arrow in arrowsLevel9)
                    arrow.SetActive(true);

                BasicCarControls.GetInstance().Arrows = arrowsLevel9;
                CopyPositionRotation(CarStartPoint, carLevel9StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel9EndPoint);
                carLevel9CheckPoint.SetActive(true);

            }
            else if (level == "lev_b10")
            {
                // enable arrows
                foreach (var arrow in arrowsLevel10)
                    arrow.SetActive(true);

                BasicCarControls.GetInstance().Arrows = arrowsLevel10;
                CopyPositionRotation(CarStartPoint, carLevel10StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel10EndPoint);
                carLevel10CheckPoint.SetActive(true);

            }
            else
            {
                // Ids with no numbered match, e.g. "lev_b0", use the level-0 markers, hide the
                // start marker and turn on learning mode.
                CopyPositionRotation(CarStartPoint, carLevel0StartPoint);
                CopyPositionRotation(CarEndPoint, carLevel0EndPoint);
                CarStartPoint.SetActive(false);
                LearningMode = true;
            }

            // Runs after any Arrows assignment above, so for levels 6, 9 and 10 it acts on that
            // level's array.
            BasicCarControls.GetInstance().HideAllArrows();
        }

        /// <summary>
        /// Mirrors LoadCarElements for "lev_g" ids, with the same start markers, checkpoints, cones
        /// and arrows. The end marker moved is BusEndPoint instead of CarEndPoint.
        /// </summary>
        void LoadBusElements()
        {
            string level = _currentLevel;

            DeactivateAllArrows();
            CarLevel2Cones.SetActive(false);

            if (level == "lev_g1")
            {
                CopyPositionRotation(CarStartPoint, carLevel1StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel1EndPoint);
                carLevel1CheckPoint.SetActive(true);

            } else if (level == "lev_g2")
            {
                CopyPositionRotation(CarStartPoint, carLevel2StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel2EndPoint);
                carLevel2CheckPoint.SetActive(true);
                CarLevel2Cones.SetActive(true);

                // Same gear tutorial coroutine as car level 2, tied to this component's lifetime.
                StartCoroutine(Util.RepeatAnimation(CarControllers.GearController.GetInstance().GearTutAnimation, "PlayGearRTut", true, 2, 2f));
            } else if (level == "lev_g3")
            {
                CopyPositionRotation(CarStartPoint, carLevel3StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel3EndPoint);
                carLevel3CheckPoint.SetActive(true);

            } else if (level == "lev_g4")
            {
                CopyPositionRotation(CarStartPoint, carLevel4StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel4EndPoint);
                carLevel4CheckPoint.SetActive(true);

            } else if (level == "lev_g5")
            {
                CopyPositionRotation(CarStartPoint, carLevel5StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel5EndPoint);
                carLevel5CheckPoint.SetActive(true);

            } else if (level == "lev_g6")
            {
                // enable arrows
                foreach (var arrow in arrowsLevel6)
                    arrow.SetActive(true);

                BasicCarControls.GetInstance().Arrows = arrowsLevel6;
                CopyPositionRotation(CarStartPoint, carLevel6StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel6EndPoint);
                carLevel6CheckPoint.SetActive(true);

            }
            else if (level == "lev_g7")
            {
                CopyPositionRotation(CarStartPoint, carLevel7StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel7EndPoint);
                carLevel7CheckPoint.SetActive(true);

            }
            else if (level == "lev_g8")
            {
                CopyPositionRotation(CarStartPoint, carLevel8StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel8EndPoint);
                carLevel8CheckPoint.SetActive(true);

            }
            else if (level == "lev_g9")
            {
                CarZebraCrossing.SetActive(false);
                speedBreaker.SetActive(false);
                // enable arrows
                foreach (var arrow in arrowsLevel9)
                    arrow.SetActive(true);

                BasicCarControls.GetInstance().Arrows = arrowsLevel9;
                CopyPositionRotation(CarStartPoint, carLevel9StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel9EndPoint);
                carLevel9CheckPoint.SetActive(true);

            }
            else if (level == "lev_g10")
            {
                // enable arrows
                foreach (var arrow in arrowsLevel10)
                    arrow.SetActive(true);

                BasicCarControls.GetInstance().Arrows = arrowsLevel10;
                CopyPositionRotation(CarStartPoint, carLevel10StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel10EndPoint);
                carLevel10CheckPoint.SetActive(true);

            }
            else
            {
                // Fallback for bus ids with no numbered match, e.g. "lev_g0": level-0 markers,
                // hidden start marker, learning mode on.
                CopyPositionRotation(CarStartPoint, carLevel0StartPoint);
                CopyPositionRotation(BusEndPoint, carLevel0EndPoint);
                CarStartPoint.SetActive(false);
                LearningMode = true;
            }

            BasicCarControls.GetInstance().HideAllArrows();
        }

        /// <summary>
        /// Covers bike groups 1 to 8 and car checkpoints 1 to 10, so every numbered level starts
        /// with its checkpoints off.
        /// </summary>
        private void DeactivateAllCheckPoints()
        {
            BikeLevel1Checkpoints.SetActive(false);
            BikeLevel2Checkpoints.SetActive(false);
            BikeLevel3Checkpoints.SetActive(false);
            BikeLevel4Checkpoints.SetActive(false);
            BikeLevel5Checkpoints.SetActive(false);
            BikeLevel6Checkpoints.SetActive(false);
            BikeLevel7Checkpoints.SetActive(false);
            BikeLevel8Checkpoints.SetActive(false);

            carLevel1CheckPoint.SetActive(false);
            carLevel2CheckPoint.SetActive(false);
            carLevel3CheckPoint.SetActive(false);
            carLevel4CheckPoint.SetActive(false);
            carLevel5CheckPoint.SetActive(false);
            carLevel6CheckPoint.SetActive(false);
            carLevel7CheckPoint.SetActive(false);
            carLevel8CheckPoint.SetActive(false);
            carLevel9CheckPoint.SetActive(false);
            carLevel10CheckPoint.SetActive(false);
        }

        /// <summary>
        /// Switches off bike, scooter and both element sets; each branch of LoadElementsForLevel
        /// then turns on the ones its level needs.
        /// </summary>
        private void DeactivateAllVehicles()
        {
            BikeObject.SetActive(false);
            ScooterObject.SetActive(false);
            BikeScooterElements.SetActive(false);
            CarElements.SetActive(false);
        }

        /// <summary>
        /// Covers all three arrow arrays; an empty array simply does nothing.
        /// </summary>
        private void DeactivateAllArrows()
        {
            // disable arrows
            foreach (var arrow in arrowsLevel6)
                arrow.SetActive(false);

            // disable arrows
            foreach (var arrow in arrowsLevel9)
                arrow.SetActive(false);

            // disable arrows
            foreach (var arrow in arrowsLevel10)
                arrow.SetActive(false);
        }

        /// <summary>
        /// Moves source onto target, not the other way round: source takes target's x, z and
        /// rotation and keeps its own y. For example, a source at (0, 2, 0) and a target at (10, 0,
        /// -4) turned 45 degrees give a source at (10, 2, -4) turned 45 degrees.
        /// </summary>
        private void CopyPositionRotation(GameObject source, GameObject target)
        {
            source.transform.position = new Vector3(target.transform.position.x,
                       source.transform.position.y, target.transform.position.z);

            source.transform.rotation = target.transform.rotation;
        }
    }

}
