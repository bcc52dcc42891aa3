/*
 * Every five seconds, starting after one second, shows this object only while the bike object is
 * inactive in the hierarchy.
 */
using UnityEngine;

namespace Common
{
    public class ShareBtnScript : MonoBehaviour
    {
        public GameObject bike;
        [SerializeField]
        private GameObject _scooter;

        private void Start()
        {
            InvokeRepeating("SetBtn", 1, 5);
        }

        private void SetBtn()
        {
            gameObject.SetActive(!bike.activeInHierarchy);
        }
    }
}
