/*
 * Keeps offline quiz data on the device in step with a remote version number. Sync starts a
 * coroutine that fetches the version text. When that version is newer than the stored
 * "FileVersion", the coroutine downloads a zip, extracts it and copies four JSON files into the
 * offline folder. It also starts one coroutine per category or question image. Start must run
 * before Sync, because Start builds every folder path. "Downloading" is set to 1 while a newer
 * version is processed and set back to 0 on each normal way out. The new version is stored only
 * after a fixed wait.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.IO;
using LitJson;
using System.IO.Compression;

namespace Common
{
    public class PersistentScript1 : MonoBehaviour
    {
        /// <summary>
        /// The first instance to wake; later copies destroy themselves.
        /// </summary>
        private static PersistentScript1 _instance;

        /// <summary>
        /// Local paths of the four JSON files inside the extracted zip, set just before the
        /// download.
        /// </summary>
        string _jUrlImage;
        string _jUrlNoImage;
        string _jUrlLongQa;
        string _jUrlMessage;

        /// <summary>
        /// Raw text read from those four files.
        /// </summary>
        string _jstringMessage;
        string _jstringNoImg;
        string _jstringImage;
        string _jstringLongQa;

        /// <summary>
        /// Offline data folder, its image folder and the category-image subfolder, all built in
        /// Start.
        /// </summary>
        string _path;
        string _imagePath;
        string _subCategoryImagePath;

        /// <summary>
        /// Reused: it holds the parsed no-image file first, then the image quiz file.
        /// </summary>
        JsonData _jData;
        string _zipUrl;
        /// <summary>
        /// Download folder for the zip, the zip file and its extraction folder, all under
        /// persistent data.
        /// </summary>
        string _targetDirPath;
        string _targetFilePath;
        string _extractionDirPath;
        float _fileVersion;

        /// <summary>
        /// Singleton: the first instance survives scene loads, and any later copy destroys its own
        /// GameObject.
        /// </summary>
        void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }
        // Use this for initialization
        void Start()
        {
            // The whole tree under this folder is deleted at the end of CheckVersion.
            _targetDirPath = Application.persistentDataPath + "/Resources/OfflineZipFile";
            _targetFilePath = _targetDirPath + "/zipfile.zip";

            _extractionDirPath = _targetDirPath + "/Extracts";

            _path = Application.persistentDataPath + "/Resources/OfflineData";
            _imagePath = _path + "/OfflineImages";
            _subCategoryImagePath = _imagePath + "/SubCategoryImages";
        }

        /// <summary>
        /// Seeds FileVersion with 0 on the first run, so a fresh install compares against version
        /// 0.
        /// </summary>
        public void Sync()
        {
            if (!PlayerPrefs.HasKey("FileVersion"))
            {
                PlayerPrefs.SetFloat("FileVersion", 0.0f);
            }

            StartCoroutine(CheckVersion(Const.RemoteGameVersion));
        }


        /// <summary>
        /// Compares the remote version with the stored one; e.g. remote "1.5" against a stored 1.0
        /// downloads, while remote "1.0" against 1.0 only clears Downloading.
        /// </summary>
        private IEnumerator CheckVersion(string versionUrl)
        {
            WWW vlink = new WWW(versionUrl);

            yield return vlink;
            Settings.PrintLog("version is " + vlink.text);
            if (vlink.isDone)
            {
                if (vlink.bytesDownloaded > 0)
                {
                    // The invariant culture makes a dot decimal parse the same on every device
                    // locale; non-numeric text throws and ends the coroutine.
                    _fileVersion = float.Parse(vlink.text, CultureInfo.InvariantCulture);

                    // With the offline no-image file missing, any remote version above 0 counts as
                    // newer and forces a fresh download.
                    if (!File.Exists(_path + "/newNoImg.json"))
                    {
                        PlayerPrefs.SetFloat("FileVersion", 0);
                    }
                    if (_fileVersion > PlayerPrefs.GetFloat("FileVersion", 0))
                    {
                        Settings.PrintLog("existing Version: " + PlayerPrefs.GetFloat("FileVersion", 0));
                        Settings.PrintLog("available Version: " + _fileVersion);

                        // Marks a sync in progress until the files are written and the wait below
                        // has passed.
                        PlayerPrefs.SetInt("Downloading", 1);


                        _zipUrl = "https://games.example/api/nepal-driving-test/zipTest.zip";
                        _jUrlNoImage = _extractionDirPath + "/zipTest/JsonFiles/newNoImg.json";
                        _jUrlImage = _extractionDirPath + "/zipTest/JsonFiles/quizQs+Image.json";
                        _jUrlLongQa = _extractionDirPath + "/zipTest/JsonFiles/LongQA.json";
                        _jUrlMessage = _extractionDirPath + "/zipTest/JsonFiles/messages.json";

                        WWW zipConnection = new WWW(_zipUrl);
                        yield return zipConnection;
                        if (zipConnection.isDone)
                        {
                            byte[] zipBytes = zipConnection.bytes;
                            // The folder must exist before writing; the empty file created here is
                            // then overwritten with the downloaded bytes.
                            if (!File.Exists(_targetFilePath))
                            {
                                if (!Directory.Exists(_targetDirPath))
                                {
                                    Directory.CreateDirectory(_targetDirPath);
                                }
                                File.Create(_targetFilePath).Close();
                            }
                            File.WriteAllBytes(_targetFilePath, zipBytes);

                            Settings.PrintLog("File downloaded to " + _targetFilePath);

                            // Extracts into the folder that the JSON paths above point into, under
                            // "zipTest/JsonFiles".
                            Extract2Destination(_targetFilePath, _extractionDirPath);
                        }
                        _jstringNoImg = File.ReadAllText(_jUrlNoImage);
                        if (_jstringNoImg.Length > 0)
                        {
                            // Strips the outer array brackets so the text parses as one object
                            // with a "Categories" key; e.g. "[{...}]" becomes "{...}". Every
                            // leading '[' and trailing ']' is removed, not just one.
                            _jstringNoImg = _jstringNoImg.TrimStart('[');
                            _jstringNoImg = _jstringNoImg.TrimEnd(']');
                            string path = "/newNoImg.json";
                            // Creates the folder and file only when the file is missing; the write
                            // below overwrites the file either way.
                            if (File.Exists(_path + path))
                            {
                            }
                            else
                            {
                                Directory.CreateDirectory(_path);
                                File.Create(_path + path).Close();
                            }
                            File.WriteAllText(_path + path, _jstringNoImg);
                            _jData = JsonMapper.ToObject(_jstringNoImg);

                            // From this file, only each category's image is fetched; a failure
                            // reading one category's path is logged and the loop moves on.
                            int categoryCount = _jData["Categories"].Count;
                            for (int i = 0; i < categoryCount; i++)
                            {
                                int questionCount = _jData["Categories"][i]["questions"].Count;
                                try
                                {
                                    string imageUrl = _jData["Categories"][i]["catImagePath"].ToString();
                                    if (!Directory.Exists(_subCategoryImagePath))
                                    {
                                        Directory.CreateDirectory(_subCategoryImagePath);
                                    }
                                    // Runs as a separate coroutine; the loop does not wait for it.
                                    StartCoroutine(FetchImage(imageUrl, _subCategoryImagePath));
                                }
                                catch (System.Exception e)
                                {
                                    Settings.PrintLog("could not fetch category image: " + e);                                   
                                }
                            }                           
                        }
                        // The long-QA text is copied as read, with no bracket trimming or parsing.
                        _jstringLongQa = File.ReadAllText(_jUrlLongQa);
                        if (_jstringLongQa.Length > 0)
                        {
                            string path1 = "/LongQAOffline.json";
                            if (File.Exists(_path + path1))
                            {
                            }
                            else
                            {
                                if (!Directory.Exists(_path))
                                {
                                    Directory.CreateDirectory(_path);
                                }
                                File.Create(_path + path1).Close();
                            }
                            File.WriteAllText(_path + path1, _jstringLongQa);
                        }
                        // The image quiz file is stored untrimmed and parsed as read; then both
                        // category and question images are fetched.
                        _jstringImage = File.ReadAllText(_jUrlImage);
                        if (_jstringImage.Length > 0)
                        {
                            string path2 = "/new.json";
                            if (File.Exists(_path + path2))
                            {
                            }
                            else
                            {
                                if (!Directory.Exists(_path))
                                {
                                    Directory.CreateDirectory(_path);
                                }
                                File.Create(_path + path2).Close();
                            }
                            File.WriteAllText(_path + path2, _jstringImage);
                            _jData = JsonMapper.ToObject(_jstringImage);

                            int categoryCount = _jData["Categories"].Count;
                            for (int i = 0; i < categoryCount; i++)
                            {
                                int questionCount = _jData["Categories"][i]["questions"].Count;
                                try
                                {
                                    string imageUrl = _jData["Categories"][i]["catImagePath"].ToString();
                                    if (!Directory.Exists(_subCategoryImagePath))
                                    {
                                        Directory.CreateDirectory(_subCategoryImagePath);
                                    }
                                    StartCoroutine(FetchImage(imageUrl, _subCategoryImagePath));
                                }
                                catch (System.Exception e)
                                {
                                    Settings.PrintLog("could not fetch category image: " + e);
                                }


                                // One coroutine per question writes into the main image folder;
                                // e.g. 3 categories of 20 questions start 60 question fetches plus
                                // 3 category fetches. This loop sits outside the try, so a failure
                                // here ends CheckVersion.
                                for (int j = 0; j < questionCount; j++)
                                {
                                    string questionImageUrl = _jData["Categories"][i]["questions"][j]["ImagePath"].ToString();
                                    StartCoroutine(FetchImage(questionImageUrl, _imagePath));
                                }
                            }
                        }
                        // The messages text is copied as read.
                        _jstringMessage = File.ReadAllText(_jUrlMessage);
                        if (_jstringMessage.Length > 0)
                        {
                            string path3 = "/messages.json";
                            if (File.Exists(_path + path3))
                            {
                            }
                            else
                            {
                                if (!Directory.Exists(_path))
                                {
                                    Directory.CreateDirectory(_path);
                                }
                                File.Create(_path + path3).Close();
                            }
                            File.WriteAllText(_path + path3, _jstringMessage);
                        }


                        // The new version is recorded after a fixed 9-second wait, not when the
                        // image coroutines finish.
                        yield return new WaitForSeconds(9f);
                        PlayerPrefs.SetFloat("FileVersion", _fileVersion);
                        PlayerPrefs.SetInt("Downloading", 0);
                    }
                    else
                    {
                        // The remote version is not newer, so there is nothing to download.
                        PlayerPrefs.SetInt("Downloading", 0);
                    }
                }
                else
                {
                    // Zero bytes received counts as a connection problem.
                    Settings.PrintLog("Connection problem");
                    PlayerPrefs.SetInt("Downloading", 0);
                }
            }
            else
            {
                Settings.PrintLog("Connection problem");
                PlayerPrefs.SetInt("Downloading", 0);
            }
            // Deletes the zip and the extracted files; a failure, such as the folder never having
            // been created, is only logged.
            try
            {
                Directory.Delete(_targetDirPath, true);
            }
            catch (System.Exception e) { Settings.PrintLog(e.Message); }
        }

        /// <summary>
        /// Extracts only when the zip exists; the overwrite flag replaces files left by an earlier
        /// sync.
        /// </summary>
        void Extract2Destination(string sourceFilePath, string targetDirectoryPath)
        {

            if (File.Exists(sourceFilePath))
            {
                ZipFile.ExtractToDirectory(sourceFilePath, targetDirectoryPath, true);
            }
        }

        /// <summary>
        /// Writes one image under targetPath. Links containing "http" are downloaded and named by
        /// stripping a known prefix and token query. Other names are read from the extracted
        /// QuestionImages folder.
        /// </summary>
        IEnumerator FetchImage(string ImgLink, string targetPath)
        {
            string tempName = ImgLink;
            string newName = tempName;
            byte[] imgbyte;
            if (ImgLink.Contains("http"))
            {
                // Removes the storage prefix and whichever of two token suffixes is present,
                // leaving the bare file name; e.g. prefix + "sign.png" + suffix gives "sign.png".
                newName = tempName.Replace("https://firebasestorage.googleapis.com/v0/b/YOUR_FIREBASE_PROJECT_ID.appspot.com/o/Images%2F", string.Empty);
                newName = newName.Replace(
                    newName.Contains("?alt=media&token=YOUR_STORAGE_TOKEN_1") ? "?alt=media&token=YOUR_STORAGE_TOKEN_1"
                    : "?alt=media&token=YOUR_STORAGE_TOKEN_2", string.Empty);
                // Category-image host links take their name from the original link, so the token
                // stripping above is discarded for them.
                if (tempName.Contains("https://files-host.example/drivingFiles/categoryImages/"))
                {
                    newName = tempName.Replace("https://files-host.example/drivingFiles/categoryImages/", string.Empty);
                }
                WWW imgLink = new WWW(ImgLink);
                yield return imgLink;
                imgbyte = imgLink.bytes;
            }
            else
            {
                newName = ImgLink;
                string sourceDir = _extractionDirPath + "/zipTest/QuestionImages";
                string sourceFile = sourceDir + "/" + newName;
                // Both the source and the target go through IsInsideFolder, so a name such as
                // "../x.png" can't read or write outside the image folders.
                if (!IsInsideFolder(sourceDir, sourceFile))
                {
                    Settings.PrintLog("skipping image outside image folder: " + newName);
                    yield break;
                }
                imgbyte = File.ReadAllBytes(sourceFile);
            }
            // Creates the main image folder even when targetPath is the category subfolder, which
            // the callers create themselves.
            if (!Directory.Exists(_imagePath))
            {
                Directory.CreateDirectory(_imagePath);
            }

            string targetFile = targetPath + "/" + newName;
            if (!IsInsideFolder(targetPath, targetFile))
            {
                Settings.PrintLog("skipping image outside image folder: " + newName);
                yield break;
            }
            File.WriteAllBytes(targetFile, imgbyte);
        }

        /// <summary>
        /// Resolves both paths to absolute form and compares against the base with a trailing
        /// separator, so "/data/img2/a.png" does not count as inside "/data/img". The comparison is
        /// ordinal and therefore case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string filePath)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(root, System.StringComparison.Ordinal);
        }
    }
}
