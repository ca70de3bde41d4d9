// Stand-in for the engine's UnityEngine.UI controls: Selectable, Button, Slider, ScrollRect. They hold
// their state; a click or submit on an active, interactable button invokes its onClick listeners, and a new
// slider value invokes onValueChanged.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler, ISelectHandler, IDeselectHandler, IMoveHandler
    {
        bool pointerInside, pointerDown, selected;

        internal bool interactable { get; set; } = true;

        public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; }
        public virtual void OnPointerDown(PointerEventData eventData) { if (interactable) pointerDown = true; }
        public virtual void OnPointerUp(PointerEventData eventData) { pointerDown = false; }
        public virtual void OnSelect(BaseEventData eventData) { selected = true; }
        public virtual void OnDeselect(BaseEventData eventData) { selected = false; }
        // No navigation between selectables is set up, so a move selects nothing else.
        public virtual void OnMove(AxisEventData eventData) { }

    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        void Press()
        {
            if (!IsActive() || !interactable) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float m_Value;

        public SliderEvent onValueChanged { get; } = new SliderEvent();

        // 0..1, the engine's default range.
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
    }
}
