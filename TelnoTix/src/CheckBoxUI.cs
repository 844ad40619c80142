/*
 * Draws a 2-pixel rectangle around a chosen UI element by moving itself next to that element and
 * rebuilding its lines; it starts hidden.
 */
using UnityEngine;

//页面元素的选中框
public class CheckBoxUI : MonoBehaviour
{
    public static CheckBoxUI Instance;

    //在该元素四周画框
    public GameObject CurrentSelectedGameObject
    {
        set
        {
            RectTransform target = value.transform as RectTransform;
            foreach (Transform t in transform)
            {
                // Removes the lines drawn for the previous element.
                Destroy(t.gameObject);
            }
            transform.SetParent(target.parent, false);
            transform.localPosition = target.localPosition;
            transform.SetAsLastSibling();
            // Half the size plus 4 pixels, so the frame sits 4 pixels outside each edge.
            Vector2 half = target.sizeDelta / 2 + new Vector2(4, 4);
            new PdfRectangle { Mask = gameObject, Width = 2 }.Init(new Vector2[] { new Vector2(-half.x, half.y), new Vector2(half.x, -half.y) });
            gameObject.SetActive(true);
        }
    }

    void Awake()
    {
        Instance = this;
        HideLine();
    }

    public void HideLine()
    {
        gameObject.SetActive(false);
    }
}
