using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

/// <summary>
/// Shows every long question from the offline JSON as a card, followed by an agreement toggle whose
/// state is saved in prefs.
/// </summary>
public class LongQAController : MonoBehaviour {
    /** Back button one click exit Question and Answer Test **/
    private Button BackButton;

    /** List of all Q & A (Long)  **/
    List<LongQuestion> LongQAOffline = new List<LongQuestion>();

     /** Container and prefab of the question boxes **/
    public Transform Content;
    public GameObject QuestionObj;

    /** components of question box and qn and ans CARD **/
    Text qTxt;
    Text aTxt;
    Text qnTxt;
    string jsonPath;
    private Button AnsBtn;

    /** variable to disabled warning dialog **/
    public GameObject Agreement;
    private string jsonstring;
    JsonData jData;
    int jSize;
    int categoryIndex;
    Toggle agreementToggle;

	// Use this for initialization
	void Start () {
        /** Initial state is off for dialog **/
        Agreement.SetActive(false);

        /** Back Button to exit Q & A Test  **/
        BackButton = GameObject.FindGameObjectWithTag("BackButton").GetComponent<Button>();
        BackButton.onClick.AddListener(() => {
            ReadingMenu();
        });

        /** Show ALl Questio **/
        categoryIndex = 1;
        // The file is read from persistent data, not from Resources, so it must have been written
        // there before this scene opens.
        jsonPath = Application.persistentDataPath + "/Resources/OfflineData/LongQAOffline.json";

        jsonstring = File.ReadAllText(jsonPath);
        JsonToArrayList(jsonstring);
        // GetQuestions assigns agreementToggle, so it must run before the prefs check below that
        // uses the toggle.
        GetQuestions();

        // On the first visit the key is only created as 0 and the toggle keeps its prefab state.
        if (!UnityEngine.PlayerPrefs.HasKey("LQAgreement"))
        {
            UnityEngine.PlayerPrefs.SetInt("LQAgreement", 0);
        }
        else if (UnityEngine.PlayerPrefs.GetInt("LQAgreement") == 0)
        {
            agreementToggle.isOn = false;
        }
        else
        {
            agreementToggle.isOn = true;
        }
    }


    /** Exit a test using escape button  of hardware **/
    void FixedUpdate()
    {
        if (Input.GetKey(KeyCode.Escape))
        {
            ReadingMenu();
        }
    }


    /** Test Exit and navigate to previous activity **/
    void ReadingMenu()
    {
        SceneManager.LoadScene("ReadingMenu1");

    }


    /** to instantiate question box programattically (without hardcoded)**/
    private void InstantiateQuestionBox()
    {
        GameObject obj;
        // The shared qTxt, aTxt and qnTxt fields point to the newest box, so callers must fill it
        // before making the next one.
        obj = Instantiate(QuestionObj, Content);
        // Scale is reset to 1 so the parent's scale does not carry over into the new box.
        obj.transform.localScale = new Vector3(1, 1, 1);
        qTxt = obj.transform.Find("QuestionText").GetComponent<Text>();
        aTxt = obj.transform.Find("AnswerText").GetComponent<Text>();
        qnTxt = obj.transform.Find("qnText").GetComponent<Text>();

    }

    /** to set default values to qn and ans in question box **/
    private void SetQuestions()
    {
        qTxt.text = "Question is displayed here";
        aTxt.text = "Ans: x";
    }

    /** Get all questions from json and show in UI **/
    void JsonToArrayList(string jsonString)
    {
        jData = JsonMapper.ToObject(jsonString);
        jSize = jData["Question"].Count;
        for(int i = 0; i < jSize; i++)
        {
            LongQuestion newQue = new LongQuestion();
            // Each item must have qId as an int and QuestionText and AnswerText. A missing key
            // throws, because LitJson indexing does not return null.
            newQue.qId = (int)jData["Question"][i]["qId"];
            newQue.QuestionText = jData["Question"][i]["QuestionText"].ToString();
            newQue.AnswerText = jData["Question"][i]["AnswerText"].ToString();
            LongQAOffline.Add(newQue);
        }
    }

    /** Instantiate question and assign qn and ans to UI element **/
    void GetQuestions()
    {
        for (int i = 0; i < LongQAOffline.Count; i++)
        {
            InstantiateQuestionBox();
            // Numbering is by position in the file and starts at 1, not by qId.
            qnTxt.text = "" + (i + 1);
            qTxt.font = Resources.Load<Font>("Preeti-Regular");
            qTxt.text = LongQAOffline[i].QuestionText;
            aTxt.font = Resources.Load<Font>("Preeti-Regular");
            aTxt.text = LongQAOffline[i].AnswerText;
            // This overwrites the question text above, so the question box shows the question and
            // the answer together, joined by a fixed label.
            qTxt.text = LongQAOffline[i].QuestionText +"\n"+ "pTt/ M  "+ LongQAOffline[i].AnswerText +"\n";

        }

        //  final Agreement dialog 
        Agreement.SetActive(true);
        // Moved last so the agreement sits below all the question cards.
        Agreement.transform.SetAsLastSibling();
        agreementToggle = Agreement.transform.GetChild(0).GetComponent<Toggle>();
    }

    /// <summary>
    /// Saves 1 for agreed and 0 otherwise. Start reads this back on the next visit.
    /// </summary>
    public void AgreementToggleClick()
    {

            if(agreementToggle.isOn)
            {
                UnityEngine.PlayerPrefs.SetInt("LQAgreement", 1);
            }
            else
            {
                UnityEngine.PlayerPrefs.SetInt("LQAgreement", 0);
            }
    }

}

/**
 * Question and ANswer MODEL
 */
[Serializable]
public class LongQuestion
{
    public int qId;
    public string QuestionText;
    public string AnswerText;
}
