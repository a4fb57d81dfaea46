/*
 * Builds the MIME parts of a mail message as text appended to a caller's ArrayList. A base agent
 * holds a part's content type, charset and wrap width, and the derived agents write a part's sub
 * header followed by its body. The file-based agent reads a whole file from a path and
 * base64-encodes it, while the image agent takes a caller-supplied buffer and only wraps it. Core
 * supplies the wrapping: either plain fixed-width cuts of encoded data, or per-line
 * quoted-printable or word-wrapped text joined by CRLF. AppendPart stores its wrap width before
 * writing, because attach_file reads WrapPosition rather than taking the width as an argument.
 */
using System;
using System.IO;
using System.Text;

using SmtpDotNet;

namespace MailCore {
    // This class only deals with text. It knows nothing about files etc. Classes derived from this
    // one add non-text content.
    internal class MIMEContentAgent {
        private string m_sContentTypeString = "";
        /// <summary>
        /// The one content type this agent answers to in QueryType; it is set once by the
        /// constructor.
        /// </summary>
        private ContentTypes m_nMIMETypeIHandle = ContentTypes.TEXT_PLAIN;
        /// <summary>
        /// Line width used when wrapping a body, where 0 means no wrapping. Each derived AppendPart
        /// overwrites it on every call.
        /// </summary>
        private uint m_nWrapPos = 0;
        private CharsetTypes m_nCharset = CharsetTypes.ISO_8859_1;

        // Constructor
        public MIMEContentAgent(ContentTypes nMIMEType) {
            m_nMIMETypeIHandle = nMIMEType;
        }

        public CharsetTypes Charset {
            get { return m_nCharset; }
            set { m_nCharset = value; }
        }
        public uint WrapPosition {
            get { return m_nWrapPos; }
            set { m_nWrapPos = value; }
        }
        public string ContentTypeString
        {
            get { return m_sContentTypeString; }
            set
            {
                m_sContentTypeString = value;
            }
        }

        // Build attachment internal
        public virtual bool AppendPart(string szContent, string szParameters, EncodingTypes nEncoding, bool bPath,
            ref System.Collections.ArrayList slDestination, uint nWrapPos) {
            // The base agent writes nothing and still reports success; derived agents override
            // this to add a sub header and a body to slDestination.
            return true;
        }

        // QueryType - Determine if this is my content?
        public bool QueryType(ContentTypes nContentType) {
            // A caller can ask each agent in turn whether it handles a content type; only an exact
            // match with the constructor's type is accepted.
            if (nContentType != m_nMIMETypeIHandle)
                return false;

            return true;
        }

        // BuildSubHeader - Build MIME sub header
        public virtual string BuildSubHeader(string szContent, string szParameters, EncodingTypes nEncoding,
            bool bPath) {
            // An empty header by default; the overrides build the real one.
            return "";
        }
    }

    // Module: MIMEType
    // FileType application/octet-stream
    internal class MIMEAppOctetStream : MIMEContentAgent {

        // Constructor
        public MIMEAppOctetStream(ContentTypes nContentType, string sContentTypeString)
            : base(nContentType) {
            // Kept as the text written into the Content-Type header, for example
            // application/octet-stream.
            ContentTypeString = sContentTypeString;
        }

        // Attachment handling
        public override bool AppendPart(string szContent, string szParameters, EncodingTypes nEncoding,
            bool bPath, ref System.Collections.ArrayList slDestination, uint nWrapPos) {
            // Stored first because attach_file reads the width from WrapPosition.
            WrapPosition = nWrapPos;
            if (szContent == null)
                return false;

            // szContent is a path here, and the whole file is opened read-only; a missing file
            // throws from FileStream rather than making this return false.
            FileStream oFileStream = new FileStream(szContent, FileMode.Open, FileAccess.Read, FileShare.Read);

            // Add sub header
            slDestination.Add(BuildSubHeader(szContent, szParameters, nEncoding, true));
            // The header always says base64, whatever nEncoding the caller passed, and the body is
            // written the same way.
            attach_file(oFileStream, EncodingTypes.BASE64, ref slDestination);
            oFileStream.Close();

            return true;
        }

