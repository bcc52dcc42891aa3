/*
 * Sets up the learning menu's three category buttons, which load MCQReadingCategories,
 * SignReadingCategories and ReadingMaterialLongAnswers. The tagged back button and the Escape key
 * return to LearningMenu. Start sets the title and button labels in English or Preeti according to
 * pref_language. It also fills the long-answers button's ring from the LQAgreement preference.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ReadingCategoryController1 : MonoBehaviour
{
    public Text TitleText;

    public Button cat1Btn;
    public Button cat2Btn;
    public Button cat3Btn;
    private Button BackButton;
    private Image ProgressRing;

    // Start is called before the first frame update
    void Start()
    {
        cat1Btn.onClick.AddListener(()=> {
            GoToReadingCat1();
        });

        cat2Btn.onClick.AddListener(()=> {
            GoToReadingCat2();
        });

        cat3Btn.onClick.AddListener(()=> {
            GoToReadingCat3();
        });

        // cat3Btn needs at least four children, and child 3 must carry the ring's Image.
        ProgressRing=cat3Btn.transform.GetChild(3).GetComponent<Image>();
        // The default of 0 leaves the ring empty; any other stored value shows the same fixed fill
        // of 0.7075 rather than a measured amount.
        if(PlayerPrefs.GetInt("LQAgreement",0)==0){
            ProgressRing.fillAmount=0.0f;
        }
        else{
            ProgressRing.fillAmount=0.7075f;
        }
        // Needs an active object tagged BackButton that has a Button component.
        BackButton= GameObject.FindGameObjectWithTag("BackButton").GetComponent<Button>();
        BackButton.onClick.AddListener(()=> {
          GoToLearningMenu();
        });

        // Set Language For Buttons
        if(PlayerPrefs.GetString("pref_language")=="e"){
            TitleText.font=Resources.Load<Font>("Roboto-Medium");
            TitleText.text="Select a Category";
            cat1Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Roboto-Medium");
            cat1Btn.GetComponentInChildren<Text>().text="Multiple Choice";
            cat2Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Roboto-Medium");
            cat2Btn.GetComponentInChildren<Text>().text="Traffic Signs";
            cat3Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Roboto-Medium");
            cat3Btn.GetComponentInChildren<Text>().text="Long Answers";

        }
        else{
            TitleText.font=Resources.Load<Font>("Preeti-Regular");
            TitleText.text="ljifo %fGg'xf];";
            cat1Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Preeti-Regular");
            cat1Btn.GetComponentInChildren<Text>().text="ljljw /f]hfO";
            cat2Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Preeti-Regular");
            cat2Btn.GetComponentInChildren<Text>().text="^«flkms lrGx";
            cat3Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Preeti-Regular");
            cat3Btn.GetComponentInChildren<Text>().text="nfdf] pTt/";
        }
    }

    private void GoToReadingCat1(){
        SceneManager.LoadScene("MCQReadingCategories");
    }

    private void GoToReadingCat2(){
        SceneManager.LoadScene("SignReadingCategories");
    }

    private void GoToReadingCat3(){
        SceneManager.LoadScene("ReadingMaterialLongAnswers");
    }

    private void GoToLearningMenu(){
        SceneManager.LoadScene("LearningMenu");
    }
    /// <summary>
    /// Polled each physics step, so the learning menu loads while Escape is held.
    /// </summary>
    private void FixedUpdate() {
        if (Input.GetKey (KeyCode.Escape)) {
            GoToLearningMenu();
        }
    }
    

}
