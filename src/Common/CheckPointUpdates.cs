/*
 * Holds the last checkpoint's position and rotation in static fields, so every script reads the
 * same pair; SetLastCheckpoint overwrites both together.
 */
using UnityEngine;

namespace Common
{
    public class CheckPointUpdates : MonoBehaviour
    {
        public static Vector3 LastCheckpointPosition;
        public static Quaternion LastCheckpointRotation;


        public static void SetLastCheckpoint(Vector3 pos, Quaternion quat)
        {
            LastCheckpointPosition = pos;
            LastCheckpointRotation = quat;
        }
    }
}
