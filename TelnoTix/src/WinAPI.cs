using System;
using System.Runtime.InteropServices;

/// <summary>
/// Win32 MessageBox のボタン種類 (MB_*)
/// </summary>
public enum MessageBoxType : uint {
    MB_OK = 0x0,
    MB_OKCANCEL = 0x1,
    MB_ABORTRETRYIGNORE = 0x2,
    MB_SYSTEMMODAL = 0x1000,
}

/// <summary>
/// Win32 MessageBox の戻り値 (ID*)
/// </summary>
public enum MessageBoxResult {
    IDCANCEL = 2,
    IDNO = 7,
}

/// <summary>
/// user32.dll の呼び出し
/// </summary>
public static class WinAPI {
    [DllImport("user32.dll", EntryPoint = "MessageBox", CharSet = CharSet.Auto)]
    private static extern int NativeMessageBox(IntPtr hWnd, string text, string caption, uint type);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr FindWindow(string className, string windowName);

    /// <summary>
    /// モーダルのメッセージボックスを表示し、押されたボタンを返す
    /// </summary>
    /// <param name="a">親ウィンドウのタイトル (空なら親なし)</param>
    public static MessageBoxResult MessageBox(string text, string caption, MessageBoxType type, string a = "", string b = "") {
        IntPtr owner = string.IsNullOrEmpty(a) ? IntPtr.Zero : FindWindow(null, a);
        return (MessageBoxResult)NativeMessageBox(owner, text, caption, (uint)type);
    }
}
