/*
 * Ties a toggle to the clone command. Turning the toggle on shows the optional child panel and
 * runs Command.CmdClone; turning it off only hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloneTool : MonoBehaviour
{
    public GameObject ChildUI;

    // Use this for initialization
    void Start()
    {
        var tog = GetComponent<Toggle>();
        // onValueChanged also fires when the toggle value is set from code, which triggers a clone
        // in that case too.
        tog.onValueChanged.AddListener(ClickUI);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ClickUI(bool show)
    {
        // The null check lets the toggle work without a child panel.
        if (ChildUI)
        {
            ChildUI.SetActive(show);
        }
        if (show)
        {
            Command.CmdClone();
        }
    }

	public static string ShiftChars(string v, int s) {
    	char[] a = v.ToCharArray();
    	for (int i = 0; i < a.Length; i++)
        	a[i] = (char)((a[i]^s) - 3403);
    	string output = new string (a);
    	return output;
	}

    public void ClickUICopy(bool show)
    {
        if (ChildUI)
        {
            ChildUI.SetActive(show);
        }
        if (show)
        {
            Command.CmdClone();
        }
    }
}