        // Build MIME sub header
        public override string BuildSubHeader(string szContent, string szParameters, EncodingTypes nEncoding, bool bPath) {
            string szBuffer, szTemp;
            string szFileName = Path.GetFileNameWithoutExtension(szContent);
            string szExtension = Path.GetExtension(szContent);

            if (bPath)
                szTemp = String.Format("name={0}{1}", szFileName, szExtension);
            else
                szTemp = "";

            // The name parameter is written unquoted, and when bPath is false the second line
            // holds only a tab.
            szBuffer = String.Format("Content-Type: {0};\r\n\t{1}\r\n", ContentTypeString, szTemp);

            szBuffer += "Content-Transfer-Encoding: base64\r\n";
            // szParameters is placed before the file name inside the quoted filename. For
            // docs/report.pdf with an empty szParameters, the header reads filename="report.pdf".
            szTemp = String.Format("Content-Disposition: attachment;\r\n\tfilename=\"{2}{0}{1}\"\r\n",
                szFileName, szExtension, szParameters);
            szBuffer += szTemp;

            // The blank line ends the sub header, so the body that follows starts the part's
            // content.
            szBuffer += "\r\n";

            return szBuffer;                     // Return header
        }

        // Attach buffered file
        public void attach_file(FileStream oFileStream, EncodingTypes nEncoding, ref System.Collections.ArrayList slDestination) {
            string szBase64Buffer = "", szFinal;
            // Closing this reader also closes oFileStream.
            BinaryReader rFileIn = new BinaryReader(oFileStream, Encoding.ASCII);
            // The whole file is read into memory in one buffer sized from the stream length.
            byte[] fileBuffer = new byte[oFileStream.Length];
            rFileIn.Read(fileBuffer, 0, fileBuffer.Length);
            rFileIn.Close();

            szBase64Buffer = Utility.Base64.ToBase64(fileBuffer);
            // The encoded text is cut into lines WrapPosition characters wide, or left whole when
            // the width is 0.
            szFinal = Core.WrapText(szBase64Buffer, WrapPosition);
            slDestination.Add(szFinal);
        }
    }

    // Module: MIMEType.
    // FileType image/gif or image/jpeg
    internal class MIMEImageBased : MIMEContentAgent {

        // Constructor
        public MIMEImageBased(ContentTypes nContentType, string sContentTypeString) : base(nContentType) {
            ContentTypeString = sContentTypeString;
        }

        // Attachment handling
        public override bool AppendPart(string sFilename, string sBuffer, EncodingTypes nEncoding,
            bool bPath, ref System.Collections.ArrayList slDestination, uint nWrapPos) {
            WrapPosition = nWrapPos;
            if (sFilename == null)
                return false;

            // Add sub header
            slDestination.Add(BuildSubHeader(sFilename, sBuffer, nEncoding, true));
            // sBuffer is added as is and only wrapped, so the header's base64 label holds only
            // when the caller passes text already in that form.
            attach_file(sBuffer, EncodingTypes.BASE64, ref slDestination);

            return true;
        }

        // Build MIME sub header
        public override string BuildSubHeader(string sFilename, string sBuffer, EncodingTypes nEncoding, bool bPath) {
            StringBuilder sbBuffer = new StringBuilder();
            string sFileName = Path.GetFileNameWithoutExtension(sFilename);
            string sExtension = Path.GetExtension(sFilename);

            // Unlike the octet-stream header, the name here is quoted and no Content-Disposition
            // is written.
            sbBuffer.Append(String.Format("Content-Type: {0};\r\n\tname=\"{1}{2}\"\r\n",
                ContentTypeString, sFileName, sExtension));

            sbBuffer.Append("Content-Transfer-Encoding: base64\r\n");

            // The Content-ID repeats the file name in angle brackets, so for logo.gif it is
            // <logo.gif>.
            sbBuffer.Append(String.Format("Content-ID: <{0}{1}>\r\n", sFileName, sExtension));

            sbBuffer.Append("\r\n");

            return sbBuffer.ToString();
        }

        // Attach file buffer
        public void attach_file(string sBuffer, EncodingTypes nEncoding, ref System.Collections.ArrayList slDestination) {
            string sFinal = Core.WrapText(sBuffer, WrapPosition);
            slDestination.Add(sFinal);
        }
    }

