/*
 * Each click flips a panel animator's "expanded" flag, tracked in a static field that the
 * background button clears. Start also restores time scale to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class fbBtnSlider : MonoBehaviour {

	public Animator facebookPanel;
	public Button fBtn;
	public static bool expanded = false;

	void Start () {

		Time.timeScale = 1;
		fBtn.onClick.AddListener (() => fBtnClicked ());

	}
	
	private void fBtnClicked () {
		if (expanded) {
			facebookPanel.SetBool ("expanded", false);
			expanded = false;
		} else {
			facebookPanel.SetBool ("expanded", true);
			expanded = true;
		}
	}
}
