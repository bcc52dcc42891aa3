/*
 * Builds the multiple-choice reading topic list from the offline JSON file newNoImg.json. If that
 * file is missing or empty, Start shows MessagePanel instead, and its OK button returns to
 * ReadingMenu1. Otherwise Start sets the title and adds one CatButtonObj copy under Content for
 * each entry in Categories. Each button gets a downloaded image if one is present and a title in
 * the chosen language. Clicking a button stores its index under MCQCatIndex in PlayerPrefs and
 * loads ReadingMaterialMCQ.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;
using System.Security.Cryptography;
using System.Text;
using System.IO;

public class MCQReadingCategoryController : MonoBehaviour
{
    public Transform Content;
    public GameObject CatButtonObj;
    int MCQCatSize,MCQCatIndex;
    string jString,pathNoImage;
    JsonData jData;
    public GameObject MessagePanel;
    public Text TitleText;
    private void ShowMessage(){

        // MessagePanel's first child must hold the heading Text, the body Text and the OK Button
        // as its children 0, 1 and 2, in that order.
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
        // A missing file and a zero-length file are both treated as not ready; in either case no
        // buttons are built and the title keeps its scene text.
        if(!(File.Exists(Application.persistentDataPath + "/Resources/OfflineData/newNoImg.json"))){
            ShowMessage();
        }
        else if(new FileInfo(Application.persistentDataPath + "/Resources/OfflineData/newNoImg.json").Length==0){
            ShowMessage();
        }
        else{
        SetLanguage();
        pathNoImage=Application.persistentDataPath + "/Resources/OfflineData/newNoImg.json";
        jString=File.ReadAllText(pathNoImage);
        jData=JsonMapper.ToObject(jString);
        MCQCatSize=jData["Categories"].Count;
        // Moves the list content to world y 0, keeping x, before any buttons are added.
        Content.transform.position=new Vector2(Content.transform.position.x,0);
       
        for(int i=0;i<MCQCatSize;i++){
            // Copies the loop index so each click handler keeps its own value; a handler capturing
            // i would see the final count instead.
            int j=i;
            GameObject CatButton= Instantiate(CatButtonObj,Content);

            string ImagePath=jData["Categories"][i]["catImagePath"].ToString();
            
            // Removing the remote URL prefix leaves the image's relative name, which is then
            // looked up in the local SubCategoryImages folder; for example, the prefix plus
            // road.png maps to .../SubCategoryImages/road.png.
            string LocalPath=Application.persistentDataPath +"/Resources/OfflineData/OfflineImages/SubCategoryImages/"+ImagePath.Replace("https://files-host.example/drivingFiles/categoryImages/",string.Empty);

            // An image not downloaded yet leaves the button's own icon.
            if(File.Exists(LocalPath)) CatButton.GetComponentInChildren<Image>().sprite = GetSpriteFromImgPath(LocalPath);
            CatButton.transform.localScale=new Vector3(1,1,1);
            Button SelCat=CatButton.GetComponent<Button>();
            Text Catname=SelCat.GetComponentInChildren<Text>();
          

            // Only the value "e" selects English: title index 1 with Roboto. Any other value,
            // including an unset preference, selects index 0 with the Preeti font.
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
                
                PlayerPrefs.SetInt("MCQCatIndex",j);
                SceneManager.LoadScene("ReadingMaterialMCQ");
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
    /// LoadImage resizes the 1x1 placeholder texture to the file's image size, and the sprite then
    /// covers the whole texture, pivoted at its centre, at 100 pixels per unit.
    /// </summary>
    Sprite GetSpriteFromImgPath(string ImagePath){
        byte[] imgbyte=File.ReadAllBytes(ImagePath);
        Texture2D texture2D=new Texture2D(1,1);
        texture2D.LoadImage(imgbyte);
        return Sprite.Create(texture2D,new Rect(0f,0f,texture2D.width,texture2D.height),new Vector2(0.5f,0.5f),100);
    }

}
