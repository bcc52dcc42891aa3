using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Common
{
    /// <summary>
    /// Localised texts. The current language ("e", "n" or "h") is read from pref_language when the
    /// game starts; Nepali and Hindi texts are written in the Preeti font encoding and shown with
    /// NpFont. The string table is Resources/Strings: key, English, Nepali and Hindi, tab-separated.
    /// </summary>
    public static class Loc
    {
        private static string _currentLang;
        private static Font _currentFont, _enFont, _npFont;

        public static readonly Table Text = new Table();

        public static string CurrentLang
        {
            get => _currentLang ??= PlayerPrefs.GetString("pref_language", "e");
            set => _currentLang = value;
        }

        public static Font EnFont => _enFont ??= Resources.Load<Font>("Arial");
        public static Font NpFont => _npFont ??= Resources.Load<Font>("Preeti-Regular");

        public static Font CurrentFont
        {
            get => _currentFont ??= CurrentLang == "e" ? EnFont : NpFont;
            set => _currentFont = value;
        }

        /// <summary>Reloads the font for the current language.</summary>
        public static void LoadFont()
        {
            CurrentFont = CurrentLang == "e" ? EnFont : NpFont;
        }

        public static Font GetFont()
        {
            return CurrentFont;
        }

        public static bool IsCurrentFontEnglish()
        {
            return CurrentLang != "n" && CurrentLang != "h";
        }

        public static bool IsCurrentFontNepali()
        {
            return CurrentLang == "n";
        }

        public static bool IsCurrentFontHindi()
        {
            return CurrentLang == "h";
        }

        public static void SetTextLarge(Text text, string key, string prefix = "", string suffix = "")
        {
            SetText(text, Text[key], prefix, suffix);
        }

        public static void SetTextMedium(Text text, string key, string prefix = "", string suffix = "")
        {
            SetText(text, Text[key], prefix, suffix);
        }

        public static void SetTextSmall(Text text, string key, string prefix = "", string suffix = "")
        {
            SetText(text, Text[key], prefix, suffix);
        }

        public static void SetTextLargeWithStr(Text text, Str str)
        {
            SetText(text, str, string.Empty, string.Empty);
        }

        public static void SetTextMediumWithStr(Text text, Str str)
        {
            SetText(text, str, string.Empty, string.Empty);
        }

        private static void SetText(Text text, Str str, string prefix, string suffix)
        {
            text.font = CurrentFont;
            text.text = prefix + str + suffix;
        }

        /// <summary>The countdown shown while the vehicle waits on the ramp.</summary>
        public static Str GetTimerText(int seconds)
        {
            var text = Text["timer_seconds"];
            return new Str(text.ToEnglish().Replace("{0}", seconds.ToString(CultureInfo.InvariantCulture)),
                text.ToNepali().Replace("{0}", ToPreetiDigits(seconds)),
                text.ToHindi().Replace("{0}", ToPreetiDigits(seconds)));
        }

        /// <summary>The number in the digits of the current language.</summary>
        public static string GetNepaliNumberString(int number)
        {
            return IsCurrentFontEnglish() ? number.ToString(CultureInfo.InvariantCulture) : ToPreetiDigits(number);
        }

        /// <summary>The Preeti font draws the Devanagari digits 0 to 9 from the characters ")!@#$%^&amp;*(".</summary>
        private static string ToPreetiDigits(int number)
        {
            const string digits = ")!@#$%^&*(";
            var plain = number.ToString(CultureInfo.InvariantCulture);
            var preeti = new char[plain.Length];
            for (var i = 0; i < plain.Length; i++)
            {
                preeti[i] = char.IsDigit(plain[i]) ? digits[plain[i] - '0'] : plain[i];
            }

            return new string(preeti);
        }

        /// <summary>The string table; a key that it lacks (names that come from the scenes) shows as itself.</summary>
        public class Table
        {
            private Dictionary<string, Str> _strings;

            public Str this[string key]
            {
                get
                {
                    if (_strings == null)
                    {
                        _strings = new Dictionary<string, Str>();
                        var asset = Resources.Load<TextAsset>("Strings");
                        foreach (var line in asset.text.Split('\n'))
                        {
                            var cells = line.TrimEnd('\r').Split('\t');
                            if (cells.Length == 4)
                            {
                                _strings[cells[0]] = new Str(Unescape(cells[1]), Unescape(cells[2]), Unescape(cells[3]));
                            }
                        }
                    }

                    return key != null && _strings.TryGetValue(key, out var str) ? str : new Str(key, key, key);
                }
            }

            private static string Unescape(string cell)
            {
                return cell.Replace("\\n", "\n");
            }
        }
    }
}
