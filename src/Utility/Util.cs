using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Specialized;

namespace Utility {
	#region [..Class: Util] -----------------------------------
	/// <summary>
	/// A utility class for general system & operational purposes
	/// </summary>
	public sealed class Util {

		#region [..Private Vars] ----------------------------
		private FileStream			m_oFileStream;
		private StreamWriter		m_oStreamWriter;
		private ErrorCollection		m_oErrorCollection;
		/// <summary>
		/// Taken at construction; CloseLogFile reports the elapsed time from here.
		/// </summary>
		private DateTime			m_oStartTime = DateTime.Now;

		private bool				m_bInMemoryLog = false;

		private StringCollection	m_oMemoryLog = null;
		private bool				m_bInMemoryLogInitialized = false;
		private bool				m_bLogExceptions = false;
		
		private string              m_sLogFilename = null;
		private string				m_sLastError = null;        
		#endregion [..Private Vars]

		#region [..Public & Protected Methods] ------------------

		#region [..Method: Constructor] -------------------
		/// <summary>
		/// Performs initialization
		/// </summary>
		public Util() {

			// Allocate a exception collection
			m_oErrorCollection = new ErrorCollection();
		}

		#endregion [..Method: Constructor]

		#region [..Property: InMemoryLogInitialized] ----------------
		/// <summary>
		/// Indicates whether the in memory log has been initialized
		/// </summary>
		public bool InMemoryLogInitialized {
			get {
				return m_bInMemoryLogInitialized;
			}

			set {
				m_bInMemoryLogInitialized = value;
			}
		}

		#endregion [..Property: InMemoryLogInitialized]

		#region [..Property: InMemoryLog] --------------------
		/// <summary>
		/// Set this to true to log to in memory instead of disk
		/// </summary>
		public bool InMemoryLog {
			get {
				return m_bInMemoryLog;
			}

			set {
				m_bInMemoryLog = value;
			}
		}
		#endregion [..Property: InMemoryLog]

		#region [..Property: LogExceptions] -------------------
		/// <summary>
		/// Set this to true to log to exceptions
		/// </summary>
		public bool LogExceptions {
			get {
				return m_bLogExceptions;
			}

			set {
				m_bLogExceptions = value;
			}
		}
		#endregion [..Property: LogExceptions]

		#region [..Property: ErrorCollectionStrings] --------------------
		/// <summary>
		/// Retrieves the ExceptionCollection
		/// </summary>
		/// <remarks>
		/// internal calls
		/// </remarks>
		public ErrorCollection ErrorCollectionStrings  {
			get {
				return m_oErrorCollection;
			}
		}

		#endregion [..Property: ErrorCollectionStrings]

		#region [..Property: LastError] -----------------------
		/// <summary>
		/// Retrieves the last error that occurred
		/// </summary>
		public string LastError {
			get {
				return m_sLastError;
			}
		}
		#endregion [..Property: LastError]

		#region [..Method: SaveInMemoryLog] ------------------
		/// <summary>
		/// Saves the in memory log to a stream
		/// </summary>
		public bool SaveInMemoryLog(string sLogFilename) {
			try {
				FileUtil.StringToFile(sLogFilename, GetLogFileString(false));
			}
			catch (Exception oEx) {
		
				// Capture an error in the log
				CaptureError("Could not Save in memory log");
				CaptureException(oEx);
				return false;
			}

			return true;
		}
		#endregion [..Method: SaveInMemoryLog]

		#region [..Method: GetLogFileString] ---------------------
		/// <summary>
		/// Returns a string of the log file
		/// </summary>
		public string GetLogFileString(bool htmlEncode) {
			string sLogFileString = "";

			if (!InMemoryLog) {
				try {
					// A null return means the file read failed, while "" means an empty log.
					sLogFileString = FileUtil.FileToString(m_sLogFilename);
				} catch (Exception oEx) {
					// Capture an error in the log
					CaptureError("Could not load log file to string");
					CaptureException(oEx);
					return null;
				}
			} else {
				// Get the current logString
				StringEnumerator oMemoryLogEnumerator = m_oMemoryLog.GetEnumerator();
				while (oMemoryLogEnumerator.MoveNext()) {
					string sLine = oMemoryLogEnumerator.Current;
					sLogFileString = sLogFileString + sLine + "\r\n";
				}
			}

			// for valid xml -- gt and lt signs break the xml internally, so convert them
			if (htmlEncode) {
				// < and > are escaped before CRLF becomes <br>, otherwise the inserted breaks
				// would be escaped too.
				sLogFileString = sLogFileString.Replace("<", "&lt;");
				sLogFileString = sLogFileString.Replace(">", "&gt;");

				// Replace the CarriageReturn linefeeds...
				sLogFileString = sLogFileString.Replace("\r\n", "<br>");
			}
			return sLogFileString;
		}
		#endregion [..Method: GetLogFileString]

