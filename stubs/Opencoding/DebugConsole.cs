// Stand-in for the in-game debug console's DebugConsole (Opencoding.Console): a scene component whose
// Instance is set while one exists; the code gates its cheats on it.
using UnityEngine;

namespace Opencoding.Console
{
    public class DebugConsole : MonoBehaviour
    {
        public static DebugConsole Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
