/*
 * Acts as an invisible hit area for a Button. As a Graphic with an empty mesh it draws nothing,
 * yet it is still a UI element the event system can raycast to. Each pointer, selection, move and
 * submit event it receives is passed unchanged to owningButton, so the button reacts as if it had
 * been hit itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonColliderUtil : Graphic,
    UnityEngine.EventSystems.IPointerEnterHandler,
    UnityEngine.EventSystems.IPointerExitHandler,
    UnityEngine.EventSystems.IPointerDownHandler,
    UnityEngine.EventSystems.IPointerUpHandler,
    UnityEngine.EventSystems.ISelectHandler,
    UnityEngine.EventSystems.IDeselectHandler,
    UnityEngine.EventSystems.IMoveHandler,
    UnityEngine.EventSystems.IPointerClickHandler,
    UnityEngine.EventSystems.ISubmitHandler,
    UnityEngine.EventSystems.IEventSystemHandler
{
    /// <summary>
    /// Must be assigned in the Inspector; every handler below calls it without a null check.
    /// </summary>
    [SerializeField] private Button owningButton;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Clearing the helper leaves no vertices, so nothing is rendered while the RectTransform
        // still defines the hit area.
        vh.Clear();
    }

    public void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
    {
        owningButton.OnDeselect(eventData);
    }

    public void OnMove(UnityEngine.EventSystems.AxisEventData eventData)
    {
        owningButton.OnMove(eventData);
    }

    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        owningButton.OnPointerEnter(eventData);
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        owningButton.OnPointerExit(eventData);
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        owningButton.OnPointerClick(eventData);
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        owningButton.OnPointerDown(eventData);
    }

    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        owningButton.OnPointerUp(eventData);
    }

    public void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
    {
        owningButton.OnSelect(eventData);
    }

    public void OnSubmit(UnityEngine.EventSystems.BaseEventData eventData)
    {
        owningButton.OnSubmit(eventData);
    }
}
