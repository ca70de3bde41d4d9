// Stand-in for the engine's UI canvas components (UnityEngine): Canvas, CanvasGroup; they hold values.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }
}
