using System.IO;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

/**
 * Class that controls UI of mcq category menu with button
 */
public class MCQQuizCategoryController : MonoBehaviour {

    /*variable to hold scrlllable stuff */
    public Transform Content;
    /// <summary>
    /// The prefab needs at least 5 children: index 2 is the score label and index 4 the progress
    /// image.
    /// </summary>
    public GameObject CatButtonObj;
    private int MCQCatSize;
    private int MCQCatIndex;

    //Variables to save and get json values (categories and its details)
    string jString;
    String pathNoImage;
    JsonData jData;

    void ShowMessage()
    {
        // MessagePanel children are found by position: title, message, then button, under its
        // first child.
        Text Title = MessagePanel.transform.GetChild(0).GetChild(0).GetComponent<Text>();
        Text Message = MessagePanel.transform.GetChild(0).GetChild(1).GetComponent<Text>();
        Button ClickButton = MessagePanel.transform.GetChild(0).GetChild(2).GetComponent<Button>();

        // The OK button goes back to the category menu, because there is no data to show here.
        ClickButton.onClick.AddListener(() => {
            MessagePanel.SetActive(false);
            GoToQuizCategoryMenu();
        });

        Title.text = "Data Not Ready!";
        Message.text = "There is no data or data is being downloaded\nPlease check back in a moment";
        MessagePanel.SetActive(true);
    }

    /** Checking if the user shall access test for reading contents from daily use switch to language
     * functionality by set and get string from shared preference  **/
    void Start () {


        // A missing file and an empty file both show the not-ready message, so the JSON is parsed
        // only when the file has content.
        if (!File.Exists(Application.persistentDataPath + "/Resources/OfflineData/newNoImg.json"))
        {
            ShowMessage();
        }
        else if (new FileInfo(Application.persistentDataPath + "/Resources/OfflineData/newNoImg.json").Length == 0)
        {
            ShowMessage();
        }
        else
        {
            SetLanguage();
            //getting json value from data
            pathNoImage = Application.persistentDataPath + "/Resources/OfflineData/newNoImg.json";
            jString = File.ReadAllText(pathNoImage);
            jData = JsonMapper.ToObject(jString);
            // One button per entry of the Categories array.
            MCQCatSize = jData["Categories"].Count;
            for (int i = 0; i < MCQCatSize; i++)
            {
                // Copied so that each click handler captures its own index instead of the loop
                // variable.
                int catIndex = i;
                GameObject obj;
                obj = Instantiate(CatButtonObj, Content);
                obj.transform.localScale = new Vector3(1, 1, 1);
                Button newButton = obj.GetComponent<Button>();
                // The buttons are square and sized at 1/7.5 of the screen width, for example 144
                // px on a 1080 px wide screen.
                newButton.GetComponent<RectTransform>().sizeDelta = new Vector2((Screen.width / 7.5f), (Screen.width / 7.5f));
                Text text = newButton.GetComponentInChildren<Text>();
                Text Title = newButton.transform.GetChild(2).GetComponent<Text>();
                // The stored high score is shown at half its value as a percent, so a score of 200
                // reads "100%". A missing key reads 0.
                Title.text = "" + (PlayerPrefs.GetInt("HiScoreMCQ" + catIndex) * 0.5f) + "%";

                Image progress = newButton.transform.GetChild(4).GetComponent<Image>();
                // The factor is 0.005 per point, so a score of 200 fills the ring, matching the
                // 100% label.
                progress.fillAmount = PlayerPrefs.GetInt("HiScoreMCQ" + catIndex) * 0.05f * 0.1f;

                // In the title array, index 1 is used for language "e" and index 0 for any other
                // or missing setting. Each uses its own font.
                if (PlayerPrefs.GetString("pref_language") == "e")
                {
                    text.font = Resources.Load<Font>("Roboto-Medium");
                    text.text = jData["Categories"][i]["title"][1].ToString();
                }
                else
                {
                    text.font = Resources.Load<Font>("Preeti-Regular");
                    text.text = jData["Categories"][i]["title"][0].ToString();
                }

                newButton.onClick.AddListener(() => {
                    // The chosen category index is passed to the quiz scene through prefs.
                    PlayerPrefs.SetInt("MCQCatIndex", catIndex);
                    SceneManager.LoadScene("QuizMCQ1");

                });

            }
        }
    }

    /** Exit a test using escape button  of hardware **/
    void FixedUpdate()
    {
        if (Input.GetKey(KeyCode.Escape))
        {
            GoToQuizCategoryMenu();
        }
    }

    /**
     * Exit current scenario and navigate to previous one
     */ 
    public void GoToQuizCategoryMenu()
    {
        SceneManager.LoadScene("QuizCategoryMenu1");

    }

    /**
     * Control all personalization of language
     */
    void SetLanguage()
    {
        // This follows the same "e" check as the buttons, so the title and the buttons use the
        // same language.
        if (PlayerPrefs.GetString("pref_language") == "e")
        {

            TitleText.font = Resources.Load<Font>("Roboto-Medium");
            TitleText.text = "Select a Topic";

        }
        else
        {
            TitleText.font = Resources.Load<Font>("Preeti-Regular");
            TitleText.text = "lzif{s %fGg'xf];";
        }
    }

    //Declaring Components in inspectors
    public GameObject MessagePanel;
    public Text TitleText;
}
