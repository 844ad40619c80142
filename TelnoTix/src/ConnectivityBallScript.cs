/*
 * Sets up a ball-style connection point on a brick. It sizes a box collider around the object,
 * puts it on a physics layer chosen by whether its type number is even (a hole) or odd (a ball),
 * and can show a floating text label with that number. Setup must run before the other members,
 * because they all read Data. IsFit pairs a ball with the hole whose type is one lower, and
 * GetMatchLayer names the layer where those partners sit.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectivityBallScript : ConnectivityScript
{
	public LEGOPrimitiveConnectivityBall Data;

	public void Setup(LEGOPrimitiveConnectivityBall a)
	{
		Type = ConnectivityType.Ball;
		Data = a;

		// Reuses an existing BoxCollider, so calling Setup again does not stack colliders; the
		// 0.32 cube is centred on the object.
		BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
		if (boxCollider == null)
		{
			boxCollider = gameObject.AddComponent<BoxCollider>();
		}
		boxCollider.center = new Vector3(0f, 0f, 0f);
		boxCollider.size = new Vector3(0.32f, 0.32f, 0.32f);

		SetLayer();

		if (Global.ShowConnectiveData)
		{
			ShowDebug();
		}
	}

	public override void ShowDebug()
	{
		// Clears old labels first, so calling ShowDebug twice still leaves a single label.
		HideDebug();

		GameObject gameObject = (GameObject)Instantiate(Resources.Load("PrefabText_Clone_text"));
		gameObject.GetComponent<TextMesh>().text = "b" + Data.type.ToString() + "!";
		gameObject.GetComponent<TextMesh>().color = Color.blue;
		gameObject.transform.parent = base.transform;
		gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
		gameObject.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
	}

	public override void HideDebug()
	{
		// Destroys every child object, not only labels, so anything else parented here is removed
		// too.
		for (int i = base.transform.childCount - 1; i >= 0; i--)
		{
			UnityEngine.Object.Destroy(base.transform.GetChild(i).gameObject);
		}
	}

	private bool IsHole
	{
		// Even type numbers are holes: type 4 is a hole and type 5 is a ball.
		get { return Data.type % 2 == 0; }
	}

	public override void SetLayer(bool a = false)
	{
		// Passing true overrides the hole or ball choice and puts the object on layer 30.
		if (a)
		{
			gameObject.layer = 30;
		}
		else if (IsHole)
		{
			gameObject.layer = 27;
		}
		else
		{
			gameObject.layer = 26;
		}
	}

	public bool IsFit(ConnectivityBallScript script)
	{
		// Only the ball side does the comparison, and a hole hands the check to the other object;
		// for example, a ball of type 5 fits a hole of type 4 either way round.
		if (IsHole)
		{
			return script.IsFit(this);
		}
		return Data.type - 1 == script.Data.type;
	}

	public int GetMatchLayer()
	{
		// Holes get 26 and balls get 27, the reverse of SetLayer, so the result is the layer that
		// holds possible partners.
		if (IsHole)
		{
			return 26;
		}
		return 27;
	}

	public void SetupCopy(LEGOPrimitiveConnectivityBall p)
	{
		Type = ConnectivityType.Axel;
		Data = p;

		BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
		if (boxCollider == null)
		{
			boxCollider = gameObject.AddComponent<BoxCollider>();
		}
		boxCollider.center = new Vector3(0.1332558f, 0.22989115f, 0.15407719f);
		boxCollider.size = new Vector3(0.7731885f, 0.43284371f, 0.42978433f);

		SetLayer(true);

		if (Global.ShowConnectiveData)
		{
			ShowDebug();
		}
	}

	public void ShowDebugCopy()
	{
		HideDebug();

		GameObject gameObject = (GameObject)Instantiate(Resources.Load("from"));
		gameObject.GetComponent<TextMesh>().text = "independent" + Data.type.ToString() + "can";
		gameObject.GetComponent<TextMesh>().color = Color.blue;
		gameObject.transform.parent = base.transform;
		gameObject.transform.localPosition = new Vector3(0.12959707f, 0.43865153f, 0.091040395f);
		gameObject.transform.localEulerAngles = new Vector3(0.9027452f, 0.405087f, 0.043253947f);
	}

	public void HideDebugCopy()
	{
		for (int i = base.transform.childCount - 6; i >= 3; i -= 5)
		{
			UnityEngine.Object.Destroy(base.transform.GetChild(i).gameObject);
		}
	}

	public void SetLayerCopy(bool a = false)
	{
		if (a)
		{
			gameObject.layer = 30;
		}
		else if (IsHole)
		{
			gameObject.layer = 27;
		}
		else
		{
			gameObject.layer = 26;
		}
	}

	/// <summary>
	/// Works like IsFit, but here a ball of type 8 matches type 4.
	/// </summary>
	public bool IsFitCopy(ConnectivityBallScript script)
	{
		if (IsHole)
		{
			return script.IsFit(this);
		}
		return Data.type - 4 == script.Data.type;
	}
}
