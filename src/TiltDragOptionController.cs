/*
 * Shows a one-time choice between tilt and drag steering, localising its texts and wiring both
 * buttons in Start. Either button sets Settings.IsTiltControl, saves it to PlayerPrefs as 1 or 0
 * along with a BikeFirstRun marker, and hides the panel.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

public class TiltDragOptionController : MonoBehaviour
{

    private Text _titleTxt;
    private Text _tiltTxt;
    private Text _dragTxt;
    private Button _tiltBtn;
    private Button _dragBtn;
    
    void Start ()
    {
        // Expects the first child to hold the tilt button, drag button and title text as its
        // children 0, 1 and 2.
        _tiltBtn = transform.GetChild(0).GetChild(0).GetComponent<Button>();
        _dragBtn = transform.GetChild(0).GetChild(1).GetComponent<Button>();
        _titleTxt = transform.GetChild(0).GetChild(2).GetComponent<Text>();
        _tiltTxt = _tiltBtn.GetComponentInChildren<Text>();
        _dragTxt = _dragBtn.GetComponentInChildren<Text>();

        Loc.SetTextLarge(_titleTxt, "TiltDragTitleText");
        Loc.SetTextLarge(_tiltTxt, "TiltText");
        Loc.SetTextLarge(_dragTxt, "DragText");
        _tiltBtn.onClick.AddListener(SetTiltControl);
        _dragBtn.onClick.AddListener(SetDragControl);
    }

    private void SetTiltControl()
    {
        Settings.IsTiltControl = true;
        ConfirmAndClosePanel();
    }

    private void SetDragControl()
    {
        Settings.IsTiltControl = false;
        ConfirmAndClosePanel();
    }

    private void ConfirmAndClosePanel()
    {
        PlayerPrefs.SetInt("TiltControl", Settings.IsTiltControl ? 1 : 0);
        PlayerPrefs.SetInt("BikeFirstRun", 1);
        gameObject.SetActive(false);
    }
}
