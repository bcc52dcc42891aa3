/*
 * Tracks a parking level's failure and success on the player car. Health drops with collision
 * impact, and a countdown fills the timer image once per second. Entering a LevelComplete trigger
 * starts polling distance and alignment until the car is parked. Start must run before any
 * collision, since it pulls the UI and particle references from CityGameController. Failure by
 * time-out, zero health or a third collision makes the rigidbody kinematic and reports a mistake.
 * Success shows the level complete window.
 */
using System.Collections;
using BackgroundJobs;
using City;
using GameStates;
using UnityEngine;
using UnityEngine.UI;

namespace CarControllers
{
    public class CollisionTriggerDetection : MonoBehaviour
    {
        private static CollisionTriggerDetection _instance;

        /// <summary>
        /// IsTimeOver is set false when the timer coroutine starts and true in TimeUp.
        /// </summary>
        public bool IsTimeOver;
        private Image _timerImage;
        private Image _healthBar;
        private float _maxCarHealth = 100;
        private float _carHealth;
        private Image _parkMeter;
        private int _collisionCount;
        private float _distance;
        private float _alignment;
        private Vector3 _parkingBoxPosition;
        private GameObject _parkingBox;
        private IEnumerator _checkParking;
        private Image[] _collisionIcons;

        private GameObject _engineSmokeParticleSystem;
        private ParticleSystem _engineSmoke;
        private ParticleSystem.EmissionModule _smokeEmission;
        private float _maxSmokeEmissionRate = 10;
        /// <summary>
        /// TimeLimit counts down in whole seconds, and TotalTime keeps the starting value.
        /// </summary>
        public int TimeLimit;
        public int TotalTime;


        public static CollisionTriggerDetection GetInstance()
        {
            return _instance == null ? FindObjectOfType<CollisionTriggerDetection>() : _instance;
        }

        private void Start()
        {
            _collisionCount = 0;


            // setup health bar
            _healthBar = CityGameController.GetInstance().HealthBar;
            _collisionIcons = CityGameController.GetInstance().CollisionIcon;
            _carHealth = _maxCarHealth;


            UpdateHealthBar();

            _engineSmokeParticleSystem = CityGameController.GetInstance().EngineSmokeParticleSystem;

            // setup time limit
            _timerImage = CityGameController.GetInstance().TimerImage;
            TimeLimit = CityGameController.GetInstance().ParkingTimeLimit;
            TotalTime = TimeLimit;
            StartCoroutine(UpdateTimer());

            _engineSmoke = _engineSmokeParticleSystem.GetComponent<ParticleSystem>();
            _smokeEmission = _engineSmoke.emission;


            _parkMeter = CityGameController.GetInstance().ParkMeter;
        }

        private void UpdateHealthBar()
        {
            // Health 0 to 100 maps to a fill of 0 to 1; for example, 65 gives 0.65.
            _healthBar.fillAmount = _carHealth * 0.01f;
            // At the third collision the count is 3, so the icon array needs at least three
            // entries.
            for (int i = 0; i < _collisionCount; i++)
            {
                _collisionIcons[i].color = Color.red;
            }
        }

        public void ResetHealth()
        {
            _carHealth = _maxCarHealth;
            _collisionCount = 0;
            UpdateHealthBar();

            // With the count at 0, UpdateHealthBar above colors nothing, so this loop turns every
            // icon green.
            for (int i = 0; i < _collisionIcons.Length; i++)
            {
                _collisionIcons[i].color = Color.green;
            }
        }

        private void OnTriggerEnter(Collider c)
        {
            if (c.gameObject.CompareTag("LevelComplete"))
            {
                _parkingBox = c.gameObject;

                _parkingBoxPosition = c.gameObject.transform.position;

                // The angle between the two forward vectors runs from 0 to 180 degrees. A car
                // facing the opposite way reads near 180 and never passes the 4-degree check.
                _alignment = Vector3.Angle(gameObject.transform.forward, _parkingBox.transform.forward);

                _distance = Vector3.Distance(gameObject.transform.position, _parkingBoxPosition);

                // Entering the trigger again restarts the polling instead of running two loops.
                if (_checkParking != null)
                {
                    StopCoroutine(_checkParking);
                }
                _checkParking = UpdateDist();

                StartCoroutine(_checkParking);

                // Each entry starts another color loop that restarts itself.
                StartCoroutine(ParkingBoxColorChanger());
            }
        }

