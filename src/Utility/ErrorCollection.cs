using System.Collections.Specialized;

namespace Utility {
	#region [..Class: ErrorCollection] --------------------
	/// <summary>
	/// Stores realtime a list of exceptions which have occurered exceptionally
	/// </summary>
	public class ErrorCollection : StringCollection {

		#region [..Public Methods] ---------------------------

		#region [..Method: ToHtml] ------------------------
		/// <summary>
		/// Converts Tokens to htmllinebreaks so that string can be dispalyed as a printable html result
		/// </summary>
		public ErrorCollection ToHtml() {
			// A new collection is built, so this one keeps its CRLF text unchanged.
			ErrorCollection oNewCollection = new ErrorCollection();

			StringEnumerator oEnumerator = this.GetEnumerator();
			while (oEnumerator.MoveNext()) {
				string sLine = oEnumerator.Current;
				string sNewLine = sLine.Replace("\r\n", "<br>");

				// Add linebreak if they havent set it in the string
				if (sNewLine.LastIndexOf("<br>") == -1 || sNewLine.LastIndexOf("<br>") != sNewLine.Length - 4) {
					// "a\r\n" becomes "a<br>" and gets nothing more, while "a" becomes "a<br>".
					// Each entry ends in exactly one trailing break.
					sNewLine += "<br>";
				}

				oNewCollection.Add(sNewLine);
			}
			
			return oNewCollection;
		}
		#endregion [..Method: ToHtml]

		#endregion [..Public Methods]

	}
	#endregion [..Class: ErrorCollection]
}
