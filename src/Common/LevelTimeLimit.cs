/*
 * Holds a per-level integer time limit that is set in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Common
{
    public class LevelTimeLimit : MonoBehaviour
    {
        public int TimeLimit;
    }
}