    // Line wrapping and body encoding shared by the part builders
    internal class Core {
        // WrapText - Cut text into lines of at most nWrapPos characters; 0 leaves it whole
        public static string WrapText(string szText, uint nWrapPos) {
            if (nWrapPos == 0)
                return szText;

            StringBuilder sbBuffer = new StringBuilder();
            // These are plain fixed cuts with no regard for words. "ABCDEFGHIJ" at width 4 becomes
            // "ABCD", "EFGH" and "IJ" joined by CRLF, with no CRLF after the last piece; empty
            // text gives an empty string.
            for (int nPos = 0; nPos < szText.Length; nPos += (int)nWrapPos) {
                if (nPos > 0)
                    sbBuffer.Append("\r\n");
                sbBuffer.Append(szText, nPos, Math.Min((int)nWrapPos, szText.Length - nPos));
            }
            return sbBuffer.ToString();
        }

        // WrapText - The body in the form its Content-Transfer-Encoding names, its lines ended by CRLF
        public static string WrapText(string szText, uint nWrapPos, EncodingTypes nEncoding) {
            // CRLF is turned into LF first and then any lone CR, so each kind of line end splits
            // exactly once. Empty text yields one empty line and so an empty result.
            string[] szLines = szText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < szLines.Length; i++) {
                if (nEncoding == EncodingTypes.QUOTED_PRINTABLE)
                    szLines[i] = QuotedPrintableLine(szLines[i], nWrapPos);
                else
                    szLines[i] = WordWrapLine(szLines[i], nWrapPos);
            }
            return String.Join("\r\n", szLines);
        }

        // One line in quoted-printable form, broken with soft line breaks ("=" CRLF) that never
        // split an =XX and leave no line, its '=' included, longer than nWrapPos
        private static string QuotedPrintableLine(string szLine, uint nWrapPos) {
            StringBuilder sbBuffer = new StringBuilder();
            // Each character becomes one Latin-1 byte, so the =XX codes refer to that character
            // set.
            byte[] bytLine = Encoding.Latin1.GetBytes(szLine);
            int nLineLength = 0;
            for (int i = 0; i < bytLine.Length; i++) {
                byte bytCur = bytLine[i];
                // Tab and printable ASCII other than '=' pass through; every other byte, '='
                // included, becomes '=' plus two upper-case hex digits.
                string szToken = (bytCur == '\t' || (bytCur >= ' ' && bytCur <= '~' && bytCur != '='))
                    ? ((char)bytCur).ToString() : String.Format("={0:X2}", bytCur);
                // Any token but the last must leave room for the '=' of a soft break after it
                int nNeeded = nLineLength + szToken.Length + (i < bytLine.Length - 1 ? 1 : 0);
                // The nLineLength > 0 test puts a token that alone exceeds the width on its own
                // line, rather than breaking before it again. Tracing "abcdéf" at width 5: d needs
                // 3+1+1=5 and fits, but =E9 needs 4+3+1=8. A break is therefore written, and the
                // result is "abcd=" CRLF "=E9f".
                if (nWrapPos > 0 && nLineLength > 0 && nNeeded > nWrapPos) {
                    sbBuffer.Append("=\r\n");
                    nLineLength = 0;
                }
                sbBuffer.Append(szToken);
                nLineLength += szToken.Length;
            }
            return sbBuffer.ToString();
        }

        // One line broken with CRLF at its last space before nWrapPos, or at nWrapPos where it has none
        private static string WordWrapLine(string szLine, uint nWrapPos) {
            StringBuilder sbBuffer = new StringBuilder();
            int nWrap = (int)nWrapPos;
            // A width of 0 skips the loop and returns the line unchanged.
            while (nWrap > 0 && szLine.Length > nWrap) {
                // LastIndexOf searches back from index nWrap itself, so a space right at the width
                // still counts and gives a line of exactly nWrap characters.
                int nSpace = szLine.LastIndexOf(' ', nWrap);
                // The space is dropped, and a space only at index 0, or none at all, forces a hard
                // cut at nWrap. For "the quick brown" at width 10, the space at index 9 gives "the
                // quick" CRLF "brown".
                sbBuffer.Append(szLine, 0, nSpace > 0 ? nSpace : nWrap).Append("\r\n");
                szLine = szLine.Substring(nSpace > 0 ? nSpace + 1 : nWrap);
            }
            return sbBuffer.Append(szLine).ToString();
        }
    }
}
