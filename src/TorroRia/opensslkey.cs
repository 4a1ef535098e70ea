using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices; 

namespace TorroRia 
{
	// C/C++ struct CERT_NAME_BLOB in wincrypt.h

	[StructLayoutAttribute(LayoutKind.Sequential)] 
	public struct  CERT_NAME_BLOB
	{
		/// <summary>
		/// Sequential layout keeps field order matching the native struct, so fields must not be
		/// reordered.
		/// </summary>
		public int   cbData;   			//DWORD
		public IntPtr  pbData;	    	//BYTE *
	}

	// C/C++ struct CRYPT_KEY_PROV_INFO in wincrypt.h

	[StructLayoutAttribute(LayoutKind.Sequential)]	
	public struct CRYPT_KEY_PROV_INFO
	{
		/// <summary>
		/// Marshalled as null-terminated UTF-16 string pointers.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwszContainerName;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwszProvName;

		public uint   	dwProvType; //DWORD
		public uint		dwFlags; //DWORD
		public uint		cProvParam; //DWORD
		public IntPtr			rgProvParam; //PCRYPT_KEY_PROV_PARAM 

		public uint   	dwKeySpec;	// DWORD

	}

	public class opensslkey
	{
		const string pemHeader = "-----BEGIN RSA PRIVATE KEY-----";
		const string pemFooter = "-----END RSA PRIVATE KEY-----";

		/// <summary>
		/// Decrypts the Base64 password data of a Windows instance with the PEM RSA private key of
		/// its key pair (PKCS#1 v1.5 padding).
		/// </summary>
		public static string GetImagePassword(string keyPrivate, string passwordData)
		{
			string pem = keyPrivate.Trim();
			if (!pem.StartsWith(pemHeader) || !pem.EndsWith(pemFooter))
				throw new CryptographicException("The private key is not a PEM RSA private key");
			// Base64 decoding skips the line breaks, \n or \r\n alike
			byte[] der = Convert.FromBase64String(pem.Substring(pemHeader.Length, pem.Length - pemHeader.Length - pemFooter.Length));

			// PKCS#1 RSAPrivateKey: SEQUENCE { version, n, e, d, p, q, dp, dq, qinv }
			int pos = 0;
			byte[] body = ReadDer(der, ref pos, 0x30);
			pos = 0;
			ReadInteger(body, ref pos, 0);
			RSAParameters key = new RSAParameters();
			key.Modulus = ReadInteger(body, ref pos, 0);
			int half = (key.Modulus.Length + 1) / 2;
			key.Exponent = ReadInteger(body, ref pos, 0);
			key.D = ReadInteger(body, ref pos, key.Modulus.Length);
			key.P = ReadInteger(body, ref pos, half);
			key.Q = ReadInteger(body, ref pos, half);
			key.DP = ReadInteger(body, ref pos, half);
			key.DQ = ReadInteger(body, ref pos, half);
			key.InverseQ = ReadInteger(body, ref pos, half);

			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.ImportParameters(key);
				return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(passwordData), false));
			}
		}

		// Reads the DER element at pos, which must have the given tag, and returns its content
		private static byte[] ReadDer(byte[] der, ref int pos, byte tag)
		{
			if (der[pos++] != tag)
				throw new CryptographicException("The private key is not a PKCS#1 RSA private key");
			int length = der[pos++];
			if (length > 0x80)
			{
				int count = length - 0x80;
				for (length = 0; count > 0; count--)
					length = (length << 8) | der[pos++];
			}
			byte[] content = new byte[length];
			Array.Copy(der, pos, content, 0, length);
			pos += length;
			return content;
		}

		// Reads a DER INTEGER as an unsigned big-endian number of size bytes (0: as long as it needs)
		private static byte[] ReadInteger(byte[] der, ref int pos, int size)
		{
			byte[] value = ReadDer(der, ref pos, 0x02);
			int skip = 0;
			while (skip < value.Length - 1 && value[skip] == 0)
				skip++;
			byte[] number = new byte[size == 0 ? value.Length - skip : size];
			Array.Copy(value, skip, number, number.Length - (value.Length - skip), value.Length - skip);
			return number;
		}
	}
}
