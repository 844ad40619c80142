/*
 * Delete toggle: shows the optional child UI while the toggle is on, and sends a delete command
 * every time it turns on.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DeleteTool : MonoBehaviour
{
    public GameObject ChildUI;

    // Use this for initialization
    void Start()
    {
        Toggle m_Toggle = GetComponent<Toggle>();
        m_Toggle.onValueChanged.AddListener(ClickUI);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ClickUI(bool _IsOn)
    {
        if (ChildUI)
        {
            ChildUI.SetActive(_IsOn);
        }
        // Turning the toggle off only hides the child UI and sends no command.
        if (_IsOn)
        {
            Command.CmdDelete();
        }
    }
}
