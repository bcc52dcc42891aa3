/*
 * Fills the instruction-complete panel it is handed: it activates the panel, then localises the
 * detail text and the start label through Loc. GameStateController calls it after unlocking the
 * next level.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace GameStates
{
    public class InstructionCompletedController : MonoBehaviour
    {
        public Text DetailText;
        public Text StartText;
        private static InstructionCompletedController _instance;

        /// <summary>
        /// Until Start stores the instance, each call searches the scene and the result is not
        /// kept.
        /// </summary>
        public static InstructionCompletedController GetInstance()
        {
            if (_instance == null)
            {
                return FindObjectOfType<InstructionCompletedController>();
            }

            return _instance;
        }

        void Start()
        {
            _instance = this;
        }

        public void ShowInstructionCompleteWindow(GameObject obj)
        {
            obj.SetActive(true);
            Loc.SetTextLarge(DetailText, "game_intro_complete", string.Empty, string.Empty);
            Loc.SetTextLarge(StartText, "action_levels", string.Empty, string.Empty);
        }
    }
}
