using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Learning menu that opens the reading message and the vehicle picker, and keeps the gender
/// preference.
/// </summary>
public class LearningMenuController : MonoBehaviour {

    //Declare all components in inspector
    public GameObject msgPanel, VehicleSelectionPanel;

    //Components of selection panel
    UnityEngine.UI.Button SelectCarButton, SelectBikeButton, SelectScooterButton, CloseButton;
    UnityEngine.UI.Toggle ToggleMale, ToggleFemale;
    UnityEngine.UI.ToggleGroup ToggleGender;

    /**
     * Book button Click
     */
    public void GoToReadingMenu()
    {
        msgPanel.SetActive(true);
    }

    /**
     * Car test button Click
     */
    public void GoToDrivingMenu()
    {
        DisplayVehicleCategory();
    }

   /**
    * Detect all components of vehicle selection panel and initialize events
    */ 
    public void DisplayVehicleCategory()
    {
        //Display vehicle selection scenario
        VehicleSelectionPanel.SetActive(true);
        // Buttons are found by child position, so reordering the panel's children in the hierarchy
        // would bind the wrong buttons.
        SelectCarButton = VehicleSelectionPanel.transform.GetChild(0).GetChild(0).GetComponent<Button>();
        SelectBikeButton = VehicleSelectionPanel.transform.GetChild(0).GetChild(1).GetComponent<Button>();
        SelectScooterButton = VehicleSelectionPanel.transform.GetChild(0).GetChild(2).GetComponent<Button>();

        //personalization also done in vehicle selection
        CloseButton = VehicleSelectionPanel.transform.GetChild(1).GetComponent<Button>();

        //Car selection
        SelectCarButton.onClick.AddListener(() => {
            SceneManager.LoadScene("DrivingMenu1");
        });

        //Bike selection
        SelectBikeButton.onClick.AddListener(() => {
            SceneManager.LoadScene("DrivingMenuBike");
        });

        //Scooter selection
        SelectScooterButton.onClick.AddListener(() => {
            SceneManager.LoadScene("DrivingMenuScooter");
        });

        //Close button for panel
        CloseButton.onClick.AddListener(() => {
            VehicleSelectionPanel.SetActive(false);
        });

        //personalization : Changing Preferences for Male/Female

        ToggleMale = VehicleSelectionPanel.transform.GetChild(0).GetChild(3).GetComponent<Toggle>();
        ToggleFemale = VehicleSelectionPanel.transform.GetChild(0).GetChild(4).GetComponent<Toggle>();

        // The toggles are synced from saved prefs before their listeners are attached, so this
        // initial sync does not fire them.
        SetGender();

        ToggleMale.onValueChanged.AddListener ((bool on) => {
            // Turning one toggle off stores the other gender, so the pair always stays opposite.
            if(on == true)
            {
                ToggleMaleClicked();
            }
            else
            {
                ToggleFemaleClicked();
            }
        });

        ToggleFemale.onValueChanged.AddListener((bool on) => {
            if (on == true)
            {
                ToggleFemaleClicked();
            }
            else
            {
                ToggleMaleClicked();
            }
        });


        //Show Progress Bar according to saved data

        UnityEngine.UI.Image CarProgress = SelectCarButton.transform.GetChild(2).GetComponent<UnityEngine.UI.Image>();
        // Each ring shows the progress the level flow saves for its vehicle, as the main menu does.
        CarProgress.fillAmount = Common.Settings.GetProgressFor("lev_b");
        UnityEngine.UI.Image BikeProgress = SelectBikeButton.transform.GetChild(2).GetComponent<UnityEngine.UI.Image>();
        BikeProgress.fillAmount = Common.Settings.GetProgressFor("lev_a");
        UnityEngine.UI.Image ScooterProgress = SelectScooterButton.transform.GetChild(2).GetComponent<UnityEngine.UI.Image>();
        ScooterProgress.fillAmount = Common.Settings.GetProgressFor("lev_k");

    }

    /*
     * Male Gender Selection
     */
    private void ToggleMaleClicked()
    {
        PlayerPrefs.SetString("pref_gender", "M");
        SetGender();
    }

    /*
    * FeMale Gender Selection
    */
    private void ToggleFemaleClicked()
    {
        PlayerPrefs.SetString("pref_gender", "F");
        SetGender();
    }

    /**
    * Check the Gender
    */

    private void SetGender()
    {
        // Anything other than "M", including a missing key, counts as "F".
        if (PlayerPrefs.GetString("pref_gender", "F") == "M")
        {
            ToggleMale.isOn = true;
            ToggleFemale.isOn = false;
        }
        else
        {
            ToggleMale.isOn = false;
            ToggleFemale.isOn = true;
        }
    }

    /**
     * Navigate to Main Menu 
     */
    public void GoToMainMenu()
    {
        SceneManager.LoadScene("MainMenu 1");

    }


    void FixedUpdate()
    {
        // GetKey is true on every step while the key is held. LoadScene is then called repeatedly
        // until the scene changes.
        if (Input.GetKey(KeyCode.Escape))
        {
            GoToMainMenu();
        }
    }


    //initialize all components and play music
    void Start()
    {
        msgPanel.SetActive(false);
            //Find components
            Text Label = GameObject.FindGameObjectWithTag("MainMenuLabel").GetComponent<Text>();
            // These lookups need objects with these tags in the scene. Otherwise Start stops here
            // before the panel is hidden.
            Text Button1 = GameObject.FindGameObjectWithTag("WrittenTestButton").GetComponent<Button>().GetComponentInChildren<Text>();
            Text Button2 = GameObject.FindGameObjectWithTag("DrivingTestButton").GetComponent<Button>().GetComponentInChildren<Text>();

        VehicleSelectionPanel.SetActive(false);
    }
}
