// Stand-in for the parts of the Unity engine that a person or the physics engine drives: touches on an
// EventTrigger, trigger and collision messages, wheel rpm, and the device's network state.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class Player
    {
        /// <summary>A touch event on an object's EventTrigger, at a screen position.</summary>
        public static void Pointer(GameObject target, EventTriggerType type, Vector2 position = default)
        {
            var data = new PointerEventData(null) { position = position, pressPosition = position, pointerPress = target };
            foreach (var trigger in target.GetComponents<EventTrigger>()) trigger.Dispatch(type, data);
        }

        /// <summary>The physics engine's trigger message (Enter, Stay or Exit) to every script on the object.</summary>
        public static void Trigger(GameObject target, Collider other, string phase = "Enter")
        {
            foreach (var mb in target.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled && m.awoken).ToList())
                Call(mb, "OnTrigger" + phase, other);
        }

        /// <summary>The physics engine's collision message to every script on the object.</summary>
        public static void Collide(GameObject target, Collision collision, string phase = "Enter")
        {
            foreach (var mb in target.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled && m.awoken).ToList())
                Call(mb, "OnCollision" + phase, collision);
        }

        /// <summary>The device goes online or offline.</summary>
        public static void SetNetwork(NetworkReachability state) => Application.internetReachability = state;
    }
}
