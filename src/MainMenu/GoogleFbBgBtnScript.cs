/*
 * Clicking the Button on this object collapses all three sliding panels at once. Each slider's
 * static expanded flag is cleared along with its animator flag, so that slider's next click
 * expands it again instead of collapsing an already closed panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MainMenu
{
    public class GoogleFbBgBtnScript : MonoBehaviour
    {
        public Animator googlePanel;
        public Animator facebookPanel;
        public Animator preferencesPanel;

        Button thisBtn;

        void Start()
        {
            thisBtn = gameObject.GetComponent<Button>();
            thisBtn.onClick.AddListener(() => hideBtns());
        }

        private void hideBtns()
        {
            GoogleBtnSlider.expanded = false;
            googlePanel.SetBool("expanded", false);

            fbBtnSlider.expanded = false;
            facebookPanel.SetBool("expanded", false);

            settingsBtnSlider.expanded = false;
            preferencesPanel.SetBool("expanded", false);
        }
    }
}
