/*
 * Builds a single text MIME part as one string: a Content-Type header with a charset, a
 * Content-Transfer-Encoding header, a blank line, then the content wrapped by Core.WrapText.
 * AppendPart stores the wrap position, builds the header, and appends header plus body to the
 * caller's list.
 */
namespace MailCore
{
	using System;
	using System.Text;
	using System.Collections;

	internal class MIMETextBased : MIMEContentAgent
	{
		public MIMETextBased(SmtpDotNet.ContentTypes nContentType, string sContentTypeString) : base(nContentType)
		{
			ContentTypeString = sContentTypeString;
		}

		public override bool AppendPart(string szContent, string szParameters, SmtpDotNet.EncodingTypes nEncoding, bool bPath, ref ArrayList slDestination, uint nWrapPos)
		{
			WrapPosition = nWrapPos;
			string szHeader = BuildSubHeader(szContent, szParameters, nEncoding, bPath);
			string szWrapped = Core.WrapText(szContent, WrapPosition, nEncoding);
			slDestination.Add(szHeader + szWrapped);
			return true;
		}

		public override string BuildSubHeader(string szContent, string szParameters, SmtpDotNet.EncodingTypes nEncoding, bool bPath)
		{
			StringBuilder sbHeader = new StringBuilder();
			string szCharset = null;
			switch (Charset)
			{
				case SmtpDotNet.CharsetTypes.US_ASCII:
					szCharset = "us-ascii";
					break;

				case SmtpDotNet.CharsetTypes.ISO_8859_1:
				// Any charset other than US_ASCII, including unlisted values, falls back to
				// iso-8859-1.
				default:
					szCharset = "iso-8859-1";
					break;
			}

			// szParameters is placed directly after the type string, so with "text/plain" and an
			// empty szParameters the line reads text/plain; followed by a folded charset line.
			sbHeader.AppendFormat("Content-Type: {0}{1};\r\n\tcharset=\"{2}\"\r\n", ContentTypeString, szParameters, szCharset);

			sbHeader.Append("Content-Transfer-Encoding: ");
			// Any other encoding appends no value, leaving the header name directly followed by
			// the line break.
			switch (nEncoding)
			{
				case SmtpDotNet.EncodingTypes.QUOTED_PRINTABLE:
					sbHeader.Append("quoted-printable");
					break;

				case SmtpDotNet.EncodingTypes._7BIT:
					sbHeader.Append("7Bit");
					break;
			}
			// The empty line ends the header block, so the wrapped content that AppendPart
			// concatenates becomes the part body.
			sbHeader.Append("\r\n\r\n");

			return sbHeader.ToString();
		}
	}
}
