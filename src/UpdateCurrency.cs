/*
 * Shows a whole-number amount on the attached UILabel, either set at once or tweened from the
 * current value through repeated SetImmediate updates.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;
public class UpdateCurrency : MonoBehaviour {
	private int currVal;
	public void SetImmediate(float newVal) {
		currVal = Mathf.RoundToInt(newVal);
		UILabel label = GetComponent<UILabel>();
		if (label){
			// Invariant "N0" groups thousands, so 1234567.4 is rounded and shown as 1,234,567.
			label.text = currVal.ToString("N0" , CultureInfo.InvariantCulture );
		}
	}
	
	public void SetCountTo(int newVal , float duration) {
		// Hashtable.Add throws on an existing key, so the reused table is emptied first.
		iTweenHT.Clear();
		iTweenHT.Add("from", (float)currVal);
		iTweenHT.Add("to", (float)newVal);
		iTweenHT.Add("time", duration);
		iTweenHT.Add("easetype", iTween.EaseType.easeOutCubic);
		iTweenHT.Add("onUpdate","SetImmediate");
		
		iTween.ValueTo(gameObject, iTweenHT);
	}
	
	Hashtable iTweenHT = new Hashtable();
}
