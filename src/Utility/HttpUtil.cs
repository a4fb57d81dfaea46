using System;
using System.Net;
using System.IO;
using System.Collections;
using SmtpDotNet;
using System.Threading;
using System.Text;
using System.Collections.Specialized;


namespace Utility {
	/// <summary>
	/// A general utility class for Http Operations
	/// </summary>
	internal sealed class HttpUtil {

		#region [..Method: GetWebPage] ----------------------------
		/// <summary>
		/// Pulls a web page from the network
		/// </summary>
		internal static string GetWebPage(string sUrl, SmtpDotNet.CharsetTypes nCharset) {
			string sHtml;
			
			// The page is read in the charset asked for
			Encoding oEncoding = (nCharset == CharsetTypes.US_ASCII) ? Encoding.ASCII : Encoding.Latin1;
			
			// Create mutex as Networks are a shared resource and we dont want to have
			// to use syncronizatoin blocks everywhere
			Mutex oMutex = new Mutex(false, "Utility.HttpUtil.GetWebPage");
			// A named mutex is visible across processes, so only one GetWebPage fetch runs at a
			// time machine-wide. WaitOne waits without a time limit.
			oMutex.WaitOne();
			try {
				WebRequest wrMyReq = WebRequest.Create(sUrl);
				// 30000 ms is 30 seconds. On timeout the WebException leaves through the finally,
				// which still releases the mutex.
				wrMyReq.Timeout = 30000;
				WebResponse wrMyRes = wrMyReq.GetResponse();
				StreamReader srIn = new StreamReader(wrMyRes.GetResponseStream(), oEncoding);

				// Disposing the reader also closes the response stream.
				using (srIn) {
					sHtml = srIn.ReadToEnd();
					srIn.Close();
				}
			} finally {
				// Released and closed even when the request fails
				oMutex.ReleaseMutex();
				oMutex.Close();
			}
			return sHtml;
		}
		#endregion [..Method: GetWebPage]

		#region [..Method: SaveWebImage] --------------------------
		/// <summary>
		/// Saves a image
		/// </summary>
		internal static bool SaveWebImage(string sUrl, string sPathname) {
			
			// Open stream object
			FileStream oFileStream = null;						
			BinaryWriter oBinaryWriter = null;
			
			WebResponse wrMyRes;
			Stream stRead = null;
			
			// Retrieve the image
			
			if (sUrl=="" || sUrl==null)
				return false;

			// open as binary
			FileUtil.CreateBinaryStream(sPathname, false, 
										out oFileStream, out oBinaryWriter);
																			
			// The target file already exists and is empty from this point, because it is created
			// before the request is made.
			WebRequest wrMyReq = WebRequest.Create(sUrl);
			// default is gif
			wrMyReq.ContentType = "image/gif";
			try {
				wrMyRes = wrMyReq.GetResponse();
			} catch (Exception) {
				// A failed request leaves no file behind
				oBinaryWriter.Close();
				// Writer and stream are closed before the delete, since an open handle would block
				// File.Delete.
				oFileStream.Close();
				File.Delete(sPathname);
				return false;
			}
			stRead = wrMyRes.GetResponseStream();

			// Create buffer object
			byte[] buffer = new byte[1024];
			int nBytesRead = 0;

			// Copy the image to the binary stream
			
			do {
				// Read returns 0 only at end of stream, and the final Write of 0 bytes adds
				// nothing.
				nBytesRead = stRead.Read(buffer, 0, buffer.Length);
				oBinaryWriter.Write(buffer, 0, nBytesRead);
			} while (nBytesRead > 0);

			// Close all
			stRead.Close();
			oFileStream.Close();
			oBinaryWriter.Close();

			return true;
		}
		#endregion [..Method: SaveWebImage]

