using UnityEngine;
using UnityEngine.UI;

namespace TrafficLights
{
    /// <summary>
    /// This class is to handle virtual traffic light in driving test
    /// </summary>
    public class VirtualTrafficLightIndicatorScript : MonoBehaviour
    {
        //Is Virtual traffic light should show with car
        public static bool ShouldShow = false;

        //Declare all components in inspector
        public Image Trafficlightimage;
        /// <summary>
        /// These indicator lamps only change colour. The real light state comes from
        /// TrafficLightController.CurrentLight.
        /// </summary>
        public Image Red;
        public Image Yellow;
        public Image Green;

        /**
         * Initialize all components and default color
         */
        void Start()
        {
            //Hide all components
            Trafficlightimage.enabled = false;
            // Hidden from the first frame, so nothing shows before ShouldShow is checked.
            Red.enabled = false;
            Green.enabled = false; 
            Yellow.enabled = false;        
        }
      


        /**
         * Update without delay
         */ 
        void FixedUpdate()
        {
            //change the color of virtual traffic light according to real traffic light status
            Red.color = TrafficLightController.CurrentLight == TrafficLightController.Red ? Color.red : Color.gray;
            Green.color = TrafficLightController.CurrentLight == TrafficLightController.Green ? Color.green : Color.gray;
            Yellow.color = TrafficLightController.CurrentLight == TrafficLightController.Yellow ? Color.yellow : Color.gray;
            //Should the traffic light be shown
            Trafficlightimage.enabled = ShouldShow;
            Red.enabled = ShouldShow;
            Green.enabled = ShouldShow;
            Yellow.enabled = ShouldShow;
        }

    }

}
