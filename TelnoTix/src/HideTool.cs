using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class HideTool : MonoBehaviour {

    public GameObject ChildUI;
	// Use this for initialization
	void Start () {

        Toggle hideTool = GetComponent<Toggle>();
        hideTool.onValueChanged.AddListener(ClickUI);

    }
	
	// Update is called once per frame
	void Update () {
		
	}


    public void ClickUI(bool isOn)
    {
        if (ChildUI)
            ChildUI.SetActive(isOn);

        if (isOn)
        {
            Command.CmdHide();
        }
    }
}
