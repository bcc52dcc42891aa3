/*
 * First-run dialog for choosing English, Nepali or Hindi. Each choice saves the language and font
 * at once, shows the accept button and ticks only the chosen button. Accepting closes the panel
 * through the main menu controller, then refreshes the menu icons and the connect panel's text. If
 * nothing was chosen, accepting applies English. Saving also sets FirstRunPrivacy, which the main
 * menu reads to skip this dialog on later runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MainMenu
{
    public class LanguageSelectionDialogController : MonoBehaviour
    {
        public Button SelectEngBtn;
        public Button SelectNepBtn;
        public Button SelectHinBtn;
        public Button AcceptBtn;
        public Button PolicyLinkBtn;
        public Text LangMsgTxt;
        public Text PolicyMsgTxt;
        /// <summary>
        /// Set only by SaveLanguage; ConfirmLanguageAndClose checks it to decide whether to apply
        /// the English default.
        /// </summary>
        private bool _selectedOne;

        // Use this for initialization
        void Start()
        {
            SelectEngBtn.onClick.AddListener(SelectEng);
            SelectNepBtn.onClick.AddListener(SelectNep);
            SelectHinBtn.onClick.AddListener(SelectHindi);
            AcceptBtn.onClick.AddListener(ConfirmLanguageAndClose);
            PolicyLinkBtn.onClick.AddListener(OpenPrivacyPolicy);
        }

        void SelectEng()
        {
            StartCoroutine(SaveLanguage("e", Common.Loc.EnFont));
            AcceptBtn.gameObject.SetActive(true);
            // Child index 1 of each language button holds its tick image. The three handlers
            // differ only in which of these three images is enabled.
            SelectEngBtn.transform.GetChild(1).GetComponent<Image>().enabled = true;
            SelectNepBtn.transform.GetChild(1).GetComponent<Image>().enabled = false;
            SelectHinBtn.transform.GetChild(1).GetComponent<Image>().enabled = false;
        }

        void SelectNep()
        {
            StartCoroutine(SaveLanguage("n", Common.Loc.NpFont));
            AcceptBtn.gameObject.SetActive(true);
            SelectEngBtn.transform.GetChild(1).GetComponent<Image>().enabled = false;
            SelectNepBtn.transform.GetChild(1).GetComponent<Image>().enabled = true;
            SelectHinBtn.transform.GetChild(1).GetComponent<Image>().enabled = false;
        }

        void SelectHindi()
        {
            // Hindi is saved with the Nepali font, the same pairing PreferencesController.SetHindi
            // uses.
            StartCoroutine(SaveLanguage("h", Common.Loc.NpFont));
            AcceptBtn.gameObject.SetActive(true);
            SelectEngBtn.transform.GetChild(1).GetComponent<Image>().enabled = false;
            SelectNepBtn.transform.GetChild(1).GetComponent<Image>().enabled = false;
            SelectHinBtn.transform.GetChild(1).GetComponent<Image>().enabled = true;
        }

        void ConfirmLanguageAndClose()
        {
            if (!_selectedOne)
            {
                StartCoroutine(SaveLanguage("e", Common.Loc.EnFont));
            }
            // The icons are refreshed after the language is saved, so the flag and menu texts pick
            // up the new choice.
            MainMenuController1.GetInstance().LanguageSelectionPanel.SetActive(false);
            MainMenuController1.GetInstance().UpdateIcons();
            FacebookConnectPanel.GetInstance().SetText();
        }

        /// <summary>
        /// Everything before the yield runs synchronously inside StartCoroutine. The prefs, Loc
        /// state and dialog texts are therefore already updated when the calling handler continues
        /// to its next line.
        /// </summary>
        IEnumerator SaveLanguage(string lang, Font font)
        {
            _selectedOne = true;
            PlayerPrefs.SetString("pref_language", lang);
            Common.Loc.CurrentLang = lang;
            Common.Loc.CurrentFont = font;
            PlayerPrefs.SetInt("FirstRunPrivacy", 1);
            UpdateTexts();
            yield return null;
        }

        void UpdateTexts()
        {
            Common.Loc.SetTextMedium(LangMsgTxt, "LanguageMsgText");
            Common.Loc.SetTextSmall(PolicyMsgTxt, "PolicyMsgText");
            Common.Loc.SetTextMedium(AcceptBtn.GetComponentInChildren<Text>(), "AcceptBtnText");
            Common.Loc.SetTextMedium(PolicyLinkBtn.GetComponentInChildren<Text>(), "PolicyLinkText");
        }

        void OpenPrivacyPolicy()
        {
            Application.OpenURL("https://games.studio.example/api/driving-test/privacy.html");
        }
    }
}
