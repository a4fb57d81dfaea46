/*
 * Checks the Utility helpers by their observable results: Base64 encoding and decoding, zips read
 * back with System.IO.Compression, Util's file and in-memory logs, error and exception capture,
 * time-span formatting, HashtableEx.DeepCopy, FileUtil's streams and temp names, and ShellExecute.
 * xUnit builds a new instance for each test, so each test gets its own fresh temporary
 * subdirectory.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Utility;
using Xunit;

namespace MailCore.Tests {
	public class UtilityTests {
		private readonly string m_sDirectory = Directory.CreateTempSubdirectory().FullName;

		[Fact]
		public void Base64EncodesAndDecodesTextAndBytes() {
			byte[] bytData = { 0xFF, 0, 0, 1, 0 };
			// "hello" is 5 bytes; the second group of 3 is short by one byte, so the Base64 ends
			// in one "=".
			Assert.Equal("aGVsbG8=", Base64.ToBase64("hello"));
			Assert.Equal(Convert.ToBase64String(bytData), Base64.ToBase64(bytData));
			Assert.Equal("hello", Base64.FromBase64("aGVsbG8=", false));
			// The out length gives how many bytes of the returned buffer were decoded, so only
			// that many are compared.
			byte[] bytOut = Base64.FromBase64("aGVsbG8=", out int nLength);
			Assert.Equal("hello", Encoding.ASCII.GetString(bytOut, 0, nLength));
			bytOut = Base64.FromBase64(Convert.ToBase64String(bytData), out nLength);
			Assert.Equal(bytData, bytOut.Take(nLength));
		}

		[Fact]
		public void Base64ThrowsOnInvalidInput() {
			// A "!" is outside the Base64 alphabet; Assert.Throws requires the exact type
			// Exception from both overloads.
			Assert.Throws<Exception>(() => Base64.FromBase64("aGVs!G8=", false));
			Assert.Throws<Exception>(() => Base64.FromBase64("aGVs!G8=", out int nLength));
		}

		[Fact]
		public void ZipsUnzipToTheSameBytes() {
			string sFirst = Path.Combine(m_sDirectory, "a.txt"), sSecond = Path.Combine(m_sDirectory, "b.bin");
			byte[] bytFirst = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("mail ", 100)));
			// 300 bytes cycle through 0 to 255 and then 0 to 43.
			byte[] bytSecond = Enumerable.Range(0, 300).Select(n => (byte)n).ToArray();
			File.WriteAllBytes(sFirst, bytFirst);
			File.WriteAllBytes(sSecond, bytSecond);

			ZipUtil.ZipFile(sFirst, Path.Combine(m_sDirectory, "one.zip"), 6, 64);
			ZipUtil.ZipFiles(new HashtableEx { { sFirst, null }, { sSecond, null } }, Path.Combine(m_sDirectory, "two.zip"), 9, 64);

			using (ZipArchive oZip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(m_sDirectory, "one.zip"))) {
				// Entries are named by file name only, without the directory.
				Assert.Equal("a.txt", oZip.Entries.Single().FullName);
				Assert.Equal(bytFirst, Unzip(oZip.Entries.Single()));
			}
			using (ZipArchive oZip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(m_sDirectory, "two.zip"))) {
				Assert.Equal(2, oZip.Entries.Count);
				Assert.Equal(bytFirst, Unzip(oZip.GetEntry("a.txt")));
				Assert.Equal(bytSecond, Unzip(oZip.GetEntry("b.bin")));
			}
		}

		/// <summary>
		/// Reads a whole entry back into a byte array.
		/// </summary>
		private static byte[] Unzip(ZipArchiveEntry oEntry) {
			using (MemoryStream oOut = new MemoryStream()) {
				oEntry.Open().CopyTo(oOut);
				return oOut.ToArray();
			}
		}

		[Fact]
		public void ZipThrowsOnAMissingFile() {
			string sMissing = Path.Combine(m_sDirectory, "missing.txt"), sZip = Path.Combine(m_sDirectory, "x.zip");
			// A missing input file throws FileNotFoundException from both the single-file and the
			// multi-file call.
			Assert.Throws<FileNotFoundException>(() => ZipUtil.ZipFile(sMissing, sZip, 6, 64));
			Assert.Throws<FileNotFoundException>(() => ZipUtil.ZipFiles(new HashtableEx { { sMissing, null } }, sZip, 6, 64));
		}

		[Fact]
		public void FileLogWritesTimeStampedLinesAndTheTotalTime() {
			string sLog = Path.Combine(m_sDirectory, "mail.log");
			Util oUtil = new Util();
			oUtil.InitializeLogFile(sLog, false);
			oUtil.WriteToLogFile("sent <b>");
			oUtil.CloseLogFile();
			// true appends to the existing log, so both sessions appear, and each CloseLogFile
			// adds a "Total Operation Time" line.
			oUtil.InitializeLogFile(sLog, true);
			oUtil.WriteToLogFile("again");
			oUtil.CloseLogFile();

			// Each line starts with a bracketed time stamp of date, then hours, minutes, seconds
			// and milliseconds.
			Assert.Matches(@"^\[\d{1,2}/\d{1,2}/\d{4} \d\d:\d\d:\d\d:\d{3}\]sent <b>\r\n\[[^]]+\]Total Operation Time: [^\r]*\r\n"
				+ @"\[[^]]+\]again\r\n\[[^]]+\]Total Operation Time: [^\r]*\r\n$", oUtil.GetLogFileString(false));
			Assert.StartsWith("[", oUtil.GetLogFileString(true));
			// The HTML form escapes < and > and joins lines with <br>.
			Assert.Contains("]sent &lt;b&gt;<br>[", oUtil.GetLogFileString(true));
		}

		[Fact]
		public void MemoryLogKeepsItsLinesAndSavesThem() {
			Util oUtil = new Util();
			oUtil.InMemoryLog = true;
			oUtil.InitalizeInMemoryLog();
			// An empty log gives an empty string even in HTML form.
			Assert.Equal("", oUtil.GetLogFileString(true));
			oUtil.WriteToLogFile("one");
			oUtil.WriteToLogFile("two");
			string sText = oUtil.GetLogFileString(false);
			Assert.Matches(@"^\[[^]]+\]one\r\n\[[^]]+\]two\r\n$", sText);

			Assert.True(oUtil.SaveInMemoryLog(Path.Combine(m_sDirectory, "memory.log")));
			Assert.Equal(sText, File.ReadAllText(Path.Combine(m_sDirectory, "memory.log")));
			// A missing directory makes the save return false and set LastError, without an
			// exception reaching the caller.
			Assert.False(oUtil.SaveInMemoryLog(Path.Combine(m_sDirectory, "no", "such", "dir.log")));
			Assert.Equal("Could not Save in memory log", oUtil.LastError);
		}

		[Fact]
		public void CaptureErrorKeepsAndLogsTheError() {
			Util oUtil = new Util();
			oUtil.InMemoryLog = true;
			oUtil.InitalizeInMemoryLog();
			oUtil.CaptureError("no route\r\nto host");
			// Errors are kept in order and LastError holds the latest one.
			oUtil.CaptureError("done<br>");

			Assert.Equal("done<br>", oUtil.LastError);
			Assert.Equal(new[] { "no route\r\nto host", "done<br>" }, oUtil.ErrorCollectionStrings.Cast<string>());
			Assert.Contains("]no route\r\nto host\r\n", oUtil.GetLogFileString(false));
			// ToHtml turns CRLF into <br> and adds <br> unless the text already ends with one:
			// "done<br>" is unchanged.
			Assert.Equal(new[] { "no route<br>to host<br>", "done<br>" }, oUtil.ErrorCollectionStrings.ToHtml().Cast<string>());
		}

		[Fact]
		public void CaptureExceptionOnlyWhenExceptionsAreLogged() {
			Util oUtil = new Util();
			// With LogExceptions false, nothing is recorded; once it is set, an entry "Message:
			// boom" appears.
			oUtil.CaptureException(new InvalidOperationException("boom"));
			Assert.Empty(oUtil.ErrorCollectionStrings);

			oUtil.LogExceptions = true;
			oUtil.CaptureException(new InvalidOperationException("boom"));
			Assert.Contains("Message: boom", oUtil.ErrorCollectionStrings.Cast<string>());
		}

		[Fact]
		public void FormatTimeSpanGivesTheLargestUnitItHas() {
			Util oUtil = new Util();
			// Output starts at the largest unit above zero and shows every smaller unit even when
			// it is 0, as in "2min 0sec, 4ms"; a zero span gives "".
			Assert.Equal("1hour 2min 3sec, 4ms", oUtil.FormatTimeSpan(new TimeSpan(0, 1, 2, 3, 4)));
			Assert.Equal("2min 0sec, 4ms", oUtil.FormatTimeSpan(new TimeSpan(0, 0, 2, 0, 4)));
			Assert.Equal("3sec, 0ms", oUtil.FormatTimeSpan(TimeSpan.FromSeconds(3)));
			Assert.Equal("4ms", oUtil.FormatTimeSpan(TimeSpan.FromMilliseconds(4)));
			Assert.Equal("", oUtil.FormatTimeSpan(TimeSpan.Zero));
		}

		[Fact]
		public void DeepCopyReplacesWithStringsAndKeepsNulls() {
			HashtableEx oCopy = new HashtableEx { { "old", "x" } };
			// The earlier "old" entry is gone, leaving 2 entries; key 1 and value 25 become the
			// strings "1" and "25", and the null value stays null.
			oCopy.DeepCopy(new Hashtable { { 1, 25 }, { "k", null } });
			Assert.Equal(2, oCopy.Count);
			Assert.Equal("25", oCopy["1"]);
			Assert.True(oCopy.ContainsKey("k"));
			Assert.Null(oCopy["k"]);
		}

		[Fact]
		public void FileStreamsWriteAppendAndRead() {
			string sPath = Path.Combine(m_sDirectory, "file.txt");
			FileUtil.StringToFile(sPath, "first");
			Assert.Equal("first", FileUtil.FileToString(sPath));
			// Opening with FileShare.None succeeds only if the previous calls left no handle open
			// on the file.
			new FileStream(sPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();

			// The result "first second" shows that this call appends.
			FileUtil.CreateFileStream(sPath, true, true, out FileStream oFileStream, out StreamWriter oWriter);
			oWriter.Write(" second");
			oWriter.Close();
			FileUtil.CreateReadStream(sPath, out oFileStream, out StreamReader oReader);
			Assert.Equal("first second", oReader.ReadToEnd());
			oReader.Close();

			// false overwrites with [1, 2], then true appends 3.
			FileUtil.CreateBinaryStream(sPath, false, out oFileStream, out BinaryWriter oBinaryWriter);
			oBinaryWriter.Write(new byte[] { 1, 2 });
			oBinaryWriter.Close();
			FileUtil.CreateBinaryStream(sPath, true, out oFileStream, out oBinaryWriter);
			oBinaryWriter.Write((byte)3);
			oBinaryWriter.Close();
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(sPath));
		}

		[Fact]
		public void GetTempFilenameNamesANewFileInTheDirectory() {
			// The name lies in the given directory, starts with the prefix, ends in ".eml", and no
			// file is created.
			string sName = FileUtil.GetTempFilename("mail", m_sDirectory, "eml");
			Assert.Equal(m_sDirectory, Path.GetDirectoryName(sName));
			Assert.StartsWith("mail", Path.GetFileName(sName));
			Assert.EndsWith(".eml", sName);
			Assert.False(File.Exists(sName));
		}

		[Fact]
		public void ShellExecuteRunsTheProgramThroughTheCommandInterpreter() {
			string sPath = Path.Combine(m_sDirectory, "touched");
			// Relies on a "touch" program being available to the command interpreter.
			Util.ShellExecute("touch", sPath);
			Assert.True(File.Exists(sPath));
		}
	}
}
