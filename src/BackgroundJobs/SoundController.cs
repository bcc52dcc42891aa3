/*
 * Plays music, the engine loop and one-off effects through three AudioSources on one persistent
 * object, picking clips by the integer codes declared below. Awake keeps the first instance across
 * scene loads and destroys later copies, and GetInstance hands that instance to callers. Start
 * loads the static music and sound flags from stored preferences, and SetMusic and SetSound change
 * them and store them back. Each play call checks the matching flag, music for BgMusicSource and
 * sound for the engine and one-shot sources, so a muted category is skipped rather than started
 * and silenced.
 */
using UnityEngine;

namespace BackgroundJobs
{
    public class SoundController : MonoBehaviour
    {
       

        /// <summary>
        /// BgMusicSource carries looping music, EngineSoundSource the single engine loop and
        /// GameSoundSource overlapping one-shots; Awake and Start replace GameSoundSource with the
        /// AudioSource on this object, so its inspector value does not last.
        /// </summary>
        public AudioSource BgMusicSource, EngineSoundSource, GameSoundSource;



        /// <summary>
        /// Static, so any script can read them; both are false until Start loads them, so sounds
        /// asked for earlier are skipped.
        /// </summary>
        public static bool IsMusicOn;
        public static bool IsSoundOn;



        [SerializeField]
        AudioClip _whistle, _tik, _tok, _engineCar,_startCar, _soundHorn, _engineBike, _engineScooter, _bgLevelMenu, _bgGameplay, _notification, _select, _toggle, _bgLevelFail, _levelComplete,_popUp,_carHit;

        /// <summary>
        /// Codes for PlayOnce and PlayContinuous; a code the chosen method has no case for does
        /// nothing.
        /// </summary>
        public const int SOUND_BG_GAME = 1;
        public const int SOUND_WHISTLE = 2;
        public const int SOUND_TIK = 3;
        public const int SOUND_TOK = 4;
        public const int SOUND_CAR_ENGINE = 5;
        public const int SOUND_HORN = 6;
        public const int SOUND_BIKE_ENGINE = 7;
        public const int SOUND_SCOOTER_ENGINE = 8;
        public const int SOUND_LEVELMENU_BG = 9;
        public const int SOUND_NOTIFICATION = 10;
        public const int SOUND_SELECT = 11;
        public const int SOUND_TOGGLE = 12;
        public const int SOUND_FAIL = 13;
        public const int SOUND_COMPLETE = 14;
        public const int SOUND_POPUP = 15;
        public const int SOUND_CARSTART = 16;
        public const int SOUND_CARHIT = 17;

        /// <summary>Named sounds that the screens play, on the codes above.</summary>
        public enum InterfaceSounds
        {
            ButtonClick = SOUND_SELECT,
            MenuClick = SOUND_TOGGLE
        }

        /// <summary>
        /// Cast a member to int to get a play code: SirenSound is 13, which only PlayContinuous
        /// handles, while CarNormal (14) and DingDong (10) are one-shots for PlayOnce.
        /// </summary>
        public enum GameplaySounds
        {
            CarNormal = SOUND_COMPLETE,
            SirenSound = SOUND_FAIL,
            DingDong = SOUND_NOTIFICATION
        }

        public static class Sound
        {
            /// <summary>
            /// Equal to 7, the bike engine code, so it loops through PlayContinuous.
            /// </summary>
            public const int sportyGirlAudio = SOUND_BIKE_ENGINE;
        }

        private static SoundController _instance;



        float _pitch = 1f;

