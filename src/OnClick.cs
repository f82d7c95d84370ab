/*
 * On a mouse press or the first touch beginning, disables itself so the load runs once, then loads
 * the scene named levelName.
 */
using UnityEngine;

public class OnClick : MonoBehaviour
{
	public string levelName;
	
	void Awake()
	{	
	}
	
	void Update ()
	{
		if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
		{
			enabled = false;
			Application.LoadLevel(levelName);
		}
	}
}
