/*
 * Labels the button it is attached to as "Study" in Roboto when pref_language is "e", and with a
 * Preeti string otherwise. The first Text under this object receives both the font and the text.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StudyButtonScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        if(PlayerPrefs.GetString("pref_language")=="e"){
            this.gameObject.GetComponentInChildren<Text>().font=Resources.Load<Font>("Roboto-Medium");
            this.gameObject.GetComponentInChildren<Text>().text="Study";
        }
        else{
            this.gameObject.GetComponentInChildren<Text>().font=Resources.Load<Font>("Preeti-Regular");
            this.gameObject.GetComponentInChildren<Text>().text="k9\\g'xf];";
        }

    }

}
