using UnityEngine;
using UnityEngine.Events;
using System;

/// <summary>
/// 热键类
/// </summary>
[Serializable]  //可序列化，使其可在inspector窗口显示
public class HotKey
{
    /// <summary>
    /// 加这个便于定义事件
    /// </summary>
    [Serializable]
    public class HotKeyEvent : UnityEvent
    {

    }
    /// <summary>
    /// 定义一个新的热键类型（Ctrl Alt Shift 或者某些键如Ctrl+Z）
    /// </summary>
    public EventModifiers Modifers;
    /// <summary>
    ///定义一个按键
    /// </summary>
    public KeyCode Key;
    /// <summary>
    /// 当前事件类型（Up Down等）
    /// </summary>
    public EventType Type;
    /// <summary>
    /// 绑定事件
    /// </summary>
    public HotKeyEvent OnHotKey = new HotKeyEvent();

}
