/*
 * Fills a message panel with a fixed notice that the driving trial is not yet available, and makes
 * its OK button load the Menu-Main scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CarTrialEntryCheck : MonoBehaviour
{
    public GameObject messagePanel;
    private Text messageTitle;
    private Text messageText;
    private Button okButton;

    private void Start()
    {
        // The panel's first child must hold the title Text, body Text and Button as its children
        // 0, 1 and 2.
        messageTitle = messagePanel.transform.GetChild(0).GetChild(0).GetComponent<Text>();
        messageText = messagePanel.transform.GetChild(0).GetChild(1).GetComponent<Text>();
        okButton = messagePanel.transform.GetChild(0).GetChild(2).GetComponent<Button>();

        
        messageTitle.text = "Not Ready!";
        messageText.text = "You are not ready for the Driving Trial.\nYou need to clear all the driving lessons(levels) before the trial level\nGo to level selection";
        // The scene name must match a scene in the build, or LoadScene fails when clicked.
        okButton.onClick.AddListener(delegate { SceneManager.LoadScene("Menu-Main"); });
    }
}
