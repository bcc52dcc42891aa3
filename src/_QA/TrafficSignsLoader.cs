/*
 * Builds a scrollable gallery of traffic signs split into three categories. On Start, each
 * category's tab-separated list is read from Resources and a template is cloned once per sign into
 * that category's container. The alert tab is then selected. Choosing a tab shows only that tab's
 * scroller, swaps the tab sprites, moves the scroller slightly off its left edge and starts a
 * coroutine that eases it back. Escape or the back button loads the main menu scene.
 */
using System;
using System.Collections;
using System.Linq;
using Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace _QA
{
    public class TrafficSignsLoader : MonoBehaviour
    {
        public Text TitleText;

        public Text AlertText;
        public Text DangerText;
        public Text InfoText;

        public Sprite ActiveType;
        public Sprite PassiveType;

        public ScrollRect AlertScroller;
        public ScrollRect DangerScroller;
        public ScrollRect InfoScroller;

        public GameObject AlertContainer;
        public GameObject DangerContainer;
        public GameObject InfoContainer;

        public Image AlertButton;
        public Image DangerButton;
        public Image InfoButton;
        public GameObject TrafficSignTemplate;

        /// <summary>
        /// Holds the running scroll animation, so switching tabs can stop it before a new one
        /// starts on another scroller.
        /// </summary>
        Coroutine _animateSigns;

        public enum Type
        {
            Alert,
            Danger,
            Info
        }

        void Start()
        {
            Application.targetFrameRate = 60;
            Loc.SetTextLarge(TitleText, "signs_test");
            Loc.SetTextLarge(AlertText, "sign_type_alert");
            Loc.SetTextLarge(DangerText, "sign_type_danger");
            Loc.SetTextLarge(InfoText, "sign_type_info");

            LoadSignsForType(Type.Alert);
            LoadSignsForType(Type.Danger);
            LoadSignsForType(Type.Info);

            // Alert is the starting tab, so its scroller is visible and animated when the scene
            // opens.
            OnSelectAlertSigns();
        }

        #region button handlers

        public void OnClickBack()
        {
            SceneManager.LoadScene("Menu-Main");
        }

        public void OnSelectAlertSigns()
        {
            AlertScroller.gameObject.SetActive(true);
            DangerScroller.gameObject.SetActive(false);
            InfoScroller.gameObject.SetActive(false);

            AlertButton.sprite = ActiveType;
            DangerButton.sprite = PassiveType;
            InfoButton.sprite = PassiveType;

            // The scroller is moved away from the left edge so that _animate has a distance to
            // ease back to 0. The other tabs use .03 and .08.
            AlertScroller.horizontalNormalizedPosition = .05f;

            if (_animateSigns != null) StopCoroutine(_animateSigns);
            _animateSigns = StartCoroutine(_animate(AlertScroller));
        }

        public void OnSelectDangerSigns()
        {
            AlertScroller.gameObject.SetActive(false);
            DangerScroller.gameObject.SetActive(true);
            InfoScroller.gameObject.SetActive(false);

            AlertButton.sprite = PassiveType;
            DangerButton.sprite = ActiveType;
            InfoButton.sprite = PassiveType;

            DangerScroller.horizontalNormalizedPosition = .03f;
            if (_animateSigns != null) StopCoroutine(_animateSigns);
            _animateSigns = StartCoroutine(_animate(DangerScroller));
        }

        public void OnSelectInfoSigns()
        {
            AlertScroller.gameObject.SetActive(false);
            DangerScroller.gameObject.SetActive(false);
            InfoScroller.gameObject.SetActive(true);

            AlertButton.sprite = PassiveType;
            DangerButton.sprite = PassiveType;
            InfoButton.sprite = ActiveType;

            InfoScroller.horizontalNormalizedPosition = .08f;
            if (_animateSigns != null) StopCoroutine(_animateSigns);
            _animateSigns = StartCoroutine(_animate(InfoScroller));
        }

        #endregion


        /// <summary>
        /// Each step moves the position by Time.fixedDeltaTime × 6 of the remaining distance, once
        /// every 0.03 s, until it is within .001 of 0, and then snaps it to 0. If fixedDeltaTime is
        /// 0.02, the factor is 0.12, so 0.05 shrinks by 12% per step and needs about 31 steps,
        /// roughly 0.9 s.
        /// </summary>
        IEnumerator _animate(ScrollRect scrollRect)
        {
            float final = 0;

            while (Mathf.Abs(scrollRect.horizontalNormalizedPosition - final) > .001f)
            {
                scrollRect.horizontalNormalizedPosition =
                    Mathf.Lerp(scrollRect.horizontalNormalizedPosition, final, Time.fixedDeltaTime * 6);
                yield return new WaitForSeconds(.03f);
            }

            scrollRect.horizontalNormalizedPosition = 0;
            yield return new WaitForEndOfFrame();
        }


        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnClickBack();
            }
        }

        void LoadSignsForType(Type type)
        {
            // The base path is also the prefix of the list resource, for example
            // "TrafficSigns/alert-files".
            string path = type == Type.Alert ? "TrafficSigns/alert" :
                type == Type.Danger ? "TrafficSigns/danger" : "TrafficSigns/info";

            var txt = Resources.Load<TextAsset>(path + "-files");
            // Each line holds the sprite name, the Nepali name and the English name, separated by
            // tabs. Empty lines, such as one after a trailing newline, are dropped.
            string[] iSigns = txt.text.Split('\n', StringSplitOptions.RemoveEmptyEntries);

            var signs = iSigns.Select(sign => new Sign
            {
                Image = Resources.Load<Sprite>("TrafficSigns/" + sign.Split('\t')[0].Trim()),
                Name = Loc.GetFont() == Loc.NpFont ? sign.Split('\t')[1] : sign.Split('\t')[2]
            }).ToList();


            // The template is switched on while cloning so the clones start active, and switched
            // off afterwards so the template itself stays hidden.
            TrafficSignTemplate.SetActive(true);
            foreach (var sign in signs)
            {
                GameObject trafficSign =
                    Instantiate(TrafficSignTemplate);

                // The template must have an Image as child 0 and a Text as child 1.
                trafficSign.transform.GetChild(0).GetComponent<Image>().sprite = sign.Image;
                trafficSign.transform.GetChild(1).GetComponent<Text>().font = Loc.GetFont();
                trafficSign.transform.GetChild(1).GetComponent<Text>().text = sign.Name;
                // Passing false keeps the clone's local layout values rather than its world
                // position under the new container.
                trafficSign.transform.SetParent(type == Type.Alert ? AlertContainer.transform :
                    type == Type.Danger ? DangerContainer.transform : InfoContainer.transform, false);
            }

            TrafficSignTemplate.SetActive(false);
        }

        public class Sign
        {
            public string Name;
            public Sprite Image;
        }
    }
}
