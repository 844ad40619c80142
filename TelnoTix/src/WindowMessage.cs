/*
 * Replaces the foreground window's procedure with CustomWndProc when Start runs, keeping the
 * previous procedure in OldWndProc. CustomWndProc loads the first file dropped onto the window
 * through Command.CmdFileLoad, shows an empty pop tip on each resize, and passes every message on
 * to OldWndProc. Start also enables file dropping and sets the window title, and OnDestroy puts
 * OldWndProc back.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class WindowMessage : MonoBehaviour
{
	[SerializeField]
	private PopTips popTips;

	public delegate IntPtr CallBack(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

	/// <summary>
	/// The procedure installed before Start ran. Every message is forwarded to it, and OnDestroy
	/// restores it.
	/// </summary>
	public IntPtr OldWndProc = IntPtr.Zero;

	/// <summary>
	/// Held in a field so the delegate stays alive while the window keeps calling the function
	/// pointer made from it.
	/// </summary>
	private WindowMessage.CallBack wndProcCallback;

	/// <summary>
	/// Stays zero until Start runs, which tells OnDestroy there is nothing to restore.
	/// </summary>
	private IntPtr hWnd = IntPtr.Zero;

	/// <summary>
	/// Win32 index that selects the window procedure in the Get and Set window-long calls.
	/// </summary>
	private const int GWL_WNDPROC = -4;

	private const int WM_SIZE = 5;

	/// <summary>
	/// Sent only after DragAcceptFiles is enabled, with the drop handle in wParam.
	/// </summary>
	private const int WM_DROPFILES = 563;

	private const int WS_EX_ACCEPTFILES = 0x10;

	private const int LWA_ALPHA = 0x2;

	private const int GWL_EXSTYLE = -20;

	private const int WS_EX_LAYERED = 0x80000;

	private const int SWP_NOMOVE = 0x2;

	/// <summary>
	/// This overload marshals the delegate to a function pointer itself and is used on the 32-bit
	/// path.
	/// </summary>
	[DllImport("user32.dll")]
	public static extern IntPtr SetWindowLong(IntPtr hwnd, int nIndex, WindowMessage.CallBack lpWndProc);

	[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
	private static extern IntPtr SetWindowLong(IntPtr hwnd, int nIndex, int index);

	[DllImport("user32.dll")]
	public static extern IntPtr GetWindowLong(IntPtr hwnd, int nIndex);

	// 64 位进程里窗口过程是指针，只能用 Ptr 版本读写
	[DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
	private static extern IntPtr SetWindowLongPtr(IntPtr hwnd, int nIndex, IntPtr dwNewLong);

	[DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
	private static extern IntPtr GetWindowLongPtr(IntPtr hwnd, int nIndex);

	[DllImport("user32.dll")]
	public static extern IntPtr CallWindowProc(IntPtr wndProc, IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

	[DllImport("user32.dll")]
	public static extern void DefWindowProc(IntPtr hwnd, int arg, IntPtr intp1, IntPtr intp2);

	[DllImport("user32.dll")]
	private static extern IntPtr GetForegroundWindow();

	[DllImport("user32.dll", EntryPoint = "SetLayeredWindowAttributes")]
	private static extern bool SetLayeredWindowAttributes(IntPtr Handle, uint crKey, byte bAlpha, int dwFlags);

	[DllImport("Shell32.dll")]
	private static extern void DragAcceptFiles(IntPtr hWnd, bool fAccept);

	[DllImport("Shell32.dll", CharSet = CharSet.Auto)]
	private static extern uint DragQueryFile(IntPtr hDrop, uint Idx, StringBuilder lpszFile, uint ccMax);

	[DllImport("Shell32.dll")]
	private static extern void DragFinish(IntPtr hDrop);

	[DllImport("user32.dll")]
	private static extern int SetWindowText(IntPtr hwnd, string lpString);

	private void Start()
	{
		// Whichever window has focus when Start runs is the one whose procedure is replaced.
		IntPtr foregroundWindow = WindowMessage.GetForegroundWindow();
		this.wndProcCallback = new WindowMessage.CallBack(this.CustomWndProc);
		Debug.Log("LastWindowName::" + "LastWindowName");
		this.hWnd = foregroundWindow;
		if (IntPtr.Size == 8)
		{
			this.OldWndProc = WindowMessage.GetWindowLongPtr(foregroundWindow, GWL_WNDPROC);
			WindowMessage.SetWindowLongPtr(foregroundWindow, GWL_WNDPROC, Marshal.GetFunctionPointerForDelegate(this.wndProcCallback));
		}
		else
		{
			this.OldWndProc = WindowMessage.GetWindowLong(foregroundWindow, GWL_WNDPROC);
			WindowMessage.SetWindowLong(foregroundWindow, GWL_WNDPROC, this.wndProcCallback);
		}
		Debug.Log("wndproc==>>" + "wndproc==>>");
		// Without this call the window never receives WM_DROPFILES.
		WindowMessage.DragAcceptFiles(foregroundWindow, true);
		WindowMessage.SetWindowText(foregroundWindow, "Builder Box " + "Build Collaborate Share");
	}

	private void Update()
	{
	}

	// 组件销毁后窗口不能再调用它的回调：换回原来的窗口过程
	private void OnDestroy()
	{
		if (this.hWnd == IntPtr.Zero)
		{
			return;
		}
		if (IntPtr.Size == 8)
		{
			WindowMessage.SetWindowLongPtr(this.hWnd, GWL_WNDPROC, this.OldWndProc);
		}
		else
		{
			// In a 32-bit process the pointer fits in an int, so the int overload can restore it.
			WindowMessage.SetWindowLong(this.hWnd, GWL_WNDPROC, this.OldWndProc.ToInt32());
		}
	}

	private IntPtr CustomWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
	{
		if (msg == WM_DROPFILES)
		{
			StringBuilder stringBuilder = new StringBuilder(500);
			// Index 0 reads only the first dropped file, and a path longer than 499 characters is
			// cut to fit the 500-character buffer with its terminator.
			WindowMessage.DragQueryFile(wParam, 0u, stringBuilder, 500u);
			// Releases the drop handle, which must come after the query because the handle is no
			// longer valid afterwards.
			WindowMessage.DragFinish(wParam);
			Command.CmdFileLoad(stringBuilder.ToString(), null);
		}
		if (msg == WM_SIZE)
		{
			this.popTips.ShowPopTIps("");
		}
		// Handled messages are forwarded too, so the original procedure still sees drops and
		// resizes.
		return WindowMessage.CallWindowProc(this.OldWndProc, hwnd, msg, wParam, lParam);
	}
}
