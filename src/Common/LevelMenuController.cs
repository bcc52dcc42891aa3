/*
 * Builds the level-select screen for the current vehicle. It picks one of three level panels to
 * show, colours and wires each level button from saved progress, and then scrolls the panel toward
 * the highest unlocked level. Start calls SetTitle and ShowAppropriatePanel first, because both
 * the button loop and the scroll need the _levelsToShow and _scrollRect values that
 * ShowAppropriatePanel fills in. The LerpLevel coroutine sets and clears two flags, and
 * FixedUpdate reads them on each physics step to drive the scroll and the pulse of the newest
 * unlocked button. Picking a level stores it in Settings and in static fields of
 * LoadingScreenController, then loads the loading scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Common
{
    public class LevelMenuController : MonoBehaviour
    {
        /// <summary>
        /// This flag is static, so a value set before this scene loads survives the scene change.
        /// LerpLevel clears it after one scale pulse, so the pulse plays only once for each time
        /// the flag is set.
        /// </summary>
        public static bool              ShouldAnimateUnlocked;
        public GameObject               CarLevelsPanel;
        public GameObject               BikeLevelsPanel;
        public GameObject               BusLevelPanel;
        public Text                     TitleText;
        public GameObject               BikeSteerControlOptionPanel;

        /// <summary>
        /// Both animations in FixedUpdate share this multiplier: the scroll moves by delta time ×
        /// this × 0.175 of the remaining distance per step, and the scale by delta time × this.
        /// </summary>
        [SerializeField] float         _animationSpeed          = 8f;

        /// <summary>
        /// _oldX and _newX are normalized horizontal scroll positions from 0 to 1: _oldX for the
        /// level before the unlocked one, _newX for the unlocked level itself.
        /// </summary>
        float                           _oldX;
        float                           _newX;
        GameObject[]                    _levelsToShow;
        ScrollRect                      _scrollRect;
        RectTransform                   _content;
        string                          _currentVehicle;
        int                             _unlockedLevel;
        bool                            _animatePosition;
        bool                            _animateScale;
        float                           _scale                  =1f;
        /// <summary>
        /// Index in _levelsToShow of the button that pulses. Start sets it to the unlocked level
        /// when the loop reaches that level; otherwise it stays 0.
        /// </summary>
        int                             _currentLevelIndex;

        void Start()
        {
            _currentVehicle                             = Settings.GetCurrentVehicle();
            _unlockedLevel                              = Settings.GetUnlockedLevel();

            // Highest level index looped for this vehicle: 8 for "lev_a" or "lev_k", 10 for
            // "lev_g" and 34 otherwise. The loop below includes this index, so the chosen panel
            // must hold at least this many buttons plus one.
            int totalLevelsInVehicle                    = (_currentVehicle.StartsWith("lev_a") ? 8 : 
                                                           (_currentVehicle.StartsWith("lev_k") ?  8 :
                                                            (_currentVehicle.StartsWith("lev_g") ? 10 : 34)));
            SetTitle();
            ShowAppropriatePanel();

            for (int levelNum = 0; levelNum <= totalLevelsInVehicle; levelNum++)
            {
                // Each button must have its number Text at child 0, its icon Image at child 1 and
                // its star container at child 2.
                Image         thisLevel                     = _levelsToShow[levelNum].GetComponent<Image>();
                Text          thisLevelNumText              = _levelsToShow[levelNum].transform.GetChild(0).GetComponent<Text>();
                Image         thisLevelIcon                 = _levelsToShow[levelNum].transform.GetChild(1).GetComponent<Image>();
                Transform     thisLevelStarsContainer       = _levelsToShow[levelNum].transform.GetChild(2);

                int           starsEarned                   = Settings.GetStarsFor(Settings.GetCurrentVehicle(), levelNum);

                Loc.SetTextMedium(thisLevelNumText, thisLevelNumText.name);

                // Star children 0–2 show for every unlocked level, and children 3–5 show earned
                // stars. For example, starsEarned 2 enables children 3 and 4 (2 > 0 and 2 > 1, but
                // not 2 > 2). Level 0 shows all three earned stars once any later level is
                // unlocked.
                for (int stars = 0; stars < 3; stars++) thisLevelStarsContainer.GetChild(stars).GetComponent<Image>().enabled = (levelNum <= _unlockedLevel);
                for (int stars = 3; stars < 6; stars++) thisLevelStarsContainer.GetChild(stars).GetComponent<Image>().enabled = (levelNum <= _unlockedLevel && starsEarned > (stars - 3)) || levelNum == 0 && _unlockedLevel > 0;

                // Locked levels are dimmed and get no click listener, so they cannot be selected.
                if (levelNum > _unlockedLevel)
                {
                    thisLevel.color = thisLevelIcon.color = Const.TranslucentColor;
                }
                else
                {
                    // The lambda needs this per-iteration copy, because otherwise it would capture
                    // the single for-loop variable and every button would see its final value.
                    int levelTmp    = levelNum;

                    _levelsToShow[levelNum].GetComponent<Button>().onClick.AddListener(() => { OnLevelSelected(levelTmp, thisLevelIcon.sprite); });

                    if (levelTmp == _unlockedLevel)
                    {
                        _currentLevelIndex = levelTmp;
                    }
                }
            }
            BackgroundJobs.AdsController.GetInstance().ShowBanner();

            BackgroundJobs.SoundController.GetInstance().PlayContinuous(BackgroundJobs.SoundController.SOUND_LEVELMENU_BG);
            // If the background music is still not playing after the first request, it is
            // requested once more.
            if (!BackgroundJobs.SoundController.GetInstance().BgMusicSource.isPlaying)
            {
                BackgroundJobs.SoundController.GetInstance().PlayContinuous(BackgroundJobs.SoundController.SOUND_LEVELMENU_BG);
            }

            // This runs last, after _levelsToShow and _currentLevelIndex are set.
            ScrollToAppropriatePanel();
        }

        void ScrollToAppropriatePanel ()
        {
            Debug.Log("unlocked level: " + _unlockedLevel);
            Debug.Log("total levels: " + _levelsToShow.Length);

            // Each position is a level number divided by the button count. With level 3 unlocked
            // and 9 buttons, the view starts at 2/9 ≈ 0.22 and moves to 3/9 ≈ 0.33.
            _oldX = ((float) _unlockedLevel - 1) / _levelsToShow.Length;
            _newX = (float) _unlockedLevel / _levelsToShow.Length;

            _scrollRect.horizontalNormalizedPosition = _oldX;

            StartCoroutine(LerpLevel());
        }

        /// <summary>
        /// Keeps the scroll animation on for 0.6 s. When ShouldAnimateUnlocked is set, it also
        /// plays a notification sound and starts the scale pulse, waits a further second, and then
        /// clears both the pulse and the static flag.
        /// </summary>
        IEnumerator LerpLevel ()
        {
            _animatePosition = true;

            yield return new WaitForSeconds(0.6f);

            if (ShouldAnimateUnlocked)
            {
                _animateScale = true;
                BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_NOTIFICATION);

                while (Mathf.Approximately(_scrollRect.horizontalNormalizedPosition, _newX)) yield return new WaitForSeconds(0.01f);
                yield return new WaitForSeconds(1f);

                _animateScale = false;
                ShouldAnimateUnlocked = false;
            }

            _animatePosition = false;
        }

        void FixedUpdate()
        {
            if (_animatePosition)
            {
                // Lerp moves a fixed fraction of the remaining distance on each step, so the
                // scroll eases out; with a 0.02 s step and speed 8, that fraction is 2.8% per
                // step.
                float newX = Mathf.Lerp(_scrollRect.normalizedPosition.x, _newX, Time.deltaTime * _animationSpeed * 0.175f);
                _scrollRect.normalizedPosition = new Vector2 (newX, _scrollRect.normalizedPosition.y);
            }

            if (_animateScale)
            {
                // The scale grows toward 1.1 by 16% of the remaining gap per 0.02 s step at speed
                // 8. Nothing in this class shrinks it back.
                _scale = Mathf.Lerp(_scale, 1.1f, Time.fixedDeltaTime * _animationSpeed * 1f);
                _levelsToShow[_currentLevelIndex].transform.localScale = new Vector3(_scale, _scale, _scale);
            }
        }

        /// <summary>
        /// Hides every panel, then shows one and collects the buttons under that panel's first
        /// grandchild in child order, so child order must match level order. "lev_b" uses the car
        /// panel, "lev_g" uses the bus panel, and any other vehicle uses the bike panel.
        /// </summary>
        void ShowAppropriatePanel()
        {
            BikeSteerControlOptionPanel.SetActive(false);
            BikeLevelsPanel.SetActive(false);
            CarLevelsPanel.SetActive(false);
            BusLevelPanel.SetActive(false);

            if (_currentVehicle.Equals("lev_b"))
            {
                _content                                = CarLevelsPanel.transform.GetChild(0).GetChild(0).gameObject.GetComponent<RectTransform>();
                _scrollRect                             = CarLevelsPanel.GetComponent<ScrollRect>();
                _levelsToShow                           = new GameObject[_content.childCount];

                CarLevelsPanel.SetActive(true);

                for (int levelNum = 0; levelNum < _levelsToShow.Length; levelNum++)
                {
                    _levelsToShow[levelNum]             = _content.GetChild(levelNum).gameObject;
                }
            }
            else if (_currentVehicle.Equals("lev_g")) 
            {
                _content                                = BusLevelPanel.transform.GetChild(0).GetChild(0).gameObject.GetComponent<RectTransform>();
                _scrollRect                             = BusLevelPanel.GetComponent<ScrollRect>();
                _levelsToShow                           = new GameObject[_content.childCount];

                BusLevelPanel.SetActive(true);

                for (int levelNum = 0; levelNum < _levelsToShow.Length; levelNum++)
                {
                    _levelsToShow[levelNum]             = _content.GetChild(levelNum).gameObject;
                }
            }
            else
            {
                _content                                = BikeLevelsPanel.transform.GetChild(0).GetChild(0).gameObject.GetComponent<RectTransform>();
                _scrollRect                             = BikeLevelsPanel.GetComponent<ScrollRect>();
                _levelsToShow                           = new GameObject[_content.childCount];

                BikeLevelsPanel.SetActive(true);

                for (int levelNum = 0; levelNum < _levelsToShow.Length; levelNum++)
                {
                    _levelsToShow[levelNum]             = _content.GetChild(levelNum).gameObject;
                }
                
                // The steer-option panel appears only with the bike panel, and only while the
                // "BikeFirstRun" pref is still 0.
                if (PlayerPrefs.GetInt("BikeFirstRun", 0) == 0)
                {
                    BikeSteerControlOptionPanel.SetActive(true);
                }
                else
                {
                    BikeSteerControlOptionPanel.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Reads the vehicle from Settings again instead of using _currentVehicle. Any vehicle
        /// other than "lev_k", "lev_a" or "lev_g" gets the car title key.
        /// </summary>
        void SetTitle()
        {
            string currentVehicle = Settings.GetCurrentVehicle();

            if (currentVehicle.Equals("lev_k"))
            {
                Loc.SetTextLarge(TitleText, "dm_title_scooter");
            }
            else if (currentVehicle.Equals("lev_a"))
            {
                Loc.SetTextLarge(TitleText, "dm_title_bike");
            }
            else if (currentVehicle.Equals("lev_g"))
            {
                Loc.SetTextLarge(TitleText, "dm_title_bus");
            }
            else
            {
                Loc.SetTextLarge(TitleText, "dm_title_car");
            }
        }

        void Update()
        {
            // Unity reports the Android back button as Escape, so that button also returns to the
            // main menu.
            if (Input.GetKey(KeyCode.Escape)) BackToMainMenu();
        }

        void OnLevelSelected(int level, Sprite img)
        {
            print(level);

            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);

            // Time.timeScale is global, so it is reset to 1 here to keep a slowed or paused value
            // from carrying into the loading and game scenes.
            Time.timeScale = 1f;
            // LoadingScreenController.Start reads these statics in the "LoadingScreen" scene and
            // then starts loading "Game".
            LoadingScreenController.SceneNametoLoad = "Game";
            LoadingScreenController.LevelIcon       = img;

            Settings.SetCurrentLevel(level);
            SceneManager.LoadScene("LoadingScreen");
        }

        void BackToMainMenu ()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
            SceneManager.LoadScene("Menu-Main");
        }
    }
}
