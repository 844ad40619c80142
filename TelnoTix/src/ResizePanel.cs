/*
 * Resizes the parent RectTransform while the user drags this handle. On pointer down it records
 * the parent's size and the press point in parent-local space. On each drag step it turns the
 * pointer's movement since that press into a new size, clamps it between MinSize and MaxSize, and
 * applies it. The resize cursor is shown while the pointer is over the handle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using System;

public class ResizePanel : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
{
	public bool FreezeX = false;
	public bool FreezeY = false;

	public Vector2 MinSize = new Vector2 (100, 100);
	public Vector2 MaxSize = new Vector2 (400, 400);

	/// <summary>
	/// Sign applied to each axis of pointer movement. With DirectionY = -1, dragging downward
	/// (negative local y) makes the panel taller.
	/// </summary>
	public int DirectionX = 1;
	public int DirectionY = -1;

    RectTransform parentRectTransform;
    Vector2 offset;
    Vector2 initialSize;

    [Serializable]
	public class OnDragEvent : UnityEvent<Vector2>
	{
	}

	[FormerlySerializedAs ("OnDrag")]
	[SerializeField]
	public OnDragEvent OnDragEnd = new OnDragEvent ();

	void Awake ()
	{
        parentRectTransform = transform.parent.GetComponent<RectTransform> ();
	}

	void Update ()
	{
	}

    public void OnPointerDown(PointerEventData eventData)
    {
		// The size is taken from this press rather than from the previous frame, so each drag step
		// is measured against the same starting point and small errors do not build up.
		initialSize = parentRectTransform.sizeDelta;

		RectTransformUtility.ScreenPointToLocalPointInRectangle (parentRectTransform, eventData.position, eventData.pressEventCamera, out offset);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (parentRectTransform == null)
        {
            return;
        }

		Vector2 dragLocalPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle (parentRectTransform, eventData.position, eventData.pressEventCamera, out dragLocalPoint);
		Vector3 offsetPos = dragLocalPoint - offset;
		// Example: initialSize (200,200) with the pointer moved +30 in x and -20 in y gives
		// (200+30*1, 200+(-20)*-1) = (230,220).
		Vector2 size = initialSize + new Vector2 (offsetPos.x * DirectionX, offsetPos.y * DirectionY);
		float sizeX = Mathf.Clamp (size.x, MinSize.x, MaxSize.x);
		float sizeY = Mathf.Clamp (size.y, MinSize.y, MaxSize.y);
		// A frozen axis keeps the parent's current size on that axis. The clamped value for that
		// axis is discarded.
		if (FreezeX) {
			sizeX = parentRectTransform.sizeDelta.x;
		}
		if (FreezeY) {
			sizeY = parentRectTransform.sizeDelta.y;
		}
		size = new Vector2 (sizeX, sizeY);
		parentRectTransform.sizeDelta = size;

		// The event is raised on every drag step with the size that was actually applied.
		OnDragEnd.Invoke (size);
	}

    public void OnPointerEnter(PointerEventData eventData)
	{
		Global.SetCursor (Resources.Load ("Texture/cursor/cursor2") as Texture2D, new Vector2 (16, 16), true);
    }

    public void OnPointerExit(PointerEventData eventData)
	{
		// Clears the custom cursor and releases the hold, so later cursor changes are no longer
		// blocked.
		Global.SetCursor (null, new Vector2 (1, 1), false);
		Global.HoldCursor = false;
    }
}
