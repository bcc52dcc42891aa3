/*
 * Keeps a top-down minimap camera above the player at the camera's own height, turned with the
 * player's heading. It also rotates a UI pointer toward the current Target.
 */
using UnityEngine;
using UnityEngine.UI;

namespace City
{
    public class MiniMapCameraController : MonoBehaviour
    {
        public Transform Player;
        public Image TargetPointerImg;

        public Transform Target;

        private float _angle;

        private void LateUpdate()
        {
            // Follow Player
            Vector3 newCameraPosition = Player.transform.position;
            // Keeps the camera's height from the scene, so only x and z follow the player.
            newCameraPosition.y = transform.position.y;

            transform.position = newCameraPosition;

            // Rotate camera
            transform.rotation = Quaternion.Euler(90f, Player.eulerAngles.y, 0f);

            UpdateTargetPointer();
        }

        private void UpdateTargetPointer()
        {
            //x1 = Player, x2 = target
            int neg = Player.position.x > Target.position.x ? 1 : 0;
            float slope = (Player.position.z - Target.position.z)/(Player.position.x - Target.position.x);
            _angle = Mathf.Rad2Deg * Mathf.Atan(slope) + Player.eulerAngles.y + 180f * neg;

            TargetPointerImg.transform.eulerAngles = new Vector3(
                TargetPointerImg.transform.eulerAngles.x, TargetPointerImg.transform.eulerAngles.y,
                _angle - 90f);
        }
    }
}
