/*
 * Downloads one ad from a remote JSON feed and keeps it on disk for the loaders to show.
 * fetchCustomAd checks reachability, then a chain of coroutines downloads the feed and writes it
 * to a file. The file is parsed back into adsList, one entry is picked at random, and its video
 * and then its image are saved to fixed paths under the persistent data folder. The readiness
 * flags are the shared state: loaders poll isCustomAdVideoReady or isCustomAdReady, and check
 * fetchingInProgress before starting another fetch. The chosen entry's link goes to PlayerPrefs
 * under appLink for the click handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

[Serializable]
public class CustomAdClass : MonoBehaviour
{
    public int adId;
    public string videoLink;
    public string imageLink;
    public string playstoreLink;
}

public class CustomAdManager : MonoBehaviour
{
    private static CustomAdManager instance;

    private string jsonFileUrl = "https://videoads.example/videoAds/localAds.json";

    private string jsonstring;
    private string jsonFilePath;
    private string playstoreLink;
    private List<CustomAdClass> adsList = new List<CustomAdClass>();
    private JsonData jData;

    private int randomIndex;

    /// <summary>
    /// Created on first access. AddComponent runs Awake at once, and Awake assigns instance, so the
    /// getter returns the new component. Awake also marks the object DontDestroyOnLoad, so the
    /// flags and paths carry across scenes.
    /// </summary>
    public static CustomAdManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject camObj = new GameObject("cam");
                camObj.AddComponent<CustomAdManager>();
            }

            return instance;
        }
    }

    public bool isCustomAdReady { get; set; }
    public bool isCustomAdVideoReady { get; set; }
    public bool isCustomAdImageReady { get; set; }
    public bool wasCustomAdDisplayed { get; set; }
    public bool fetchingInProgress { get; set; }

    public string dirPath { get; set; }
    public string videoPath { get; set; }
    public string imagePath { get; set; }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        jsonFileUrl = "https://videoads.example/videoAds/localAds.json";
        dirPath = Application.persistentDataPath + "/CustomAds";
        jsonFilePath = dirPath + "/jsonFile.json";
        videoPath = dirPath + "/video.mp4";
        imagePath = dirPath + "/image";

        isCustomAdReady = false;
        isCustomAdVideoReady = false;
        isCustomAdImageReady = false;
        wasCustomAdDisplayed = false;
        fetchingInProgress = false;

        instance = this;
    }


    public void fetchCustomAd()
    {
        // Cleared when the fetch ends, whether it made the ad ready or failed, so a later loader
        // can fetch again.
        fetchingInProgress = true;
        GetJsonString();
    }

    void GetJsonString()
    {
        // Either reachable state starts the download. With no network the fetch ends at once and
        // the flag is cleared, so a later caller may retry.
        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork ||
            Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            Debug.Log("internet available");
            StartCoroutine(DownloadJsonFile());
        }
        else
        {
            Debug.Log("Internet not available");
            fetchingInProgress = false;
        }
    }

    IEnumerator DownloadJsonFile()
    {
        using WWW www = new WWW(jsonFileUrl);
        while (!www.isDone)
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            fetchingInProgress = false;
            yield break;
        }

        // The directory has to exist before WriteAllText, which would otherwise throw for a
        // missing folder.
        if (!File.Exists(jsonFilePath))
        {
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            File.Create(jsonFilePath).Dispose();
        }

        jsonstring = www.text;
        File.WriteAllText(jsonFilePath, jsonstring);
        Debug.Log(jsonstring);

        try
        {
            GetJsonData();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            fetchingInProgress = false;
        }
    }

    private void GetJsonData()
    {
        string jsonText = File.ReadAllText(jsonFilePath);

        jData = JsonMapper.ToObject(jsonText);
        // Each entry needs videoLink, imageLink and playstoreLink keys; a malformed feed throws,
        // which DownloadJsonFile catches and logs.
        for (int i = 0; i < jData.Count; i++)
        {
            // adId is the entry's position in this feed. Entries from every successful fetch are
            // appended to adsList, which is not cleared between fetches.
            CustomAdClass adsClass = new CustomAdClass();
            adsClass.adId = i;
            adsClass.videoLink = jData[i]["videoLink"].ToString();
            adsClass.imageLink = jData[i]["imageLink"].ToString();
            adsClass.playstoreLink = jData[i]["playstoreLink"].ToString();

            // ads list contains all limk
            adsList.Add(adsClass);
        }

        if (adsList.Count > 0)
        {
            StartCoroutine(DownloadVideo());
        }
        else
        {
            fetchingInProgress = false;
        }
    }

    IEnumerator DownloadVideo()
    {
        // Random.Range with int bounds excludes the upper one, so with three entries the index is
        // 0, 1 or 2.
        randomIndex = UnityEngine.Random.Range(0, adsList.Count);
        using WWW videoURL = new WWW(adsList[randomIndex].videoLink);

        while (!videoURL.isDone)
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (!string.IsNullOrEmpty(videoURL.error))
        {
            fetchingInProgress = false;
            yield break;
        }

        if (!File.Exists(videoPath))
        {
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            File.Create(videoPath).Dispose();
        }

        File.WriteAllBytes(videoPath, videoURL.bytes);
        Debug.Log("Video downloaded");
        // This is raised before the image download, so BoxAdLoader can start on the video alone.
        // If the image then fails, this stays true while isCustomAdReady stays false.
        isCustomAdVideoReady = true;

        // image download

        using WWW imageURL = new WWW(adsList[randomIndex].imageLink);

        while (!imageURL.isDone)
        {
            yield return new WaitForSeconds(0.25f);
        }

        if (!string.IsNullOrEmpty(imageURL.error))
        {
            fetchingInProgress = false;
            yield break;
        }

        // No directory check is needed here because the video step above has already created
        // dirPath.
        File.WriteAllBytes(imagePath, imageURL.bytes);
        Debug.Log("Image Downloaded");
        isCustomAdImageReady = true;

        playstoreLink = adsList[randomIndex].playstoreLink;

        // LocalAds also writes the appLink key, so the last download from either pipeline decides
        // where clicks lead.
        PlayerPrefs.SetString("appLink", playstoreLink);
        PlayerPrefs.SetInt("offlineAdAvailable", 1);
        
        // Set only after the video, image and link are all saved, which is the state
        // FullScreenAdLoader waits for.
        isCustomAdReady = true;
        fetchingInProgress = false;
    }
}
