using System;
using System.IO;
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Redeems gift codes: sends an encrypted code:table:device query to the gift server and raises
/// giftReceived or giftFailed.
/// </summary>
public class GiftManager : MonoBehaviour 
{
	public static event Action<string, string, int> giftReceived;
	public static event Action<string, bool> giftFailed;
	
	private TouchScreenKeyboard keyboard;
	private static string inputCode;
  	private static string privateIV   = "IV_PLACEHOLDER__";
	private string  		secretKey = "KEY_PLACEHOLDER";
	// gift server
	private string urlToGiftDB =  "http://www.giftserver.example/promo/gift.php";
	private string 			  giftTable   = "witchsworkshop";
	
	private string prefix = "PREFIX_PH";
	private string suffix = "SUFFIX_PH";
	/// <summary>
	/// Redeemed codes in upper case, each bracketed by dots, e.g. ".ABC.XYZ.", so lookups match
	/// whole codes only.
	/// </summary>
	private string previousGiftCodes = ".";
	
	
	public void SetPreviousGiftCodes(string oldCodes)
	{
		// oldCodes may hold several dot-separated codes; the trailing dot keeps every entry
		// bracketed.
		string temp = oldCodes.ToUpper() + ".";
		previousGiftCodes += temp;
	}
	
	void Start()
	{
		// build secret key
		string scndP = "SECRET_PART_02";
		// The key is prefix + middle part + suffix and is only assembled once Start has run.
		secretKey =  prefix + scndP + suffix;
		
	}
	
	void Update()
	{
		// Polls the on-screen keyboard each frame; clearing it first gives one submission per
		// DisplayInput.
		if(keyboard != null && keyboard.done)
		{
			inputCode = keyboard.text;
			keyboard = null;
			SendQueryForGift(inputCode);
		}
	}
	
	public void OnGiftReceived(string giftCode, string itemID, int amount)
	{
		// Records the code as returned by the server, so asking for it again fails as a duplicate.
		previousGiftCodes += giftCode.ToUpper() + ".";
		if ( giftReceived != null )
		{
			giftReceived(giftCode, itemID, amount);
		}
	}
	
	public void OnGiftFailed(string giftCode, bool duplicateCode)
	{
		if ( giftFailed != null )
		{
			giftFailed(giftCode, duplicateCode);
		}
	}
	
	public void SendQueryForGift(string requestCode)
	{
		string trimmedCode;
		// Keeps only letters and digits, e.g. "ab-12 3" becomes "ab123".
		StringBuilder sb = new StringBuilder(requestCode.Length);
        foreach (char c in requestCode)
        {
            if (char.IsLetterOrDigit(c))
                sb.Append(c);
        }

       	trimmedCode = sb.ToString();
		// A code with nothing alphanumeric fails without any network call and is not flagged as a
		// duplicate.
		if ( trimmedCode == null || trimmedCode.Length == 0 )
		{
			OnGiftFailed( requestCode, false );
			return;
		}
		// Case-insensitive whole-code match against the dotted list.
		if ( previousGiftCodes.Contains( "." + trimmedCode.ToUpper() + "." ) )
		{
			OnGiftFailed( requestCode, true );
			return;
		}
		StartCoroutine( _SendQueryForGift( trimmedCode ) );
	}
	
	private IEnumerator _SendQueryForGift(string requestCode)
	{
		var form = new WWWForm();
		// format of query string
		// code:table:registeredDeviceID
		string sendData = requestCode + ":" + giftTable + ":" + SystemInfo.deviceUniqueIdentifier;		
		string encryptedSend = EncryptString( sendData, secretKey );
		form.AddField("payload", encryptedSend);
		form.AddField("device",  "android");
		
		WWW download = new WWW(urlToGiftDB, form);
		yield return download;

		if (download.error != null) 
		{
			OnGiftFailed ( requestCode, false );
			yield break;
		}
		
		// Empty or one-character responses count as failures.
		if (download.text != null && download.text.Length > 1) 
		{
			string sData;
			try
			{
				// Catches bad Base64 and padding errors from a reply that was not encrypted with
				// this key.
				sData = DecryptString(download.text, secretKey);
			}
			catch (Exception)
			{
				OnGiftFailed ( requestCode, false );	// not a payload of the server's
				yield break;
			}
			ExtractGiftInfo( sData, requestCode );
		} 
		else 
		{
			OnGiftFailed ( requestCode, false );
		}
	}
	
	private void ExtractGiftInfo(string data, string originalRequestCode)
	{
		char[] splitChar = {':'};
		string[] split = data.Split( splitChar );
		// The reply must have at least four fields, code:?:itemID:amount; field 1 and any extras
		// are ignored.
		if ( split.Length < 4 )
		{
			OnGiftFailed( originalRequestCode, false );
			return;
		}
		
		string code = split[0];
		string itemID = split[2];
		
		int amount = int.Parse(split[3]);
		// An amount of zero or below is raised to 1.
		if(amount <= 0) 
		{
			amount = 1;
		}

		OnGiftReceived( code, itemID, amount );
	}
	
