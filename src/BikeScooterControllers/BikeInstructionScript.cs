/*
 * Runs a scripted tutorial only in learning mode. Start chooses the front wheel for the current
 * vehicle, resets the camera and starts RunInstructions. That coroutine takes the rider through
 * accelerating, steering, switching the indicator on and off, braking and changing the camera. It
 * polls the wheel, blinker or camera state once a second and shows a pointing hint until each step
 * is done. After the last step it shows the completion window and unlocks the next levels for both
 * vehicles.
 */
using System.Collections;
using GameStates;
using UnityEngine;
using UnityEngine.UI;

namespace BikeScooterControllers
{
    public class BikeInstructionScript : MonoBehaviour
    {
        public WheelCollider wcFrontBike, wcFrontScooter;
        public WheelCollider wcfront;

        private bool IndicatorLeftOn, IndicatorRightOn;

        private Text InstructionText;
        private RectTransform rt;
        private Rect r;

        public Image LeftGripImage, RightGripImage, IndicatorImage, HandleTouchArea, CamImage, PauseImage, ControlSwitchImage;

        private bool ThumbVisible, ThumbClicking, ThumbDrag;

        private int step;
        private string message = "Test Message";
        private int InitialCamIndex;
        private GameStates.InstructionController _ui;

        int messageTransition;

        void SetWheelColliderFront()
        {
            // Vehicle "lev_a" uses the bike's front wheel and any other vehicle the scooter's;
            // every step of RunInstructions reads this collider.
            wcfront = (Common.Settings.GetCurrentVehicle() == "lev_a") ? wcFrontBike : wcFrontScooter;
        }

        void Start()
        {
            // Outside learning mode the script does nothing at all.
            if(!Common.GameController.LearningMode)
                return;
            
            SetWheelColliderFront();
            _ui = GameStates.InstructionController.GetInstance();
            // Camera 0 is both stored and applied, so the camera step later starts from a known
            // index.
            PlayerPrefs.SetInt("CamIndex", 0);
            Cameras.CameraFollow.GetInstance().SetCamera(0);
            StartCoroutine(RunInstructions());
            Common.Settings.UnlockNextLevel();
        }

        IEnumerator DisplayMessage(string newMessage)
        {
            // Repeating the current text does nothing; otherwise messageTransition goes to 1 for
            // 0.25 s, then 2 for 4 s, then back to 0.
            if (InstructionText.text != newMessage)
            {
                messageTransition = 1;
                InstructionText.text = newMessage;
                yield return new WaitForSeconds(0.25f);
                messageTransition = 2;
                yield return new WaitForSeconds(4);
                messageTransition = 0;
            }
        }


        IEnumerator RunInstructions()
        {
            yield return new WaitForSeconds(2f);
            _ui.ShowNeutral("welcome", 300);
            yield return new WaitForSeconds(3f);
            _ui.SetText("press_acc");
            // A front-wheel rpm of at least 5 counts as moving forward; until then the hint points
            // at the right grip each second.
            while (wcfront.rpm < 5)
            {
                _ui.ShowHintUpDownOn(RightGripImage.gameObject, InstructionController.FromTop, InstructionController.OnCenter, 0, 0);
                yield return new WaitForSeconds(1f);
            }
            _ui.HideHint();

            yield return new WaitForSeconds(1f);

            if (!Common.Settings.IsTiltControl)
            {
                _ui.SetText("drag_handle");
                // A steering angle of 10 degrees either way ends the step; in tilt mode no hint is
                // shown while waiting.
                while (Mathf.Abs(wcfront.steerAngle) < 10)
                {
                    _ui.ShowHintSideWiseOn(HandleTouchArea.gameObject, InstructionController.FromTop, InstructionController.OnCenter, 0, 0);
                    yield return new WaitForSeconds(1f);
                }

                yield return new WaitForSeconds(1f);
                _ui.HideHint();
            }
            else
            {
                _ui.SetText("tilt_device");
                while (Mathf.Abs(wcfront.steerAngle) < 10)
                {
                    yield return new WaitForSeconds(1f);
                }

                yield return new WaitForSeconds(1f);
                _ui.HideHint();
            }
            
            _ui.SetText("drag_indicator");
            // Waits for any indicator to be switched on, then for it to be switched off again.
            while (BlinkerController.CurrentDirection == BlinkerController.None)
            {
                _ui.ShowHintSideWiseOn(IndicatorImage.gameObject, InstructionController.FromBottom, InstructionController.OnCenter, 0, 20);
                yield return new WaitForSeconds(1f);
            }
            
            GameStates.InstructionController.GetInstance().HideHint();
            yield return new WaitForSeconds(1f);
            
            _ui.HideHint();

            _ui.SetText("tap_indicator");
            while (BlinkerController.CurrentDirection != BlinkerController.None)
            {
                _ui.ShowHintUpDownOn(IndicatorImage.gameObject, InstructionController.FromTop, InstructionController.OnCenter, 0, 0);
                yield return new WaitForSeconds(1f);
            }

            yield return new WaitForSeconds(1f);
            _ui.HideHint();

            _ui.SetText("press_brake");
            // The wheel slowing to 0.5 rpm or less counts as braking.
            while (wcfront.rpm > 0.5f)
            {
                _ui.ShowHintUpDownOn(LeftGripImage.gameObject, InstructionController.FromTop, InstructionController.OnCenter, 0, 0);
                yield return new WaitForSeconds(1f);
            }

            yield return new WaitForSeconds(1f);
            _ui.HideHint();


            // The index at the start of the step is the baseline; a change to any other camera
            // completes it.
            int lastCamIndex = Cameras.CameraFollow.Index;
            _ui.SetText("tap_camera");
            GameStates.InstructionController.GetInstance()
                .ShowHintUpDownOn(CamImage.gameObject, InstructionController.FromLeft, InstructionController.OnCenter, 0, 0);
            
            while (lastCamIndex == Cameras.CameraFollow.Index)
            {
                yield return new WaitForSeconds(1f);
            }

            yield return new WaitForSeconds(1f);
            _ui.HideHint();

            _ui.Hide();

            GameStates.GameStateController.GetInstance().ShowInstructionCompleteWindow();
            // Resets the stored camera index to 0 after the rider changed it.
            PlayerPrefs.SetInt("CamIndex", 0);
            Common.Settings.UnlockNextLevelFor("lev_a","lev_a0");
            Common.Settings.UnlockNextLevelFor("lev_k","lev_k0");
        }
    }
}
