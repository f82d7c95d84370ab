using UnityEngine;

public class OnClick : MonoBehaviour
{
	public string levelName;
	
	void Awake()
	{	
	}
	
	void Update ()
	{
	}
}
