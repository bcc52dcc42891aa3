/*
 * Lists the sign quiz topics read from the offline file new.json. If the file is missing or empty,
 * a not-ready message offers a way back to QuizCategoryMenu1. Each button gets its title in the
 * chosen language and the player's stored best score for that topic as both a percent label and a
 * fill ring. Clicking a button saves its index under SignCatIndex and loads QuizSigns1.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;
using System.IO;


public class SignQuizCategoryController : MonoBehaviour
{
    public Transform Content;
    public GameObject CatButtonObj;
    int SignCatSize,SignCatIndex;
    string jString,pathImage;
    JsonData jData;
    public GameObject MessagePanel;
    public Text TitleText;
    private void ShowMessage(){

        // MessagePanel's first child must hold the heading, body and OK button as children 0, 1
        // and 2.
        Text heading=MessagePanel.transform.GetChild(0).GetChild(0).GetComponent<Text>();
        Text text=MessagePanel.transform.GetChild(0).GetChild(1).GetComponent<Text>();
        Button OkButton=MessagePanel.transform.GetChild(0).GetChild(2).GetComponent<Button>();
        OkButton.onClick.AddListener(()=>{
            MessagePanel.SetActive(false);
            GoToQuizCategoryMenu();
        });
        heading.text="Data Not Ready!";
        text.text="There is no data or data is being downloaded\nPlease check back in a moment";
        MessagePanel.SetActive(true);
    }
    private void Start()
    {
        // When the file is missing or zero-length, no buttons are built and the title keeps its
        // scene text.
        if(!(File.Exists(Application.persistentDataPath + "/Resources/OfflineData/new.json"))){
            ShowMessage();
        }
        else if(new FileInfo(Application.persistentDataPath + "/Resources/OfflineData/new.json").Length==0){
            ShowMessage();
        }
        else{
        SetLanguage();
        pathImage=Application.persistentDataPath + "/Resources/OfflineData/new.json";
        jString=File.ReadAllText(pathImage);
        jData=JsonMapper.ToObject(jString);
        SignCatSize=jData["Categories"].Count;
        for(int i=0;i<SignCatSize;i++){
            // Per-iteration copy, so each click handler stores its own index rather than the final
            // loop value.
            int j=i;
            GameObject CatButton= Instantiate(CatButtonObj,Content);
            CatButton.transform.localScale=new Vector3(1,1,1);
            Button SelCat=CatButton.GetComponent<Button>();
            Text Catname=SelCat.GetComponentInChildren<Text>();
            // The prefab must keep the percent Text at child 2 and the ring Image at child 4.
            Text Progress=CatButton.transform.GetChild(2).GetComponent<Text>();
            // The score key is HiScoreSign plus the loop index, which defaults to 0. The label
            // shows half the score, so 40 gives "20%" and 41 gives "20.5%".
            Progress.text=(PlayerPrefs.GetInt("HiScoreSign" + i)*0.5f)+"%";
            Image ProgressRing=CatButton.transform.GetChild(4).GetComponent<Image>();
            // The fill is the score times 0.005, which matches the label: 40 gives 0.2 beside 20%,
            // and 200 fills the ring. Image clamps the fill to the range 0 to 1.
            ProgressRing.fillAmount=(PlayerPrefs.GetInt("HiScoreSign" + i)*0.05f)*0.1f;

            // "e" gives English, title index 1, in Roboto; any other value gives index 0 in
            // Preeti.
            if(PlayerPrefs.GetString("pref_language")=="e"){
                Catname.font=Resources.Load<Font>("Roboto-Medium");
                Catname.text=jData["Categories"][i]["title"][1].ToString();
            }
            else{
                Catname.font=Resources.Load<Font>("Preeti-Regular");
                Catname.text=jData["Categories"][i]["title"][0].ToString();
            }
            SelCat.onClick.AddListener(()=>
            {
                PlayerPrefs.SetInt("SignCatIndex",j);
                SceneManager.LoadScene("QuizSigns1");
            });
        }
        }
    }
    private void FixedUpdate() {
        if (Input.GetKey (KeyCode.Escape)) {
            GoToQuizCategoryMenu();
        }
    }

    public void GoToQuizCategoryMenu()
    {
        SceneManager.LoadScene("QuizCategoryMenu1");
    }

    private void SetLanguage(){
        if(PlayerPrefs.GetString("pref_language")=="e"){
            TitleText.font=Resources.Load<Font>("Roboto-Medium");
            TitleText.text="Select a Topic";
        }
        else{
            TitleText.font=Resources.Load<Font>("Preeti-Regular");
            TitleText.text="lzif{s %fGg'xf];";
        }
    }
}
