/*
 * Wires three reading buttons to the scenes ReadingMaterialNoImage, ReadingMaterialWithImage and
 * ReadingMaterialLongAnswers. The tagged back button and the Escape key both return to
 * QuizCategoryMenu. Start also sets each button's label and font from pref_language.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class ReadingCategoryController : MonoBehaviour {
    public Button cat1Btn;
    public Button cat2Btn;
    public Button cat3Btn;
    private Button BackButton;
   
	void Start () {
        
        cat1Btn.onClick.AddListener(()=> {
            GoToReadingCat1();
        });

        cat2Btn.onClick.AddListener(()=> {
            GoToReadingCat2();
        });

        cat3Btn.onClick.AddListener(()=> {
            GoToReadingCat3();
        });

        // Start needs an active object tagged BackButton that carries a Button, and it looks it up
        // only once.
        BackButton= GameObject.FindGameObjectWithTag("BackButton").GetComponent<Button>();
        BackButton.onClick.AddListener(()=> {
          GoToCategoryMenu();
        });

        // Set Language For Buttons
        if(PlayerPrefs.GetString("pref_language")=="e"){
            // Only "e" gives the English labels in Roboto; any other value, including an unset
            // preference, gives the Preeti labels.
            cat1Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Roboto-Medium");
            cat1Btn.GetComponentInChildren<Text>().text="Multiple Choice";
            cat2Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Roboto-Medium");
            cat2Btn.GetComponentInChildren<Text>().text="Traffic Signs";
            cat3Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Roboto-Medium");
            cat3Btn.GetComponentInChildren<Text>().text="Long Answers";

        }
        else{
            // GetComponentInChildren returns the first Text in each button's hierarchy, so the
            // label must be the button's first Text.
            cat1Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Preeti-Regular");
            cat1Btn.GetComponentInChildren<Text>().text="ljljw /f]hfO";
            cat2Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Preeti-Regular");
            cat2Btn.GetComponentInChildren<Text>().text="^«flkms lrGx";
            cat3Btn.GetComponentInChildren<Text>().font=Resources.Load<Font>("Preeti-Regular");
            cat3Btn.GetComponentInChildren<Text>().text="nfdf] pTt/";
        }

    }

    private void GoToReadingCat1(){
        SceneManager.LoadScene("ReadingMaterialNoImage");
    }

    private void GoToReadingCat2(){
        SceneManager.LoadScene("ReadingMaterialWithImage");
    }

    private void GoToReadingCat3(){
        SceneManager.LoadScene("ReadingMaterialLongAnswers");
    }

    private void GoToCategoryMenu(){
        SceneManager.LoadScene("QuizCategoryMenu");
    }
    /// <summary>
    /// Checked on every physics step, so holding Escape keeps requesting the menu scene.
    /// </summary>
    private void FixedUpdate() {
        if (Input.GetKey (KeyCode.Escape)) {
            GoToCategoryMenu();
        }
    }

}
