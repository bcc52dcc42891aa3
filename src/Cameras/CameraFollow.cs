/*
 * Moves a camera toward one of several preset anchor transforms each physics step and keeps it
 * aimed at a target, or orbits the target while revolving is on. The anchor index is static and
 * saved in PlayerPrefs under "CamIndex", so Start restores the last choice. The first-person
 * anchor is snapped to directly. Other anchors are approached by interpolation that speeds up with
 * distance, and each mode sets its own culling mask.
 */
using Common;
using UnityEngine;

namespace Cameras
{
    public class CameraFollow : MonoBehaviour {
        
        public float CamLerpTime = 1;
        public float SnapDistance = 3;
        public float SnapDistance2 = 3.5F;
        public float RevolveSpeed;
        public Transform[] CameraPositions;
        public static int Index;
        public int FirstPersonCamIndex = 1;
        public Camera OurCamera;
        public Transform LookAt;

        private static Transform _camPos;
        private static CameraFollow _instance;
        private bool _revolve;
        private int _cullingMaskForFpView = -3585;
        private int _cullingMaskForNormalView = -513;

        public static CameraFollow GetInstance()
        {
            return _instance == null ? FindObjectOfType<CameraFollow>() : _instance;
        }

        // Use this for initialization
        void Start ()
        {
            _instance = this;
            SetCamera(PlayerPrefs.GetInt("CamIndex", 0));
        }

        public void Revolve(bool revolve)
        {
            _revolve = revolve;
        }

        public bool IsFirstPersonView()
        {
            return Index == FirstPersonCamIndex;
        }
        
        public void NextCamera()
        {
            Index++;
            SetCamera(Index);
        }

        public void SetCamera(int index)
        {
            // Any index past the end wraps to 0; with 3 anchors, NextCamera from index 2 gives 0.
            Index = index < CameraPositions.Length ? index : 0;
            _camPos = CameraPositions[Index];
            // Saving here lets Start restore this anchor the next time the scene starts.
            PlayerPrefs.SetInt("CamIndex", Index);
        }
        
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                Settings.PrintLog(OurCamera.cullingMask.ToString());
            }
        }

        void FixedUpdate()
        {
            // Orbit mode skips anchor following entirely: height is pinned to the first anchor
            // while the camera turns RevolveSpeed per step around the target.
            if (_revolve)
            {
                OurCamera.cullingMask = _cullingMaskForNormalView;
                OurCamera.transform.position = new Vector3(
                    OurCamera.transform.position.x,
                    CameraPositions[0].transform.position.y, // must always use leve A camera pos
                    OurCamera.transform.position.z);
                OurCamera.transform.RotateAround(LookAt.transform.position, OurCamera.transform.up, RevolveSpeed);
                OurCamera.transform.LookAt(LookAt.transform.position);
                return;
            }
            if (Index == FirstPersonCamIndex)
            {
                // First-person view copies the anchor position exactly, with no smoothing.
                OurCamera.gameObject.transform.position = _camPos.position;
                OurCamera.cullingMask = _cullingMaskForFpView;
            }
            else if (Vector3.Distance(OurCamera.gameObject.transform.position, _camPos.position) < SnapDistance)
            {
                // The lerp factor grows with distance: dt * CamLerpTime within SnapDistance, 1.5
                // times that between the two distances, and 2 times beyond. With CamLerpTime 1 at
                // a 0.02 s step, a camera 4 units away moves 0.16 closer. A distance of exactly
                // SnapDistance falls to the last branch.
                OurCamera.gameObject.transform.position = Vector3.Lerp(OurCamera.gameObject.transform.position, _camPos.position, Time.deltaTime * CamLerpTime);        
                OurCamera.cullingMask = _cullingMaskForNormalView;
            }
            else if (Vector3.Distance(OurCamera.gameObject.transform.position, _camPos.position) > SnapDistance &&
                     Vector3.Distance(OurCamera.gameObject.transform.position, _camPos.position) < SnapDistance2)
            {
                OurCamera.gameObject.transform.position = Vector3.Lerp(OurCamera.gameObject.transform.position, _camPos.position, Time.deltaTime * CamLerpTime * 1.5f);        
                OurCamera.cullingMask = _cullingMaskForNormalView;
            }
            else
            {
                OurCamera.cullingMask = _cullingMaskForNormalView;
                OurCamera.gameObject.transform.position = Vector3.Lerp(OurCamera.gameObject.transform.position, _camPos.position, Time.deltaTime * CamLerpTime * 2f);        
            }
            // Aiming after the move keeps the target centred whichever branch placed the camera.
            OurCamera.transform.LookAt(LookAt.position);
        }

    }
}
