// Stand-in for the ExclamationSoft zip library that src/Utility/ZipUtil.cs names: SharpZipLib's
// zip stream and entry under the names the code uses, with the two constructors it calls.
using System.IO;

namespace ExclamationSoft.ZipLib.Zip {
	public class ZipOutputStream : ICSharpCode.SharpZipLib.Zip.ZipOutputStream {
		public ZipOutputStream(Stream oBaseStream) : base(oBaseStream) {
		}
	}

	public class ZipEntry : ICSharpCode.SharpZipLib.Zip.ZipEntry {
		public ZipEntry(string sName) : base(sName) {
		}
	}
}