        public IEnumerator UpdateTimer()
        {
            IsTimeOver = false;
            // The start value is kept so the fill can be shown as a fraction.
            int fullTime = TimeLimit;
            while (TimeLimit > 0)
            {
                // The decrement comes before the fill, so a limit of 60 first shows 59/60.
                TimeLimit--;
                _timerImage.fillAmount = TimeLimit / (float) fullTime;

                // The color bands are green at 30 or above, yellow from 11 to 29 and red at 10 or
                // below.
                if (TimeLimit < 30)
                {
                    if (TimeLimit > 10)

                        _timerImage.color = Color.yellow;

                    else
                        _timerImage.color = Color.red;
                }
                else
                {
                    _timerImage.color = Color.green;
                }

                yield return new WaitForSeconds(1);
            }

            // Reached one second after the fill hits zero.
            TimeUp();
        }

        private void TimeUp()
        {
            IsTimeOver = true;
            gameObject.GetComponent<Rigidbody>().isKinematic = true;
            BasicCarControls.GetInstance().IndicateMistake("m_time_over");
        }

        private void OnCollisionEnter(Collision c)
        {
            _collisionCount++;

            // Damage is the relative impact speed times 5, so an impact at 8 costs 40 health.
            _carHealth -= c.relativeVelocity.magnitude * 5;

            UpdateHealthBar();

            print("collisions = " + _collisionCount + ", Health = " + _carHealth);

            SoundController.GetInstance().PlayOnce(17);

            // The third collision fails the level whatever the remaining health.
            if (_carHealth <= 0 || _collisionCount > 2)
            {
                print("Level Failed");
                if (_checkParking != null)
                {
                    StopCoroutine(_checkParking);
                }

                gameObject.GetComponent<Rigidbody>().isKinematic = true;
                BasicCarControls.GetInstance().IndicateMistake("m_car_damage");
            }

            // The smoke object is switched on at the first collision.
            UpdateEngineSmoke();
        }

        public void ResetEngineSmoke()
        {
            if (_engineSmokeParticleSystem == null)
                _engineSmokeParticleSystem = CityGameController.GetInstance().EngineSmokeParticleSystem;
            _engineSmokeParticleSystem.SetActive(false);
        }

        private void UpdateEngineSmoke()
        {
            if (!_engineSmokeParticleSystem.activeInHierarchy)
            {
                _engineSmokeParticleSystem.SetActive(true);
            }

            // The rate is 10 minus a tenth of health: 100 health gives 0, 40 gives 6, and negative
            // health gives more than 10.
            _smokeEmission.rateOverTime = _maxSmokeEmissionRate - (_carHealth * 0.1f);
        }


        private IEnumerator UpdateDist()
        {
            // GameComplete is checked only once, when the coroutine starts.
            if (!GameStateController.GameComplete)
            {
                // Keeps polling while any one holds: distance from the box position saved at entry
                // is 0.5 or more, alignment is over 4 degrees, or rear wheel absolute rpm is over
                // 2.5.
                while (_distance >= 0.5f || _alignment > 4 ||
                       Mathf.Abs(BasicCarControls.GetInstance().Wheelcolliders[2].rpm) > 2.5f)
                {
                    _alignment = Vector3.Angle(gameObject.transform.forward, _parkingBox.transform.forward);
                    _distance = Vector3.Distance(gameObject.transform.position, _parkingBoxPosition);
                    print("distance = " + _distance + ", alignment = " + _alignment);
                    yield return new WaitForSeconds(0.5f);
                }

                print("Level Complete");
                gameObject.GetComponent<Rigidbody>().isKinematic = true;

                GameStateController.GetInstance().ShowLevelCompleteWindow();
            }
        }

        private IEnumerator ParkingBoxColorChanger()
        {
            if (_distance < 0.5f && _alignment < 4)
            {
                // The first child of the trigger's parent turns green only when both distance and
                // alignment thresholds are met.
                _parkingBox.transform.parent.GetChild(0).GetComponent<Renderer>().material.color = Color.green;
            }
            else
            {
                _parkingBox.transform.parent.GetChild(0).GetComponent<Renderer>().material.color = Color.yellow;
            }

            // The meter is 1.5 minus distance minus alignment/8, clamped to 0..1. For example,
            // distance 0.3 and alignment 2 give 1.5 − 0.3 − 0.25 = 0.95. Both values come from
            // fields that UpdateDist refreshes.
            _parkMeter.fillAmount = Mathf.Clamp(1 - _distance + 0.5f - (_alignment / 8), 0, 1);

            yield return new WaitForSeconds(0.5f);

            // Runs again every 0.5 s with no end condition.
            StartCoroutine(ParkingBoxColorChanger());
        }
    }
}
