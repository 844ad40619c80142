/*
 * Turns a pointer release over this UI element into a serializable UnityEvent, so handlers wired
 * in the Inspector run on each release.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class ClickArea : MonoBehaviour, IPointerUpHandler {
    /// <summary>
    /// Keeps Inspector bindings that were saved under the name OnMouseUp.
    /// </summary>
    [FormerlySerializedAs("OnMouseUp")]
    [SerializeField]
    public OnMouseUpEvent MouseUp = new OnMouseUpEvent();

    [System.Serializable]
    public class OnMouseUpEvent : UnityEvent
    {

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        MouseUp.Invoke();
    }
}
