/*
 * Gives a non-kinematic sign a unit horizontal impulse along its current horizontal motion when it
 * is touched.
 */
using UnityEngine;

public class TapSign : MonoBehaviour {

	void OnTouchSign() 
	{
		if (rigidbody.isKinematic)
			return;
		
		
		Vector3 direction;
		
		// Zero or negative x velocity counts as leftward.
		if (transform.rigidbody.velocity.x > 0)
		{
			direction = Vector3.right;
		}
		else
		{
			direction = Vector3.left;
		}

		rigidbody.AddForce(direction, ForceMode.Impulse);
		
		
	}
	
	void EnableKinematic(int enable)
	{
		print ("enable kinematic = " + enable);
		// Only the value 1 turns kinematic on; any other value turns it off.
		rigidbody.isKinematic = enable == 1;	
	}
}
