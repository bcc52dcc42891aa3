using UnityEngine;

namespace BikeScooterControllers
{
    /// <summary>The bike and scooter controls, shown or hidden as a whole.</summary>
    public class BikeUiController : MonoBehaviour
    {
        private static BikeUiController _instance;

        public static BikeUiController GetInstance()
        {
            return _instance == null ? FindObjectOfType<BikeUiController>() : _instance;
        }

        private void Awake()
        {
            _instance = this;
        }

        public void ShowUi(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
