/*
 * Shows the downloaded ad video inside this object's RawImage child as a clickable, looping box.
 * Start copies the file paths from CustomAdManager. If the manager already reports the ad ready,
 * it starts playback at once; otherwise it asks the manager to fetch and polls until the video
 * file is saved. Two coroutines then start together: playVideo1 prepares a VideoPlayer on the
 * local file and raises boxAdLoaded, and playBoxVideo waits for that flag before it wires the
 * click button, binds the texture and starts playback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class BoxAdLoader : MonoBehaviour
{
    private GameObject videoBoxImg;
    private RawImage rawImg;
    private VideoClip videoClip;
    private VideoPlayer videoPlayer;
    private VideoSource videoSource;
    private AudioSource audioSource;

    /// <summary>
    /// Set only by playVideo1 once preparation finishes, and polled once a second by playBoxVideo,
    /// so it is the only hand-off between the two coroutines.
    /// </summary>
    private bool boxAdLoaded;

    private string dirPath, videoPath, imagePath;

    // Start is called before the first frame update
    void Start()
    {
        dirPath = CustomAdManager.Instance.dirPath;
        videoPath = CustomAdManager.Instance.videoPath;
        imagePath = CustomAdManager.Instance.imagePath;

        videoBoxImg = gameObject;

        rawImg = gameObject.GetComponentInChildren<RawImage>();

        displayBoxVideoAdWhenReady();
    }

    private void displayBoxVideoAdWhenReady()
    {
        if (CustomAdManager.Instance.isCustomAdReady)
        {
            videoBoxImg.SetActive(true);
            StartCoroutine(playVideo1());
            StartCoroutine(playBoxVideo());
        }
        else
        {
            StartCoroutine(fetchCustomAd());
        }
    }

    IEnumerator fetchCustomAd()
    {
        if (!CustomAdManager.Instance.fetchingInProgress)
        {
            CustomAdManager.Instance.fetchCustomAd();
        }

        // This waits on the video flag rather than on isCustomAdReady, so playback can begin
        // before the manager has written the image and the appLink preference.
        while (!CustomAdManager.Instance.isCustomAdVideoReady)
        {
            Debug.Log("fetching custom ad video...");
            yield return new WaitForSeconds(1);
        }

        StartCoroutine(playVideo1());
        StartCoroutine(playBoxVideo());
    }

    IEnumerator playVideo1()
    {
        videoPlayer = gameObject.AddComponent<VideoPlayer>();
        audioSource = gameObject.AddComponent<AudioSource>();

        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = videoPath;
        videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        videoPlayer.EnableAudioTrack(0, true);
        videoPlayer.SetTargetAudioSource(0, audioSource);
        videoPlayer.clip = videoClip;

        videoPlayer.Prepare();
        while (!videoPlayer.isPrepared)
        {
            yield return new WaitForSeconds(1f);
        }

        boxAdLoaded = true;
    }

    IEnumerator playBoxVideo()
    {
        while (!boxAdLoaded)
        {
            yield return new WaitForSeconds(1);
        }

        var adButton = videoBoxImg.AddComponent<Button>();
        adButton.onClick.AddListener(() =>
        {
            Debug.Log("Adbox clicked");
            // The preference is read at click time, so a link saved after the button was added is
            // still the one opened.
            Application.OpenURL(PlayerPrefs.GetString("appLink", "www.google.com"));
        });

        videoBoxImg.SetActive(true);
        rawImg.texture = videoPlayer.texture;
        yield return new WaitForSeconds(1f);

        videoPlayer.Play();
        videoPlayer.isLooping = true;
    }
}
