/*
 * Runs a loopback HTTP server for the web tests. The constructor finds a free port, starts an
 * HttpListener on it, and runs the request loop in the background. The loop answers each request
 * from Files by exact path or with a 404, and counts each path in Requests. Dispose closes the
 * listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MailCore.Tests {
	/// <summary>
	/// A web server on 127.0.0.1 for the web jobs: serves the bytes a test puts under a path, 404 elsewhere,
	/// and counts the requests for each path
	/// </summary>
	internal sealed class TestWebServer : IDisposable {
		private readonly HttpListener m_oListener = new HttpListener();
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		public readonly Dictionary<string, int> Requests = new Dictionary<string, int>();
		public readonly string Url;

		public TestWebServer() {
			// Port 0 lets the system choose a free port; this listener is stopped so that
			// HttpListener can bind the same port.
			TcpListener oPortFinder = new TcpListener(IPAddress.Loopback, 0);
			oPortFinder.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)oPortFinder.LocalEndpoint).Port + "/";
			oPortFinder.Stop();
			m_oListener.Prefixes.Add(Url);
			m_oListener.Start();
			Task.Run(Serve);
		}

		private async Task Serve() {
			while (true) {
				HttpListenerContext oContext;
				try {
					// Closing the listener in Dispose makes this await throw, and returning ends
					// the loop.
					oContext = await m_oListener.GetContextAsync();
				} catch (Exception) {
					return;
				}
				string sPath = oContext.Request.Url.AbsolutePath;
				// Updates happen on the background loop, so the count is taken under a lock; a
				// path never seen counts from 0.
				lock (Requests) {
					Requests[sPath] = Requests.GetValueOrDefault(sPath) + 1;
				}
				// AbsolutePath leaves out any query string, so a path such as "/site/logo.gif"
				// must match a key exactly.
				if (Files.TryGetValue(sPath, out byte[] bytBody)) {
					oContext.Response.ContentLength64 = bytBody.Length;
					oContext.Response.OutputStream.Write(bytBody, 0, bytBody.Length);
				} else {
					oContext.Response.StatusCode = 404;
				}
				// Closing sends the response, so a 404 goes out with an empty body.
				oContext.Response.Close();
			}
		}

		public void Dispose() {
			m_oListener.Close();
		}
	}
}
