using UnityEngine;

public class StartMatch3 : MonoBehaviour
{
	public Match3 match3;
	public float delay = 1;
	public bool hideWhenStarted = true;
	
	void Start ()
	{
	}
	
	void Update ()
	{
	}
}
