/*
 * Links a tool Toggle to the OnClickEx event and to a parent button that displays the chosen
 * tool's icon. Start subscribes ClickUI for PaintTool and ColorPickerTool, and AddListenerFunction
 * does the same for the six selection-tool IDs when it is called. The other IDs get no listener
 * here. When the toggle turns on, ClickUI fires OnClickEx, copies this icon onto the parent's
 * UIHotKey, hides this object's parent and calls HideTips(false) on ShowTips.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIHotKey : MonoBehaviour {

    [Serializable] public class ToggleEvent : UnityEvent {}

    public GameObject ParentBtn;
    public Image Icon;
    public HotKeyID KeyID;
    public HotKey HotKey;

    public ToggleEvent OnClickEx =
        new ToggleEvent();

    public enum HotKeyID {
        //Unity AddListener
        SingleSelectionTool,
        MultipleSelectionTool,
        ConnectedSelectionTool,
        ColorSelectionTool,
        ShapeSelectionTool,
        ColorAndShapeSelectionTool,
        InvertSelection,
        //Unity AddListener
        PaintTool,
        CloneTool,
        DeleteTool,
        HideTool,
        SelectionTool,
        HingeTool,
        ColorPickerTool,
    }

    void Start() {
        switch (this.KeyID) {
            case HotKeyID.PaintTool:
            case HotKeyID.ColorPickerTool:
                Toggle toggle1 = GetComponent<Toggle>();
                toggle1.onValueChanged.AddListener(ClickUI);
                break;
        }
    }

    void Update() { }

    /// <summary>
    /// Each call adds one more ClickUI listener, so calling it twice makes OnClickEx fire twice
    /// each time the toggle turns on.
    /// </summary>
    public void AddListenerFunction() {
        switch (this.KeyID) {
            case HotKeyID.SingleSelectionTool:
            case HotKeyID.MultipleSelectionTool:
            case HotKeyID.ConnectedSelectionTool:
            case HotKeyID.ColorSelectionTool:
            case HotKeyID.ShapeSelectionTool:
            case HotKeyID.ColorAndShapeSelectionTool:
                Toggle toggle = GetComponent<Toggle>();
                toggle.onValueChanged.AddListener(ClickUI);
                break;
        }
    }

    /// <summary>
    /// Only the change to on is acted on; turning the toggle off does nothing here.
    /// </summary>
    private void ClickUI(bool value) {
        if (value) {
            OnClickEx.Invoke();
            ChangeIcon(value);
        }
    }

    /// <summary>
    /// Sets the parent's toggle first and then this one, writing each only when its value differs.
    /// Turning this toggle on this way runs ClickUI through onValueChanged when a listener is
    /// attached.
    /// </summary>
    public void IsOn(bool isOn) {
        if (ParentBtn) {
            var toggle = ParentBtn.GetComponent<Toggle>();
            if (toggle.isOn != isOn) {
                toggle.isOn = isOn;
            }
        }

        var btn = GetComponent<Toggle>();
        if (btn && btn.isOn != isOn) {
            btn.isOn = isOn;
        }
    }

    /// <summary>
    /// The icon is copied, and this object's transform parent deactivated, only when ParentBtn
    /// carries a UIHotKey.
    /// </summary>
    private void ChangeIcon(bool value) {
        if (value && ParentBtn) {
            UIHotKey uiHotKey = ParentBtn.GetComponent<UIHotKey>();
            if (uiHotKey) {
                uiHotKey.Icon.sprite = Icon.sprite;
                transform.parent.gameObject.SetActive(false);
                ShowTips ShowTips = GetComponent<ShowTips>();
                if (ShowTips) {
                    ShowTips.HideTips(false);
                }
            }
        }
    }
}
