using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world, as the engine does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts the game afresh: a new world, its own storage folder, and the device online.</summary>
    public abstract class Host : IDisposable
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected Host()
        {
            Player.Reset();
            Application.persistentDataPath = DataDir;
            Player.LastException = null;
            Common.Loc.CurrentLang = null;
            Common.Loc.CurrentFont = null;
            Common.SessionStore.FacebookConnectShown = false;
            Facebook.Unity.FB.Reset();
            Firebase.Messaging.FirebaseMessaging.Topics.Clear();
            GoogleMobileAds.Api.RewardBasedVideoAd.Reset();
        }

        /// <summary>Builds objects as a scene file would, then runs Awake.</summary>
        protected static T Make<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            return go.AddComponent<T>();
        }

        public virtual void Dispose()
        {
            Player.Reset();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
