/*
 * Drives the on-screen instruction banner and the animated finger hints. Show methods set a
 * localisation key and a background colour, then restart one timed routine that raises the
 * Animator's showInstruction flag and clears it through Hide once the time runs out. Finger hints
 * work through two flags: the hint methods set a flag and position a finger relative to a target,
 * and FixedUpdate switches each finger on or off to match, so HideHint takes effect on the next
 * physics step. Offsets, the panel background and the panel anchors are set up in Start, so Start
 * must run before any hint or message.
 */
using BackgroundJobs;
using CarControllers;
using Common;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameStates
{
    public class InstructionController : MonoBehaviour 
    {
        public GameObject 
            AnimatedFingerUpDown,
            AnimatedFingerSide,
            Panel;

        public Text Text;

        private string _textToShow;
        private Image _panelBg;

        /// <summary>
        /// Default display time in seconds for callers that give none: 300 keeps a message up for
        /// five minutes unless it is replaced or hidden.
        /// </summary>
        private const int _defaultTime = 300;

        private static InstructionController _instance;
        public Animator Animator;

        /// <summary>
        /// The single message timer; it is replaced on every _show, so only the newest message's
        /// countdown can call Hide.
        /// </summary>
        private System.Collections.IEnumerator _coroutine;
        private float _fingerAnimOffsetX, _fingerAnimOffsetY;
        private bool _showHintUpDown, _showHintSide;
        private Transform _hintTarget;

        public const int FromTop = 0;
        public const int FromBottom = 1;
        public const int FromLeft = 2;
        public const int FromRight = 3;
        public const int OnLeft = 0;
        public const int OnRight = 1;
        public const int OnCenter = 2;

        public static InstructionController GetInstance()
        {
            if (_instance == null)
            {
                return FindObjectOfType<InstructionController>();
            }

            return _instance;
        }

        void Start()
        {
            _instance = this;

            // Offsets scale with the screen: on 1920×1080 the finger sits 162 units off the target
            // vertically and 192 units horizontally.
            _fingerAnimOffsetY = (Screen.height * 0.15f);
            _fingerAnimOffsetX = (Screen.width * 0.1f);

       
            AnimatedFingerUpDown.SetActive(false);

            _panelBg = Panel.GetComponent<Image>();
            // Seeds the field with an unstarted routine so the first StopCoroutine in _show has an
            // enumerator to stop.
            _coroutine = _showForSeconds(0);

            // For vehicle "lev_b" the banner spans 65–80% of the screen height instead of 75–90%,
            // always covering the middle half horizontally.
            if(Settings.GetCurrentVehicle() == "lev_b")
            {
                Panel.GetComponent<RectTransform>().anchorMin = new Vector2(0.25f, 0.65f);
                Panel.GetComponent<RectTransform>().anchorMax = new Vector2(0.75f, 0.80f);
            }
            else
            {
                Panel.GetComponent<RectTransform>().anchorMin = new Vector2(0.25f, 0.75f);
                Panel.GetComponent<RectTransform>().anchorMax = new Vector2(0.75f, 0.90f);
            }
        }
        
        public void SetText(string text)
        {            
            _textToShow = text;
            Loc.SetTextMedium(this.Text, _textToShow, string.Empty, string.Empty);
        }
        public void SetTextWithStr(Str text)
        {
            Loc.SetTextMediumWithStr(this.Text, text);
        }

        void _show(int forSeconds)
        {
            // A null key still reaches Loc, as "non-existent-key" rather than null.
            if(_textToShow == null)
            {
                _textToShow = "non-existent-key";
            }
            Loc.SetTextMedium(this.Text, _textToShow, string.Empty, string.Empty);
            // Stopping the previous routine keeps an older countdown from hiding a newer message
            // early.
            StopCoroutine(_coroutine);
            _coroutine = _showForSeconds(forSeconds);
            StartCoroutine(_coroutine);
        }

        IEnumerator _showForSeconds(int seconds)
        {
            
            // If the Animator's object is inactive, the routine ends at once with no display and
            // no Hide call.
            if (Animator.gameObject.activeSelf)
            {
                Animator.SetBool("showInstruction", true);
                yield return new WaitForSeconds(seconds);
                Hide();
            }
        }

        public void Hide()
        {
            _textToShow = "blank";
            if (Animator.gameObject.activeSelf)
            {
                Animator.SetBool("showInstruction", false);
            }
        }

        void _setColor(Color color)
        {
            // _panelBg is null before Start or when Panel has no Image; the colour change is then
            // skipped.
            if(_panelBg != null)
            {
                _panelBg.color = color;   
            }
        }

        public void ShowNeutral(string message, int forSeconds = _defaultTime)
        {
            _textToShow = message;
            _setColor(Const.ColorNeutral);
            _show(forSeconds);
            // Only the neutral variant plays the DingDong sound.
            SoundController.GetInstance().PlayOnce((int) SoundController.GameplaySounds.DingDong);
        }

        public void ShowWarning(string message, int forSeconds = _defaultTime)
        {
            _textToShow = message;
            _setColor(Const.ColorWarning);
            _show(forSeconds);
        }

        public void ShowSuccess(string message, int forSeconds = _defaultTime)
        {
            _textToShow = message;
            _setColor(Const.ColorSuccess);
            _show(forSeconds);
        }

        public void ShowDanger(string message, int forSeconds = _defaultTime)
        {
            _textToShow = message;
            _setColor(Const.ColorDanger);
            _show(forSeconds);
        }
        
        private void ShowHintIfRequired()
        {
            AnimatedFingerUpDown.SetActive(_showHintUpDown);
            AnimatedFingerSide.SetActive(_showHintSide);
        }
        
        void FixedUpdate()
        {
            ShowHintIfRequired();
        }

        IEnumerator _showHintOn(Vector3 target, int dir, int seconds)
        {
            // The up-down finger is used whenever its flag is set, otherwise the side finger.
            var objToAnimate = _showHintUpDown ? AnimatedFingerUpDown : AnimatedFingerSide;
            switch (dir)
            {
                case FromTop:
                    // Placement happens at once: FromTop on a target at (500, 300) with a 162-unit
                    // offset puts the finger at (500, 462), turned 180° about z.
                    objToAnimate.transform.position = target + new Vector3(0, _fingerAnimOffsetY);
                    objToAnimate.transform.eulerAngles = new Vector3(0f, 0f, 180f);
                    break;
                case FromBottom:
                    objToAnimate.transform.position = target + new Vector3(0, -_fingerAnimOffsetY);
                    objToAnimate.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                    break;
                case FromLeft:
                    objToAnimate.transform.position = target + new Vector3(-_fingerAnimOffsetX , 0);
                    objToAnimate.transform.eulerAngles = new Vector3(0f, 0f, -90f);
                    break;
                case FromRight:
                    objToAnimate.transform.position = target + new Vector3(_fingerAnimOffsetX , 0);
                    objToAnimate.transform.eulerAngles = new Vector3(0f, 0f, 90f);
                    break;
            }

            yield return new WaitForSeconds(seconds);
        }

        public void HideHint()
        {
            // Clears both flags; the fingers disappear at the next FixedUpdate.
            _showHintUpDown = _showHintSide = false;
        }

        /// <summary>
        /// OnRight places the finger right of the target: its rect's xMax plus its width, plus
        /// offsetX, from the target's position.
        /// </summary>
        public void ShowHintUpDownOn(GameObject target, int from, int on = OnCenter, float offsetX =0, float offsetY =0)
        {
            _showHintUpDown = true;
            if(on == OnCenter)
            {
              // The routine's 30 seconds do not hide the finger; it stays visible until HideHint
              // clears the flag.
              StartCoroutine(_showHintOn(target.transform.position, from, 30));  
            }
            else if (on == OnRight)
            {
                Settings.PrintLog("offsetx " + offsetX);
                // Example: target x 500, rect xMax 50, width 100 and offsetX 10 give x = 660; y is
                // the target's plus offsetY, and z is 0.
                var newPosition = new Vector3(target.transform.position.x + target.GetComponent<RectTransform>().rect.xMax + target.GetComponent<RectTransform>().rect.width + offsetX, target.transform.position.y + offsetY, 0);
                StartCoroutine(_showHintOn(newPosition, from, 30));
            }


        }

        public void ShowHintSideWiseOn(GameObject target, int from, int on = OnCenter, float offsetX = 0, float offsetY = 0)
        {
            _showHintSide = true;
            if (on == OnCenter)
            {
                StartCoroutine(_showHintOn(target.transform.position, from, 30));
            }
            else if (on == OnRight)
            {
                // The width is not added here, so the same numbers give 500 + 50 + 10 = 560.
                var newPosition = new Vector3(
                    target.transform.position.x + target.GetComponent<RectTransform>().rect.xMax + offsetX,
                    target.transform.position.y + offsetY, 0);
                StartCoroutine(_showHintOn(newPosition, from, 30));
            }
        }

        /// <summary>
        /// Uses the target's own position; seconds only sets the routine's wait and does not hide
        /// the finger.
        /// </summary>
        public void ShowHintUpDownForSeconds(GameObject target, int dir, int seconds)
        {
            _showHintUpDown = true;
            StartCoroutine(_showHintOn(target.transform.position, dir, seconds));
        }

        public void ShowSidewiseForSeconds(GameObject target, int dir, int seconds)
        {
            _showHintSide = true;
            StartCoroutine(_showHintOn(target.transform.position, dir, seconds));
        }

    }
}
