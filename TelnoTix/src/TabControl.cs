/*
 * Makes a toggle act as a tab. While the toggle is on, its ChildUI panel is moved to the last
 * sibling position so it draws on top; while it is off, the panel is moved first. When IsHide is
 * set, the panel is also shown or hidden. FirstTab picks the starting state, and selecting the tab
 * plays a sound and raises MouseClick.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TabControl : MonoBehaviour
{
    public GameObject ChildUI;
    public RectTransform v;
    public Boolean IsHide;
    public Boolean FirstTab;

    //当按下的时候触发事件
    [FormerlySerializedAs("OnMouseClick")] [SerializeField]
    public MouseClickEvent MouseClick = new MouseClickEvent();

    private void Start()
    {
        Toggle toggle = this.GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(ClickUI);
        if (FirstTab)
        {
            // An index equal to childCount is past the end, which moves the panel to the last
            // position.
            ChildUI.transform.SetSiblingIndex(ChildUI.transform.parent.childCount);
            if (IsHide) ChildUI.SetActive(true);
        }
        else
        {
            ChildUI.transform.SetSiblingIndex(0);
            if (IsHide) ChildUI.SetActive(false);
        }

        if (this.v != null)
        {
            // v is optional; marking it makes its layout recalculate in the next layout pass to
            // account for the reordering.
            LayoutRebuilder.MarkLayoutForRebuild(this.v);
        }
    }

    private void Update()
    {
    }

    /// <summary>
    /// 点击UI
    /// </summary>
    /// <param name="isOn"></param>
    public void ClickUI(bool isOn)
    {
        if (ChildUI)
        {
            if (isOn)
            {
                ChildUI.transform.SetSiblingIndex(ChildUI.transform.parent.childCount);
                if (IsHide) ChildUI.SetActive(true);
                Command.CmdPlaySound(SoundController.Sound.SwitchList);
                // Only the switch-on transition raises the event.
                this.MouseClick?.Invoke();
            }
            else
            {
                ChildUI.transform.SetSiblingIndex(0);
                if (IsHide) ChildUI.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Marked Serializable so the event and its listeners can be set up in the inspector.
    /// </summary>
    [Serializable]
    public class MouseClickEvent : UnityEvent
    {
    }
}