		#region [..Method: SaveWebImage] --------------------------
		/// <summary>
		/// Saves a image
		/// </summary>
		internal static bool SaveWebImage(string sUrl, out string sBuffer) {
			// declarations
			WebResponse wrMyRes;
			byte[] bytBuffer = null;
			int nBytesRead = 0;
			int nBytesToRead = 1024;
			
			sBuffer = null;

			// Retrieve the image
			if (sUrl==""||sUrl==null)
				return false;

			WebRequest wrMyReq = WebRequest.Create(sUrl);

			// Content type expectations
			if (sUrl.ToLower().IndexOf(".gif") > -1) {
				wrMyReq.ContentType = "image/gif";
			}

			if (sUrl.ToLower().IndexOf(".jpg") > -1) {
				wrMyReq.ContentType = "image/jpeg";
			}

			// The checks run in order and a later match wins, so "a.gif.png" is requested as
			// image/png.
			if (sUrl.ToLower().IndexOf(".png") > -1) {
				wrMyReq.ContentType = "image/png";
			}
			

			// Retrieve the web response
			try {
				wrMyRes = wrMyReq.GetResponse();
			} catch (Exception) {
				// On failure sBuffer stays null.
				return false;
			}

			Stream stRead = wrMyRes.GetResponseStream();

			// Get content length
			long nLength = wrMyRes.ContentLength;

			// Total number of bytes read so far
			int nTotalBytesRead;

			// If we got a response
			if (nLength > -1) {
				// Array to read binary into
				nTotalBytesRead = 0;
				// ContentLength is -1 when the server sends no length; that case takes the else
				// branch and returns false. A length of 0 gives an empty buffer and base64 "".
				bytBuffer = new byte[nLength];
				if (nBytesToRead > nLength) {
					nBytesToRead = (int)nLength;
				}

				// Stay in here unti we have read all
				do {
					// For a length of 2500 the reads ask for 1024, 1024, then 452. The count then
					// drops to 0, the next Read returns 0 and the loop ends.
					nBytesRead = stRead.Read(bytBuffer, nTotalBytesRead, nBytesToRead);
					nTotalBytesRead += nBytesRead;

					// Setup for next read
					if (nTotalBytesRead + nBytesToRead > nLength) {
						nBytesToRead = (int)nLength - nTotalBytesRead;
					}
				} while (nBytesRead > 0);
				
				// convert openly to base 64
				sBuffer = Utility.Base64.ToBase64(bytBuffer, (int)nLength);

				// Close our stream
				stRead.Close();
			} else {
				// Close our stream - we got empty response!
				stRead.Close();

				// Return FALSE - FAILURE!
				return false;
			}

			// Return TRUE - SUCCESS!
			return true;
			}
		#endregion [..Method: SaveWebImage]

		#region [..Method: SavePageLocally] -----------------------
		/// <summary>
		/// Saves a web html page locally
		/// </summary>
		internal static void SavePageLocally(string sUrl, string sDirectory, bool bImageEmbed,
											 bool bImageLocal,	bool bSaveToFiles, 
											out string sHtml, out Hashtable oImagePathnames, out string sPagePathname, 
											 CharsetTypes nCharset) {
			sHtml = null;
			sPagePathname = null;
			// A fresh map per call. FixHtml fills it with local image path as key and null (saved
			// to file) or base64 (kept in memory) as value.
			oImagePathnames = new Hashtable();

			// Get the html page (will be without LOCAL only objects, raw)
			sHtml = GetWebPage(sUrl, nCharset);

			// Fix all tags.  To replace them with local pathnames
			string[] appTags = {"src=", "href=","action=","background="};
			// Each attribute name is a separate pass over the whole page, in this order, and each
			// pass may rewrite sHtml.
			foreach (string sTag in appTags) {
				FixHtml(sTag, sUrl, sDirectory, 
						bImageEmbed, bImageLocal, bSaveToFiles,
						ref sHtml, ref oImagePathnames);
			}
			
			
			// Create pathname for new html file
			if (bSaveToFiles) {
				// Takes the first free name: with page1.html and page2.html present it writes
				// page3.html.
				string sFilename = "page1.html";
				int nCount = 1; 
				sPagePathname = Path.Combine(sDirectory, sFilename);
				while (File.Exists(sPagePathname)) {
					nCount ++;
					sFilename = "page" + nCount.ToString() + ".html";
					sPagePathname = Path.Combine(sDirectory, sFilename);
				}

				// create & save new file
				FileStream	oFileStream;
				StreamWriter oStreamWriter;
				FileUtil.CreateFileStream(sPagePathname, false, true, out oFileStream, out oStreamWriter);
				oStreamWriter.Write(sHtml);
				oStreamWriter.Close();
				oFileStream.Close();
			} // if
		}
		#endregion [..Method: SavePageLocally]