        /// <summary>
        /// Searches the scene when called before any Awake has registered an instance, caches the
        /// result, and returns null if none exists.
        /// </summary>
        public static SoundController GetInstance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<SoundController>();
            }
            return _instance;
        }

        void Awake()
        {
            if (_instance == null)
            {
                // The first instance, with its clips and sources, survives scene loads; copies
                // from reloaded scenes are destroyed so only one plays.
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(this.gameObject);
            }
            
            // Destroy takes effect at the end of the frame, so this still runs on a copy being
            // removed.
            GameSoundSource = GetComponent<AudioSource>();
           
        }

        // Use this for initialization
        public void Start()
        {
            GameSoundSource = GetComponent<AudioSource>();
            IsSoundOn = MainMenu.PreferencesController.IsSoundOn();
            IsMusicOn = MainMenu.PreferencesController.IsMusicOn();
        }

        public void SetMusic(bool on)
        {
            // Turning music on loops whatever clip BgMusicSource last held, without restarting it
            // if already playing; turning it off stops it, so the next Play starts from the
            // beginning.
            if (on)
            {
                BgMusicSource.loop = true;
                if (BgMusicSource.isPlaying == false)
                    BgMusicSource.Play();
            }
            else
            {
                if (BgMusicSource.isPlaying == true)
                    BgMusicSource.Stop();
            }

            IsMusicOn = on;
            MainMenu.PreferencesController.SetMusicOn(on);
        }

        public void SetSound(bool on)
        {

            // Only the flag and the stored preference change; sounds already playing keep going,
            // and only later play calls see the new value.
            IsSoundOn = on;
            MainMenu.PreferencesController.SetSoundOn(on);
        }

        public void PlayOnce(int sound)
        {
            if (!IsSoundOn)
                return;
            // Tick and tock are skipped while GameSoundSource reports it is playing, so repeated
            // ticks do not stack.
            if (sound == SOUND_TIK || sound == SOUND_TOK)
                if (GameSoundSource.isPlaying)
                    return;
            // PlayOneShot lets effects overlap on one source; codes 1, 5, 7, 8, 9 and 13 have no
            // case here and are ignored.
            switch (sound)
            {
                case SOUND_HORN:
                    GameSoundSource.PlayOneShot(_soundHorn);
                    break;
                case SOUND_TIK:
                    GameSoundSource.PlayOneShot(_tik);
                    break;
                case SOUND_TOK:
                    GameSoundSource.PlayOneShot(_tok);
                    break;
                case SOUND_WHISTLE:
                    GameSoundSource.PlayOneShot(_whistle);
                    break;
                case SOUND_NOTIFICATION:
                    GameSoundSource.PlayOneShot(_notification);
                    break;
                case SOUND_SELECT:
                    GameSoundSource.PlayOneShot(_select);
                    break;
                case SOUND_TOGGLE:
                    GameSoundSource.PlayOneShot(_toggle);
                    break;
                case SOUND_POPUP:
                    GameSoundSource.PlayOneShot(_popUp);
                    break;
                case SOUND_COMPLETE:
                    GameSoundSource.PlayOneShot(_levelComplete);
                    break;
                case SOUND_CARSTART:
                    GameSoundSource.PlayOneShot(_startCar);
                    break;
                case SOUND_CARHIT:
                    GameSoundSource.PlayOneShot(_carHit);
                    break;


            }
        }

        public void PlayContinuous(int sound)
        {

            Common.Settings.PrintLog("engine sound playing");
            switch (sound)
            {
                // Gameplay music always restarts from the beginning, even if the same clip is
                // already playing.
                case SOUND_BG_GAME:
                    if (IsMusicOn)
                    {
                        BgMusicSource.clip = _bgGameplay;
                        BgMusicSource.Play();
                        BgMusicSource.loop = true;
                    }
                    break;
                case SOUND_LEVELMENU_BG:
                    if (IsMusicOn)
                    {
                        // The menu track restarts only when another clip is loaded or playback has
                        // stopped, so repeat calls keep it running without jumping back.
                        if (BgMusicSource.clip != _bgLevelMenu || BgMusicSource.isPlaying == false)
                        {
                            BgMusicSource.clip = _bgLevelMenu;
                            BgMusicSource.Play();
                            BgMusicSource.loop = true;
                        }
                    }
                    break;
                case SOUND_BIKE_ENGINE:
                    // The clip is assigned even when sound is off, so ResumeEngineSound later
                    // plays the vehicle chosen here.
                    EngineSoundSource.clip = _engineBike;
                    if (IsSoundOn)
                    {
                        EngineSoundSource.Play();
                        EngineSoundSource.loop = true;
                    }
                    break;
                case SOUND_SCOOTER_ENGINE:
                    EngineSoundSource.clip = _engineScooter;
                    if (IsSoundOn)
                    {
                        EngineSoundSource.Play();
                        EngineSoundSource.loop = true;
                    }
                    break;
                case SOUND_CAR_ENGINE:
                    EngineSoundSource.clip = _engineCar;
                    Common.Settings.PrintLog("engine sound selected");
                    if (IsSoundOn)
                    {
                        Common.Settings.PrintLog("engine sound on");
                        EngineSoundSource.Play();
                        EngineSoundSource.loop = true;
                    }
                    break;
                // Level-fail loops as music on BgMusicSource, replacing the current track, and
                // depends on the music flag, not the sound flag.
                case SOUND_FAIL:
                    if (IsMusicOn)
                    {
                        BgMusicSource.clip = _bgLevelFail;
                        BgMusicSource.Play();
                        BgMusicSource.loop = true;
                    }
                    break;
            }
        }

        public void SetEngineSoundPitch(float pitch)
        {
            // Pitch scales speed and tone: 1 is normal and 1.5 plays the engine half again as fast
            // and higher.
            EngineSoundSource.pitch = pitch;
        }

        public void PauseEngineSound()
        {
            EngineSoundSource.Pause();
        }

        public void ResumeEngineSound()
        {
            // Checks the sound flag so a resume after muting stays silent; the pause methods have
            // no check.
            if (IsSoundOn)
            {
                EngineSoundSource.Play();
            }
        }

        public void PauseBgMusic()
        {
            BgMusicSource.Pause();
        }

        public void ResumeBgMusic()
        {
            if (IsMusicOn)
            {
                BgMusicSource.Play();
            }
        }

        public AudioClip ReturnBgMusic()
        {
            return _bgGameplay;
        }
    }
}
