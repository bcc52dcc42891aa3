/*
 * Holds one text in English, Nepali and Hindi. ToString returns the version that matches the
 * current Loc font, checking Nepali first, then Hindi, and otherwise English. Equals compares only
 * the English text and throws if given null.
 */
using UnityEngine;

namespace Common
{
    public class Str
    {
        private string _en;
        private string _np;
        private string _in;

        public Str(string englishString, string nepaliString, string hindiString)
        {
            _en = englishString;
            _np = nepaliString;
            _in = hindiString;
        }

        public override string ToString()
        {
            Debug.Log("Str to string");

            string language = (Loc.IsCurrentFontNepali()) ? _np : (Loc.IsCurrentFontHindi()) ? _in : _en;
            Debug.Log("Language used = " + language);

            return Loc.IsCurrentFontNepali() ? _np : Loc.IsCurrentFontHindi() ? _in : _en;
        }

        public string ToEnglish()
        {
            return _en;
        }

        public string ToNepali()
        {
            return _np;
        }
        public string ToHindi()
        {
            return _in;
        }

        public bool Equals(Str obj)
        {
            return obj.ToEnglish() == _en;
        }
    }
}
