/*
 * Runs a multiple-choice quiz round. It builds a pool from a tab-separated question file plus
 * generated traffic-sign questions, draws up to 20 of them at random without repeats, and lets the
 * player step through them with Next and Previous. Each Question keeps its own answer in Ans, so
 * going back to a question redraws its highlights and blocks a second answer. The score rises once
 * for each correct first pick, and the best score is saved in PlayerPrefs under "HiScoreMCQ".
 * After the last question a final panel shows pass or fail, and OnClickNextRound starts a new set
 * built from a freshly loaded pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackgroundJobs;
using Common;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace _QA
{
    public class QuizLoader : MonoBehaviour
    {
        public Text TitleText;

        public Text QuestionText;

        public Button BtnA;
        public Button BtnB;
        public Button BtnC;
        public Button BtnD;

        public Button BtnNext;
        public Button BtnPrevious;

        public Text BtnAtext;
        public Text BtnBtext;
        public Text BtnCtext;
        public Text BtnDtext;

        public Text BtnNextText;
        public Text BtnPreviousText;

        public Image BtnAimg;
        public Image BtnBimg;
        public Image BtnCimg;
        public Image BtnDimg;

        public Sprite SpriteBlank;
        public Sprite SpriteCorrect;
        public Sprite SpriteIncorrect;

        public Text ScoreText;
        public Text HiScoreText;
        public Text QuestionCountText;

        public Image SignImage;

        public Sprite PassImage;
        public Sprite FailImage;

        public GameObject FinalScorePanel;
        public Text FinalScoreText;
        public Text FinalRetryBtnText;
        public Image FinalScoreImage;

        private int _score;

        private int _hiScore;

        /// <summary>
        /// Starts at 20 and is lowered to the pool size by _loadQuestionsForSession. Nothing raises
        /// it again, so once a round is shortened, every later round keeps the shorter length.
        /// </summary>
        private int _questionsPerSession = 20;

        /// <summary>
        /// Rebuilt from the files at the start of every round. Each question drawn into the session
        /// is removed from it, so no question appears twice in one round.
        /// </summary>
        private List<Question> _allQuestions = new List<Question>();
        /// <summary>
        /// After _loadQuestionsForSession, each question's QId equals its index in this list. Next
        /// and Previous look up neighbours by QId ± 1, so both depend on that match.
        /// </summary>
        private readonly List<Question> _currentSessionQuestions = new List<Question>();

        /// <summary>
        /// The question on screen. Its Ans field is the only per-question answer state that
        /// navigation and scoring read.
        /// </summary>
        private Question _currentQuestion;

        public static bool SignMode;

        /// <summary>
        /// Set by _showStats and never cleared here, so every round started after the first
        /// finished round shows an interstitial ad.
        /// </summary>
        private bool _gameComplete;

        private void Start()
        {
            // The round has to exist before the fonts are set, because _displayQuestion already
            // runs inside OnClickNextRound. The Nepali font is used when Loc.CurrentLang is "n",
            // and the English font otherwise.
            OnClickNextRound();

            Font font = Loc.CurrentLang == "n" ? Loc.NpFont : Loc.EnFont;

            BtnDtext.font = font;
            BtnCtext.font = font;
            BtnBtext.font = font;
            BtnAtext.font = font;
            QuestionText.font = font;
        }

        #region Button Handlers

        public void OnClickNextRound()
        {
            // Checked before the new round loads, so a round started from the final panel shows
            // the ad first.
            if (_gameComplete)
            {
                AdsController.GetInstance().ShowInterstitalAd();
            }

            FinalScorePanel.SetActive(false);
            // The steps must run in this order. The pool has to be filled before the session can
            // be drawn, and the session has to exist before _prepareUi, because _displayScore
            // reads _currentQuestion.QId.
            _loadProperQuestions();
            _loadQuestionsForSession();

            _prepareUi();
            _displayQuestion();
        }


        public void ButtonNextClicked()
        {
            // Next does nothing until the current question has an answer (Ans > 0), which matches
            // _highlightCorrectAnswer hiding the button until then.
            if (_currentQuestion.Ans <= 0) return;
            SoundController.GetInstance().PlayOnce(SoundController.SOUND_SELECT);
            // With 20 questions, QIds 0 to 18 move forward to QId + 1. At QId 19 the final panel
            // opens instead and _currentQuestion stays on the last question.
            if (_currentQuestion.QId < _questionsPerSession - 1) // except for last question
            {
                _currentQuestion = _currentSessionQuestions[_currentQuestion.QId + 1];
                _displayQuestion();
                _displayScore();
            }
            else
            {
                _showStats();
            }

            // On the last question, and after the stats have been shown, the label becomes
            // "mcq_see_score". Otherwise it reads "mcq_next".
            Loc.SetTextMedium(BtnNextText,
                _currentQuestion.QId == _questionsPerSession - 1 ? "mcq_see_score" : "mcq_next");
        }

        public void ButtonPreviousClicked()
        {
            // The first question (QId 0) has no predecessor, so the click is ignored.
            if (_currentQuestion.QId <= 0) return;
            SoundController.GetInstance().PlayOnce(SoundController.SOUND_SELECT);
            _currentQuestion = _currentSessionQuestions[_currentQuestion.QId - 1];
            _displayQuestion();
            _displayScore();
            // The label is refreshed here too, so stepping back from the last question turns "see
            // score" back into "next".
            Loc.SetTextMedium(BtnNextText,
                _currentQuestion.QId == _questionsPerSession - 1 ? "mcq_see_score" : "mcq_next");
        }

        public void ButtonAclicked()
        {
            // Buttons A to D send 1 to 4, the same 1-based numbering used by CorrectAns and Ans.
            _onAnswerSelected(1);
        }

        public void ButtonBclicked()
        {
            _onAnswerSelected(2);
        }

        public void ButtonCclicked()
        {
            _onAnswerSelected(3);
        }

        public void ButtonDclicked()
        {
            _onAnswerSelected(4);
        }

        #endregion

        private void _loadProperQuestions()
        {
            // Clearing first drops whatever the last session left in the pool. Both loaders then
            // add new Question objects, so Ans starts at 0 again.
            _allQuestions.Clear();
            _loadQuestions();
            _loadSignQuestions();
        }

        private void _prepareUi()
        {
            Loc.SetTextLarge(TitleText, "written_test");
            Loc.SetTextMedium(BtnPreviousText, "mcq_previous");
            Loc.SetTextMedium(BtnNextText, "mcq_next");

            // The best score is read again on every round, with 0 as the default when nothing has
            // been saved yet.
            _hiScore = PlayerPrefs.GetInt("HiScoreMCQ", 0);
            _displayScore();
        }

        private void _loadQuestions()
        {
            // Each line holds the question text, the four options and an optional correct-option
            // number, separated by tabs.
            string[] data = Loc.CurrentLang == "n"
                ? File.ReadAllLines(Const.FileQuestionsText)
                : File.ReadAllLines(Const.FileQuestionsTextEng);
            print(data.Length);
            for (var i = 0; i < data.Length; i++)
            {
                var question = new Question();
                string[] s = data[i].Split('\t');
                // Lines with fewer than five fields are skipped. A line with exactly five fields
                // makes s[5] throw, which the catch turns into CorrectAns 1. For example,
                // "Q\tA\tB\tC\tD" produces a question whose correct answer is A.
                if (s.Length < 5) continue;
                // This line index is only provisional. The question gets a new QId when it is
                // drawn into a session.
                question.QId = i;
                question.QuestionText = s[0];
                question.OptionA = s[1];
                question.OptionB = s[2];
                question.OptionC = s[3];
                question.OptionD = s[4];
                try
                {
                    question.CorrectAns = int.Parse(s[5]);
                }
                catch (Exception)
                {
                    // A non-numeric sixth field also ends up here, so the default answer is always
                    // option A.
                    question.CorrectAns = 1;
                }

                _allQuestions.Add(question);
            }
        }

        private void _loadSignQuestions()
        {
            var alertSignFiles = Resources.Load<TextAsset>("TrafficSigns/alert-files");
            var dangerSignFiles = Resources.Load<TextAsset>("TrafficSigns/danger-files");
            var infoSignFiles = Resources.Load<TextAsset>("TrafficSigns/info-files");

            // Each line is tab-separated: sprite name, Nepali name, English name. Empty entries,
            // such as the one after a trailing newline, are dropped.
            string[] alertNames = alertSignFiles.text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            string[] dangerNames = dangerSignFiles.text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            string[] infoNames = infoSignFiles.text.Split('\n', StringSplitOptions.RemoveEmptyEntries);

            var signNames = new List<string>();
            foreach (var s in alertNames)
                signNames.Add(s);
            foreach (var s in dangerNames)
                signNames.Add(s);
            foreach (var s in infoNames)
                signNames.Add(s);

            string[] signNamesArr = signNames.ToArray();
            Util.Shuffle(signNamesArr);

            // One question is generated for every sign in all three lists.
            foreach (string s in signNames)
            {
                var question = new Question();

                question.QuestionText = Loc.CurrentLang == "n"
                    ? Loc.Text["mcq_what_sign"].ToNepali()
                    : Loc.Text["mcq_what_sign"].ToEnglish();
                // Column 0 holds the sprite name that _displayQuestion loads from "TrafficSigns/".
                question.Sign = s.Split('\t')[0];

                // The integer overload of Random.Range excludes the maximum, so the index is 0 to
                // 3 and CorrectAns is 1 to 4.
                int correctAnsIndex = Random.Range(0, 4);
                question.CorrectAns = correctAnsIndex + 1;

                // Wrong options are always taken from the alert list, whatever category the asked
                // sign belongs to. The first three shuffled indices are the candidates.
                int[] iArr = Enumerable.Range(0, alertNames.Length).ToArray();
                Util.Shuffle(iArr);
                // Up to four attempts are made. If none of the first three candidates has the same
                // column-1 name as the asked sign, samesign is set to 5, which ends the loop.
                // Otherwise the first index is dropped and the window moves by one. For example, a
                // match at iArr[1] needs two drops before it leaves the window. The alert list
                // must have at least three entries after the drops.
                for (var samesign = 0; samesign < 4; samesign++)
                {
                    var currSign = s.Split('\t')[1];
                    var s1 = alertNames[iArr[0]].Split('\t')[1];
                    var s2 = alertNames[iArr[1]].Split('\t')[1];
                    var s3 = alertNames[iArr[2]].Split('\t')[1];
                    if (currSign != s1 && currSign != s2 && currSign != s3)
                    {
                        samesign = 5;
                    }
                    else
                    {
                        iArr = iArr.Skip(1).ToArray();
                    }
                }

                // The correct name goes into slot correctAnsIndex, and the three candidates fill
                // the following slots in A-B-C-D order, wrapping around. For example, index 2 puts
                // the answer at C and fills D, A and B with candidates 0, 1 and 2.
                switch (correctAnsIndex)
                {
                    case 0:
                        // Column 1 is used when the language is "n", and column 2 otherwise. The
                        // same choice is made for every option below.
                        question.OptionA = Loc.CurrentLang == "n" ? s.Split('\t')[1] : s.Split('\t')[2];
                        question.OptionB = Loc.CurrentLang == "n"
                            ? alertNames[iArr[0]].Split('\t')[1]
                            : alertNames[iArr[0]].Split('\t')[2];
                        question.OptionC = Loc.CurrentLang == "n"
                            ? alertNames[iArr[1]].Split('\t')[1]
                            : alertNames[iArr[1]].Split('\t')[2];
                        question.OptionD = Loc.CurrentLang == "n"
                            ? alertNames[iArr[2]].Split('\t')[1]
                            : alertNames[iArr[2]].Split('\t')[2];
                        break;
                    case 1:
                        question.OptionB = Loc.CurrentLang == "n" ? s.Split('\t')[1] : s.Split('\t')[2];
                        question.OptionC = Loc.CurrentLang == "n"
                            ? alertNames[iArr[0]].Split('\t')[1]
                            : alertNames[iArr[0]].Split('\t')[2];
                        question.OptionD = Loc.CurrentLang == "n"
                            ? alertNames[iArr[1]].Split('\t')[1]
                            : alertNames[iArr[1]].Split('\t')[2];
                        question.OptionA = Loc.CurrentLang == "n"
                            ? alertNames[iArr[2]].Split('\t')[1]
                            : alertNames[iArr[2]].Split('\t')[2];
                        break;
                    case 2:
                        question.OptionC = Loc.CurrentLang == "n" ? s.Split('\t')[1] : s.Split('\t')[2];
                        question.OptionD = Loc.CurrentLang == "n"
                            ? alertNames[iArr[0]].Split('\t')[1]
                            : alertNames[iArr[0]].Split('\t')[2];
                        question.OptionA = Loc.CurrentLang == "n"
                            ? alertNames[iArr[1]].Split('\t')[1]
                            : alertNames[iArr[1]].Split('\t')[2];
                        question.OptionB = Loc.CurrentLang == "n"
                            ? alertNames[iArr[2]].Split('\t')[1]
                            : alertNames[iArr[2]].Split('\t')[2];
                        break;
                    case 3:
                        question.OptionD = Loc.CurrentLang == "n" ? s.Split('\t')[1] : s.Split('\t')[2];
                        question.OptionA = Loc.CurrentLang == "n"
                            ? alertNames[iArr[0]].Split('\t')[1]
                            : alertNames[iArr[0]].Split('\t')[2];
                        question.OptionB = Loc.CurrentLang == "n"
                            ? alertNames[iArr[1]].Split('\t')[1]
                            : alertNames[iArr[1]].Split('\t')[2];
                        question.OptionC = Loc.CurrentLang == "n"
                            ? alertNames[iArr[2]].Split('\t')[1]
                            : alertNames[iArr[2]].Split('\t')[2];
                        break;
                }


                _allQuestions.Add(question);
            }
        }

        private void _loadQuestionsForSession()
        {
            _currentSessionQuestions.Clear();

            // With 12 questions in the pool the round has 12 questions. With 50 it has 20, and 30
            // questions stay in the pool unused.
            _questionsPerSession = Math.Min(_questionsPerSession, _allQuestions.Count);
            for (var i = 0; i < _questionsPerSession; i++)
            {
                // Picks a random remaining question, renumbers it to its position i in the
                // session, and removes it from the pool so later draws cannot repeat it.
                int randomItem = Random.Range(0, _allQuestions.Count);
                Question question = _allQuestions[randomItem];
                question.QId = i;
                _currentSessionQuestions.Add(question);
                _allQuestions.Remove(question);
            }

            // If the pool is empty, this index throws, because no questions were drawn.
            _currentQuestion = _currentSessionQuestions[0]; // accessing first one on invocation
        }

        private void _onAnswerSelected(int option)
        {
            // The first pick is final. Any later click on an answered question is ignored, so the
            // score can only rise once per question.
            if (_currentQuestion.Ans > 0) return;
            _currentQuestion.Ans = option;

            // Redrawing right after Ans is set shows the colours and reveals the Next button.
            _highlightCorrectAnswer();
            if (_currentQuestion.CorrectAns == option)
            {
                _score++;
                SoundController.GetInstance().PlayOnce(SoundController.SOUND_TOGGLE);
            }
            else
            {
                SoundController.GetInstance().PlayOnce(SoundController.SOUND_POPUP);
            }

            // Saves a new best score if there is one and refreshes the score labels.
            _keepScore();
        }

        private void _displayQuestion()
        {
            QuestionText.text = _currentQuestion.QuestionText;
            BtnAtext.text = _currentQuestion.OptionA;
            BtnBtext.text = _currentQuestion.OptionB;
            BtnCtext.text = _currentQuestion.OptionC;
            BtnDtext.text = _currentQuestion.OptionD;

            // Text questions have no Sign, so the image is hidden for them. Sign questions show
            // the sprite loaded on the next line.
            SignImage.gameObject.SetActive(!string.IsNullOrEmpty(_currentQuestion.Sign));
            SignImage.sprite = Resources.Load<Sprite>("TrafficSigns/" + _currentQuestion.Sign);

            // Reapplies the saved answer state, so a revisited question shows its earlier result
            // and does not look unanswered.
            _highlightCorrectAnswer();
        }

        private void _clearButtonHighlight()
        {
            BtnA.image.color = Color.white;
            BtnB.image.color = Color.white;
            BtnC.image.color = Color.white;
            BtnD.image.color = Color.white;

            BtnAimg.sprite = SpriteBlank;
            BtnBimg.sprite = SpriteBlank;
            BtnCimg.sprite = SpriteBlank;
            BtnDimg.sprite = SpriteBlank;
        }

        private void _highlightCorrectAnswer()
        {
            // Also sets navigation: Previous is hidden on the first question, and Next stays
            // hidden until the question has an answer.
            BtnNext.gameObject.SetActive(true);
            BtnPrevious.gameObject.SetActive(_currentQuestion.QId > 0);
            // Every button is reset first, so colours from the previously shown question don't
            // carry over.
            _clearButtonHighlight();
            if (_currentQuestion.Ans <= 0)
            {
                BtnNext.gameObject.SetActive(false);
                return;
            }

            // A wrong pick turns red and the correct option then turns green. A right pick only
            // gets the green pass.
            if (_currentQuestion.Ans != _currentQuestion.CorrectAns)
            {
                switch (_currentQuestion.Ans)
                {
                    case 1:
                        BtnA.image.color = Color.red;
                        BtnAimg.sprite = SpriteIncorrect;
                        break;
                    case 2:
                        BtnB.image.color = Color.red;
                        BtnBimg.sprite = SpriteIncorrect;
                        break;
                    case 3:
                        BtnC.image.color = Color.red;
                        BtnCimg.sprite = SpriteIncorrect;
                        break;
                    case 4:
                        BtnD.image.color = Color.red;
                        BtnDimg.sprite = SpriteIncorrect;
                        break;
                }
            }

            // A CorrectAns outside 1 to 4 matches no case, so no option turns green.
            switch (_currentQuestion.CorrectAns)
            {
                case 1:
                    BtnA.image.color = Color.green;
                    BtnAimg.sprite = SpriteCorrect;
                    break;
                case 2:
                    BtnB.image.color = Color.green;
                    BtnBimg.sprite = SpriteCorrect;
                    break;
                case 3:
                    BtnC.image.color = Color.green;
                    BtnCimg.sprite = SpriteCorrect;
                    break;
                case 4:
                    BtnD.image.color = Color.green;
                    BtnDimg.sprite = SpriteCorrect;
                    break;
            }
        }

        private void _showStats()
        {
            _gameComplete = true;
            FinalScorePanel.SetActive(true);
            // The pass mark uses integer division. With 20 questions a score of 10 passes, and
            // with 5 questions a score of 2 passes (5 / 2 = 2).
            FinalScoreImage.sprite = _score >= _currentSessionQuestions.Count / 2 ? PassImage : FailImage;

            Loc.SetTextMedium(FinalRetryBtnText, "mcq_next_set");
            // The first variant uses plain digits, such as "7/20". The other two use
            // Loc.GetNepaliNumberString digits with "÷" as the separator.
            Loc.SetTextLargeWithStr(FinalScoreText,
                new Str(_score + "/" + _questionsPerSession,
                    Loc.GetNepaliNumberString(_score) + "÷" + Loc.GetNepaliNumberString(_questionsPerSession),
                    Loc.GetNepaliNumberString(_score) + "÷" + Loc.GetNepaliNumberString(_questionsPerSession))
            );
            // The score is reset only after it has been shown. The best score and _gameComplete
            // keep their values.
            _score = 0;
        }

        private void _keepScore()
        {
            // PlayerPrefs is written only when a new best is reached, not after every correct
            // answer.
            if (_score > _hiScore)
            {
                _hiScore = _score;
                PlayerPrefs.SetInt("HiScoreMCQ", _hiScore);
            }

            _displayScore();
        }

        private void _displayScore()
        {
            Loc.SetTextMedium(ScoreText, "mcq_score", string.Empty, Loc.GetNepaliNumberString(_score));
            Loc.SetTextMedium(HiScoreText, "mcq_best", string.Empty, Loc.GetNepaliNumberString(_hiScore));
            // The shown count is QId + 1, so the first of 20 questions reads "1/20".
            Loc.SetTextLargeWithStr(QuestionCountText,
                new Str((_currentQuestion.QId + 1) + "/" + _questionsPerSession,
                    Loc.GetNepaliNumberString(_currentQuestion.QId + 1) + "÷" +
                    Loc.GetNepaliNumberString(_questionsPerSession),
                    Loc.GetNepaliNumberString(_currentQuestion.QId + 1) + "÷" +
                    Loc.GetNepaliNumberString(_questionsPerSession))
            );
        }
    }
}
