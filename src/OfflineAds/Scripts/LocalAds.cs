/*
 * Runs a second, independent ad pipeline with its own feed, file folder and JSON keys, and shows
 * the result as a video box with an install card. Start hides both views and, unless the static
 * LocalAdDisplayed flag is set, downloads the feed, saves and parses it, picks a random entry and
 * downloads its video and image. ShowFullScreenVideoAd then loads the image into the card, and
 * PlayBoxVideo plays the video in VideoBoxImg. The static LocalAdPlaying flag tracks whether the
 * box is showing, and reaching the end of the clip or calling CloseVideoBoxAd hides the box again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Common;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

[Serializable]
public class LocalAdsClass
{
    public int adId;
    public string video;
    public string image;
    public string link;
}

namespace OfflineAds.Scripts
{
    public class LocalAds : MonoBehaviour
    {
        private const string LocalPlayStoreLink = "https://www.studio.example";

        private static LocalAds _instance;

        /// <summary>
        /// Both flags are static, so every LocalAds shares them and they last for the app run
        /// across scene loads. Only OnRewardedVideoComplete sets LocalAdDisplayed, so until then
        /// each new LocalAds fetches again when the network is available.
        /// </summary>
        public static bool LocalAdDisplayed;
        public static bool LocalAdPlaying;

        public GameObject InstallCard;

        private string _localAdsJsonstring;

        private string _localAdsJsonUrl =
            "https://games.example/api/nepal-driving-test/bigyapan/android-ads.json";

        private string _localAdsJsonFilePath;

        private string _videoPath;
        private string _imagePath;
        private string _dirPath;

        private string _playstoreLink;

        private List<LocalAdsClass> _adsList = new List<LocalAdsClass>();
        private JsonData _jData;

        private Image _adImage;
        private int _randomIndex;

        // CUSTOM BOX AD VARS START
        public GameObject VideoBoxImg;
        private RawImage _rawImg;
        private VideoClip _videoClip;
        private VideoPlayer _videoPlayer;
        private VideoSource _videoSource;
        private AudioSource _audioSource;
        // CUSTOM BOX AD VARS END


        public static LocalAds Instance
        {
            get
            {
                if (_instance == null)
                {
                    var adLoader = new GameObject("la");
                    adLoader.AddComponent<LocalAds>();
                }

                return _instance;
            }
        }

        private void Awake()
        {
            _instance = this;

            _localAdsJsonUrl =
                "https://games.example/api/nepal-driving-test/bigyapan/android-ads.json";
            _dirPath = Application.persistentDataPath + "/LocalAds";
            _localAdsJsonFilePath = _dirPath + "/jsonFile.json";
            _videoPath = _dirPath + "/video.mp4";
            _imagePath = _dirPath + "/image";
        }

        private void Start()
        {
            _adImage = InstallCard.transform.GetChild(0).GetComponent<Image>();

            InstallCard.SetActive(false);

            if (!LocalAdDisplayed)
            {
                GetJsonString();
            }


            _rawImg = VideoBoxImg.GetComponentInChildren<RawImage>();
            VideoBoxImg.SetActive(false);
        }

        private void GetJsonString()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                StartCoroutine(DownloadJsonFile());
            }
        }

        private IEnumerator DownloadJsonFile()
        {
            using var www = new WWW(_localAdsJsonUrl);
            while (!www.isDone)
            {
                yield return new WaitForSeconds(0.5f);
            }

            // Creating the folder here also serves DownloadVideo, which writes into _dirPath
            // without checking that it exists.
            if (!File.Exists(_localAdsJsonFilePath))
            {
                if (!Directory.Exists(_dirPath))
                {
                    Directory.CreateDirectory(_dirPath);
                }

                File.Create(_localAdsJsonFilePath).Dispose();
            }

            _localAdsJsonstring = www.text;
            File.WriteAllText(_localAdsJsonFilePath, _localAdsJsonstring);

            try
            {
                GetJsonData();
            }
            catch (Exception e)
            {
                // Any failure while parsing or reading entries ends here with only a log, and no
                // ad is downloaded or shown.
                Settings.PrintLog(e.Message);
            }
        }

        private void GetJsonData()
        {
            var jsonText = File.ReadAllText(_localAdsJsonFilePath);

            _jData = JsonMapper.ToObject(jsonText);
            Debug.Log("arraysize: " + _jData.Count);
            // Expects a top-level array whose entries carry video, image and link keys. adId is
            // the entry's index, and entries accumulate in _adsList across calls.
            for (var i = 0; i < _jData.Count; i++)
            {
                var adsClass = new LocalAdsClass();
                adsClass.adId = i;
                adsClass.video = _jData[i]["video"].ToString();
                adsClass.image = _jData[i]["image"].ToString();
                adsClass.link = _jData[i]["link"].ToString();
                _adsList.Add(adsClass);
            }

            if (_adsList.Count > 0)
            {
                StartCoroutine(DownloadVideo());
            }
        }

        private IEnumerator DownloadVideo()
        {
            _randomIndex = UnityEngine.Random.Range(0, _adsList.Count);
            using var videoUrl = new WWW(_adsList[_randomIndex].video);
            while (!videoUrl.isDone)
            {
                yield return new WaitForSeconds(0.5f);
            }

            // A failed video or image download stops the chain without a log. Any previously saved
            // files are left in place and nothing is shown.
            if (!string.IsNullOrEmpty(videoUrl.error))
            {
                yield break;
            }

            File.WriteAllBytes(_videoPath, videoUrl.bytes);

            using var imageUrl = new WWW(_adsList[_randomIndex].image);
            while (!imageUrl.isDone)
            {
                yield return new WaitForSeconds(0.25f);
            }

            if (!string.IsNullOrEmpty(imageUrl.error))
            {
                yield break;
            }

            File.WriteAllBytes(_imagePath, imageUrl.bytes);

            _playstoreLink = _adsList[_randomIndex].link;

            // This shares the appLink key with CustomAdManager, so the most recent download from
            // either pipeline sets the link used by both click handlers.
            PlayerPrefs.SetString("appLink", _playstoreLink);
            PlayerPrefs.SetInt("offlineAdAvailable", 1);

            // The ad is shown as soon as its files are saved, with no readiness flag for other
            // classes to poll.
            ShowFullScreenVideoAd();
        }

        public void ShowFullScreenVideoAd()
        {
            // The image at _imagePath becomes the install card's sprite, sized to the decoded
            // picture by LoadImage. The video then plays in the box rather than full screen.
            if (File.Exists(_videoPath))
            {
                var imgByte = File.ReadAllBytes(_imagePath);

                var adTexture = new Texture2D(1, 1);
                adTexture.LoadImage(imgByte);
                var adSprite = Sprite.Create(adTexture,
                    new Rect(0f, 0f, adTexture.width, adTexture.height),
                    new Vector2(0.5f, 0.5f), 100f);

                _adImage.preserveAspect = true;
                _adImage.sprite = adSprite;

                StartCoroutine(PlayBoxVideo());
            }
        }

        private IEnumerator PlayRewardedVideo(string videoPath)
        {
            Handheld.PlayFullScreenMovie(videoPath, Color.black,
                FullScreenMovieControlMode.Hidden);
            yield return new WaitForSeconds(0.1f);
            InstallCard.SetActive(true);
            LocalAdPlaying = true;
        }

        /// <summary>
        /// Hides the card and records the ad as shown, which keeps later LocalAds instances from
        /// fetching again during this run.
        /// </summary>
        public void OnRewardedVideoComplete()
        {
            InstallCard.SetActive(false);
            LocalAdDisplayed = true;
            LocalAdPlaying = false;
        }

        /// <summary>
        /// Opens the saved link, falling back to a fixed default, and hides the card without
        /// setting LocalAdDisplayed.
        /// </summary>
        public void InstallAps()
        {
            Application.OpenURL(PlayerPrefs.GetString("appLink",
                "www.google.com"));
            InstallCard.SetActive(false);
        }


        private IEnumerator PlayBoxVideo()
        {
            _videoPlayer = gameObject.AddComponent<VideoPlayer>();
            _audioSource = gameObject.AddComponent<AudioSource>();

            _videoPlayer.source = VideoSource.Url;
            _videoPlayer.url = _videoPath;
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            _videoPlayer.EnableAudioTrack(0, true);
            _videoPlayer.SetTargetAudioSource(0, _audioSource);
            _videoPlayer.clip = _videoClip;
            _videoPlayer.aspectRatio = VideoAspectRatio.FitInside;

            _videoPlayer.Prepare();
            // Subscribed before playback so that the end of the non-looping clip calls
            // BoxVideoEnded, which hides the box through CloseVideoBoxAd.
            _videoPlayer.loopPointReached += BoxVideoEnded;

            // Readiness is polled once a second, so the box may appear up to a second after
            // preparation completes, plus the half-second wait before Play.
            while (!_videoPlayer.isPrepared)
            {
                yield return new WaitForSeconds(1f);
            }

            var videoBoxButton = VideoBoxImg.AddComponent<Button>();
            videoBoxButton.onClick.AddListener(() =>
            {
                Application.OpenURL(PlayerPrefs.GetString("appLink", LocalPlayStoreLink));
            });

            VideoBoxImg.SetActive(true);
            _rawImg.texture = _videoPlayer.texture;
            yield return new WaitForSeconds(0.5f);

            _videoPlayer.Play();
            LocalAdPlaying = true;
            // The install card is shown with the video and stays visible when the box closes. Only
            // OnRewardedVideoComplete or InstallAps hide it.
            InstallCard.SetActive(true);
        }

        private void BoxVideoEnded(VideoPlayer source)
        {
            CloseVideoBoxAd();
        }

        /// <summary>
        /// Hides only the box and clears LocalAdPlaying. The install card and LocalAdDisplayed are
        /// left as they are.
        /// </summary>
        public void CloseVideoBoxAd()
        {
            VideoBoxImg.SetActive(false);
            LocalAdPlaying = false;
        }
    }
}
