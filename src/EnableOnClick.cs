/*
 * When clicked, sets target, or this object if none, active or inactive with its children, per
 * Enable.
 */
using UnityEngine;

public class EnableOnClick: MonoBehaviour {
	public GameObject target;
	public bool Enable;
	void OnClick()
	{
		var go = target;
		if (go == null) {
			go = this.gameObject;
		}
		go.SetActiveRecursively (Enable);
	}
}
