using System;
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
}
