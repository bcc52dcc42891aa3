using System;
using _Splash;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SplashTests : Host
    {
        [Fact]
        public void SplashShowsCopyrightThenLoadsSceneOneAfterTwoSeconds()
        {
            Text copyright = null;
            Image bar = null;
            Player.AddScene("Splash", () =>
            {
                copyright = Make<Text>("Copyright");
                bar = Make<Image>("Bar");
                var splash = Make<SplashController>("Splash");
                splash.CopyrightTextField = copyright;
                splash.LoadingBar = bar;
                splash.CompanyName = "Studio";
            });
            Player.AddScene("Menu-Main", () => { });
            Player.Start();

            Player.Frame();
            Assert.Equal("© " + DateTime.Now.Year + " Studio", copyright.text);
            Assert.Equal(0f, bar.fillAmount);

            Player.RunSeconds(1.9f);
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);

            // The second argument bounds the wait. The next assertion ties index 1 to Menu-Main.
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 100));
            Assert.Equal("Menu-Main", SceneManager.GetActiveScene().name);
            Assert.True(Time.time >= 2f);
        }
    }
}
