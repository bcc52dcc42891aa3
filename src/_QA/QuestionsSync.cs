using UnityEngine;
using System.Collections;
using System.IO;

namespace _QA
{
	public class QuestionsSync : MonoBehaviour {

		private static QuestionsSync _instance;
		public static QuestionsSync GetInstance()
		{
			return _instance == null ? FindObjectOfType<QuestionsSync>() : _instance;
		}

		private void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
				DontDestroyOnLoad(gameObject);
			}
			else if (_instance != this)
			{
				Destroy(gameObject);
			}
		}

		private void Start()
		{
			ExtractFromBundle();
			if (Common.Util.ShouldFetch("question_text_fetched"))
			{
				StartCoroutine(DownloadTextQuestions());
			}
		}

		IEnumerator DownloadTextQuestions()
		{
			yield return new WaitForSeconds(1.0f);
			using WWW connection = new WWW("https://games.example/api/nepal-driving-test/questions/mcq-text.txt");
			yield return connection;
			if (!connection.isDone || !string.IsNullOrEmpty(connection.error))
			{
				yield break;
			}
			_write(Common.Const.FileQuestionsText, connection.text);
			PlayerPrefs.SetInt("question_text_fetched", Common.Util.GetToday());
		}

		private void ExtractFromBundle()
		{
			if (!File.Exists(Common.Const.FileQuestionsText))
			{
				_write(Common.Const.FileQuestionsText, (Resources.Load("Questions/mcq-text") as TextAsset).text);
			}
			if (!File.Exists(Common.Const.FileQuestionsTextEng))
			{
				_write(Common.Const.FileQuestionsTextEng, (Resources.Load("Questions/questionsEng") as TextAsset).text);
			}
		}

		private void _write(string filePath, string text)
		{
			if (!File.Exists(filePath))
			{
				File.Create(filePath).Close();
			}
			File.WriteAllText(filePath, text);
#if !UNITY_EDITOR
			Common.Settings.PrintLog(string.Empty 
				+ text.Length + "characters written to " 
				+ filePath);
#endif
		}
	}
}
