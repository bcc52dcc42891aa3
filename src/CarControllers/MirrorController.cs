/*
 * Shows or hides the left and right mirror frames together with the matching side-view cameras on
 * BasicCarControls, and keeps each mirror's visibility in a static flag. Buttons toggle each
 * mirror on its own. AdjustMirrors, called on gear changes, turns both mirrors on in reverse and
 * off otherwise, and this overrides any manual toggle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CarControllers
{
	public class MirrorController : MonoBehaviour
    {
        /// <summary>
        /// Static so the toggle methods know the current state; the flag, the frame and the camera
        /// are always set together by ShowLeftMirror and ShowRightMirror.
        /// </summary>
        public static bool LeftMirrorVisible;
        public static bool RightMirrorVisible;

        public Image LeftMirrorActivator;
        public Image RightMirrorActivator;

        public GameObject LeftMirrorFrame;
        public GameObject RightMirrorFrame;
        private static MirrorController _instance;

        public static MirrorController GetInstance()
        {
            return _instance == null ? FindObjectOfType<MirrorController>() : _instance;
        }

        void Start()
        {
            _instance = this;
        }

        public void OnClickToggleRightMirror()
        {
            ShowRightMirror( !RightMirrorVisible );
        }

        public void OnClickToggleLeftMirror()
        {
            ShowLeftMirror( !LeftMirrorVisible );
        }

        public void AdjustMirrors()
        {
            ShowLeftMirror( GearController.CurrentGear == -1 );
            ShowRightMirror( GearController.CurrentGear == -1 );
        }

        public void ShowLeftMirror(bool show)
        {
            LeftMirrorVisible = show;
            LeftMirrorFrame.SetActive( show );
            BasicCarControls.GetInstance().LeftViewCamera.enabled = show;
        }

        public void ShowRightMirror(bool show)
        {
            RightMirrorVisible = show;
            RightMirrorFrame.SetActive( show );
            BasicCarControls.GetInstance().RightViewCamera.enabled = show;
        }
    }
}
