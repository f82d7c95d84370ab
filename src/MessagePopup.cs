/*
 * Display shows text and starts a countdown. Update subtracts frame time and hides the popup when
 * the countdown reaches zero, and a press hides it at once. A display time of zero or less never
 * expires.
 */
using UnityEngine;

public class MessagePopup : MonoBehaviour
{
	public UILabel displayText;
	private float _displayTime = 0;
	
	public void SetActive(bool bActive)
	{
		gameObject.SetActiveRecursively(bActive);
		if (!bActive)
			_displayTime = 0;
	}
	
	
	public void Display(string showText, float displayTime)
	{
		SetActive(true);
		displayText.text = showText;
		_displayTime = displayTime;
	}
	
	
	void OnPress()
	{
		SetActive(false);
	}
	
	void Update()
	{
		if (0 < _displayTime)
		{
			_displayTime -= Time.deltaTime;
			if (0 >= _displayTime)
				SetActive(false);
		}
	}
}
