using UnityEngine;
using UnityEngine.UI;

public class SelectColorTool : MonoBehaviour {

	public ColorTable.Row Row;

	public Image Icon;

	// Use this for initialization
	void Start () {
	
	}

	
	// Update is called once per frame
	void Update () {
	
	}

	public void InitColor()
	{
		Row.Color = Row.Color.Replace("(", "");
		Row.Color = Row.Color.Replace(")", "");
		string[] strs = Row.Color.Split(new char[] { '.' });
		Icon.color = new Color(float.Parse(strs[0]) / 255, float.Parse(strs[1]) / 255, float.Parse(strs[2]) / 255);
	}
}
