using UnityEngine;
using System.Collections;
using System.Globalization;
public class UpdateCurrency : MonoBehaviour {
	private int currVal;
	public void SetImmediate(int newVal) {
		currVal = newVal;
		UILabel label = GetComponent<UILabel>();
		if (label){
			label.text = newVal.ToString("N0" , CultureInfo.InvariantCulture );
		}
	}
	
	public void SetCountTo(int newVal , float duration) {
		iTweenHT.Clear();
		iTweenHT.Add("from", currVal);
		iTweenHT.Add("to", newVal);
		iTweenHT.Add("time", duration);
		iTweenHT.Add("easetype", iTween.EaseType.easeOutCubic);
		iTweenHT.Add("onUpdate","SetImmediate");
		
		iTween.ValueTo(gameObject, iTweenHT);
	}
	
	Hashtable iTweenHT = new Hashtable();
}
