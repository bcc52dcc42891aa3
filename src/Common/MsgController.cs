/*
 * Hides the panel this script sits on when either its OK button (first child) or its collapse
 * button (second child of the second child) is clicked; both buttons are found by position in
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Common
{
    public class MsgController : MonoBehaviour
    {
        Button okBtn, collapseBtn;
        private void Start()
        {
            okBtn = gameObject.transform.GetChild(0).GetComponent<Button>();
            collapseBtn = gameObject.transform.GetChild(1).GetChild(1).GetComponent<Button>();

            okBtn.onClick.AddListener(() => {
                hideMSG();
            });

            collapseBtn.onClick.AddListener(() => {
                hideMSG();
            });
        }
        void hideMSG()
        {
            this.gameObject.SetActive(false);
        }
    }
}
