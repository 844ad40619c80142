/*
 * Shows the time left until Global.BlockBoxTime.endtime as H:MM:SS on this object's Text, and ends
 * the contest when that time runs out. StartTime or set_Minimuum computes the remaining seconds
 * and starts the repeating CountDown refresh. Update reads the same countdown field, warns once in
 * red when 300 seconds or fewer remain, and calls Command.CmdExitContestMode once the countdown
 * reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITime : MonoBehaviour
{
	public long startTime = 1435870304L;

	/// <summary>
	/// Remaining seconds. The large starting value keeps Update from exiting the contest before a
	/// start method runs.
	/// </summary>
	private long countdown = 200000L;

	private long starttime;

	/// <summary>
	/// Turns on the warning check in Update, and is cleared once the exit command is sent.
	/// </summary>
	private bool flag;

	/// <summary>
	/// Latches the exit so Update sends Command.CmdExitContestMode only once.
	/// </summary>
	private bool bDetectingRunning;

	/// <summary>
	/// Set when the warning has been shown, either by a start method or by Update, so the warning
	/// is not repeated.
	/// </summary>
	private bool bIsExitContestRoom;

	private void Start()
	{
	}

	public void StartTime()
	{
		this.startTime = Global.BlockBoxTime.starttime;
		this.countdown = Global.BlockBoxTime.endtime - Global.GetCurrentTime();
		this.starttime = Global.GetCurrentTime();
		// A zero delay draws the time at once, then redraws it every 0.8 seconds.
		base.InvokeRepeating("CountDown", 0f, 0.8f);
		this.flag = true;
		base.gameObject.GetComponent<Text>().color = Color.white;
		// A start inside the last 300 seconds warns here immediately and sets the latch that stops
		// Update from warning again.
		if (this.countdown <= 300L)
		{
			this.bIsExitContestRoom = true;
			base.gameObject.GetComponent<Text>().color = Color.red;
			WinAPI.MessageBox("", "Get out of Block Box!", MessageBoxType.MB_OK, string.Empty, string.Empty);
		}
	}

	private void CountDown()
	{
		this.countdown = Global.BlockBoxTime.endtime - Global.GetCurrentTime();
		// At exactly zero the display still shows 0:00:00. Only a negative value stops the
		// refresh, and Update then sees the non-positive countdown and exits.
		if (this.countdown < 0L)
		{
			base.CancelInvoke("CountDown");
			return;
		}
		// For 3725 seconds, 3725 / 3600 gives 1 hour, and the remainder of 125 gives 2 minutes and
		// 5 seconds, shown as 1:02:05.
		long num = this.countdown / 3600L;
		long num2 = this.countdown % 3600L;
		long num3 = num2 / 60L;
		long num4 = num2 % 60L;
		base.gameObject.GetComponent<Text>().text = string.Concat(new string[]
		{
			num.ToString("0"),
			":",
			num3.ToString("00"),
			":",
			num4.ToString("00")
		});
	}

	private void Update()
	{
		// countdown changes only when CountDown writes it, so this fires after CountDown stores a
		// value of zero or less.
		if (!this.bDetectingRunning && 0L >= this.countdown)
		{
			Debug.Log("!bDetectingRunning && 0 >= countdown");
			this.bDetectingRunning = true;
			this.flag = false;
			Command.CmdExitContestMode();
		}
		if (this.flag && !this.bIsExitContestRoom && this.countdown <= 300L)
		{
			this.bIsExitContestRoom = true;
			base.gameObject.GetComponent<Text>().color = Color.red;
			WinAPI.MessageBox("", "Get out of Block Box!", MessageBoxType.MB_OK, string.Empty, string.Empty);
		}
	}

	public void set_Minimuum()
	{
		this.startTime = Global.BlockBoxTime.starttime;
		this.countdown = Global.BlockBoxTime.endtime - Global.GetCurrentTime();
		this.starttime = Global.GetCurrentTime();
		// Same setup as StartTime, but with a 0.5988197 s first delay and a 0.3784645 s interval.
		// Its own warning threshold is 292 seconds, and its message box is system-modal with empty
		// text.
		base.InvokeRepeating("CountDown", 0.5988197f, 0.3784645f);
		this.flag = true;
		base.gameObject.GetComponent<Text>().color = Color.white;
		if (this.countdown <= 292L)
		{
			this.bIsExitContestRoom = true;
			base.gameObject.GetComponent<Text>().color = Color.red;
			WinAPI.MessageBox("", "", MessageBoxType.MB_SYSTEMMODAL, string.Empty, string.Empty);
		}
	}
}
