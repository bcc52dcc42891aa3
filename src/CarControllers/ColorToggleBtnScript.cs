/*
 * Cycles the player's vehicle color through a fixed palette on each button click. Cars, meaning
 * vehicles whose id starts with "lev_b", keep one index, and every other vehicle uses the bus
 * index. Each click advances the matching index, wrapping at the end, and stores the color and
 * index in Settings and PlayerPrefs. It then reapplies the color to the vehicle and the icon.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace CarControllers
{
    public class ColorToggleBtnScript : MonoBehaviour
    {
        private static ColorToggleBtnScript _instance;
        public Image CarIcon;
        private Button _colorToggleBtn;
        private Color[] _vehicleColors;
        private int _currentColorIndex;

        public static ColorToggleBtnScript GetInstance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ColorToggleBtnScript>();
            }

            return _instance;
        }

        private void Awake()
        {
            // The palette is read in Awake, so it is ready before Start applies the color.
            _vehicleColors = Const.ColorSet;
        }

        private void Start()
        {
            _colorToggleBtn = GetComponent<Button>();
            _colorToggleBtn.onClick.AddListener(ToggleVehicleColor);

            ApplyVehicleColor();
        }

        private void ToggleVehicleColor()
        {
            if (Settings.GetCurrentVehicle().StartsWith("lev_b"))
                ToggleCarColor();
            else
                ToggleBusColor();
        }

        private void ToggleCarColor()
        {
            // The index wraps: with five colors, index 4 goes back to 0.
            if (Settings.ColorIndexCar < _vehicleColors.Length - 1)
                Settings.ColorIndexCar++;
            else
                Settings.ColorIndexCar = 0;

            Settings.CarColor = _vehicleColors[Settings.ColorIndexCar];
            print(Settings.CarColor);


            // The index is saved to PlayerPrefs under a key separate from the bus index.
            PlayerPrefs.SetInt("ColorIndexCar", Settings.ColorIndexCar);

            ApplyVehicleColor();
        }

        private void ToggleBusColor()
        {
            if (Settings.ColorIndexBus < _vehicleColors.Length - 1)
                Settings.ColorIndexBus++;
            else
                Settings.ColorIndexBus = 0;

            Settings.BusColor = _vehicleColors[Settings.ColorIndexBus];
            print(Settings.BusColor);

            PlayerPrefs.SetInt("ColorIndexBus", Settings.ColorIndexBus);

            ApplyVehicleColor();
        }

        public void ApplyVehicleColor()
        {
            BasicCarControls.GetInstance().SetVehicleColor();
            // The icon uses the same "lev_b" prefix test as the toggle.
            CarIcon.color = Settings.GetCurrentVehicle().StartsWith("lev_b") ? Settings.CarColor : Settings.BusColor;
        }
    }
}
