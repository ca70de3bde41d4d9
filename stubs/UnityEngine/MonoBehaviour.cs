// Stand-in for the engine's MonoBehaviour (UnityEngine): the base of the game's scripts. The engine loop calls their
// messages (Awake, OnEnable, Start, Update...) by name, private ones too, and runs their coroutines.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool live;
        internal bool started;

        /// <summary>Runs the routine at once up to its first yield, then once per frame; null when the object is inactive.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) Coroutines.Stop(routine);
        }

        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }
}
