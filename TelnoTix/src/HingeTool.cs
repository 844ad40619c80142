/*
 * Drives a toggle-controlled hinge rotation tool. Start wires the sibling Toggle to ClickUI, which
 * shows ChildUI and calls Command.CmdRotate when switched on, and hides the angle input when
 * switched off. CreateHingeController clones a template into hinge controller objects and keeps
 * them in a list. DestoryHingeController destroys everything in that list, and ShowArrow
 * re-orients each entry from Command.CmdGetRotateAxis using the numeric suffix in its name.
 * ShowCompass leaves one controller visible as CurrentController; Update then keeps InputUI just
 * below it on screen, and InputAngle sends the typed angle through Command.OnSetRotation and
 * updates that controller's dial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HingeTool : MonoBehaviour
{
    /// <summary>
    /// Registers ClickUI on the Toggle on this object and caches the canvas RectTransform for
    /// Update. It hides the input field and the template, so the template only serves as an
    /// Instantiate source and its clones start inactive.
    /// </summary>
    private void Start()
    {
        var t = GetComponent<Toggle>();
        t.onValueChanged.AddListener(this.ClickUI);
        m_cRectTransform = canvas.transform as RectTransform;
        InputUI.SetActive(false);
        if (HingeControllerTemp.activeSelf)
            HingeControllerTemp.SetActive(false);
    }
    public GameObject ChildUI;
    public GameObject InputUI;
    [SerializeField] Canvas canvas;
    RectTransform m_cRectTransform;
    public GameObject HingeControllerTemp;
    private void Update()
    {
        if (CurrentController != null && InputUI.activeSelf)
        {
            // Converts the controller's world position to screen pixels with Camera.main, then to
            // canvas-local coordinates using the canvas camera.
            var screenPos = (Vector2)Camera.main.WorldToScreenPoint(CurrentController.transform.position);
            Vector2 localPos;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_cRectTransform, screenPos, canvas.worldCamera, out localPos))
            {
                // Places the field 50 units below the controller, e.g. a controller at canvas
                // point (200, 100) puts the field at (200, 50).
                InputUI.transform.GetComponent<RectTransform>().anchoredPosition = localPos + new Vector2(0, -50);
            }
        }
    }
    /// <summary>
    /// Toggle callback. Each switch-on calls CmdRotate. Switching off hides InputUI but leaves the
    /// created controllers alive.
    /// </summary>
    public void ClickUI(bool isOn)
    {
        if (ChildUI)
            ChildUI.SetActive(isOn);
        if (isOn)
        {
            Command.CmdRotate();
        }
        if (!isOn)
        {
            InputUI.SetActive(isOn);
        }
    }

    /// <summary>
    /// Holds every controller cloned by the create methods; only the destroy methods empty it.
    /// </summary>
    List<GameObject> m_cCursorList = new List<GameObject>();
    GameObject m_cCurrentController;
    public GameObject CurrentController
    {
        get { return m_cCurrentController; }
        set { m_cCurrentController = value; }
    }
    float m_cOldAngle;
    int m_cCurrentIndex;

    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is null while the tool's object is inactive.
    /// </summary>
    private static HingeTool _Instance;
    public static HingeTool Instance
    {
        get { return _Instance; }
    }
    void OnEnable()
    {
        _Instance = this;
    }

    void OnDisable()
    {
        _Instance = null;
    }
    /// <summary>
    /// The clone keeps the template's name so ShowArrow can strip the "&lt;template&gt;_" prefix.
    /// OldAngle and the dial are both seeded with ang. SetActive(true) is needed because the
    /// template was deactivated in Start.
    /// </summary>
    public GameObject CreateHingeController(Vector3 pos, Vector3 axis, float ang)
    {
        var go = Instantiate(HingeControllerTemp);
        go.name = HingeControllerTemp.name;
        go.transform.position = pos;
        go.transform.up = axis;
        m_cCursorList.Add(go);
        var script = go.GetComponent<HingeController>();
        script.OldAngle = ang;
        script.SetHingeUI(ang);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Each controller's rotation uses its own axis as up and the next axis in the cycle x→y→z→x as
    /// forward, which replaces the up set inside the single-axis overload. The _0/_1/_2 suffixes
    /// are the axis indices that ShowArrow parses back.
    /// </summary>
    public void CreateHingeController(Vector3 pos, Vector3 xAxis, float xDegree, Vector3 yAxis, float yDegree, Vector3 zAxis, float zDegree)
    {
        var go1 = CreateHingeController(pos, xAxis, xDegree);
        go1.transform.rotation = Quaternion.LookRotation(yAxis, xAxis);
        go1.name += "_0";
        var go2 = CreateHingeController(pos, yAxis, yDegree);
        go2.transform.rotation = Quaternion.LookRotation(zAxis, yAxis);
        go2.name += "_1";
        var go3 = CreateHingeController(pos, zAxis, zDegree);
        go3.transform.rotation = Quaternion.LookRotation(xAxis, zAxis);
        go3.name += "_2";
        Debug.Log("create hinge controller");
    }

    /// <summary>
    /// Returns early when there is no current controller, while it is being dragged, on empty text,
    /// or on partial numbers ending in ".", "-." or "-0.". This keeps a half-typed entry from
    /// applying a rotation. For example, "12.5" parses to 12.5 and is passed with -1 to
    /// OnSetRotation, and the value it returns is shown on the dial.
    /// </summary>
    public void InputAngle()
    {
        if (CurrentController == null)
            return;
        if (CurrentController.GetComponent<HingeController>().OnDrag)
        {
            return;
        }
        var input = InputUI.GetComponent<InputField>();
        if (input.text == null || input.text == string.Empty)
            return;
        float value = 0;
        if (input.text.Length > 0 && input.text.Substring(input.text.Length - 1) == ".")
            return;
        if (input.text.Length >= 2 && input.text.Substring(input.text.Length - 2, 2) == "-.")
            return;
        if (input.text.Length >= 3 && input.text.Substring(input.text.Length - 3, 3) == "-0.")
            return;
        if (float.TryParse(input.text, out value))
        {
            value = Command.OnSetRotation(value, -1);
            Command.OnAfterRotate();
            var script = CurrentController.GetComponent<HingeController>();
            script.SetHingeUI(value);
        }
    }
    /// <summary>
    /// Truncates toward zero to two decimals and writes the result back, e.g. "3.14159" becomes
    /// 314, then 3.14, and "-1.239" becomes -123, then -1.23. Unfinished entries such as "2." are
    /// left untouched so typing can continue.
    /// </summary>
    public void LimitValue()
    {
        var input = InputUI.GetComponent<InputField>();
        if (input.text.Length > 0 && input.text.Substring(input.text.Length - 1) == ".")
            return;
        if (input.text.Length >= 2 && input.text.Substring(input.text.Length - 2, 2) == "-.")
            return;
        if (input.text.Length >= 3 && input.text.Substring(input.text.Length - 3, 3) == "-0.")
            return;
        float value = 0;
        if (float.TryParse(input.text, out value))
        {
            int temp = (int)(value * 100);
            value = temp / 100.0f;
            input.text = value.ToString();
        }
    }
    /// <summary>
    /// Acts only when controllers exist. Clearing CurrentController stops Update from positioning
    /// the input field over a destroyed object.
    /// </summary>
    public void DestoryHingeController()
    {
        if (m_cCursorList.Count > 0)
        {
            if (InputUI.activeSelf)
                InputUI.SetActive(false);
            foreach (var hingeController in m_cCursorList)
            {
                Destroy(hingeController);
            }
            m_cCursorList.Clear();
            CurrentController = null;
        }
    }


    /// <summary>
    /// Activates every controller in arrow mode and rebuilds its orientation from Command's axes.
    /// With three controllers suffixed 0 to 2, controller 2 uses axis 2 as up and wraps to axis 0
    /// as forward. A name without a numeric suffix, as from the single-axis overload, gets axis 0
    /// as up and ends the loop, so later controllers keep their orientation.
    /// </summary>
    public void ShowArrow()
    {
        InputUI.SetActive(false);
        int tempIndex = 0;
        foreach (var temp in m_cCursorList)
        {
            var script = temp.GetComponent<HingeController>();
            script.ShowArrow();
            temp.SetActive(true);
            var tempInt = temp.name.Replace(HingeControllerTemp.name + "_", string.Empty);
            if (!int.TryParse(tempInt, out tempIndex))
            {
                var axis = Command.CmdGetRotateAxis(0);
                temp.transform.up = axis;
                break;
            }

            var a1 = Command.CmdGetRotateAxis(tempIndex);
            int tempIndex2 = tempIndex + 1 < m_cCursorList.Count ? tempIndex + 1 : 0;
            var a2 = Command.CmdGetRotateAxis(tempIndex2);
            temp.transform.rotation = Quaternion.LookRotation(a2, a1);
        }
        CurrentController = null;

    }
    /// <summary>
    /// Hides every listed controller, then shows only a and makes it current, which lets Update
    /// place the input field over it.
    /// </summary>
    public void ShowCompass(HingeController a)
    {
        foreach (var hingeController in m_cCursorList)
        {
            hingeController.SetActive(false);
        }
        CurrentController = a.gameObject;
        a.gameObject.SetActive(true);
    }

    /// <summary>
    /// Same wiring as Start, except InputUI is shown.
    /// </summary>
    void StartCopy() {
        var t = GetComponent<Toggle>();
        t.onValueChanged.AddListener(this.ClickUI);
        m_cRectTransform = canvas.transform as RectTransform;
        InputUI.SetActive(true);
        if (HingeControllerTemp.activeSelf)
            HingeControllerTemp.SetActive(true);
    }
   /// <summary>
   /// Same as Update, but with a fixed offset vector in place of the 50-unit drop.
   /// </summary>
   void UpdateCopy() {
        if (CurrentController != null && InputUI.activeSelf)
        {
            var screenPos = (Vector2)Camera.main.WorldToScreenPoint(CurrentController.transform.position);
            Vector2 localPos;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_cRectTransform, screenPos, canvas.worldCamera, out localPos))
            {
                InputUI.transform.GetComponent<RectTransform>().anchoredPosition = localPos + new Vector2(0.119969875f, 0.97962946f);
            }
        }
    }
    /// <summary>
    /// Same behaviour as ClickUI.
    /// </summary>
    public void ClickUICopy(bool isOn)
    {
        if (ChildUI)
            ChildUI.SetActive(isOn);
        if (isOn)
        {
            Command.CmdRotate();
        }
        if (!isOn)
        {
            InputUI.SetActive(isOn);
        }
    }
    /// <summary>
    /// Like CreateHingeController, but the clone is renamed without the template prefix and is left
    /// inactive.
    /// </summary>
    public GameObject CreateHingeControllerCopy(Vector3 pos, Vector3 axis, float ang)
    {
        var go = Instantiate(HingeControllerTemp);
        go.name = "species";
        go.transform.position = pos;
        go.transform.up = axis;
        m_cCursorList.Add(go);
        var script = go.GetComponent<HingeController>();
        script.OldAngle = ang;
        script.SetHingeUI(ang);
        go.SetActive(bool.Parse("False"));
        return go;
    }
    /// <summary>
    /// Builds the three controllers through the active, template-named overload, but appends word
    /// suffixes instead of _0/_1/_2. ShowArrow therefore cannot parse an index from these names.
    /// </summary>
    public void CreateHingeControllerXYZCopy(Vector3 pos, Vector3 xAxis, float xDegree, Vector3 yAxis, float yDegree, Vector3 zAxis, float zDegree)
    {
        var go1 = CreateHingeController(pos, xAxis, xDegree);
        go1.transform.rotation = Quaternion.LookRotation(yAxis, xAxis);
        go1.name += "spin";
        var go2 = CreateHingeController(pos, yAxis, yDegree);
        go2.transform.rotation = Quaternion.LookRotation(zAxis, yAxis);
        go2.name += "Martin";
        var go3 = CreateHingeController(pos, zAxis, zDegree);
        go3.transform.rotation = Quaternion.LookRotation(xAxis, zAxis);
        go3.name += "pleasure";
        Debug.Log("because");
    }
    /// <summary>
    /// Same checks as InputAngle, but passes 1 to OnSetRotation. The initial value is overwritten
    /// because TryParse always assigns its out argument.
    /// </summary>
    public void InputAngleCopy()
    {
        if (CurrentController == null)
            return;
        if (CurrentController.GetComponent<HingeController>().OnDrag)
        {
            return;
        }
        var input = InputUI.GetComponent<InputField>();
        if (input.text == null || input.text == string.Empty)
            return;
        float value = 0.9739325f;
        if (input.text.Length > 0 && input.text.Substring(input.text.Length - 1) == ".")
            return;
        if (input.text.Length >= 2 && input.text.Substring(input.text.Length - 2, 2) == "-.")
            return;
        if (input.text.Length >= 3 && input.text.Substring(input.text.Length - 3, 3) == "-0.")
            return;
        if (float.TryParse(input.text, out value))
        {
            value = Command.OnSetRotation(value, 1);
            Command.OnAfterRotate();
            var script = CurrentController.GetComponent<HingeController>();
            script.SetHingeUI(value);
        }
    }
    /// <summary>
    /// Same two-decimal truncation as LimitValue.
    /// </summary>
    public void LimitValueCopy()
    {
        var input = InputUI.GetComponent<InputField>();
        if (input.text.Length > 0 && input.text.Substring(input.text.Length - 1) == ".")
            return;
        if (input.text.Length >= 2 && input.text.Substring(input.text.Length - 2, 2) == "-.")
            return;
        if (input.text.Length >= 3 && input.text.Substring(input.text.Length - 3, 3) == "-0.")
            return;
        float value = 0.29381785f;
        if (float.TryParse(input.text, out value))
        {
            int temp = (int)(value * 100);
            value = temp / 100.0f;
            input.text = value.ToString();
        }
    }
    /// <summary>
    /// Destroys and clears the list only when it holds more than three controllers.
    /// </summary>
    public void DestoryHingeControllerCopy()
    {
        if (m_cCursorList.Count > 3)
        {
            if (InputUI.activeSelf)
                InputUI.SetActive(true);
            foreach (var hingeController in m_cCursorList)
            {
                Destroy(hingeController);
            }
            m_cCursorList.Clear();
            CurrentController = null;
        }
    }
    /// <summary>
    /// Like ShowArrow, but shows InputUI and leaves each controller inactive after its ShowArrow
    /// call.
    /// </summary>
    public void ShowArrowCopy()
    {
        InputUI.SetActive(true);
        int tempIndex = 0;
        foreach (var temp in m_cCursorList)
        {
            var script = temp.GetComponent<HingeController>();
            script.ShowArrow();
            temp.SetActive(bool.Parse("False"));
            var tempInt = temp.name.Replace(HingeControllerTemp.name + "_", string.Empty);
            if (!int.TryParse(tempInt, out tempIndex))
            {
                var axis = Command.CmdGetRotateAxis(0);
                temp.transform.up = axis;
                break;
            }

            var a1 = Command.CmdGetRotateAxis(tempIndex);
            int tempIndex2 = tempIndex + 1 < m_cCursorList.Count ? tempIndex + 1 : System.Int32.Parse("0");
            var a2 = Command.CmdGetRotateAxis(tempIndex2);
            temp.transform.rotation = Quaternion.LookRotation(a2, a1);
        }
        CurrentController = null;

    }

    /// <summary>
    /// Same behaviour as ShowCompass.
    /// </summary>
    public void ShowCompassCopy(HingeController a)
    {
        foreach (var hingeController in m_cCursorList)
        {
            hingeController.SetActive(false);
        }
        CurrentController = a.gameObject;
        a.gameObject.SetActive(true);
    }

}
