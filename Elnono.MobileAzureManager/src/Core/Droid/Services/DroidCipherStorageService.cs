/*
 * Stores byte values in a private SharedPreferences file, encrypted with an RSA key pair kept in
 * the Android key store. The constructor generates the key pair under a fixed alias if the alias
 * has no entry yet, then opens the preferences file. A save encrypts with the certificate's public
 * key and stores the result as Base64, and a load reverses this with the private key. Each
 * encryption or decryption reads the key store entry again. Loading a key that was never saved
 * returns null, and removing it does nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Security;
using Elnono.MobileAzureManager.Core.Services;
using Javax.Crypto;
using Java.Security;
using Java.Security.Spec;

using Javax.Security.Auth.X500;
using Java.Math;
using Java.IO;
using Java.Util;

namespace Elnono.MobileAzureManager.Core.Droid.Services
{
	/// <summary>
	/// Service for storing encrypted string values on the device
	/// </summary>
	public class DroidCipherStorageService : ICipherStorageService
	{
		/// <summary>
		/// The key pair is generated and looked up under this alias. If it changed, a new pair
		/// would be generated and values saved earlier could no longer be decrypted.
		/// </summary>
		private const string CertificateKeyStoreAlias = "SecureDataApp";
		const string SettingsFile = "pin.dat";

		readonly ISharedPreferences _preferences;

		/// <summary>
		/// Creates a new instance
		/// </summary>
		public DroidCipherStorageService()
		{
			// This must run before any save or load, because Cipher uses the key store entry
			// without checking it for null.
			InitializeCertificate();
			_preferences = Application.Context.GetSharedPreferences(SettingsFile, Android.Content.FileCreationMode.Private);
		}

		/// <inheritdoc />
		public Task SaveValueAsync(string key, byte[] value)
		{
			ISharedPreferencesEditor editor = _preferences.Edit();
			string encryptedString = Encrypt(value);
			editor.PutString(key, encryptedString);
			// Apply updates the in-memory preferences immediately and writes to disk in the
			// background, so a LoadValueAsync that follows already sees the value.
			editor.Apply();
			return Task.FromResult<string>(null);
		}

		/// <inheritdoc />
		public async Task RemoveValueAsync(string key)
		{
			if (!_preferences.Contains(key))
			{
				return;
			}

			ISharedPreferencesEditor editor = _preferences.Edit();
			editor.Remove(key);
			editor.Apply();
		}

		/// <inheritdoc />
		public Task<byte[]> LoadValueAsync(string key)
		{
			// The null default lets an absent key be told apart from a stored value.
			var encryptedString = _preferences.GetString(key, null);
			if (encryptedString == null)
			{
				return Task.FromResult<byte[]>(null);
			}

			byte[] decryptedBytes = Decrypt(encryptedString);
			return Task.FromResult(decryptedBytes);
		}

		string Encrypt(byte[] plainTextBytes)
		{
			byte[] encryptedBytes = Cipher(plainTextBytes, CipherMode.Encrypt);
			return System.Convert.ToBase64String(encryptedBytes);
		}

		byte[] Decrypt(string encryptedText)
		{
			byte[] encryptedBytes = System.Convert.FromBase64String(encryptedText);
			byte[] decryptedBytes = Cipher(encryptedBytes, CipherMode.Decrypt);
			return decryptedBytes;
		}

		byte[] Cipher(byte[] cipherBytes, CipherMode cipherMode)
		{
			// Encryption uses the public key from the self-signed certificate, and decryption uses
			// the matching private key.
			var privateKeyEntry = GetPrivateKey();
			IKey key = privateKeyEntry.Certificate.PublicKey;
			if (cipherMode == CipherMode.Decrypt)
			{
				key = privateKeyEntry.PrivateKey;
			}

			// RSA with PKCS#1 padding handles a limited amount of input per DoFinal call, which is
			// why the input is cut into slices below.
			var cipher = Javax.Crypto.Cipher.GetInstance("RSA/ECB/PKCS1Padding", "AndroidOpenSSL");
			cipher.Init(cipherMode, key);

			int inputOffset = 0; //Start at the beginning
			int inputLength = cipherBytes.Length; //Slice the whole byte array
			int blockSize = cipher.BlockSize;

			List<byte> outputBytes = new List<byte>();
			// Each slice of at most blockSize bytes goes through DoFinal, and the outputs are
			// joined in order. For example, with a block size of 100 and 250 input bytes, the
			// slices start at 0, 100 and 200, with lengths 100, 100 and 50. An empty input gives
			// an empty output.
			while (inputOffset < cipherBytes.Length)
			{
				int length = System.Math.Min(blockSize, inputLength - inputOffset);
				outputBytes.AddRange(cipher.DoFinal(cipherBytes, inputOffset, length));
				inputOffset += cipher.BlockSize;
			}

			return outputBytes.ToArray();
		}

		void InitializeCertificate()
		{
			// Returns early when the alias already holds a key pair, so values saved in earlier
			// runs can still be read.
			if (GetPrivateKey() != null)
				return;

			// The self-signed certificate is valid from now until one year from now.
			var start = Calendar.GetInstance(Java.Util.TimeZone.Default);
			var end = Calendar.GetInstance(Java.Util.TimeZone.Default);
			end.Add(CalendarField.Year, 1);
			var spec = new KeyPairGeneratorSpec.Builder(Application.Context)
				.SetAlias(CertificateKeyStoreAlias)
				.SetSubject(new X500Principal(string.Format("CN={0}, OU={1}", "AppFactory", Application.Context.PackageName)))
				.SetSerialNumber(BigInteger.One)
				.SetStartDate(start.Time)
				.SetEndDate(end.Time)
				.Build();

			var keyPairGenerator = KeyPairGenerator.GetInstance("RSA", "AndroidKeyStore");
			keyPairGenerator.Initialize(spec);
			// The returned pair is not kept, because GetPrivateKey reads the stored entry back
			// from the key store by its alias.
			keyPairGenerator.GenerateKeyPair();
		}

		KeyStore.PrivateKeyEntry GetPrivateKey()
		{
			var store = KeyStore.GetInstance("AndroidKeyStore");
			// Load(null) must run before the AndroidKeyStore can be queried. GetEntry returns null
			// when the alias has no entry, and InitializeCertificate uses that as its existence
			// test.
			store.Load(null);
			KeyStore.PrivateKeyEntry privateKeyEntry = (KeyStore.PrivateKeyEntry)store.GetEntry(CertificateKeyStoreAlias, null);
			return privateKeyEntry;
		}
	}
}
