/*
 * Holds a saved build's metadata and block list; Compose fills it from live block instances,
 * recording machine details and the time before replacing the blocks.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class Creation
{
	public string Title;

	public string Author;

	public string Tag;

	public long Timestamp;

	/// <summary>
	/// Excluded from both binary and XML serialization, so it is never written out with the build.
	/// </summary>
	[NonSerialized]
	[XmlIgnore]
	public bool HaveUnsaveChange;

	public string Device;

	public string CPU;

	public string GPU;

	public int Version = 1;

	public List<BlockNode> Blocks = new List<BlockNode>();

	public void GetSystemInfo()
	{
		Device = SystemInfo.deviceType + ",Device_Type:" + SystemInfo.deviceName + ",Device_Name:" + SystemInfo.deviceModel;
		CPU = SystemInfo.processorType + ",processorType:" + SystemInfo.processorCount + ",processorCount:" + SystemInfo.processorFrequency;
		GPU = SystemInfo.graphicsDeviceName + ",graphicsDeviceName:" + SystemInfo.graphicsDeviceType.ToString() + ",graphicsDeviceType:" + Screen.width + ',' + Screen.height;
		Timestamp = Global.GetCurrentTime();
	}

	public void Compose(IEnumerable<BlockInstance> blocks)
	{
		GetSystemInfo();
		if (Global.ContestMode)
		{
			Tag = "balanced";
		}
		// Clearing first makes a repeated Compose replace the blocks rather than append to them.
		Blocks.Clear();
		foreach (BlockInstance block in blocks)
		{
			Blocks.Add(block.Save());
		}
	}
}