	public void DisplayInput(string defaultCode)
	{
		keyboard = TouchScreenKeyboard.Open(
			defaultCode,
			TouchScreenKeyboardType.ASCIICapable
		);
	}
	
		/// <summary>
		/// The key and IV strings must each give 16 bytes under Encoding.Default, or assigning them
		/// throws; the server has to use the same key, IV and default cipher mode and padding.
		/// </summary>
		private static string EncryptString( string plainText, string sharedSecret ) {
			if (string.IsNullOrEmpty(plainText))
			    throw new ArgumentNullException("plainText");
			if (string.IsNullOrEmpty(sharedSecret))
			    throw new ArgumentNullException("sharedSecret");
			  
			string outStr = null;                       // Encrypted string to return
			RijndaelManaged rijndaelCipher = null;      // RijndaelManaged object used to encrypt the data.
			
			try {
			  // Create a new RijndaelManaged class.  This object will do the encryption.
			  rijndaelCipher = new RijndaelManaged();
			  // Assigning Key below overrides this size; the byte length of the key is what
			  // counts.
			  rijndaelCipher.KeySize = 128;
			  
			  // Convert the input strings into a byte[].
			  byte[] saltValueBytes = Encoding.Default.GetBytes(sharedSecret);
			  byte[] initVectorBytes = Encoding.Default.GetBytes(privateIV);
			  
			  // set the key and IV
			  rijndaelCipher.Key = saltValueBytes;
			  rijndaelCipher.IV  = initVectorBytes;
			  
			  ICryptoTransform encryptor = rijndaelCipher.CreateEncryptor( saltValueBytes, initVectorBytes );
			  
			  // Create the streams used for encryption.
			  using( MemoryStream msEncrypt = new MemoryStream() )
			  {
			      using( CryptoStream csEncrypt = new CryptoStream( msEncrypt, encryptor, CryptoStreamMode.Write) )
			      {
			          using( StreamWriter swEncrypt = new StreamWriter( csEncrypt ) )
			          {
			              //Write all data to the stream.
			              swEncrypt.Write( plainText );
			          }
			      }
			      // Read after the CryptoStream is disposed, which writes the final padded block;
			      // reading earlier would lose it.
			      outStr = Convert.ToBase64String( msEncrypt.ToArray() );
			  }
			} finally 
			{
			  // Dispose of the RijndaelManaged object.
			  if (rijndaelCipher != null)
			    rijndaelCipher.Clear();
			}

			// Return the encrypted string.
			return outStr;
		}
		
		private static string DecryptString(string cipherText, string sharedSecret) {
			if (string.IsNullOrEmpty(cipherText))
			    throw new ArgumentNullException("cipherText");
			if (string.IsNullOrEmpty(sharedSecret))
			    throw new ArgumentNullException("sharedSecret");
			
			// Declare the RijndaelManaged object
			// used to decrypt the data.
			RijndaelManaged rijndaelCipher = null;

			// Declare the string used to hold
			// the decrypted text.
			string plaintext = null;

			try {
			  // Create a new RijndaelManaged class.  This object will do the decryption.
			  rijndaelCipher = new RijndaelManaged();
			  rijndaelCipher.KeySize = 128;
			  
			  // Convert the input strings into a byte[].
			  byte[] saltValueBytes = Encoding.Default.GetBytes(sharedSecret);
			  byte[] initVectorBytes = Encoding.Default.GetBytes(privateIV);
			  
			  // set the key and IV
			  rijndaelCipher.Key = saltValueBytes;
			  rijndaelCipher.IV = initVectorBytes;
			  
			  ICryptoTransform decryptor = rijndaelCipher.CreateDecryptor( saltValueBytes, initVectorBytes ); 
			  
			  // Throws FormatException on input that is not Base64; the caller treats that as a
			  // failed gift.
			  byte[] cipherBytes = Convert.FromBase64String(cipherText);
			  // Create the streams used for decryption.                
			  using( MemoryStream msDecrypt = new MemoryStream( cipherBytes ) )
			  {
			      using( CryptoStream csDecrypt = new CryptoStream( msDecrypt, decryptor, CryptoStreamMode.Read) )
			      {
			          // StreamReader and StreamWriter both default to UTF-8, so the text decodes
			          // as it was written.
			          using( StreamReader srDecrypt = new StreamReader( csDecrypt ) )
			          {
			              // Read the decrypted bytes from the decrypting stream
			              // and place them in a string.
			              plaintext = srDecrypt.ReadToEnd();
			          }
			      }
			  }
			} finally {
			  // Dispose the RijndaelManaged object.
			  if (rijndaelCipher != null)
			    rijndaelCipher.Clear();
			}

			return plaintext;
		}
}
