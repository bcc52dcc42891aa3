using UnityEngine;
using UnityEngine.UI;

namespace MainMenu
{
    /// <summary>
    /// Expands and collapses the language buttons of the preferences, as the other slider
    /// scripts do with their Animator's "expanded".
    /// </summary>
    public class LanguageBtnSlider : MonoBehaviour
    {
        public Animator languagePanel;
        public Button languageBtn;
        public static bool expanded = false;

        private static LanguageBtnSlider _instance;

        public static LanguageBtnSlider GetInstance()
        {
            return _instance == null ? FindObjectOfType<LanguageBtnSlider>() : _instance;
        }

        void Start()
        {
            _instance = this;
            languageBtn.onClick.AddListener(() => languageBtnClicked());
        }

        private void languageBtnClicked()
        {
            expanded = !expanded;
            languagePanel.SetBool("expanded", expanded);
        }

        public void CollapseButtons()
        {
            languagePanel.SetBool("expanded", false);
            expanded = false;
        }
    }
}
