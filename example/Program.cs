/*
 * Fetches the web page named by the first argument, builds a multipart/related HTML mail from it,
 * and writes the mail to standard output. The page comes back with its images turned into cid:
 * links. BuildPart turns the page, then each image, then an optional zip of the other arguments
 * into one part each. The parts are joined between boundary lines. The zip is written into a
 * temporary directory, so that directory is deleted only after every part has been built. The
 * in-memory log then goes to standard error, so standard output carries only the message.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using MailCore;
using SmtpDotNet;
using Utility;

namespace Example {
	/// <summary>
	/// Composes one multipart/related HTML mail from a web page and files, as the mail program does:
	/// dotnet run --project example -- &lt;page url&gt; [file ...]
	/// </summary>
	public static class Program {
		public static int Main(string[] args) {
			// With no page URL there is nothing to compose, so usage goes to standard error and
			// the exit code is 1.
			if (args.Length == 0) {
				Console.Error.WriteLine("usage: dotnet run --project example -- <page url> [file ...]");
				return 1;
			}

			Util oUtil = new Util();
			oUtil.InMemoryLog = true;
			oUtil.InitalizeInMemoryLog();

			// A random name under the temp path gives each run its own directory, which is removed
			// recursively at the end.
			string sDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(sDirectory);

			// The page, its images turned into cid: links, and each image's Base64
			oUtil.WriteToLogFile("Fetching the page " + args[0]);
			string sHtml, sPagePathname;
			Hashtable oImages;
			// As the tests show for these flags, oImages maps a pathname in sDirectory to that
			// image's Base64, and sPagePathname stays null because no page file is written.
			HttpUtil.SavePageLocally(args[0], sDirectory, true, false, false,
				out sHtml, out oImages, out sPagePathname, CharsetTypes.ISO_8859_1);

			ArrayList oParts = new ArrayList();
			oUtil.WriteToLogFile("Adding the page as text/html");
			// bPath is false because sHtml is the content itself, not a file to read.
			oParts.Add(BuildPart(new MIMETextBased(ContentTypes.TEXT_HTML, "text/html"),
				sHtml, "", EncodingTypes.QUOTED_PRINTABLE, false));

			foreach (DictionaryEntry oImage in oImages) {
				string sPathname = (string)oImage.Key;
				MIMEImageBased oImagePart;
				// Any extension other than .gif or .png, including none, is labelled image/jpeg.
				switch (Path.GetExtension(sPathname).ToLower()) {
					case ".gif":
						oImagePart = new MIMEImageBased(ContentTypes.IMAGE_GIF, "image/gif");
						break;
					case ".png":
						oImagePart = new MIMEImageBased(ContentTypes.IMAGE_PNG, "image/png");
						break;
					default:
						oImagePart = new MIMEImageBased(ContentTypes.IMAGE_JPEG, "image/jpeg");
						break;
				}
				oUtil.WriteToLogFile("Adding the image " + Path.GetFileName(sPathname));
				// The Base64 goes in the parameters slot, and the pathname only names the part:
				// its file name becomes the name and the Content-ID, which match the cid: link in
				// the HTML.
				oParts.Add(BuildPart(oImagePart, sPathname, (string)oImage.Value, EncodingTypes.BASE64, true));
			}

			// The files, zipped into one attachment
			if (args.Length > 1) {
				HashtableEx oFiles = new HashtableEx();
				for (int nIndex = 1; nIndex < args.Length; nIndex++) {
					// Only the keys, each a file path, are used by the zip; the values stay null.
					oFiles[args[nIndex]] = null;
				}
				string sZipPathname = Path.Combine(sDirectory, "files.zip");
				oUtil.WriteToLogFile("Zipping " + oFiles.Count + " file(s) into " + sZipPathname);
				ZipUtil.ZipFiles(oFiles, sZipPathname, 6, 4096);
				// The empty prefix leaves the attachment's filename as "files.zip", as the "a_"
				// prefix in the tests turns report.pdf into a_report.pdf.
				oParts.Add(BuildPart(new MIMEAppOctetStream(ContentTypes.APPLICATION_OCTET_STREAM, "application/zip"),
					sZipPathname, "", EncodingTypes.BASE64, true));
			}

			// A GUID in "N" form adds 32 hex digits; the boundary is quoted in the header because
			// it contains "=".
			string sBoundary = "=_Part_" + Guid.NewGuid().ToString("N");
			StringBuilder sbMessage = new StringBuilder();
			sbMessage.Append("MIME-Version: 1.0\r\n");
			sbMessage.AppendFormat("Content-Type: multipart/related; boundary=\"{0}\"\r\n\r\n", sBoundary);
			foreach (string sPart in oParts) {
				// Parts do not end in CRLF, so the one added here puts the next delimiter on its
				// own line.
				sbMessage.AppendFormat("--{0}\r\n{1}\r\n", sBoundary, sPart);
			}
			// A trailing "--" marks the closing delimiter.
			sbMessage.AppendFormat("--{0}--\r\n", sBoundary);
			Console.Out.Write(sbMessage.ToString());

			Directory.Delete(sDirectory, true);
			oUtil.CloseLogFile();
			// false asks for the plain-text form of the log, not the HTML one.
			Console.Error.Write(oUtil.GetLogFileString(false));
			return 0;
		}

		// One part: the entries its AppendPart adds, one after the other
		private static string BuildPart(MIMEContentAgent oAgent, string sContent, string sParameters,
										EncodingTypes nEncoding, bool bPath) {
			ArrayList oEntries = new ArrayList();
			// AppendPart may add one entry (a text part) or two (header, then body); 76 is the
			// width body lines are wrapped to.
			oAgent.AppendPart(sContent, sParameters, nEncoding, bPath, ref oEntries, 76);
			return String.Concat(oEntries.ToArray());
		}
	}
}
