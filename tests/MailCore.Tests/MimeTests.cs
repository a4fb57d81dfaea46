/*
 * Checks the MIME part builders and Core.WrapText by comparing the exact text they produce. A text
 * part is added to the list as one entry that holds its header and body. File and image parts are
 * added as two entries: the header ending in a blank line, then the wrapped body. Header
 * parameters are folded onto a new line that starts with CRLF and a tab.
 */
using System.Collections;
using System.IO;
using SmtpDotNet;
using Xunit;

namespace MailCore.Tests {
	public class MimeTests {
		[Fact]
		public void TextPartIsOneEntryOfHeaderAndQuotedPrintableBody() {
			MIMETextBased oPart = new MIMETextBased(ContentTypes.TEXT_PLAIN, "text/plain");
			ArrayList oList = new ArrayList();
			Assert.True(oPart.AppendPart("Café = ok\nline two", "; format=flowed", EncodingTypes.QUOTED_PRINTABLE, false, ref oList, 76));
			// Worked through: é in ISO-8859-1 is 0xE9 and becomes "=E9", "=" becomes "=3D", and
			// "\n" becomes CRLF; the given parameters come before the charset.
			Assert.Equal(new object[] { "Content-Type: text/plain; format=flowed;\r\n\tcharset=\"iso-8859-1\"\r\n"
				+ "Content-Transfer-Encoding: quoted-printable\r\n\r\nCaf=E9 =3D ok\r\nline two" }, oList.ToArray());
		}

		[Fact]
		public void TextPartIn7BitWithUsAsciiLabel() {
			MIMETextBased oPart = new MIMETextBased(ContentTypes.TEXT_PLAIN, "text/plain");
			oPart.Charset = CharsetTypes.US_ASCII;
			ArrayList oList = new ArrayList();
			// With width 8, "one two three" breaks at the last space that fits, giving "one two"
			// (7 characters) and then "three".
			oPart.AppendPart("one two three", "", EncodingTypes._7BIT, false, ref oList, 8);
			Assert.Equal(new object[] { "Content-Type: text/plain;\r\n\tcharset=\"us-ascii\"\r\n"
				+ "Content-Transfer-Encoding: 7Bit\r\n\r\none two\r\nthree" }, oList.ToArray());
		}

		[Fact]
		public void QuotedPrintableBreaksSoftlyWithoutSplittingAnEscape() {
			// At width 10, "aaaaaaaa" plus "=E9" would overrun the room left for the soft-break
			// "=", so the whole escape moves to the next line; exactly 10 plain characters stay
			// unbroken, and width 0 turns a lone CR into CRLF without wrapping.
			Assert.Equal("aaaaaaaa=\r\n=E9bb", Core.WrapText("aaaaaaaaébb", 10, EncodingTypes.QUOTED_PRINTABLE));
			Assert.Equal("aaaaaaaaaa", Core.WrapText("aaaaaaaaaa", 10, EncodingTypes.QUOTED_PRINTABLE));
			Assert.Equal("a\tb=3D\r\nc", Core.WrapText("a\tb=\rc", 0, EncodingTypes.QUOTED_PRINTABLE));
		}

		[Fact]
		public void SevenBitBreaksLongLinesAtTheLastSpaceOrTheLimit() {
			// "abcdefghij" has no space, so it is cut at the limit of 8.
			Assert.Equal("one two\r\nthree\r\nabcdefgh\r\nij", Core.WrapText("one two three\nabcdefghij", 8, EncodingTypes._7BIT));
			Assert.Equal("a long line\r\nkept", Core.WrapText("a long line\r\nkept", 0, EncodingTypes._7BIT));
		}

		[Fact]
		public void FileAttachmentPartIsHeaderThenWrappedBase64() {
			string sPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "report.pdf");
			File.WriteAllBytes(sPath, new byte[] { 0, 1, 2, 250, 251, 252, 253, 254, 255, 0, 0, 7 });
			MIMEAppOctetStream oPart = new MIMEAppOctetStream(ContentTypes.APPLICATION_OCTET_STREAM, "application/octet-stream");
			ArrayList oList = new ArrayList();
			// 12 bytes give 16 Base64 characters, wrapped at 8; the name comes from the file name
			// unquoted, and the filename is the "a_" prefix plus the file name, quoted.
			Assert.True(oPart.AppendPart(sPath, "a_", EncodingTypes.BASE64, true, ref oList, 8));
			Assert.Equal(new object[] { "Content-Type: application/octet-stream;\r\n\tname=report.pdf\r\n"
				+ "Content-Transfer-Encoding: base64\r\nContent-Disposition: attachment;\r\n\tfilename=\"a_report.pdf\"\r\n\r\n",
				"AAEC+vv8\r\n/f7/AAAH" }, oList.ToArray());
		}

		[Fact]
		public void FileAttachmentPartRefusesNoPathAndThrowsOnAMissingFile() {
			MIMEAppOctetStream oPart = new MIMEAppOctetStream(ContentTypes.APPLICATION_OCTET_STREAM, "application/octet-stream");
			ArrayList oList = new ArrayList();
			// A null path returns false, a missing file throws FileNotFoundException, and neither
			// adds an entry.
			Assert.False(oPart.AppendPart(null, "", EncodingTypes.BASE64, true, ref oList, 76));
			string sMissing = Path.Combine(Directory.CreateTempSubdirectory().FullName, "missing.pdf");
			Assert.Throws<FileNotFoundException>(() => oPart.AppendPart(sMissing, "", EncodingTypes.BASE64, true, ref oList, 76));
			Assert.Empty(oList);
		}

		[Fact]
		public void InlineImagePartEndsItsHeaderWithABlankLine() {
			MIMEImageBased oPart = new MIMEImageBased(ContentTypes.IMAGE_GIF, "image/gif");
			ArrayList oList = new ArrayList();
			// The body is the Base64 passed as parameters, 18 characters wrapped at 8 into 8, 8
			// and 2; the Content-ID is the file name in angle brackets.
			Assert.True(oPart.AppendPart(Path.Combine("img", "logo.gif"), "R0lGODlhAQABAIAAAA", EncodingTypes.BASE64, true, ref oList, 8));
			Assert.Equal(new object[] { "Content-Type: image/gif;\r\n\tname=\"logo.gif\"\r\n"
				+ "Content-Transfer-Encoding: base64\r\nContent-ID: <logo.gif>\r\n\r\n",
				"R0lGODlh\r\nAQABAIAA\r\nAA" }, oList.ToArray());
		}

		[Fact]
		public void AgentTakesOnlyItsOwnContentType() {
			MIMEContentAgent oAgent = new MIMEImageBased(ContentTypes.IMAGE_PNG, "image/png");
			// QueryType matches only the content type the agent was constructed with.
			Assert.True(oAgent.QueryType(ContentTypes.IMAGE_PNG));
			Assert.False(oAgent.QueryType(ContentTypes.IMAGE_GIF));
		}
	}
}
