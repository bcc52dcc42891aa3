/*
 * Giving feedback opens the remote app link and sets ppFeedbackGiven, which the main menu checks
 * before offering feedback again. Either button then hides the panel.
 */
using UnityEngine;
using MainMenu;

namespace MainMenu
{
    public class FeedbackController : MonoBehaviour
    {
        public void OnClickGiveFeedback()
        {
            Application.OpenURL(Common.Const.RemoteAppLink);
            PlayerPrefs.SetInt("ppFeedbackGiven", 1);

            OnClickLater();
        }

        public void OnClickLater()
        {
            gameObject.SetActive(false);
        }
    }
}
