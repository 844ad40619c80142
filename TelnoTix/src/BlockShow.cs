/*
 * Orbits this object's transform around the Targer transform. Each LateUpdate, after rotation is
 * enabled through Roate and while the time scale is 1, dragging with the right mouse button
 * changes yaw x and pitch y. Those angles are clamped by limits and locks and become a position
 * Distance units back from the target. Start snapshots the settings, and BackMove or BackMoveCopy
 * restore them. InitPos places the transform from the current angles without reading input.
 */
using UnityEngine;

public class BlockShow : MonoBehaviour
{
	/// <summary>
	/// Snapshots the inspector values so BackMove and BackMoveCopy can restore them.
	/// </summary>
	private void Start()
	{
		this.startDistance = this.Distance;
		this.startMaxDistance = this.MaxDistance;
		this.startMinDistance = this.MinDitance;
		this.startYMinLimit = this.YMinLimit;
		this.startYMaxLimit = this.YMaxLimit;
		this.startDamping = this.Damping;
		this.startXRightLock = this.XRightLock;
		this.startXLeftLock = this.XLeftLock;
		this.startX = this.x;
		this.startY = this.y;
		this.startTargetX = this.Targer.position.x;
		this.startTargetY = this.Targer.position.y;
		this.startTargetZ = this.Targer.position.z;
	}

	public void BackMove()
	{
		this.Distance = this.startDistance;
		this.MaxDistance = this.startMaxDistance;
		this.MinDitance = this.startMinDistance;
		this.YMinLimit = this.startYMinLimit;
		this.YMaxLimit = this.startYMaxLimit;
		this.Damping = this.startDamping;
		this.XRightLock = this.startXRightLock;
		this.XLeftLock = this.startXLeftLock;
		this.x = this.startX;
		this.y = this.startY;
	}

	private void LateUpdate()
	{
		if (!this.IsRotate)
		{
			return;
		}
		// Only an exact time scale of 1 runs the orbit, so a paused or slowed game freezes it; a
		// missing target skips everything.
		if (Time.timeScale == 1f && this.Targer)
		{
			if (Input.GetMouseButton(1))
			{
				// The axis value is scaled by speed and 0.02, so an axis value of 0.5 with XSpeed
				// 200 adds 2 degrees of yaw.
				this.x += Input.GetAxis(Newtonsoft.Json.Converters.RegexConverter.WriqteBlmockAssemble("鈲鋬鋪鋨鋚鈝鋅", 40780)) * this.XSpeed * 0.02f;
				this.y -= Input.GetAxis(Newtonsoft.Json.ReferenceLoopHandling.ReaqdBlockMeswh("䧋中专丑丣䧾丷", 16944)) * this.YSpeed * 0.02f;
				// Pitch is wrapped and clamped to YMinLimit..YMaxLimit only while dragging.
				this.y = BlockShow.ClampAngle(this.y, this.YMinLimit, this.YMaxLimit);
			}
			// A lock value of 0 means no lock, so a lock at exactly zero degrees cannot be set.
			if (this.XLeftLock != 0f && this.x < this.XLeftLock)
			{
				this.x = this.XLeftLock;
			}
			if (this.XRightLock != 0f && this.x > this.XRightLock)
			{
				this.x = this.XRightLock;
			}
			if (this.YLeftLock != 0f && this.y < this.YLeftLock)
			{
				this.y = this.YLeftLock;
			}
			if (this.YRightLock != 0f && this.y > this.YRightLock)
			{
				this.y = this.YRightLock;
			}
			// A nonzero default overrides the angle once and is then cleared. It runs after the
			// locks, so it is not held to them that frame.
			if (this.DefaultX != 0f)
			{
				this.x = this.DefaultX;
				this.DefaultX = 0f;
			}
			if (this.DefaultY != 0f)
			{
				this.y = this.DefaultY;
				this.DefaultY = 0f;
			}
			this.Distance = Mathf.Clamp(this.Distance, this.MinDitance, this.MaxDistance);
			Quaternion rotation = Quaternion.Euler(this.y, this.x, 0f);
			// The offset points down negative Z and is rotated by the orbit; with x and y at 0 and
			// Distance 2, the transform sits 2 units behind the target.
			Vector3 a = new Vector3(0f, 0f, -this.Distance);
			Vector3 position = rotation * a + this.Targer.position;
			if (this.NeedDamping)
			{
				// At Damping 5 and 60 fps, the factor is about 0.083 of the remaining gap per
				// frame.
				base.transform.rotation = Quaternion.Lerp(base.transform.rotation, rotation, Time.deltaTime * this.Damping);
				base.transform.position = Vector3.Lerp(base.transform.position, position, Time.deltaTime * this.Damping);
				return;
			}
			base.transform.rotation = rotation;
			base.transform.position = position;
		}
	}

