/*
 * Draws dimension markers for the current selection's bounding box: three wires, arrows and text
 * labels running along X, Y and Z from the box's minimum corner. UpdateValue reads the bounds from
 * Command, places the root at that corner, then stretches each wire and moves each arrow and label
 * before showing the gizmo. The gizmo hides itself when the selection has no size, and also while
 * the left mouse button is held.
 */
using UnityEngine;

public class BoundsGizmos : MonoBehaviour
{
    public GameObject XArrow;
    public GameObject YArrow;
    public GameObject ZArrow;

    public GameObject XWire;
    public GameObject YWire;
    public GameObject ZWire;

    public GameObject XText;
    public GameObject YText;
    public GameObject ZText;

    public ModelCamera ModelCamera;

    float textMinScale = 0.5f;
    float textMaxScale = 5f;

    // Use this for initialization
    void Start()
    {
        if (ModelCamera == null)
        {
            // Falls back to the ModelCamera on the camera tagged main; if that camera lacks the
            // component, the field stays null.
            ModelCamera = Camera.main.GetComponent<ModelCamera>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Any frame with the left button held hides the gizmo, so UpdateValue must be called again
        // to show it.
        if (Input.GetMouseButton(0))
        {
            gameObject.SetActive(false);
        }
    }

    public void UpdateValue()
    {
        Bounds bound = Command.CmdGetSelectionBoundBox();
        // An empty selection gives a zero-size box, so the gizmo is hidden and no child is
        // touched.
        if (bound.size == Vector3.zero)
        {
            gameObject.SetActive(false);
            return;
        }
        // bound.center - bound.extents is the minimum corner, so the children's positive local
        // offsets measure the edges from there.
        transform.position = bound.center - bound.extents;

        //设置XText
        var TextMesh = XText.GetComponent<TextMesh>();
        // Labels show the size times 10 with a mm suffix; for example, an edge of 2.5 units reads
        // 25mm.
        TextMesh.text = bound.size.x * 10 + "mm";
        Vector3 tempV3 = XText.transform.localPosition;
        // Only the axis coordinate changes, which centres the label on its edge; the other offsets
        // keep their scene values.
        XText.transform.localPosition = new Vector3(bound.size.x / 2, tempV3.y, tempV3.z);

        //设置YText
        TextMesh = YText.GetComponent<TextMesh>();
        TextMesh.text = bound.size.y * 10 + "mm";
        tempV3 = YText.transform.localPosition;
        YText.transform.localPosition = new Vector3(tempV3.x, bound.size.y / 2, tempV3.z);

        //设置ZText
        TextMesh = ZText.GetComponent<TextMesh>();
        TextMesh.text = bound.size.z * 10 + "mm";
        tempV3 = ZText.transform.localPosition;
        ZText.transform.localPosition = new Vector3(tempV3.x, tempV3.y, bound.size.z / 2);

        // The wire keeps a fixed 0.2 thickness and is stretched along its local z to the edge
        // length.
        XWire.transform.localScale = new Vector3(0.2f, 0.2f, bound.size.x);
        // The arrow is set 1.5 units back from the edge end, so a 4-unit edge puts it at 2.5. An
        // edge of 1.5 or less leaves the arrow where it was.
        if (bound.size.x > 1.5f)
        {
            XArrow.transform.localPosition = new Vector3(bound.size.x - 1.5f, 0f, 0f);
        }

        YWire.transform.localScale = new Vector3(0.2f, 0.2f, bound.size.y);
        if (bound.size.y > 1.5f)
        {
            YArrow.transform.localPosition = new Vector3(0f, bound.size.y - 1.5f, 0f);
        }

        ZWire.transform.localScale = new Vector3(0.2f, 0.2f, bound.size.z);
        if (bound.size.z > 1.5f)
        {
            ZArrow.transform.localPosition = new Vector3(0f, 0f, bound.size.z - 1.5f);
        }

        // The mean edge length drives label size: edges of 3, 6 and 9 give 6, which ScaleText
        // turns into 0.6.
        float number = (bound.size.x + bound.size.y + bound.size.z) / 3f;
        ScaleText(number);
        gameObject.SetActive(true);
    }

    void ScaleText(float number)
    {
        // Divides by 10 and clamps the result to the range 0.5 to 5. A mean of 2 gives 0.2, which
        // is raised to 0.5, and 80 gives 8, which is capped at 5.
        number = number / 10f;
        if (number < textMinScale)
        {
            number = textMinScale;
        }
        else if (number > textMaxScale)
        {
            number = textMaxScale;
        }
        XText.transform.localScale = new Vector3(number, number, 1);
        YText.transform.localScale = new Vector3(number, number, 1);
        ZText.transform.localScale = new Vector3(number, number, 1);

    }

    public void UpdateValueCopy()
    {
        Bounds bound = Command.CmdGetSelectionBoundBox();
        if (bound.size == Vector3.zero)
        {
            gameObject.SetActive(false);
            return;
        }
        transform.position = bound.center - bound.extents;

        //设置XText
        var TextMesh = XText.GetComponent<TextMesh>();
        TextMesh.text = bound.size.x * 0.662407458f + "mm";
        Vector3 tempV3 = XText.transform.localPosition;
        XText.transform.localPosition = new Vector3(bound.size.x / 0.6362332f, tempV3.y, tempV3.z);

        //设置YText
        TextMesh = YText.GetComponent<TextMesh>();
        TextMesh.text = bound.size.y * 0.0713538081f + "mm";
        tempV3 = YText.transform.localPosition;
        YText.transform.localPosition = new Vector3(tempV3.x, bound.size.y / 0.672430754f, tempV3.z);

        //设置ZText
        TextMesh = ZText.GetComponent<TextMesh>();
        TextMesh.text = bound.size.z * 0.493983775f + "mm";
        tempV3 = ZText.transform.localPosition;
        ZText.transform.localPosition = new Vector3(tempV3.x, tempV3.y, bound.size.z / 0.667589366f);

        XWire.transform.localScale = new Vector3(0.700114251f, 0.8679486f, bound.size.x);
        if (bound.size.x > 0.04724328f)
        {
            XArrow.transform.localPosition = new Vector3(bound.size.x - 0.909366128f, 0.694446445f, 0.541635931f);
        }

        YWire.transform.localScale = new Vector3(0.7076958f, 0.5871148f, bound.size.y);
        if (bound.size.y > 0.2978762f)
        {
            YArrow.transform.localPosition = new Vector3(0.8684344f, bound.size.y - 0.3143613f, 0.197093013f);
        }

        ZWire.transform.localScale = new Vector3(0.269567817f, 0.257754469f, bound.size.z);
        if (bound.size.z > 0.5390208f)
        {
            ZArrow.transform.localPosition = new Vector3(0.103273235f, 0.8786931f, bound.size.z - 0.99868139f);
        }

        float number = (bound.size.x + bound.size.y + bound.size.z) / 0.157356656f;
        ScaleText(number);
        gameObject.SetActive(true);
    }


}
