/*
 * Turns drags on a hinge's compass handles into a rotation angle shown in an input field. Head
 * drags add their value to OldAngle and tail drags subtract it. The result of
 * Command.OnSetRotation is displayed and kept in oldAngle until the OnDrag setter commits it to
 * OldAngle when a drag ends. HingeTool.Instance holds the one controller whose compass is open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class HingeController : MonoBehaviour
{

    public GameObject Axis;
    public GameObject Pointer;
    public GameObject CompassHead;
    public GameObject CompassTail;


    public GameObject InputUI;
    public HingeControllerArrow Arrow;

    public Material Blue;
    public Material Red;
    public Material Yellow;
    public Material Green;
    public Material Orange;

    /// <summary>
    /// Every drag starts from this angle, and only a true-to-false change of OnDrag updates it.
    /// </summary>
    [HideInInspector]
    public float OldAngle;
    bool isShow = false;


    bool onDrag = false;
    public bool OnDrag
    {
        get { return onDrag; }
        set
        {
            // 拖动结束：记下转到的角度，下次从这里开始
            if (onDrag && !value) OldAngle = oldAngle;
            onDrag = value;
        }
    }

    // Use this for initialization
    void Start()
    {
        Pointer.SetActive(false);
        CompassHead.SetActive(false);

        DragRotate head = CompassHead.GetComponent<DragRotate>();
        head.OnRotate += RotateAxis;

        DragRotate tail = CompassTail.GetComponent<DragRotate>();
        tail.OnRotate += ReverseRotateAxis;

        oldAngle = OldAngle;
    }

    float oldAngle = 0;
    // Update is called once per frame
    void Update()
    {
        // A left press outside the controller has HingeTool destroy the current controller.
        if (Input.GetMouseButtonDown(0) && !Command.CmdIsOnHingeController())
        {
          
            HingeTool.Instance.DestoryHingeController();
        }


     
    }

    public void ShowCompass(HingeControllerArrow arrow)
    {
        // A second compass request is ignored while HingeTool already holds a controller.
        if (HingeTool.Instance.CurrentController != null)
            return;

        HingeTool.Instance.ShowCompass(this);
        arrow.Arrow.SetActive(false);
        arrow.CompassHead.SetActive(true);
        InputUI.SetActive(true);

        SetHingeUI(OldAngle);
        isShow = true;
    }

    public void ShowArrow()
    {
        isShow = false;
        Arrow.Arrow.SetActive(true);
        Arrow.CompassHead.SetActive(false);
        Arrow.ShowArrow();
    }

    public void BackArrow()
    {
        GameObject current = EventSystem.current.currentSelectedGameObject;
        // Keeps the compass open while the angle input field is selected, so clicking into it does
        // not revert to the arrow.
        if (current && current.tag == "InputUI")
        {
            return;
        }

        isShow = false;
        HingeTool.Instance.ShowArrow();
    }

    private void OnDestroy()
    {
        InputUI.SetActive(false);
    }

    public void SetHingeUI(float v)
    {
        // Truncates toward zero to two decimals: 12.3456 gives 12.34 and -12.345 gives -12.34.
        int angelTemp = (int)(v * 100);
        v = angelTemp / 100f;

        InputField input = InputUI.GetComponent<InputField>();

        input.text = v.ToString();

    }

    public void RotateAxis(float v   )
    {
        int id = 0;
        // The id is whatever follows the template name and "_" in this object's name; if that
        // suffix does not parse as an int, -1 is sent.
        string idStr = this.name.Replace(HingeTool.Instance.HingeControllerTemp.name + "_", string.Empty);

        float realAngle = 0;
        if (int.TryParse(idStr, out id))
        {
            // C# % keeps the dividend's sign, so 350 plus 20 gives 10, but 10 minus 30 in the
            // reverse handler stays -20.
            realAngle = Command.OnSetRotation((OldAngle + v) % 360f, id);
        }
        else
        {
            realAngle = Command.OnSetRotation((OldAngle + v) % 360f, -1);
        }


        SetHingeUI(realAngle);

        // The returned angle, not the requested one, is what the end of a drag commits.
        oldAngle = realAngle;


    }

    public void ReverseRotateAxis(float v  )
    {
        int id = 0;
        string idStr = this.name.Replace(HingeTool.Instance.HingeControllerTemp.name + "_", string.Empty);

        float realAngle = 0;
        if (int.TryParse(idStr, out id))
        {
            realAngle = Command.OnSetRotation((OldAngle - v) % 360f, id);
        }
        else
        {
            realAngle = Command.OnSetRotation((OldAngle - v) % 360f, -1);
        }


        SetHingeUI(realAngle);

        oldAngle = realAngle;
       
    }

    public void ArrowToCompass(HingeControllerArrow arrow)
    {
        if (isShow)
            return;

        ShowCompass(arrow);


        Plane plane = new Plane(gameObject.transform.up, transform.position);


        // This is true when the camera lies on the side the hinge's up axis points to. The current
        // press then goes to the head handle, otherwise to the tail.
        bool result = plane.GetSide(Camera.main.transform.position);
        if (result)
        {
            DragRotate head = arrow.CompassHead.GetComponent<DragRotate>();
            head.HandleMouseDown();
        }
        else
        {
            DragRotate tail = arrow.CompassTail.GetComponent<DragRotate>();
            tail.HandleMouseDown();
        }

        isShow = true;
    }
}
