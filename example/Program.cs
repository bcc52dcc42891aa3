// The start: plays the engine's host part. It builds the objects of the scenes that it starts, as the engine
// would from its scene files, runs frames, and prints what the screen shows.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        public static int Main()
        {
            Player.Reset();
            Text copyright = null;
            Image bar = null;
            Player.AddScene("Splash", () =>
            {
                var canvas = new GameObject("Canvas");
                copyright = new GameObject("Copyright").AddComponent<Text>();
                copyright.transform.SetParent(canvas.transform);
                bar = new GameObject("LoadingBar").AddComponent<Image>();
                bar.transform.SetParent(canvas.transform);
                var splash = new GameObject("SplashController").AddComponent<_Splash.SplashController>();
                splash.CopyrightTextField = copyright;
                splash.LoadingBar = bar;
                splash.CompanyName = "Driving School Studio";
            });
            Player.AddScene("Menu-Main", () => { });
            Player.Start();
            Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
            float lastFill = -1;
            for (int frame = 0; frame < 1000 && SceneManager.GetActiveScene().buildIndex == 0; frame++)
            {
                Player.Frame();
                if (frame == 0) Console.WriteLine("Copyright: " + copyright.text);
                if (bar.fillAmount != lastFill)
                {
                    lastFill = bar.fillAmount;
                    Console.WriteLine($"t={Time.time:F2}s loading bar: {bar.fillAmount:P0}");
                }
            }
            var scene = SceneManager.GetActiveScene();
            Console.WriteLine($"t={Time.time:F2}s scene: {scene.name} (build index {scene.buildIndex})");
            return scene.buildIndex == 1 ? 0 : 1;
        }
    }
}
