using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Labels the sync button. Any preference other than "e" shows the Nepali text.
/// </summary>
public class SyncButtonScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        if(PlayerPrefs.GetString("pref_language")=="e"){
            // GetComponentInChildren also checks this object, so the first Text found is
            // relabelled.
            this.gameObject.GetComponentInChildren<Text>().font=Resources.Load<Font>("Roboto-Medium");
            this.gameObject.GetComponentInChildren<Text>().text="Sync Offline Data";
        }
        else{
            this.gameObject.GetComponentInChildren<Text>().font=Resources.Load<Font>("Preeti-Regular");
            this.gameObject.GetComponentInChildren<Text>().text="8f6f ck8]6 ug'{xf];";
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
