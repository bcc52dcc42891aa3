// Stand-in for Firebase Cloud Messaging (Firebase.Messaging), a server that is not rebuilt: it keeps the set of
// topics that the app is subscribed to.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        public static readonly HashSet<string> Topics = new HashSet<string>();

        public static Task SubscribeAsync(string topic) { lock (Topics) Topics.Add(topic); return Task.CompletedTask; }
        public static Task UnsubscribeAsync(string topic) { lock (Topics) Topics.Remove(topic); return Task.CompletedTask; }
    }
}
