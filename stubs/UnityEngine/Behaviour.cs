// Stand-in for the engine's Behaviour (UnityEngine): a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb) EngineLoop.SyncBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled => isEnabled && !ReferenceEquals(owner, null) && owner.activeInHierarchy;
    }
}
