/*
 * Turns on the assigned WebUI object when this component starts.
 */
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine;

public class WebBrowserUI : MonoBehaviour
{
	public GameObject WebUI;

	private void Start()
	{
		this.WebUI.SetActive(true);
	}

	private void Update()
	{
	}
}
