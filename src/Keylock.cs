using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// Loads levelToLoad once the button presses match a code fetched from the server at start. A
/// button code of -1 resets the entry.
/// </summary>
public class Keylock : MonoBehaviour
{
	public string levelToLoad;
	public int[] storedCode;
	public bool bypassCode;

	int[] enteredCode;
	int index = 0;

	string secretKey = "SECRET_KEY";

	string urlToAccess = "http://promo.example/promo/access.php";
	string prefix = "PREFIX_XX";
	string suffix = "SUFFIX_XX";

	static string privateIV = "IV_PLACEHOLDER00";

	void Awake()
	{
	}

	void Start()
	{
		string keyword = "KEYWORD_XXXXXX";
		// secretKey holds the full key only after Start has run.
		secretKey = prefix + keyword + suffix;

		StartCoroutine(_SendQueryForPasscode());	
	}

	IEnumerator _SendQueryForPasscode()
	{
		WWWForm form = new WWWForm();

		// The payload is a random five-digit number, ":ww:" and the device id, so the ciphertext
		// changes between requests.
		string sendData = UnityEngine.Random.Range(10000, 99999) + ":ww:" + SystemInfo.deviceUniqueIdentifier;
		string encryptedSend = EncryptString(sendData, secretKey);
		form.AddField("payload", encryptedSend);
		form.AddField("device", "android");

		WWW download = new WWW (urlToAccess, form);

		yield return download;

		if (download.error != null)
			yield break;

		// The reply is read as comma-separated integers. A non-integer entry throws and stops the
		// coroutine before enteredCode is created, so ButtonClick keeps ignoring input.
		if (download.text.Length > 1)
		{
			string sData = DecryptString(download.text, secretKey);

			char[] delimiterChars = {','};
		    string[] parseWords = sData.Split(delimiterChars);
			storedCode = new int[parseWords.Length];
			for (int i = 0; i < parseWords.Length; ++i)
			{
				storedCode[i] = System.Int32.Parse(parseWords[i]);
			}
			
			// The entry buffer matches the code length. Until it exists, ButtonClick only handles
			// the reset code.
			enteredCode = new int[storedCode.Length];
		}
	}

	void ButtonClick(int code)
	{	
		if (code == -1)
		{
			index = 0;
			gameObject.BroadcastMessage("ResetButton");
			return;
		}
		if (null == storedCode || storedCode.Length == 0)
			return;
		if (null == enteredCode || enteredCode.Length <= 0)
			return;


		// index returns to 0 after a reset or a full wrong entry, so it stays below
		// enteredCode.Length.
		enteredCode[index++] = code;

		if (index == enteredCode.Length)
		{
			int i = 0;
			for (; i < enteredCode.Length; i++)
			{
				if (storedCode[i] != enteredCode[i])
					break;
			}
			if (i == enteredCode.Length)
			{
				// A full match hides the keypad before the level change.
				gameObject.SetActiveRecursively (false);
				Application.LoadLevel (levelToLoad);					
			}
			else
			{
				index = 0;
			}
		}
	}

	#region Encryption Details
	
	private static string EncryptString(string plainText, string sharedSecret)
	{
		if (String.IsNullOrEmpty(plainText))
			throw new ArgumentNullException("plainText");
		if (String.IsNullOrEmpty(sharedSecret))
			throw new ArgumentNullException("sharedSecret");
		
		string outStr = null;                       // Encrypted string to return
		RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.
		
		try
		{
			// generate the key from the shared secret
			byte[] keyBytes = Encoding.Default.GetBytes(sharedSecret);
			// Both methods use the same fixed IV. Encoding.Default makes byte counts depend on the
			// platform. The secret's bytes must form a legal AES key length, and the IV bytes must
			// be 16, or the setters throw.
			byte[] keyData = Encoding.Default.GetBytes(privateIV);
			
			// Create a RijndaelManaged object
			aesAlg = new RijndaelManaged();
			aesAlg.KeySize = 128;
			aesAlg.Key = keyBytes;
			aesAlg.IV = keyData;
			
			// Create an encryptor to perform the stream transform.
			ICryptoTransform encryptor = aesAlg.CreateEncryptor(keyBytes, keyData);
			
			// Create the streams used for encryption.
			using (MemoryStream msEncrypt = new MemoryStream())
			{
				using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
				{
					using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
					{
						//Write all data to the stream.
						swEncrypt.Write(plainText);
					}
				}
				// Return the encrypted bytes from the memory stream.
				outStr = Convert.ToBase64String(msEncrypt.ToArray());
			}
		}
		finally
		{
			// Clear the RijndaelManaged object.
			if (aesAlg != null)
				aesAlg.Clear();
		}
		
		// Return the encrypted bytes from the memory stream.
		return outStr;
	}
	
	/// <summary>
	/// Decrypt the given string.  Assumes the string was encrypted using EncryptString, using an identical share secret.
	/// </summary>
	/// <param name="cipherText">The text to decrypt.</param>
	/// <param name="sharedSecret">A password used to generate a byte array for use with the Rijndael algorithm.</param>
	private static string DecryptString(string cipherText, string sharedSecret)
	{
		if (string.IsNullOrEmpty(cipherText))
			throw new ArgumentNullException("cipherText");
		if (string.IsNullOrEmpty(sharedSecret))
			throw new ArgumentNullException("sharedSecret");
		
		// Declare the RijndaelManaged object used to decrypt the data.
		RijndaelManaged aesAlg = null;
		
		// Declare the string used to hold the decrypted text.
		string plaintext = null;
		
		try
		{
			// generate the key from the shared secret
			byte[] keyBytes = Encoding.Default.GetBytes(sharedSecret);
			byte[] keyData = Encoding.Default.GetBytes(privateIV);
			
			// Create a RijndaelManaged object
			aesAlg = new RijndaelManaged();
			aesAlg.KeySize = 128;
			aesAlg.Key = keyBytes;
			aesAlg.IV = keyData;
			
			// Create a decryptor to perform the stream transform.
			ICryptoTransform decryptor = aesAlg.CreateDecryptor(keyBytes, keyData);
			
			// The decryptor should be used in a memory stream opened on the encrypted bytes.
			byte[] bytes = Convert.FromBase64String(cipherText);
			using (MemoryStream msDecrypt = new MemoryStream(bytes))
			{
				using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
				{
					using (StreamReader srDecrypt = new StreamReader(csDecrypt))
					{
						// Read the decrypted bytes from the decrypting stream and place them in a string.
						plaintext = srDecrypt.ReadToEnd();
					}
				}
			}
		}
		finally
		{
			// Clear the RijndaelManaged object.
			if (aesAlg != null)
				aesAlg.Clear();
		}
		
		return plaintext;
	}
	
	#endregion
}
