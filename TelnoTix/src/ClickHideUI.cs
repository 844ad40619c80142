/*
 * Closes a popup when the left button is released while the pointer is outside it. Pointer enter
 * and exit events track whether the pointer is over the element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickHideUI : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    bool can = false;


    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonUp(0) && !can)
        {
            gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        // Clearing the flag on hide stops a re-shown popup from starting as if the pointer were
        // still over it.
        can = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {

    }

    public void OnPointerDown(PointerEventData eventData)
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        can = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        can = false;
    }

}
