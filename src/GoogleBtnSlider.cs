/*
 * Each click flips a panel animator's "expanded" flag and mirrors it in a static field that other
 * scripts can reset. The object deactivates itself once its listener is added.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoogleBtnSlider : MonoBehaviour {

	public Animator googlePanel;
	public Button gBtn;
	public static bool expanded = false;

    void Start ()
    {
        gBtn.onClick.AddListener (() => gBtnClicked ());
        gameObject.SetActive(false);
	}
	
	private void gBtnClicked () {
		if (expanded) {
			googlePanel.SetBool ("expanded", false);
			expanded = false;
		} else {
			googlePanel.SetBool ("expanded", true);
			expanded = true;
		}
	}
}
