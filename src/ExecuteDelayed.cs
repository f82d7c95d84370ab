/*
 * On start, waits delay seconds, then sends the functionName message to target, or to this object
 * if target is unset; a missing receiver is ignored.
 */
using UnityEngine;
using System.Collections;

public class ExecuteDelayed : MonoBehaviour
{	
	#region Public Variables
	public string functionName = "DelayedExecute";
	public GameObject target;
	public float delay;
	#endregion
	
	
	IEnumerator Start ()
	{
		GameObject go = target != null ? target : gameObject;
		
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		go.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
	}
}