		#region [..Method: InitalizeInMemoryLog] -----------
		/// <summary>
		/// Initializes the in memory string collection
		/// </summary>
		public void InitalizeInMemoryLog() {
			
			// Only initialize when logging in memory
			if (InMemoryLog) {
				// Calling this again discards earlier entries.
				m_oMemoryLog = new StringCollection();
				m_bInMemoryLogInitialized = true;
			}
		}
		#endregion [..Method: InitalizeInMemoryLog]
		#region [..Method: InitializeLogFile] ---------------
		/// <summary>
		/// Initializes the transaction log file
		/// </summary>
		/// <param name="sLogFilename">The pathname to write to log to</param>
		public void InitializeLogFile(string sLogFilename, bool bAppend) {

			// Assign log file...			
			m_sLogFilename = (sLogFilename != null) ? sLogFilename.Trim() : null;
			// Create watchdog file
			if (m_sLogFilename != null && m_sLogFilename != "") {

				// Close out stream & file objects if necessary
				if (m_oStreamWriter != null)
				{
					// Close StreamWriter
					m_oStreamWriter.Close();
					// Reinitialising closes the previous file before opening the new one. A null
					// or blank name opens nothing and leaves any earlier stream as it is.
					m_oStreamWriter = null;
				}

				if (m_oFileStream != null) {
					// Close File Stream
					m_oFileStream.Close();
					m_oFileStream = null;
				}

				// Create some Generator Log File
				FileUtil.CreateFileStream(m_sLogFilename, bAppend, true, out m_oFileStream, out m_oStreamWriter);
				// Log lines end in CRLF, as GetLogFileString expects, whatever the platform
				m_oStreamWriter.NewLine = "\r\n";
			}
		}
		#endregion [..Method: InitializeLogFile]
		#region [..Method: WriteToLogFile] ------------------
		/// <summary>
		/// Writes a string to the log file
		/// </summary>
		public void WriteToLogFile(string sBuffer) {
			// Log a message if we have set that in the config
			if (m_sLogFilename != null &&  m_oStreamWriter != null || InMemoryLog) {
				
				// Create the Generator ID's log
				DateTime oDate = DateTime.Now;
				// && binds tighter than ||, so this runs with an open file or in memory mode. The
				// format is day/month/year, with day and month unpadded, then hh:mm:ss:fff, with
				// the message right after ']' and no space. The padding comes from the ToString
				// calls, since {4:d2} on a string has no effect.
				sBuffer = String.Format("[{2}/{1}/{3} {4:d2}:{5:d2}:{6:d2}:{7}]{0}", sBuffer, 
					oDate.Day.ToString(), oDate.Month.ToString(), oDate.Year.ToString(),
					oDate.Hour.ToString("d2"), oDate.Minute.ToString("d2"), oDate.Second.ToString("d2"), oDate.Millisecond.ToString("d3"));
				
				// In memory log storage or write to disk?
				if (InMemoryLog) {
					// Throws if in memory mode was set without InitalizeInMemoryLog.
					m_oMemoryLog.Add(sBuffer);
				} else {
					m_oStreamWriter.WriteLine(sBuffer);
				}
			}
		}
		#endregion [..Method: WriteToLogFile]
		#region [..Method: CloseLogFile] --------------------
		/// <summary>
		/// Closes the Log File
		/// </summary>
		public void CloseLogFile() {
			TimeSpan oElapsedTime = DateTime.Now.Subtract (m_oStartTime);
			// Written as the last entry, before the file is closed.
			WriteToLogFile(string.Format("Total Operation Time: {0}",
				FormatTimeSpan(oElapsedTime)));

			// Log a message if we have set that in the config
			if (m_sLogFilename != null) {
				
				// Close out stream & file objects if necessary
				if (m_oStreamWriter != null) {
					// Close StreamWriter
					m_oStreamWriter.Close();
					m_oStreamWriter = null;
				}

				if (m_oFileStream != null) {
					// Close File Stream
					m_oFileStream.Close();
					m_oFileStream = null;
				}
			}
		}
        #endregion [..Method: CloseLogFile]
        #region [..Method: FormatTimeSpan] ------------------
        /// <summary>
		/// Formats a time span as a readable string
		/// </summary>
		public string FormatTimeSpan(TimeSpan oSpan) {
			// 1h 5m 3s 20ms gives "1hour 5min 3sec, 20ms". TotalHours is truncated, so 26 hours
			// shows as "26hour". Under 1 ms the result is "".
			if (oSpan.TotalHours >= 1) {
				return String.Format("{0}hour {1}min {2}sec, {3}ms", (int)oSpan.TotalHours,
									 oSpan.Minutes, oSpan.Seconds, oSpan.Milliseconds);
			}

			if (oSpan.Minutes > 0) {
				return String.Format("{0}min {1}sec, {2}ms", oSpan.Minutes,
									 oSpan.Seconds, oSpan.Milliseconds);
			}

			if (oSpan.Seconds > 0) {
				return String.Format("{0}sec, {1}ms", oSpan.Seconds, oSpan.Milliseconds);
			}

			if (oSpan.Milliseconds > 0) {
				return String.Format("{0}ms", oSpan.Milliseconds);
			}

			return "";
		}
		#endregion [..Method: FormatTimeSpan]
		#region [..Method: CaptureException] ----------------
		/// <summary>
		/// Captures a system exception
		/// </summary>
		public void CaptureException(Exception oException) {
			
			// Only log exceptions if we are told to
			if (LogExceptions) {
				// Each line goes through CaptureError, so LastError ends as the dashed line.
				CaptureError("An exception occurred.  Details:");
				CaptureError("--------------------------------");
				CaptureError("Site: " +  oException.TargetSite);
				CaptureError("Source: " + oException.Source);
				CaptureError("Message: " + oException.Message);
				CaptureError("Stack Trace: " + oException.StackTrace);
				CaptureError("Inner Exception: " + oException.InnerException);
				CaptureError("--------------------------------");
			}
		}
		#endregion [..Method: CaptureException]

