using UnityEngine;

public class EnableOnClick: MonoBehaviour {
	public GameObject target;
	public bool Enable;
	void OnClick()
	{
		var obj = target;
		if (obj == null) {
			obj = this.gameObject;
		}
		obj.SetActiveRecursively (Enable);
	}
}
