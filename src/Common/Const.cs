/*
 * Holds the remote addresses, the file paths under persistentDataPath and the colours that the
 * screens share. The paths are properties, built anew from Application.persistentDataPath on every
 * read. The colours are static readonly fields of the Color struct, so each reader gets its own
 * copy.
 */
using System.IO;
using UnityEngine;

namespace Common
{
    /// <summary>Remote addresses, local file paths and the colours that the screens share.</summary>
    public static class Const
    {
        public const string RemoteGameVersion = "https://games.example/api/nepal-driving-test/version.txt";
        public const string RemoteAppLink = "https://play.google.com/store/apps/details?id=com.studio.drivingtest";

        /// <summary>
        /// Both files sit directly in persistentDataPath, and Path.Combine adds the platform's
        /// separator.
        /// </summary>
        public static string FileQuestionsText => Path.Combine(Application.persistentDataPath, "mcq-text.txt");
        public static string FileQuestionsTextEng => Path.Combine(Application.persistentDataPath, "questionsEng.txt");

        public static readonly Color RingColorCar = new Color(0.13f, 0.59f, 0.95f);
        public static readonly Color RingColorBike = new Color(0.96f, 0.26f, 0.21f);
        public static readonly Color RingColorScooter = new Color(1f, 0.6f, 0f);
        public static readonly Color RingColorBus = new Color(0.3f, 0.69f, 0.31f);
        public static readonly Color TranslucentColor = new Color(1f, 1f, 1f, 0.4f);

        /// <summary>
        /// The four status colours repeat the ring colours' values as separate fields, so changing
        /// one set leaves the other as it is.
        /// </summary>
        public static readonly Color ColorNeutral = new Color(0.13f, 0.59f, 0.95f);
        public static readonly Color ColorWarning = new Color(1f, 0.6f, 0f);
        public static readonly Color ColorSuccess = new Color(0.3f, 0.69f, 0.31f);
        public static readonly Color ColorDanger = new Color(0.96f, 0.26f, 0.21f);

        /// <summary>The body colours that the colour button cycles through for the car and the bus.</summary>
        public static readonly Color[] ColorSet =
        {
            Color.white, new Color(0.96f, 0.26f, 0.21f), new Color(0.13f, 0.59f, 0.95f), new Color(1f, 0.76f, 0.03f),
            new Color(0.2f, 0.2f, 0.2f), new Color(0.3f, 0.69f, 0.31f)
        };
    }
}
