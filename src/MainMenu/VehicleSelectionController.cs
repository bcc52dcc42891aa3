using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MainMenu
{
/// <summary>
/// This class is to handle the vehicle selection
/// </summary>
public class VehicleSelectionController : MonoBehaviour
{
    /// <summary>
    /// Cached by Start. GetInstance searches the scene until then.
    /// </summary>
    private static VehicleSelectionController _instance;

    //Declare all components in inspectors
    public ScrollRect VehicleList;
    public Text TitleText, CarText, BikeText, ScooterText, BusText;
    public Text CarProgress, BikeProgress, ScooterProgress, BusProgress;
    public Image ScooterProgressRing, CarProgressRing, BikeProgressRing, BusProgressRing;
    public GameObject VehicleSelectionPanel;
    public Button ScrollForwardBtn, ScrollBackwardBtn;


    //singleton class
    public static VehicleSelectionController GetInstance()
    {
        // Before Start has run, this does a scene lookup on every call.
        return _instance != null ? _instance : FindObjectOfType<VehicleSelectionController>();
    }

    /**
     * Find and Initial all component
     */
    void Start()
	{
		// The instance is set before the progress and text setup, so any callback triggered during
		// setup can find this controller.
		_instance = this;
		//show progress of each vehicle
		UpdateProgressBar();
        //Update Language
        UpdateText();
        //scroll to the end
        VehicleList.horizontalNormalizedPosition = 1;
        //scroll back it
        StartCoroutine(ScrollVehiclesBackward(2.5f));

        //add scroll button events
        ScrollForwardBtn.onClick.AddListener(ScrollForward);
        // Listeners are added in Start only, so each button gets them once per scene load.
        ScrollBackwardBtn.onClick.AddListener(ScrollBackward);
    }

    /// <summary>
    /// Update All Text
    /// </summary>
    public void UpdateText()
    {
        Common.Loc.SetTextLarge(TitleText, "dm_title_choose", string.Empty, string.Empty);
        Common.Loc.SetTextMedium(CarText, "vehicle_car", string.Empty, string.Empty);
        Common.Loc.SetTextMedium(BikeText, "vehicle_bike", string.Empty, string.Empty);
        Common.Loc.SetTextMedium(ScooterText, "vehicle_scooter", string.Empty, string.Empty);
        Common.Loc.SetTextMedium(BusText, "vehicle_bus", string.Empty, string.Empty);
    }


    /**
     * Update Progress Bar Text from Settings Common
     */
    public void UpdateProgressBar()
    {
        // The vehicle keys here must match the ones passed to SetCurrentVehicle below: lev_b is
        // the car, lev_a the bike, lev_k the scooter and lev_g the bus.
        CarProgressRing.fillAmount = Common.Settings.GetProgressFor("lev_b");
        CarProgressRing.color = Common.Const.RingColorCar;
        // The label comes from the ring value after Image clamps it to 0..1, so 0.5 shows as
        // "50%". Values are not rounded, so fractions can show many digits.
        CarProgress.text = "" + (CarProgressRing.fillAmount) * 100 + "%";

        BikeProgressRing.fillAmount = Common.Settings.GetProgressFor("lev_a");
        BikeProgressRing.color = Common.Const.RingColorBike;
        BikeProgress.text  = "" + (BikeProgressRing.fillAmount) * 100 + "%";

        ScooterProgressRing.fillAmount = Common.Settings.GetProgressFor("lev_k");
        ScooterProgressRing.color = Common.Const.RingColorScooter;
        ScooterProgress.text = "" + (ScooterProgressRing.fillAmount) * 100 + "%";

        BusProgressRing.fillAmount = Common.Settings.GetProgressFor("lev_g");
        BusProgressRing.color = Common.Const.RingColorBus;
        BusProgress.text = "" + (BusProgressRing.fillAmount) * 100 + "%";
    }

    /**
     * Car Selection
     */
    public void SelectCar()
    {
        // Sound index 11 is the selection sound. The current vehicle is stored before the scene
        // change so that Menu-Levels can read it.
        BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
        Common.Settings.SetCurrentVehicle("lev_b");
        SceneManager.LoadScene("Menu-Levels");
    }

    /**
     * Bike Selection
     */

    public void SelectBike()
    {
        BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
        Common.Settings.SetCurrentVehicle("lev_a");
        SceneManager.LoadScene("Menu-Levels");

    }

    /**
     * Scooter Selection
     */

    public void SelectScooter()
    {
        BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
        Common.Settings.SetCurrentVehicle("lev_k");
        SceneManager.LoadScene("Menu-Levels");
    }

    /**
     * Bus Selection
     */

    public void SelectBus()
    {
        BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
        Common.Settings.SetCurrentVehicle("lev_g");
        SceneManager.LoadScene("Menu-Levels");
    }

    /*
     * Close vehicle selection
     */
    public void OnClickClose()
    {
        // Hiding the panel pauses any running scroll coroutine at its wait-for-active loop until
        // the panel is shown again.
        VehicleSelectionPanel.SetActive(false);
    }


    /**
     * Navigate through vehicles slowly to initial state
     */
    IEnumerator ScrollVehiclesBackward(float scrollSpeed)
    {
        //first wait until d panel is active
        while (!VehicleSelectionPanel.activeInHierarchy)
        {
            // Polling every half second means scrolling starts up to 0.5 s after the panel
            // appears.
            yield return new WaitForSeconds(0.5f);
        }
        //stop the scroll when reach initial position or user touch
        while (VehicleList.horizontalNormalizedPosition > 0.025f && !Input.GetMouseButton(0))
        {
            // Each step covers deltaTime*scrollSpeed of the remaining distance, so motion eases
            // out. Because it never reaches 0, the loop stops below 0.025. Holding a touch or
            // mouse button also ends it at once.
            VehicleList.horizontalNormalizedPosition = Mathf.Lerp(VehicleList.horizontalNormalizedPosition, 0f, Time.deltaTime * scrollSpeed);
            yield return new WaitForSeconds(0.0125f);
        }

    }

    /**
    * Navigate through vehicles slowly to the end
    */
    IEnumerator ScrollVehiclesForward(float scrollSpeed)
    {
        //first wait until d panel is active
        while (!VehicleSelectionPanel.activeInHierarchy)
        {
            yield return new WaitForSeconds(0.5f);
        }
        //stop the scroll when reach the end or user touch
        while (VehicleList.horizontalNormalizedPosition < 0.975f && !Input.GetMouseButton(0))
        {
            // This mirrors the backward scroll and stops above 0.975, because the easing never
            // quite reaches 1.
            VehicleList.horizontalNormalizedPosition = Mathf.Lerp(VehicleList.horizontalNormalizedPosition, 1f, Time.deltaTime * (scrollSpeed));
            yield return new WaitForSeconds(0.0125f);
        }
    }

    /**
     * Scroll forward with button click
     */
    void ScrollForward()
    {
        // Speed 15 is much faster than the 2.5 used for the intro glide, so a button press snaps
        // quickly. A scroll still running is stopped first, so two never pull against each other.
        StopAllCoroutines();
        StartCoroutine(ScrollVehiclesForward(15));
    }

    /**
    * Scroll backward with button click
    */

    void ScrollBackward()
    {
        StopAllCoroutines();
        StartCoroutine(ScrollVehiclesBackward(15));
    }

}
}
