/*
 * Holds one quiz question: its text, four options, the 1-based correct option, an optional sign
 * sprite name, and the picked answer, which is 0 until answered.
 */
namespace _QA
{
    public class Question
    {
        public int QId;
        public string QuestionText;
        public string OptionA;
        public string OptionB;
        public string OptionC;
        public string OptionD;
        public int CorrectAns;
        public string Sign;

        // tracking users ans for this question
        public int Ans;
    }
}
