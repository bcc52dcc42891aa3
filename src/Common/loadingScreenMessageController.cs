/*
 * Shows a random message when the scene starts, read from messages.json under
 * Application.dataPath. The file must be a JSON object whose "data" array holds entries that each
 * have a "message" field.
 */
using UnityEngine;
using LitJson;
using System.IO;
using UnityEngine.UI;

namespace Common
{
    public class loadingScreenMessageController : MonoBehaviour
    {
        public Text messageText;

        JsonData jData;
        string jMessageString;
        string message;

        void Start()
        {
            message = string.Empty;
            jMessageString = File.ReadAllText(Application.dataPath+"/messages.json");
            jData = JsonMapper.ToObject(jMessageString);
            messageText.text = GetRandomMessage();
        }



        string GetRandomMessage()
        {
            // With int arguments, Random.Range excludes the maximum, so every index it returns is
            // valid when the array has at least one entry.
            int randomMessageId = Random.Range(0, jData["data"].Count);
            return jData["data"][randomMessageId]["message"].ToString();
        }
    }
}
