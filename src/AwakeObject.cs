using UnityEngine;

public class AwakeObject : MonoBehaviour 
{
		
	void Awake() 
	{
		if ((int)Screen.orientation != (int)Input.deviceOrientation)
		{
			if (Input.deviceOrientation == DeviceOrientation.Portrait
			    || Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
			{
#if !UNITY_IPHONE && !UNITY_ANDROID
				Screen.orientation = (ScreenOrientation)Input.deviceOrientation;
#endif
			}
		}
	}
}
