/*
 * Uses the same click toggle as the other sliders, but this panel starts expanded: Start sets both
 * the animator flag and the static field to true before adding the listener, so the first click
 * collapses it.
 */
using UnityEngine;
using UnityEngine.UI;

public class settingsBtnSlider : MonoBehaviour {

	public Animator settingsPanel;
	public Button settingsBtn;
	public static bool expanded = false;

	void Start () {
        settingsPanel.SetBool("expanded", true);
        expanded = true;
        settingsBtn.onClick.AddListener (() => settingsBtnClicked ());
	}
	
	private void settingsBtnClicked ()
    {
		if (expanded) {
			settingsPanel.SetBool ("expanded", false);
			expanded = false;
		} else {
			settingsPanel.SetBool ("expanded", true);
			expanded = true;
		}
	}
}