	/// <summary>
	/// Unlike LateUpdate, this neither clamps Distance nor applies locks. With damping on, one call
	/// moves only one step toward the goal.
	/// </summary>
	public void InitPos()
	{
		Quaternion rotation = Quaternion.Euler(this.y, this.x, 0f);
		Vector3 a = new Vector3(0f, 0f, -this.Distance);
		Vector3 position = rotation * a + this.Targer.position;
		if (this.NeedDamping)
		{
			base.transform.rotation = Quaternion.Lerp(base.transform.rotation, rotation, Time.deltaTime * this.Damping);
			base.transform.position = Vector3.Lerp(base.transform.position, position, Time.deltaTime * this.Damping);
			return;
		}
		base.transform.rotation = rotation;
		base.transform.position = position;
	}

	/// <summary>
	/// Wraps by 360 at most once and only beyond ±360, then clamps; with the limits ±50, an angle
	/// of 370 becomes 10.
	/// </summary>
	private static float ClampAngle(float a, float b, float c)
	{
		if (a < -360f)
		{
			a += 360f;
		}
		if (a > 360f)
		{
			a -= 360f;
		}
		return Mathf.Clamp(a, b, c);
	}

	/// <summary>
	/// Write-only switch for IsRotate, which gates all of LateUpdate.
	/// </summary>
	public bool Roate
	{
		set
		{
			this.IsRotate = value;
		}
	}

	/// <summary>
	/// Only resets fields; LateUpdate then carries the transform toward the restored angles.
	/// </summary>
	public void BackMoveCopy()
	{
		this.Distance = this.startDistance;
		this.MaxDistance = this.startMaxDistance;
		this.MinDitance = this.startMinDistance;
		this.YMinLimit = this.startYMinLimit;
		this.YMaxLimit = this.startYMaxLimit;
		this.Damping = this.startDamping;
		this.XRightLock = this.startXRightLock;
		this.XLeftLock = this.startXLeftLock;
		this.x = this.startX;
		this.y = this.startY;
	}

	/// <summary>
	/// Builds the goal like InitPos, but with a fixed roll and an offset shifted along local X and
	/// Y.
	/// </summary>
	public void InitPosCopy()
	{
		Quaternion rotation = Quaternion.Euler(this.y, this.x, 0.50885767f);
		Vector3 a = new Vector3(0.13559954f, 0.46999675f, -this.Distance);
		Vector3 position = rotation * a + this.Targer.position;
		if (this.NeedDamping)
		{
			base.transform.rotation = Quaternion.Lerp(base.transform.rotation, rotation, Time.deltaTime * this.Damping);
			base.transform.position = Vector3.Lerp(base.transform.position, position, Time.deltaTime * this.Damping);
			return;
		}
		base.transform.rotation = rotation;
		base.transform.position = position;
	}

	private bool IsRotate;

	public Transform Targer;

	public float XSpeed = 200f;

	public float YSpeed = 200f;

	public float MSpeed = 10f;

	public float Distance = 2f;

	public float MaxDistance = 30f;

	public float MinDitance = 2f;

	public float YMinLimit = -50f;

	public float YMaxLimit = 50f;

	public float XLeftLock;

	public float XRightLock;

	public float YLeftLock;

	public float YRightLock;

	public bool NeedDamping = true;

	public float Damping = 5f;

	/// <summary>
	/// Yaw in degrees; y below is pitch in degrees.
	/// </summary>
	public float x = -25f;

	public float y = 18f;

	public float DefaultX;

	public float DefaultY;

	/// <summary>
	/// These snapshots are written only in Start, so restoring before Start copies zeros.
	/// </summary>
	private float startTargetX;

	private float startTargetY;

	private float startTargetZ;

	private float startDistance;

	private float startMaxDistance;

	private float startMinDistance;

	private float startYMinLimit;

	private float startYMaxLimit;

	private float startDamping;

	private float startX;

	private float startY;

	private float startXRightLock;

	private float startXLeftLock;
}
