/*
 * Builds the traffic-sign reading topic list from the offline file new.json. If that file is
 * missing or empty, it shows MessagePanel, whose OK button returns to ReadingMenu1. Otherwise
 * Start sets the title and adds one CatButtonObj copy under Content for each entry in Categories.
 * Each button gets its downloaded category image when present and a title in the chosen language.
 * Clicking a button saves its index under SignCatIndex in PlayerPrefs and loads
 * ReadingMaterialSigns.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;
using System.Security.Cryptography;
using System.Text;
using System.IO;

public class SignReadingCategoryController : MonoBehaviour
{
    public Transform Content;
    public GameObject CatButtonObj;
    int SignCatSize,SignCatIndex;
    string jString,pathImage;
    JsonData jData;
    public GameObject MessagePanel;
    public Text TitleText;
    private void ShowMessage(){

        // MessagePanel's first child must hold the heading, body and OK button as its children 0,
        // 1 and 2.
        Text heading=MessagePanel.transform.GetChild(0).GetChild(0).GetComponent<Text>();
        Text text=MessagePanel.transform.GetChild(0).GetChild(1).GetComponent<Text>();
        Button OkButton=MessagePanel.transform.GetChild(0).GetChild(2).GetComponent<Button>();
        OkButton.onClick.AddListener(()=>{
            MessagePanel.SetActive(false);
            GoToReadingMenu();
        });
        heading.text="Data Not Ready!";
        text.text="There is no data or data is being downloaded\nPlease check back in a moment";
        MessagePanel.SetActive(true);
    }
    private void Start()
    {
        // A missing file and an empty file lead to the same message; no buttons are built and the
        // title keeps its scene text.
        if(!(File.Exists(Application.persistentDataPath + "/Resources/OfflineData/new.json"))){
            ShowMessage();
        }
        else if(new FileInfo(Application.persistentDataPath + "/Resources/OfflineData/new.json").Length==0){
            ShowMessage();
        }
        else{
        SetLanguage();
        pathImage=Application.persistentDataPath + "/Resources/OfflineData/new.json";
        jString=File.ReadAllText(pathImage);
        jData=JsonMapper.ToObject(jString);
        SignCatSize=jData["Categories"].Count;
        // Moves the list content to world y 0, keeping x, before buttons are added.
        Content.transform.position=new Vector2(Content.transform.position.x,0);
       
        for(int i=0;i<SignCatSize;i++){
            // Copies the loop index so every click handler saves its own topic rather than the
            // loop's final value.
            int j=i;
            GameObject CatButton= Instantiate(CatButtonObj,Content);

            string ImagePath=jData["Categories"][i]["catImagePath"].ToString();
            
            // Removing the remote URL prefix leaves the image's relative name, which maps into the
            // local SubCategoryImages folder; for example, the prefix plus stop.png becomes
            // .../SubCategoryImages/stop.png.
            string LocalPath=Application.persistentDataPath +"/Resources/OfflineData/OfflineImages/SubCategoryImages/"+ImagePath.Replace("https://files-host.example/drivingFiles/categoryImages/",string.Empty);

            // An image not downloaded yet leaves the button's own icon.
            if(File.Exists(LocalPath)) CatButton.GetComponentInChildren<Image>().sprite = GetSpriteFromImgPath(LocalPath);
            // Resets the copy's scale to 1 after it is parented under Content.
            CatButton.transform.localScale=new Vector3(1,1,1);
            Button SelCat=CatButton.GetComponent<Button>();
            Text Catname=SelCat.GetComponentInChildren<Text>();
          

            // Only "e" selects English (title index 1, Roboto); anything else, unset included,
            // selects index 0 in Preeti.
            if(PlayerPrefs.GetString("pref_language")=="e"){
                Catname.font=Resources.Load<Font>("Roboto-Medium");
                Catname.text=jData["Categories"][i]["title"][1].ToString();
            }
            else{
                Catname.font=Resources.Load<Font>("Preeti-Regular");
                Catname.text=jData["Categories"][i]["title"][0].ToString();
            }
            SelCat.onClick.AddListener(()=>
            {
                
                PlayerPrefs.SetInt("SignCatIndex",j);
                SceneManager.LoadScene("ReadingMaterialSigns");
                
            });
        }
        }
    }
    private void FixedUpdate() {
        if (Input.GetKey (KeyCode.Escape)) {
            GoToReadingMenu();
        }
    }

    public void GoToReadingMenu()
    {
        SceneManager.LoadScene("ReadingMenu1");
    }
    private void SetLanguage(){
        if(PlayerPrefs.GetString("pref_language")=="e"){
            TitleText.font=Resources.Load<Font>("Roboto-Medium");
            TitleText.text="Select a Topic";
        }
        else{
            TitleText.font=Resources.Load<Font>("Preeti-Regular");
            TitleText.text="lzif{s %fGg'xf];";
        }
    }

    /// <summary>
    /// LoadImage resizes the 1x1 placeholder to the image's real size, and the sprite spans the
    /// whole texture, centred, at 100 pixels per unit.
    /// </summary>
    Sprite GetSpriteFromImgPath(string ImagePath){
        byte[] imgbyte=File.ReadAllBytes(ImagePath);
        Texture2D texture2D=new Texture2D(1,1);
        texture2D.LoadImage(imgbyte);
        return Sprite.Create(texture2D,new Rect(0f,0f,texture2D.width,texture2D.height),new Vector2(0.5f,0.5f),100);
    }

}
