/*
 * In learning mode, runs a driving tutorial as one coroutine of steps. Each step shows a localized
 * prompt, often with a hint over a control, then polls live game state until the player has done
 * the action. The state it polls is the gear, rear wheel rpm, steering wheel angle, indicator
 * lever angle, mirror frames and camera index. After each step it hides the prompt and pauses
 * before the next one. Start must run first, because it caches the wheel collider and instruction
 * controller that the coroutine reads. After the last step it shows the completion window and
 * unlocks levels.
 */
using System.Collections;
using Cameras;
using Common;
using GameStates;
using UnityEngine;
using UnityEngine.UI;

namespace CarControllers
{
    public class CarInstructionScript : MonoBehaviour
    {
        public GameObject GearPosition;
        public Image LFrame, RFrame, CameraToggleImage, PauseImage;
        public Image AccPedalImg, BrakePedalImg, SteeringWheelImg, IndicatorLeverImg;
        public Image LeftMirrorActivator, RightMirrorActivator;
        
        
        private WheelCollider _wc3;
        private InstructionController _ui;

        private void Start()
        {
            // Outside learning mode nothing is cached and no coroutine starts, so the script does
            // nothing.
            if (!GameController.LearningMode)
                return;
            
            // The accelerate and brake steps poll the rpm of this wheel collider (index 3).
            _wc3 = BasicCarControls.GetInstance().Wheelcolliders[3];
            _ui = InstructionController.GetInstance();
           
            // The saved preference and the live camera are both set to view 0, so the tutorial
            // always starts from the same view.
            PlayerPrefs.SetInt("CamIndex",0);
            CameraFollow.GetInstance().SetCamera(0);
            // Both mirror frames stay hidden until the mirror steps enable them one at a time.
            LFrame.enabled = RFrame.enabled = false;
            StartCoroutine(RunInstructions());
            // A level is unlocked as soon as the tutorial starts, not when it finishes.
            Settings.UnlockNextLevel();
        }

        private IEnumerator RunInstructions()
        { 
            yield return new WaitForSeconds(3);
            _ui.ShowNeutral("tap_any_gear", 300);
            // The gear 1 tutorial is replayed every 1.5 s while the gear is neutral (0); any other
            // gear, reverse (-1) included, ends the step.
            while (GearController.CurrentGear == 0)
            {
                GearController.GetInstance().ShowGear1Tutorial();
                yield return new WaitForSeconds(1.5f);
            }

            _ui.Hide();
            _ui.HideHint();

            _ui.ShowNeutral( "press_acc", 300);
            _ui.ShowHintUpDownOn(AccPedalImg.gameObject, 0,2,0,0);
            // The step ends once the absolute rpm reaches 15, so a wheel spinning backwards also
            // counts.
            while (Mathf.Abs(_wc3.rpm)<15)
            {
                yield return new WaitForSeconds(1);
            }
            _ui.Hide();
            _ui.HideHint();
            yield return new WaitForSeconds(3);
            
            _ui.ShowNeutral( "drag_steering", 300);
            SteeringController.GetInstance().ShowTutorial(true);
            // Unity reports eulerAngles.z in the range 0 to 360, so a turn of 10 degrees ends the
            // loop and 2 keeps it waiting. A small turn the other way reads near 360 and also ends
            // it.
            while (Mathf.Abs(SteeringWheelImg.rectTransform.eulerAngles.z) < 5f)
            {
                yield return new WaitForSeconds(.5f);
            }
            SteeringController.GetInstance().ShowTutorial(false);
            _ui.Hide();

            yield return new WaitForSeconds(2);
            
            _ui.ShowNeutral( "press_brake", 300);
            _ui.ShowHintUpDownOn(BrakePedalImg.gameObject, 0,2,0,0);
            // Waits until the wheel is almost stopped, with the absolute rpm at 1 or below.
            while (Mathf.Abs(_wc3.rpm) > 1)
            {
                yield return new WaitForSeconds(.5f);
            }
            _ui.Hide();
            _ui.HideHint();
            yield return new WaitForSeconds(2);
            
            _ui.ShowNeutral( "drag_indicatorCar", 300);
            BlinkersController.GetInstance().ShowHintForRight();
            // Same 0 to 360 reading as the steering check: the loop exits once the lever angle
            // reaches 7.
            while (Mathf.Abs(IndicatorLeverImg.gameObject.transform.eulerAngles.z) < 7)
            {
                yield return new WaitForSeconds(.5f);
            }
            _ui.Hide();
            _ui.HideHint();

            yield return new WaitForSeconds(2);
            
            
            _ui.ShowNeutral( "restore_indicator", 300);
            BlinkersController.GetInstance().ShowHintForLeft();
            // The reverse test waits until the lever is back below 7 degrees.
            while (Mathf.Abs(IndicatorLeverImg.gameObject.transform.eulerAngles.z) > 7)
            {
                yield return new WaitForSeconds(.5f);
            }
            _ui.Hide();
            _ui.HideHint();
            
            yield return new WaitForSeconds(2);

            _ui.ShowNeutral(  "tap_side_mirrors", 300);
            _ui.ShowHintUpDownOn(LeftMirrorActivator.gameObject, 1,2,0,0);
            LFrame.enabled = true;
            // The step ends only once the left mirror frame object is active in the hierarchy.
            while (!MirrorController.GetInstance().LeftMirrorFrame.activeInHierarchy)
            {
                yield return new WaitForSeconds(.5f);
            }
           
            _ui.Hide();
            _ui.HideHint();
            yield return new WaitForSeconds(1);
            
            RFrame.enabled = true;
            _ui.ShowNeutral( "tap_side_mirrors", 300);
            _ui.ShowHintUpDownOn(RightMirrorActivator.gameObject, 1,2,0,0);
            while (!MirrorController.GetInstance().RightMirrorFrame.activeInHierarchy)
            {
                yield return new WaitForSeconds(.5f);
            }

            _ui.Hide();
            _ui.HideHint();
            
            yield return new WaitForSeconds(2);

            // The current index is captured first, so a switch to any other view ends the step.
            int lastCamIndex = CameraFollow.Index;
            _ui.ShowNeutral( "tap_camera", 300);
            InstructionController.GetInstance().ShowHintUpDownOn(CameraToggleImage.gameObject, 2,2,0,0);
           
            while (lastCamIndex == CameraFollow.Index)
            {
                yield return new WaitForSeconds(1);
            }
          
            _ui.HideHint();
            _ui.Hide();
           
            yield return new WaitForSeconds(2);

           
            // On completion the saved camera is reset to 0 and the first level of two level groups
            // is unlocked.
            GameStateController.GetInstance().ShowInstructionCompleteWindow();
            PlayerPrefs.SetInt("CamIndex",0);
            Settings.UnlockNextLevelFor("lev_b", "lev_b0");
            Settings.UnlockNextLevelFor("lev_g", "lev_g0");

        }
    }
}
