/*
 * Fills one entry from two files that share a name: BeginDownload builds baseURL + "item" + index
 * and runs coroutines for the .png image and the .txt text. Text that starts with a "{url:" header
 * up to the first '}' supplies the link opened on click, and the rest becomes the label.
 */
using UnityEngine;
using System.Collections;

public class MoreGamesInfoEntry : MonoBehaviour 
{
	public UITexture webImage;
	public UILabel webInfo;

	private Material localMaterial;
	private string clickURL;
	
	// Use this for initialization
	void Start()
	{
		// Uses a private copy of the material, so setting mainTexture changes only this entry.
		localMaterial = new Material(webImage.material);
		webImage.material = localMaterial;
	}
	
	public void BeginDownload(string baseURL, int index)
	{
		string url = baseURL + "item" + index;
		StartCoroutine(LoadImage(url + ".png"));
		StartCoroutine(LoadText(url + ".txt"));
	}

	IEnumerator LoadImage(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		
		if (www.error == null)
		{
			webImage.material.mainTexture = www.texture;
			webImage.transform.localScale = new Vector3(96, 96, 0);
		}
	}	
	
	IEnumerator LoadText(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		
		if (www.error == null)
		{
			int nTrim = www.text.IndexOf('}');
			// The prefix test ignores case. Without a '}' after the start, the whole text becomes
			// the label and no link is set.
			if (www.text.StartsWith("{url:", true, null) && (0 < nTrim))
			{
				char[] urlChars = new char[512];
				// Copies the characters between the prefix and the brace. For example,
				// "{url:abc}Hi" gives nTrim = 8 and copies the 3 characters "abc", and the label
				// becomes "Hi".
				www.text.CopyTo(5, urlChars, 0, nTrim-5);
				clickURL = new string(urlChars);
				webInfo.text = www.text.Remove(0, nTrim+1);
			}
			else
				webInfo.text = www.text;
		}
	}	
	
	void OnClickToOpenURL()
	{
		if (clickURL != null)
		{
			Application.OpenURL(clickURL.TrimEnd('\0'));	// LoadText leaves the rest of its 512 chars as '\0'
		}
	}
}
