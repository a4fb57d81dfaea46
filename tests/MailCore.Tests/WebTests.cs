/*
 * Runs HttpUtil and Example.Program against a TestWebServer that serves one Latin-1 page and two
 * images. Each test builds a new server and temporary directory and disposes of both afterwards.
 * The page mixes a relative link, a root-relative link and a form action. It has an image that is
 * not served, and the logo appears twice, so the checks cover link rewriting, missing images and
 * images fetched only once.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SmtpDotNet;
using Utility;
using Xunit;

namespace MailCore.Tests {
	public class WebTests : IDisposable {
		/// <summary>
		/// gone.gif is never served, and logo.gif appears twice; each should be fetched only once.
		/// </summary>
		private const string PAGE = "<html><body>Café <a href=\"about.html\">About</a> <a href='/top.html'>Top</a>"
			+ "<form action=\"send.cgi\"></form><img src=\"gone.gif\"> <img src=\"logo.gif\"> <img src=\"/img/photo.jpg\"> <img src=\"logo.gif\"> <img src=\"gone.gif\"></body></html>";
		private static readonly byte[] GIF = { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0, 0, 0, 1, 2 };
		private static readonly byte[] JPG = { 0xFF, 0xD8, 0xFF, 0, 0, 0x10 };

		private readonly TestWebServer m_oServer = new TestWebServer();
		private readonly string m_sDirectory = Directory.CreateTempSubdirectory().FullName;
		private readonly string m_sPageUrl;

		public WebTests() {
			// Latin-1 encodes é as one byte, matching the ISO_8859_1 read.
			m_oServer.Files["/site/index.html"] = Encoding.Latin1.GetBytes(PAGE);
			m_oServer.Files["/site/logo.gif"] = GIF;
			m_oServer.Files["/img/photo.jpg"] = JPG;
			m_sPageUrl = m_oServer.Url + "site/index.html";
		}

		public void Dispose() {
			m_oServer.Dispose();
			Directory.Delete(m_sDirectory, true);
		}

		[Fact]
		public void GetWebPageReadsThePageInTheCharsetAskedFor() {
			Assert.Equal(PAGE, HttpUtil.GetWebPage(m_sPageUrl, CharsetTypes.ISO_8859_1));
			Assert.Throws<WebException>(() => HttpUtil.GetWebPage(m_oServer.Url + "missing.html", CharsetTypes.ISO_8859_1));
			// Running on a pool thread with a 10-second limit checks that the call completes off
			// the test thread.
			Assert.True(Task.Run(() => HttpUtil.GetWebPage(m_sPageUrl, CharsetTypes.ISO_8859_1)).Wait(10000));
		}

		[Fact]
		public void SaveWebImageWritesTheBytesOrGivesThemInBase64() {
			string sPath = Path.Combine(m_sDirectory, "logo.gif");
			Assert.True(HttpUtil.SaveWebImage(m_oServer.Url + "site/logo.gif", sPath));
			Assert.Equal(GIF, File.ReadAllBytes(sPath));
			Assert.True(HttpUtil.SaveWebImage(m_oServer.Url + "img/photo.jpg", out string sBase64));
			Assert.Equal(Convert.ToBase64String(JPG), sBase64);
		}

		[Fact]
		public void SaveWebImageFailsOnAnEmptyUrlOrAFailedRequest() {
			// An empty URL fails before any request, and a failed request leaves the Base64 null.
			Assert.False(HttpUtil.SaveWebImage("", Path.Combine(m_sDirectory, "x.gif")));
			Assert.False(HttpUtil.SaveWebImage(m_oServer.Url + "missing.gif", out string sBase64));
			Assert.Null(sBase64);
		}

		[Fact]
		public void SavePageLocallyMakesLinksAbsoluteAndEmbedsEachImageOnce() {
			HttpUtil.SavePageLocally(m_sPageUrl, m_sDirectory, true, false, false,
				out string sHtml, out Hashtable oImages, out string sPagePathname, CharsetTypes.ISO_8859_1);

			string sRoot = m_oServer.Url.TrimEnd('/');
			// Relative links resolve against the page's directory, /top.html against the host
			// root; an image that fails keeps its src, and both logo tags get the same cid.
			Assert.Equal("<html><body>Café <a href=\"" + sRoot + "/site/about.html\">About</a> <a href='" + sRoot + "/top.html'>Top</a>"
				+ "<form action=\"" + sRoot + "/site/send.cgi\"></form><img src=\"gone.gif\"> <img src=\"cid:logo.gif\"> <img src=\"cid:photo.jpg\"> <img src=\"cid:logo.gif\"> <img src=\"gone.gif\"></body></html>", sHtml);
			Assert.Equal(2, oImages.Count);
			Assert.Equal(Convert.ToBase64String(GIF), oImages[Path.Combine(m_sDirectory, "logo.gif")]);
			Assert.Equal(Convert.ToBase64String(JPG), oImages[Path.Combine(m_sDirectory, "photo.jpg")]);
			// The logo is requested once even though it appears twice.
			Assert.Equal(1, m_oServer.Requests["/site/logo.gif"]);
			// With these flags no page file is written.
			Assert.Null(sPagePathname);

			sHtml = "<a href=\"about.html\"> <a href=\"/top.html\">";
			// FixHtml rewrites only the attribute it is given, here href=, against any page URL.
			HttpUtil.FixHtml("href=", "https://mail.example/site/index.html", m_sDirectory, false, false, false, ref sHtml, ref oImages);
			Assert.Equal("<a href=\"https://mail.example/site/about.html\"> <a href=\"https://mail.example/top.html\">", sHtml);
		}

		[Fact]
		public void SavePageLocallySavesTheImagesAndThePageInTheDirectory() {
			HttpUtil.SavePageLocally(m_sPageUrl, m_sDirectory, true, true, true,
				out string sHtml, out Hashtable oImages, out string sPagePathname, CharsetTypes.ISO_8859_1);

			string sLogo = Path.Combine(m_sDirectory, "logo.gif");
			Assert.Contains("<img src=\"file://" + sLogo + "\">", sHtml);
			Assert.True(oImages.ContainsKey(sLogo));
			Assert.Null(oImages[sLogo]);
			Assert.Equal(new[] { sLogo, Path.Combine(m_sDirectory, "photo.jpg") }, oImages.Keys.Cast<string>().Order());
			Assert.Equal(GIF, File.ReadAllBytes(sLogo));
			Assert.Equal(Path.Combine(m_sDirectory, "page1.html"), sPagePathname);
			Assert.Equal(sHtml, File.ReadAllText(sPagePathname));

			HttpUtil.SavePageLocally(m_sPageUrl, m_sDirectory, true, true, true,
				out sHtml, out oImages, out sPagePathname, CharsetTypes.ISO_8859_1);
			// page1.html already exists, so the second save picks page2.html.
			Assert.Equal(Path.Combine(m_sDirectory, "page2.html"), sPagePathname);
		}

		[Fact]
		public void ExamplePrintsOneRelatedMessageOfPageImagesAndZip() {
			string sFile = Path.Combine(m_sDirectory, "notes.txt");
			File.WriteAllText(sFile, "notes");
			StringWriter oOut = new StringWriter(), oError = new StringWriter();
			TextWriter oOldOut = Console.Out, oOldError = Console.Error;
			Console.SetOut(oOut);
			Console.SetError(oError);
			try {
				// Main runs in-process with the console redirected; the finally restores both
				// writers even if it throws.
				Assert.Equal(0, Example.Program.Main(new[] { m_sPageUrl, sFile }));
			} finally {
				Console.SetOut(oOldOut);
				Console.SetError(oOldError);
			}

			string sMessage = oOut.ToString();
			string sBoundary = Regex.Match(sMessage, "^MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"([^\"]+)\"\r\n\r\n").Groups[1].Value;
			string[] sParts = sMessage.Split("--" + sBoundary);
			// Splitting on the delimiter gives the preamble, the HTML, two images, the zip, and
			// the closing "--\r\n": 6 pieces.
			Assert.Equal(6, sParts.Length);
			Assert.Equal("--\r\n", sParts[5]);
			string sHtml = Regex.Match(sMessage, "Content-Type: text/html;[^\n]*\n[^\n]*\nContent-Transfer-Encoding: quoted-printable\r\n\r\n([^-]*)\r\n--").Groups[1].Value;
			// Soft breaks and =3D are undone before the links are compared.
			Assert.Contains("<img src=\"cid:logo.gif\"> <img src=\"cid:photo.jpg\">", sHtml.Replace("=\r\n", "").Replace("=3D", "="));
			Assert.Contains("Content-ID: <logo.gif>\r\n\r\n" + Convert.ToBase64String(GIF) + "\r\n--", sMessage);
			Assert.Contains("Content-ID: <photo.jpg>\r\n\r\n" + Convert.ToBase64String(JPG) + "\r\n--", sMessage);

			// Base64 has no "-", so the match stops at the next delimiter.
			string sZip = Regex.Match(sMessage, "filename=\"files.zip\"\r\n\r\n([^-]*)\r\n--").Groups[1].Value;
			using (ZipArchive oZip = new ZipArchive(new MemoryStream(Convert.FromBase64String(sZip)))) {
				Assert.Equal("notes", new StreamReader(oZip.GetEntry("notes.txt").Open()).ReadToEnd());
			}
			// The log written to standard error counts the one zipped file.
			Assert.Contains("Zipping 1 file(s)", oError.ToString());
		}
	}
}
