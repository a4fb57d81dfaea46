using System;
using System.IO;

namespace Utility {
	/// <summary>
	/// A general utility class for File System and File operations
	/// </summary>
	internal sealed class FileUtil {
		#region [..Public Methods] ------------------------------

		#region [..Method: CreateFileStream] ----------------------
		/// <summary>
		/// Creates a FileStream and StreamWriter Object for file access
		/// </summary>
		internal static void CreateFileStream(string sPathname, bool bAppend, bool bAutoFlush, 
											  out FileStream oFileStream, out StreamWriter oStreamWriter) {
			// Both outputs stay null when sPathname is null, and no file is touched.
			oFileStream = null;
			oStreamWriter = null;

			if (sPathname != null) {
				// Not sure if we it is a quirk or bug, but if we dont seek to the end
				// Of the file when appending the last record isnt shown
				if (bAppend == true) {
					oFileStream = 
						new FileStream(sPathname, FileMode.Append, FileAccess.Write, FileShare.Read);
					oFileStream.Seek(0, SeekOrigin.End);
				} else {
					// Create truncates an existing file to zero length. FileShare.Read lets others
					// read the file but not write it while it is open.
					oFileStream = 
						new FileStream(sPathname, FileMode.Create, FileAccess.Write, FileShare.Read);
				}
				
				// StreamWriter defaults to UTF-8 without a byte order mark.
				oStreamWriter = new StreamWriter(oFileStream);

				// Enable disk flushing after writes if requested
				oStreamWriter.AutoFlush = bAutoFlush;
			}
		}
		#endregion [..Method: CreateFileStream]
		#region [..Method: CreateReadStream] ----------------------
		/// <summary>
		/// Creates a FileStream and StreamReader Object for file access
		/// </summary>
		internal static void CreateReadStream(string sPathname, out FileStream oFileStream, out StreamReader oStreamReader) {
			oFileStream = null;
			oStreamReader = null;

			if (sPathname != null) {
				oFileStream = 
					new FileStream(sPathname, FileMode.Open, FileAccess.Read, FileShare.Read);
				
				oStreamReader = new StreamReader(oFileStream);
			}
		}
		#endregion [..Method: CreateReadStream]
		#region [..Method: CreateBinaryStream] ---------------------
		/// <summary>
		/// Creates a binary FileStream and BinaryWriter Object for file access
		/// </summary>
		internal static void CreateBinaryStream(string sPathname, bool bAppend,
											  out FileStream oFileStream, out BinaryWriter oBinaryWriter) {
			oFileStream = null;
			oBinaryWriter = null;

			if (sPathname != null) {
				// Not sure if we it is a quirk or bug, but if we dont seek to the end
				// Of the file when appending the last record isnt shown
				if (bAppend == true) {
					oFileStream = 
						new FileStream(sPathname, FileMode.Append, FileAccess.Write, FileShare.Read);
					oFileStream.Seek(0, SeekOrigin.End);
				} else {
					// Unlike the text version, a fresh file is opened ReadWrite, while append mode
					// allows Write only.
					oFileStream = 
						new FileStream(sPathname, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
				}		
				oBinaryWriter = new BinaryWriter(oFileStream);
			}
		}
		#endregion [..Method: CreateBinaryStream]
		#region [..Method: StringToFile] --------------------------
		/// <summary>
		/// Writes a string to a file
		/// </summary>
		internal static void StringToFile(string sPathname, string sBuffer) {

			FileStream oFileStream;
			StreamWriter oStreamWriter;
			
			// Not appending, so an existing file at sPathname is replaced.
			CreateFileStream(sPathname, false, true, out oFileStream, out oStreamWriter);
			
			oStreamWriter.Write(sBuffer);
			
			// The writer is closed first so its buffered text reaches the stream before the stream
			// closes.
			oStreamWriter.Close();
			oFileStream.Close();
		}
		#endregion [..Method: StringToFile]
		#region [..Method: FileToString] --------------------------
		/// <summary>
		/// Reads a file to a string var
		/// </summary>
		internal static string FileToString(string sPathname) {
			FileStream oFileStream;
			StreamReader oStreamReader;
			
			// sPathname must not be null, or the reader stays null and ReadToEnd below throws.
			CreateReadStream(sPathname, out oFileStream, out oStreamReader);

			string sBuffer = oStreamReader.ReadToEnd();

			oStreamReader.Close();
			oFileStream.Close();
			return sBuffer;
		}
		#endregion [..Method: FileToString]
		#region [..Method: GetTempFilename] -----------------------
		/// <summary>
		/// Returns a unique temporary fptr
		/// </summary>
		/// <param name="sPrefix">The prefix to the filename</param>
		/// <param name="sDirectory">The directory to use</param>
		/// <param name="sExtension">The extensions of the file</param>
		/// <remarks>This function is slightly unsafe, but will 95% of time work.
		/// Sometimes a duplicate fptr will be created and it is possible
		/// to overwrite that file.  use with that in mind.</remarks>
		internal static string GetTempFilename(string sPrefix, string sDirectory, string sExtension) {
			// Get a random object
			Random oRandom = new Random();
			// A new Random per call is seeded from the clock, so rapid calls can draw the same
			// numbers. Only the File.Exists loop keeps names apart.
			return GetTempFilename(sPrefix, sDirectory, sExtension, oRandom);
		}

		/// <summary>
		/// Returns a unique temporary fptr
		/// </summary>
		/// <param name="sPrefix">The prefix to the filename</param>
		/// <param name="sDirectory">The directory to use</param>
		/// <param name="sExtension">The extensions of the file</param>
		/// <param name="oRandomObject">The random object</param>
		/// <remarks>This function is slightly unsafe, but will 95% of time work.
		/// Sometimes a duplicate fptr will be created and it is possible
		/// to overwrite that file.  use with that in mind.</remarks>
		internal static string GetTempFilename(string sPrefix, string sDirectory, string sExtension, 
											   Random oRandomObject) {
			string sFileName;

			// Get the current date
			DateTime oDate = DateTime.Now;

			// Get the random object
			if (oRandomObject == null)
				oRandomObject = new Random();
			
			// Create the time string
			string sTime = string.Format("{0}{1}{2}", 
				oDate.Hour, oDate.Minute, oDate.Millisecond);

			// Create a random fptr
			do {
				// The time fields are unpadded and seconds are omitted. Prefix "tmp" at 10:05 and
				// 30 ms with Next() 12345 and extension "txt" gives "tmp1053012345.txt". No file
				// is created, so the name is only free at the moment it is checked.
				sFileName = Path.Combine(sDirectory,
					string.Format("{0}{1}{2}.{3}", 
								sPrefix, sTime, 
								oRandomObject.Next().ToString(), sExtension));
			} while (File.Exists(sFileName) == true); // While we exist, keep creating

			// Return the file name
			return sFileName;
		}
		#endregion [..Method: GetTempFilename]

		#endregion [..Public Methods]
	}
}
