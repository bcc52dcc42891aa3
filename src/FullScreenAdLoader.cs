/*
 * Shows the downloaded ad once per app run as a full-screen movie followed by an install card.
 * Awake registers the instance and copies the file paths from CustomAdManager. Start hides the
 * card and, unless the manager records the ad as already shown, waits until the whole ad is ready,
 * triggering a fetch if none is running. ShowRewardedVideo turns the saved image into the card's
 * sprite and plays the saved video. After that the card appears and the manager's
 * wasCustomAdDisplayed flag is set.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class FullScreenAdLoader : MonoBehaviour
{
    private static FullScreenAdLoader _instance;

    private string _videoPath, _imagePath;

    public GameObject RewardedInstallCard;
    private Image _adImage;

    public static FullScreenAdLoader Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject adLoader = new GameObject("fal");
                adLoader.AddComponent<FullScreenAdLoader>();
                
            }
            return _instance;
        }
    }

    private void Awake()
    {
        _instance = this;

        _videoPath = CustomAdManager.Instance.videoPath;
        _imagePath = CustomAdManager.Instance.imagePath;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The card's first child must carry the Image that receives the ad picture.
        _adImage = RewardedInstallCard.transform.GetChild(0).GetComponent<Image>();

        RewardedInstallCard.SetActive(false);
        
        if (!CustomAdManager.Instance.wasCustomAdDisplayed)
        {
            StartCoroutine(ShowCustomVideoAdWhenReady());
        }
    }

    IEnumerator ShowCustomVideoAdWhenReady()
    {
        if (CustomAdManager.Instance.isCustomAdReady)
        {
            ShowRewardedVideo();
        }
        else
        {
            if (!CustomAdManager.Instance.fetchingInProgress)
            {
                CustomAdManager.Instance.fetchCustomAd();
            }

            while (!CustomAdManager.Instance.isCustomAdReady)
            {
                Debug.Log("fetching custom video ad ...");
                yield return new WaitForSeconds(1);
            }

            ShowRewardedVideo();
        }
    }
    
    
    public void ShowRewardedVideo()
    {
        Debug.Log("Build on Android/iOS Device to watch videos!");
        if (File.Exists(_videoPath))
        {
            var imgByte = File.ReadAllBytes(_imagePath);

            // LoadImage replaces the 1x1 placeholder size with the decoded image's size, so the
            // sprite rectangle covers the whole picture, pivoted at its centre.
            var adTexture = new Texture2D(1, 1);
            adTexture.LoadImage(imgByte);
            var adSprite = Sprite.Create(adTexture, new Rect(0f, 0f, adTexture.width, adTexture.height),
                new Vector2(0.5f, 0.5f), 100f);

            _adImage.preserveAspect = true;
            _adImage.sprite = adSprite;

            StartCoroutine(PlayRewardedVideo(_videoPath));
        }
    }

    private void PlayRVideo(string videoPath)
    {
        StartCoroutine(PlayRewardedVideo(videoPath));
    }


    IEnumerator PlayRewardedVideo(string videoPath)
    {
        Handheld.PlayFullScreenMovie(videoPath, Color.black,
            FullScreenMovieControlMode.Hidden);
        yield return new WaitForSeconds(0.1f);
        RewardedInstallCard.SetActive(true);
        // The flag lives on the persistent manager rather than here, so loaders in later scenes
        // skip the ad.
        CustomAdManager.Instance.wasCustomAdDisplayed = true;
    }

    public void OnRewardedVideoComplete()
    {
        RewardedInstallCard.SetActive(false);
    }

    public void InstallAps()
    {
        // Falls back to Common.Const.RemoteAppLink when no ad link has been stored.
        Application.OpenURL(PlayerPrefs.GetString("appLink", Common.Const.RemoteAppLink));
    }
}
