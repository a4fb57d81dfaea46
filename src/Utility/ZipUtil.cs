using System.IO;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip;

namespace Utility {
	/// <summary>
	/// A utility class, which allows for operations on file compression
	/// </summary>
	internal sealed class ZipUtil {

		#region [..Method: ZipFile] -------------------------------
		/// <summary>
		/// Compressed a specified file using the applicationwide zip settings
		/// </summary>
		/// <param name="FileToZip">File to compress</param>
		/// <param name="ZippedFile">Compressed file</param>
		/// <param name="CompressionLevel">Compressionsettings</param>
		/// <param name="BlockSize">Number of bytes to compress at a time</param>
		public static void ZipFile(string FileToZip, string ZippedFile, int CompressionLevel, int BlockSize) {
			// Checked before File.Create so a missing source leaves no zip behind.
			if (!System.IO.File.Exists(FileToZip)) {
				throw new FileNotFoundException("The specified file " + FileToZip + " could not be found. Zipping aborderd");
			}

			FileStream StreamToZip = new FileStream(FileToZip, FileMode.Open, FileAccess.Read);
			FileStream ZipFile = File.Create(ZippedFile);

			ZipOutputStream ZipStream = new ZipOutputStream(ZipFile);

			ZipEntry ZipEntry = new ZipEntry(Path.GetFileName(FileToZip));
			ZipStream.PutNextEntry(ZipEntry);
			// The level is passed straight through; SharpZipLib accepts 0 (store) to 9.
			ZipStream.SetLevel(CompressionLevel);

			// BlockSize must be positive. It sets only the chunk size, not the result.
			byte[] buffer = new byte[BlockSize];

			// An empty source reads 0 and the loop is skipped, giving an empty entry.
			int sizeRead = StreamToZip.Read(buffer, 0, buffer.Length);
			ZipStream.Write(buffer, 0, sizeRead);
			try {
				// For 10000 bytes with BlockSize 4096 the reads return 4096, 4096 and 1808.
				while (sizeRead < StreamToZip.Length) {
					int sizeRead2 = StreamToZip.Read(buffer, 0, buffer.Length);
					ZipStream.Write(buffer, 0, sizeRead2);
					sizeRead += sizeRead2;
				}
			} catch (System.Exception ex) {
				throw ex;
			}

			// Finish writes the zip directory, and Close also closes ZipFile.
			ZipStream.Finish();
			ZipStream.Close();
			StreamToZip.Close();
		}
		#endregion [..Method: ZipFile]

		#region [..Method: ZipFiles] -------------------------------
		/// <summary>
		/// Compressed a hashtable of file using the applicationwide zip settings
		/// </summary>
		/// <param name="oFiles">Files to compress (the keys are the pathnames)</param>
		/// <param name="ZippedFile">Compressed file</param>
		/// <param name="CompressionLevel">Compressionsettings</param>
		/// <param name="BlockSize">Number of bytes to compress at a time</param>
		public static void ZipFiles(HashtableEx oFiles, string ZippedFile, int CompressionLevel, int BlockSize) {
			string sKeyFileName = null;

			// Created before any source is checked. A missing file closes the zip and throws,
			// leaving the zip written so far on disk.
			FileStream ZipFile = File.Create(ZippedFile);

			ZipOutputStream ZipStream = new ZipOutputStream(ZipFile);
			FileStream StreamToZip = null;

			IDictionaryEnumerator oEnumerator = oFiles.GetEnumerator();
			while (oEnumerator.MoveNext()) {
				// Only keys are used, as paths; the hashtable values are ignored.
				sKeyFileName = oEnumerator.Key.ToString();
				if (File.Exists(sKeyFileName) == false) {
					ZipStream.Close();
					throw new FileNotFoundException("The specified file " + sKeyFileName + " could not be found.");
				}

				StreamToZip = new FileStream(sKeyFileName, FileMode.Open, FileAccess.Read);
				// Entries are named by file name only, so two keys with the same name in different
				// folders give two entries of the same name.
				ZipEntry ZipEntry = new ZipEntry(Path.GetFileName(sKeyFileName));
				ZipStream.PutNextEntry(ZipEntry);
				ZipStream.SetLevel(CompressionLevel);

				byte[] buffer = new byte[BlockSize];

				int sizeRead = StreamToZip.Read(buffer, 0, buffer.Length);
				ZipStream.Write(buffer, 0, sizeRead);
				try {
					while (sizeRead < StreamToZip.Length) {
						int sizeRead2 = StreamToZip.Read(buffer, 0, buffer.Length);
						ZipStream.Write(buffer, 0, sizeRead2);
						sizeRead += sizeRead2;
					}
				} catch (System.Exception ex) {
					throw ex;
				}
				StreamToZip.Close();
			}
			ZipStream.Finish();
			ZipStream.Close();
		}
		#endregion [..Method: ZipFiles]
	}
}