		#region [..Method: CaptureError] --------------------
		/// <summary>
		/// Captures a system error
		/// </summary>
		/// <remarks>
		/// Used to maintain running track of exceptions
		/// </remarks>
		public void CaptureError(string sError) {

			// Set before the write, so LastError is kept even if writing fails.
			m_sLastError = sError;

			// Capture the error in the exception collection
			CaptureErrorCollection();

			// Write the error to the LogFile
			try {
 				WriteToLogFile(sError);
			} catch (Exception oErr) {
				// The failure text is also added to the collection, then the caller gets an
				// Exception without the original one as inner exception.
				m_sLastError = String.Format("CaptureError failed while trying to write error to log file. Detail: {0}", oErr.Message);

			    try {
				    CaptureErrorCollection();
                
				    throw new Exception("CaptureError failed while trying to write error to log file");
			    } catch (Exception oEx) {
				    throw oEx;
			    }
			}
		}		
		#endregion [..Method: CaptureError]

		#region [..Method: CaptureErrorCollection] --------------
		/// <summary>
		/// Captures the last error that occurred an appends it to the ErrorCollection
		/// </summary>
		private void CaptureErrorCollection() {
			try { 
				// StringCollection accepts null and duplicate entries.
				m_oErrorCollection.Add(m_sLastError);
			}
			catch (InvalidOperationException oEx) {
				throw oEx;
			}
		}
		#endregion [..Method: CaptureErrorCollection]
		#region [..Method: ShellExecute] --------------------------
		/// <summary>
		/// Runs a console-based operating system command on shell
		/// </summary>
		public static void ShellExecute(string sApplication, string sParameters) {
			Process p = new Process();

			// Different files for different platforms
			if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
				p.StartInfo.FileName = Environment.SystemDirectory + "\\" + "cmd " ;
			}
			else { 
				p.StartInfo.FileName = Environment.SystemDirectory + "\\" + "command "; // Win9x
			}

			// App "ipconfig" with "/all" runs "/C <system dir>\ipconfig /all". sApplication is
			// always taken from the system directory.
			p.StartInfo.Arguments = "/C " + Environment.SystemDirectory + "\\" + sApplication + " " + sParameters;
			p.StartInfo.CreateNoWindow = true;
			// UseShellExecute must be false for output redirection.
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardOutput = true;

			p.Start();

			// Output is read to the end so the child cannot stall on a full pipe, and the call
			// waits until its output closes.
			p.StandardOutput.ReadToEnd();

			p.Close();
		}
		#endregion [..Method: ShellExecute]

		#endregion [..Public & Protected Methods]

	}
	#endregion [..Class: Util]
}
