using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES-256-CBC (PKCS7) encryption of the data sent to and received from the web server and of the save file.
/// Key: SHA-256 of the shared secret. IV: the ASCII bytes of a 16 character string, sent along with each request.
/// Cipher text is Base64.
/// </summary>
public class SolvaraAES
{
	private const string SECRET = "SolvaraGamesSecretKey";
	private const string DEFAULT_IV = "SolvaraDefaultIV";
	private const string IV_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

	private static SolvaraAES _instance;

	private readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes(SECRET));

	public static SolvaraAES Instance
	{
		get
		{
			if (_instance == null)
				_instance = new SolvaraAES();
			return _instance;
		}
	}

	/// <summary>
	/// A new random IV string of 16 alphanumeric characters.
	/// </summary>
	public string GenerateEncryptionVectorString()
	{
		char[] iv = new char[16];
		for (int i = 0; i < iv.Length; i++)
			iv[i] = IV_CHARS[RandomNumberGenerator.GetInt32(IV_CHARS.Length)];
		return new string(iv);
	}

	public string Encrypt(string plainText)
	{
		return Encrypt(plainText, DEFAULT_IV);
	}

	public string Encrypt(string plainText, string iv)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = _key;
			return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), Encoding.ASCII.GetBytes(iv), PaddingMode.PKCS7));
		}
	}

	public string Decrypt(string cipherText)
	{
		return Decrypt(cipherText, DEFAULT_IV);
	}

	public string Decrypt(string cipherText, string iv)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = _key;
			return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipherText), Encoding.ASCII.GetBytes(iv), PaddingMode.PKCS7));
		}
	}
}
