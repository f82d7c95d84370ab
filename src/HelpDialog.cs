/*
 * Shows one page of a cycling help sequence: a heading sprite, a screenshot sprite and localized
 * body text, taken from three parallel arrays at the same index. Start finds the child widgets and
 * shows page 0. DisplayHelp jumps to a page and AdvanceHelp steps to the next one, wrapping at the
 * end. Show, AdvanceHelp and OnOK notify ListeningObject by message.
 */
using UnityEngine;

public class HelpDialog : MonoBehaviour {
	/// <summary>
	/// Values are used as array indices, so each page array needs more entries than the value
	/// passed to DisplayHelp.
	/// </summary>
	public enum helpSequence
	{
		HowToPlay 	= 0,
		FillingOrders 	= 1,
		Dragonfire 		= 2,
		SpecialItems 	= 3,
		Hearts 			= 4,
		Tiles 			= 5,
	};
	
	
	private GameObject goHeading;
	private GameObject goBodyText;
	private GameObject goImage;
	
	private int nSequence;
	
	public GameObject ListeningObject;
	
	public string[] headerSequence;
	public string[] imageSequence; // keep in sync with the headerSequence array
	public string[] textSequence; // keep in sync with the headerSequence array
	
	
	
	
	private bool m_wasShown = false;
	
	public void DisplayHelp(helpSequence entry)
	{
		Debug.LogError( "called" );
		nSequence = (int)entry;
		RefreshCurrentSequence();
	}
	



	// Use this for initialization
	void Start () {
		// The lookups are paths under this object's name, so the children must be named Heading,
		// BodyText and Screenshot.
		goHeading = GameObject.Find( this.gameObject.name + "/Heading" );
		goBodyText = GameObject.Find( this.gameObject.name + "/BodyText" );
		goImage = GameObject.Find( this.gameObject.name + "/Screenshot" );
		
		if( headerSequence.Length != imageSequence.Length || imageSequence.Length != textSequence.Length )
		{
			Debug.LogError("Invalid help dialog configuration");
			return;
		}
		
		if( headerSequence.Length > 0 )
		{
			
			goHeading.GetComponent<UISprite>().spriteName = headerSequence[0];
			goImage.GetComponent<UISprite>().spriteName = imageSequence[0];
			goBodyText.GetComponent<UILabel>().key = textSequence[0];
			
			goHeading.GetComponent<UISprite>().MakePixelPerfect();
			goImage.GetComponent<UISprite>().MakePixelPerfect();
			
		}
	}
	
	private void AdvanceHelp()
	{
		nSequence++;
		
		// Wraps past the last page. For example, with 6 pages, index 5 advances to 0.
		if( nSequence >= headerSequence.Length )
			nSequence = 0;
		
		RefreshCurrentSequence ();
		if (ListeningObject)
		{
			ListeningObject.SendMessage("HelpAdvance");
		}
	}
	
	public void Show()
	{
		m_wasShown = true;
		if (ListeningObject)
		{
			ListeningObject.SendMessage("HelpShow");
		}
	}
	
	void RefreshCurrentSequence()
	{
		// Skips the refresh when Start has not yet found the widgets.
		if( null == goHeading )
			return;
		
		goHeading.GetComponent<UISprite>().spriteName = headerSequence[nSequence];
		goImage.GetComponent<UISprite>().spriteName = imageSequence[nSequence];
		
		goHeading.GetComponent<UISprite>().MakePixelPerfect();
		goImage.GetComponent<UISprite>().MakePixelPerfect();
		
		goBodyText.GetComponent<UILabel>().key = textSequence[nSequence];
		goBodyText.SendMessage("ChangedLanguage", Language.CurrentLanguage());
	}
	
	void OnOK()
	{
		if (m_wasShown)
		{
			m_wasShown = false;
		}
		if (ListeningObject)
		{
			ListeningObject.SendMessage("HelpHidden");
		}
	}
	
	void ChangedLanguage(LanguageCode code)
	{
		RefreshCurrentSequence();
	}
}
