using System.Collections;

namespace Utility {
	/// <summary>
	/// A hashtable with additional functionality
	/// </summary>
	public class HashtableEx : Hashtable {
		#region [..Public Methods] ------------------------------

		#region [..Method: Constructor] -----------------------
		/// <summary>
		/// HashtableEx constructor
		/// </summary>
		public HashtableEx() {
		}

		/// <summary>
		/// HastableEx Constructor
		/// </summary>
		public HashtableEx(int nSize) :base(nSize) {
		}
		#endregion [..Method: Constructor]

		#region [..Method: DeepCopy] --------------------------
		/// <summary>
		/// Perform a 'deep' copy settings values to string default
		/// </summary>
		public void DeepCopy(System.Collections.Hashtable oSource) {

			// Cleared first so no keys from earlier content remain.
			this.Clear();
			
			string sValue = null;
			string sKey = null;

			IDictionaryEnumerator oEnumerator = oSource.GetEnumerator();
			while (oEnumerator.MoveNext()) {
				sKey = oEnumerator.Key.ToString();
				sValue = null;
				// allow null values
				if (oEnumerator.Value != null) {
					sValue = oEnumerator.Value.ToString();
				}
				// Add throws if two source keys give the same text, for example int 1 and string
				// "1".
				Add(sKey, sValue);
			}
		}
		#endregion [..Method: DeepCopy]

		#endregion [..Public Methods]
	}
}
