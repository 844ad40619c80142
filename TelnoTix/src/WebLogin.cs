using UnityEngine;

public class WebLogin : MonoBehaviour 
{
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
		
	void OnApplicationQuit() 
	{		
		Debug.Log ("WebLogin outing ");

		StartCoroutine(WebInterface.WebGameEnd());

	}

}
