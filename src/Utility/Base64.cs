using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Utility {
	#region [..Class: Base64] ---------------------------------

	/// <summary>
	/// A base64 utility class 
	/// </summary>
	/// <remarks>
	/// Uses Microsofts Crypto objects to convert to and from base64.
	/// </remarks>
	internal sealed class Base64 {
		#region [..Public & Protected Members] --------------------

		#region [..Method: ToBase64] --------------------------
		/// <summary>
		/// Encodes a string in base 64
		/// </summary>
		/// <param name="Source">The string to encode</param>
		internal static string ToBase64(string Source) {
			// Used to identify the end of the actual data in the result byte array (which could contain null bytes)
			int nResultLength = 0; 
			
			// converts the Source string to a byte array.
			byte[] bytIn = Encoding.ASCII.GetBytes(Source);
			// Characters outside ASCII were already turned into '?' by GetBytes above, so they are
			// encoded as '?'.
			MemoryStream msOut = new MemoryStream();

			ToBase64Transform oTransform = new ToBase64Transform();
			// In Write mode the CryptoStream pushes bytes through the transform into msOut; the
			// last partial group only arrives on FlushFinalBlock.
			CryptoStream oStream = new CryptoStream(msOut, oTransform, CryptoStreamMode.Write);
			oStream.Write(bytIn, 0, bytIn.Length);
			// Emits the trailing 1 or 2 input bytes with '=' padding. For example, 4 bytes give 8
			// characters ending in "==", and without this flush only the first 4 characters would
			// be written.
			oStream.FlushFinalBlock();

			// Gets the Base64 encoded array.
			byte[] bytOut = msOut.GetBuffer(); // also can use msOut.ToArray()
		
			// This is to loop through the result array and count how many valid data bytes we have
			// Because the flushed final block fills the buffer, any extra bytes are null
			foreach (byte bytResult in bytOut) {
				// Base64 output never contains a zero byte, so the first zero marks the end of the
				// written data in GetBuffer's array, which can be longer than msOut.Length.
				if (bytResult == 0) break;
				nResultLength++;
			}
			
			// Returns the result string.
			return Encoding.ASCII.GetString(bytOut, 0, nResultLength);
		}

		/// <summary>
		/// Converts a byte array to a base64 string
		/// </summary>
		internal static string ToBase64(byte[] bytIn, int bytInLength) {
			// Used to identify the end of the actual data in the result byte array (which could contain null bytes)
			int nResultLength = 0; 
			
			// Converts the byte array to a memorystream.
			MemoryStream msOut = new MemoryStream();

			// Converts from ASCII to Base64.
			ToBase64Transform oTransform = new ToBase64Transform();
			CryptoStream oStream = new CryptoStream(msOut , oTransform, CryptoStreamMode.Write);
			// Only the first bytInLength bytes are encoded, so it must not exceed bytIn.Length. A
			// length of 0 gives "".
			oStream.Write(bytIn, 0, bytInLength);
			oStream.FlushFinalBlock();

			// Gets the Base64 encoded array.
			byte[] bytOut = msOut.GetBuffer(); // also can use msOut.ToArray()

			// This is to loop through the result array and count how many valid data bytes we have
			// Because the flushed final block fills the buffer, any extra bytes are null
			foreach (byte bytResult in bytOut) {
				if (bytResult == 0) break;
				nResultLength++;
			}
			
			// Returns the result string.
			return Encoding.ASCII.GetString(bytOut, 0, nResultLength);
		}

		/// <summary>
		/// Converts a byte array to a base64 string
		/// </summary>
		internal static string ToBase64(byte[] bytIn) {
			// Returns the result string.
			return ToBase64(bytIn, bytIn.Length);
		}
		#endregion [..Method: ToBase64]

		#region [..Method: FromBase64] ------------------------
		/// <summary>
		/// Decodes a based64 encoded string
		/// </summary>
		/// <param name="Source">Base64 encoded string to decode</param>
		public static string FromBase64(string Source, bool bNothing) {

			// converts the Source string to a byte array.
			byte[] bytIn = Encoding.ASCII.GetBytes(Source);
			MemoryStream msOut = new MemoryStream();

			// Converts from Base64 to a string.
			FromBase64Transform oTransform = new FromBase64Transform();
			
			CryptoStream oStream = new CryptoStream(msOut, oTransform, CryptoStreamMode.Write);

			// Callers see a plain Exception carrying only the FormatException message, not the
			// FormatException type.
			try {
				oStream.Write(bytIn, 0, bytIn.Length);
			    oStream.FlushFinalBlock();
			} catch (System.FormatException oEx) {
				// An invalid Base64 string stops the write
				// or the final flush with a format exception
				throw new Exception(oEx.Message);
			}
			
			// Gets the Ascii encoded array, only the bytes written.
			byte[] bytOut = msOut.ToArray();

			// Returns the result string.
			return Encoding.ASCII.GetString(bytOut, 0, bytOut.Length);
		}

		/// <summary>
		/// Decodes a based64 encoded string
		/// </summary>
		/// <param name="Source">Base64 encoded string to decode</param>
		/// <param name="nLength">A RET variable, tells you how long the actual bytes is</param>
		public static byte[] FromBase64(string Source, out int nLength) {
			// Initialize the output Length
			// This allows us to specify how long the 
			// data is (since it may contain many nulls
			// not legal returning as a string)
			nLength = 0;
			
			// converts the Source string to a byte array.
			byte[] bytIn	= Encoding.ASCII.GetBytes(Source);
			MemoryStream msOut = new MemoryStream();

			// Converts from Base64 to a Ascii array.
			FromBase64Transform oTransform = new FromBase64Transform();
			CryptoStream oStream = new CryptoStream(msOut, oTransform, CryptoStreamMode.Write);
			try {
				oStream.Write(bytIn, 0, bytIn.Length);
				oStream.FlushFinalBlock();
			} catch (System.FormatException oEx) {
				// An invalid Base64 string stops the write
				// or the final flush with a format exception
				throw new Exception(oEx.Message);
			}
			
			// Gets the Ascii encoded array.
			byte[] bytOut = msOut.GetBuffer(); // also can use msOut.ToArray()

			// We now have the base64 string decoded and stored in bytOut 
			// however, it is possible that some of the bits will be NULL 
			// (for instance, a jpeg) so the true final length of the data
			// is the number of bytes written, not found by looking for NULLs.

			// Conver the base64 string to a byte array
			byte[] bytBase64 = Convert.FromBase64String(Source);
			
			// GetBuffer can return more bytes than were written, so callers must use only the
			// first nLength bytes of the returned array.
			nLength = (int)msOut.Length;

			// Return the bytes
			return bytOut;
		}

		#endregion [..Method: FromBase64]

		#endregion [..Public & Protected Members]

	}
	#endregion [..Class: Base64] ------------------------------
}