		#region [..Method: FixHtml] -------------------------------
		/// <summary>
		/// Fixes the html IMG code for images
		/// </summary>
		internal static void FixHtml(string sTag, string sUrl, string sDirectory, bool bImageEmbed, bool bImageLocal, 
									  bool bSaveToFiles, ref string sHtml, ref Hashtable oImagePathnames) {
			// Declart variables
			int nLocation = 0;
			StringCollection oProcessedImages = new StringCollection();
			StringCollection oProcessedLinks = new StringCollection();
			bool bHttp = (sUrl.IndexOf("http://") > -1 || sUrl.IndexOf("https://") > -1);
			string sBaseUrl, sRootUrl;

			// Determine proper delimiter
			string sDelimiter;
			if (bHttp == false) {
	    		sDelimiter = "\\";
			} else {
				sDelimiter = "/";
			}

			// Isolate the Url to get the base URL (necessary for adding to relative links)
			int nDelimitorPosition = sUrl.LastIndexOf(sDelimiter);
			if (bHttp) {
				if (nDelimitorPosition < 8) { // minimum would be http://a.com
					sBaseUrl = sRootUrl = sUrl;
				} else {
					sBaseUrl = sUrl.Substring(0, nDelimitorPosition);

					// sRootUrl is the actual root of the website
					nDelimitorPosition = sUrl.IndexOf(sDelimiter, sUrl.IndexOf("://") + 3); // look for the first '/' after http://example.com
					if (nDelimitorPosition > -1) {
						sRootUrl = sUrl.Substring(0, nDelimitorPosition);
					}
					else {
						throw new Exception("Unable to determine base url");
					}
				}
			} else {
				// A local path needs a backslash after the first character. "c:\site\p.html" gives
				// base "c:\site" and root "c:".
				if (nDelimitorPosition < 1) {
					throw new Exception("Need to provide fully qualified pathname");
				}
				sBaseUrl = sUrl.Substring(0, nDelimitorPosition);

				// The root is everything before the first delimiter
				nDelimitorPosition = sUrl.IndexOf(sDelimiter);
				if (nDelimitorPosition > -1) {
					sRootUrl = sUrl.Substring(0, nDelimitorPosition);
				}
				else {
					throw new Exception("Unable to determine base url");
				}
			}

			// Both end in the delimiter
			if (sBaseUrl.EndsWith(sDelimiter) == false) {
				sBaseUrl = sBaseUrl + sDelimiter;
			}

			if (sRootUrl.EndsWith(sDelimiter) == false) {
				sRootUrl = sRootUrl + sDelimiter;
			}
	
			// Start loop:  We only want to replace occurrences after our current location
			// To prevent endless looping.  Also will decrease execution time since the
			// Majority of strings sworked already
			while (nLocation != -1 && nLocation < sHtml.Length) {  
				// Decalre variables
				string sValue; 

				// lc html for tag searching.
				string sHtmlLower = sHtml.ToLower();
				
				// Ensure we ahve a sTag
				if (nLocation == -1) return;
				
				sValue = "";
				
				string sAttribute = "";
				string sOldPath	= "";

				// Find the tag location
				nLocation = sHtmlLower.IndexOf(sTag, nLocation);
				// The search runs on the lower-cased copy, so attribute names match in any case.
				// Positions match sHtml because only case differs.
				if (nLocation == -1) return;
			
			    // bTest to see if the src is in a tag (the end > token is after it)				
				int nTagEnd = sHtmlLower.IndexOf(">", nLocation);
				int nEquals	 = sHtmlLower.IndexOf("=", nLocation);

				// The match counts only when its '=' comes before the next '>'. With no '>' left,
				// nTagEnd is -1, this fails, and nLocation becomes -1, ending the loop.
				if (nEquals < nTagEnd && nEquals > -1) {

					// Get the culprit....
					string sPath = "";

					// Find the opening quote after the tag
					int nQuotationCheck = 0;
					// The value starts after a double quote, else after a single quote, else right
					// after the attribute name, whichever is found before the tag end.
					nQuotationCheck = sHtmlLower.IndexOf('"', nLocation);
					if (nQuotationCheck == -1 || nQuotationCheck > nTagEnd) {
						// Must be a single quote
						nQuotationCheck = sHtmlLower.IndexOf('\'', nLocation);
						if (nQuotationCheck == -1 || nQuotationCheck > nTagEnd) {
							// choke.... must be unquoted string
							nQuotationCheck = nLocation + sTag.Length;
						} else {
							nQuotationCheck++;
						}
					} else {
						nQuotationCheck++;
					}

					// Find next occurance of all boundary conditions
					int nCloseQuote	  = 0;
					int nCloseQuote2 = 0;
					int nSpace	 = 0;
					int nFinal		  = 0;

					// Find the first occurance of a quote, or a space
					nCloseQuote  = sHtmlLower.IndexOf('"',  nQuotationCheck + 1); // '"'
					nCloseQuote2 = sHtmlLower.IndexOf('\'', nQuotationCheck + 1); //'"'
					nSpace		 = sHtmlLower.IndexOf(' ',  nQuotationCheck + 1); // ' '

					// A boundary not found falls back to the end of the tag
					if (nCloseQuote == -1) {
						nCloseQuote = nTagEnd;
					}
					
					if (nCloseQuote2 == -1) {
						nCloseQuote2 = nTagEnd;
					}

					if (nSpace == -1) {
						nSpace = nTagEnd;
					}
					
					// Find minimum occurance of boundaries
					nFinal = Math.Min(Math.Min(nCloseQuote, nCloseQuote2), nSpace);

					// Create final 
					sAttribute	= sHtml.Substring(nQuotationCheck, nFinal - nQuotationCheck);
					sOldPath	= sAttribute;

					// Get rid of whitespace
					sAttribute = sAttribute.Trim(' ');
					
					// Ignore if empty
					if (sAttribute.Length == 0 || sAttribute == null) {
						// An empty value is skipped up to the tag end.
						nLocation = nTagEnd;
						continue;
					}
	
					// Check for if the string deserves folder correction & base url assignment
					if ((sAttribute.ToLower().IndexOf("http://") == -1 && 
						sAttribute.ToLower().IndexOf("mailto:") == -1 && 
						sAttribute.ToLower().IndexOf("ftp:") == -1 && 
						sAttribute.ToLower().IndexOf("gopher:") == -1 && 
						sAttribute.ToLower().IndexOf("telnet:") == -1 && 
						sAttribute.ToLower().IndexOf("wais:") == -1 && 
						sAttribute.ToLower().IndexOf("file:") == -1 && 
						sAttribute.ToLower().IndexOf("https:") == -1 && 
						sAttribute.ToLower().IndexOf("cid:") == -1) 
			     		||
						(bImageEmbed &&
						(sAttribute.ToLower().IndexOf(".gif") > -1 ||
						sAttribute.ToLower().IndexOf(".jpg") > -1 ||
						sAttribute.ToLower().IndexOf(".png") > -1))) {
				
						// Replace string...
						if (sAttribute.IndexOf(sDelimiter) == 0)  {
							sValue = sRootUrl;
							if (sValue.EndsWith(sDelimiter)) {
								sValue = sValue.Substring(0, sValue.Length-1);
							}
						} else {
							// Replace the data
							sValue = sBaseUrl;
						}

						bool bImageReplaced = false;
				
						if (bImageEmbed) {					
							// The file is a image file, we have a slightly different action here

							// We explicitly gif, jpg, png to prevent from having 
							// to put in all the ContentTypes!!!  (instead we will do gif first)
							if (sAttribute.ToLower().IndexOf(".gif") > -1 ||
								sAttribute.ToLower().IndexOf(".jpg") > -1 ||
								sAttribute.ToLower().IndexOf(".png") > -1) {
								// the file name starts after the last separator of either kind
								int nLastSlash = Math.Max(sAttribute.LastIndexOf('/'), sAttribute.LastIndexOf('\\'));
								
								// The file name follows the last '/' or '\', so "img/a.gif" gives
								// "a.gif".
								string sImgLastPortion = sAttribute.Substring(nLastSlash+1);
								string sNewImagePath;

								// If we are expecting a url we will combine with the url delimiter
								if (bHttp) {
									// try and differentiate between referencing with a / or with no delimitor at all (/a.gif, a.gif)
									if (sAttribute.ToLower().IndexOf("http://") == -1 && sAttribute.ToLower().IndexOf("https://") == -1) {
										sNewImagePath = sValue;

										if (!sAttribute.StartsWith(sDelimiter) && !sNewImagePath.EndsWith(sDelimiter)) {
											sNewImagePath += sDelimiter;
										}

										sNewImagePath += sAttribute;
									} else {
										sNewImagePath = sAttribute;
									}
								} else { // bHttp == false
									if (sAttribute.IndexOf("\\") == -1) {
										// filename must be local!
										sNewImagePath = sValue + "\\" + sAttribute;
									} else {
										sNewImagePath = sAttribute;
									}
								}

								// Until the image is replaced, the attribute stands as it was
								sValue = sAttribute;

								// Set the new pathname GLOBALLY
								sPath = Path.Combine(sDirectory, sImgLastPortion);

								// Check to make sure we havent replaced write this pathname before!!!
								// (Why download it twice?)
								if (bSaveToFiles == true) {							
									// An image fetched before is replaced again, one that failed is not
									bool bSaved = (oProcessedImages.IndexOf(sNewImagePath) > -1);
									// oProcessedLinks holds every url already tried, so no url is
									// fetched twice. One that saved before is replaced again; one
									// that failed stays unreplaced.
									if (oProcessedLinks.IndexOf(sNewImagePath) == -1) {
									    bSaved = SaveWebImage(sNewImagePath, sPath);
									}
										
									// Do string activity necessary to replace necessary ONLY for
									// images that were sucessfully saved
									if (bSaved == true) {
										// Perform real replacement activity
										sHtml = sHtml.Remove(nQuotationCheck, nFinal - nQuotationCheck);
										
										// Replace string...										
										if (bImageLocal) {										
											// Replace the data
											sValue = "file://" + sPath;
										} else {
											// Replace the data
											sValue = "cid:" + sImgLastPortion;
										}

										// Insert the ouput pathname into the string
										sHtml = sHtml.Insert(nQuotationCheck, sValue);

										// Add the ProcessedImages entry (no need to process it again)
										if (oProcessedImages.IndexOf(sNewImagePath) == -1) {
										    oProcessedImages.Add(sNewImagePath);

											// Keys are local paths. A second url with the same
											// file name maps to the same path and keeps the first
											// entry.
											if (!oImagePathnames.ContainsKey(sPath)) {
												oImagePathnames.Add(sPath, null);
											}
										}
									}
								} else { // bSaveToFiles == false, saveToStrings
									string sImageBase64 = null;
									// An image fetched before is replaced again, one that failed is not
									bool bSaved = (oProcessedImages.IndexOf(sNewImagePath) > -1);
									if (oProcessedLinks.IndexOf(sNewImagePath) == -1) {
									    bSaved = SaveWebImage(sNewImagePath, out sImageBase64);
									}
										
									// Do string activity necessary to replace necessary ONLY for
									// images that were sucessfully saved
									if (bSaved == true) {
										// Perform real replacement activity
										sHtml = sHtml.Remove(nQuotationCheck, nFinal - nQuotationCheck);
										
										// Replace string...										
										if (bImageLocal) {										
											// Replace the data
											sValue = "file://" + sPath;
										} else {
											// Replace the data
											sValue = "cid:" + sImgLastPortion;
										}

										// Insert the ouput pathname into the string
										sHtml = sHtml.Insert(nQuotationCheck, sValue);

										// Add the ProcessedImages entry (no need to process it again)										
										if (oProcessedImages.IndexOf(sNewImagePath) == -1) {
										    oProcessedImages.Add(sNewImagePath);

											// There was problems with overwriting a pathname
											if (!oImagePathnames.ContainsKey(sPath)) {
												// The value holds the base64 image data for this
												// local path.
												oImagePathnames.Add(sPath, sImageBase64);
											}
										}
									}
								}
								
								// Add to the ProcessedLinks Collection
								oProcessedLinks.Add(sNewImagePath);

								// No need to go further
								bImageReplaced = true;
							}
						} // 

						if (!bImageReplaced) {
							// Replace the data
							sHtml = sHtml.Insert(nQuotationCheck, sValue);
						}

						// Fix image locations!!!
						nTagEnd = nTagEnd + sValue.Length - sAttribute.Length;
					}

					// lc htmlless
					sHtmlLower = sHtml.ToLower();
				}

				// The next search starts at the end of the current tag, so a value just written is
				// not matched again.
				nLocation = nTagEnd;
			} // while
		}
		#endregion [..Method: FixHtml]
	}
}
