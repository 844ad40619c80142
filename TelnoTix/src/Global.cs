/*
 * Static settings and run-time state shared across the editor, with helpers for the mouse cursor,
 * the 3D viewport rectangle and the current time.
 */
using System;
using UnityEngine;

/// <summary>
/// 全局设置与运行状态
/// </summary>
public static class Global
{
    // 一个颗粒间距为 FullUnitSize，连接网格按 UnitSize（半个颗粒）划分
    public static float UnitSize = 0.4f;
    /// <summary>
    /// These sizes are separate fields, not derived from one another; HalfUnitSize must stay half
    /// of UnitSize for field centres and colliders to line up.
    /// </summary>
    public static float HalfUnitSize = 0.2f;
    public static float FullUnitSize = 0.8f;

    /// <summary>
    /// .cad 文件（zip）的密码
    /// </summary>
    public static string PW = "TelnoTix";

    public static string SaveFilePath = string.Empty;
    public static bool ContestMode;
    public static bool OpenOrSaveFile;

    /// <summary>
    /// 新建积木的颜色 / 上色工具的颜色（颜色表 ID）
    /// </summary>
    public static string CurrentColor = "21";
    /// <summary>
    /// Both hold colour-table IDs as strings.
    /// </summary>
    public static string CurrentPaintColor = "21";

    public static bool ShowOutline = true;
    public static bool TouchMode;
    public static bool DebugMode;
    public static bool GuideMode;
    public static bool ShowConnectiveData;
    public static bool RenderMode;

    public static float MouseScrollWheelSpeed = 10f;
    public static float MouseTranslationSpeed = 0.05f;

    public static int BlockCount { get; set; }

    // 渲染任务文件名：扩展名标记模型文件、渲染设置与结果图片
    public static string ModelFileName = "Model.cad";
    public static string RenderSettingName = "RenderSetting";
    public static string BackResultName = "Result.aceb";

    public static WorkingType WorkingMode = WorkingType.本地;
    public static BlockBoxTimeData BlockBoxTime = new BlockBoxTimeData();

    public static bool HoldCursor;

    /// <summary>
    /// 设置鼠标指针，tex 为 null 时恢复默认；hold 为 true 时保持到 HoldCursor 被清除
    /// </summary>
    public static void SetCursor(Texture2D tex, Vector2 hotspot, bool hold)
    {
        // While a held cursor is active, non-hold calls are ignored; a hold call always applies
        // and keeps the hold.
        if (HoldCursor && !hold)
            return;
        HoldCursor = hold;
        Cursor.SetCursor(tex, hotspot, CursorMode.Auto);
    }

    /// <summary>
    /// 3D 视口区域：左、上、右、下各留出的屏幕像素，全为 0 时占满屏幕
    /// </summary>
    public static void SetViewSize(float left, float top, float right, float bottom)
    {
        float w = Screen.width, h = Screen.height;
        // The viewport rect is normalised from the bottom-left: on a 1920-wide screen with left
        // 192, x is 0.1 and the width is 0.9.
        Camera.main.rect = new Rect(left / w, bottom / h, (w - left - right) / w, (h - top - bottom) / h);
    }

    /// <summary>
    /// 当前 Unix 时间（秒）
    /// </summary>
    public static long GetCurrentTime()
    {
        // Seconds since the Unix epoch, in UTC.
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
