/*
 * Serves HTTP requests on a single HttpListener prefix. Each request is turned into a string for a
 * handler, and the handler's string is written back as the response body. Start arms one
 * asynchronous accept, and each completed accept arms the next before handling its own request, so
 * accepting continues until Stop closes the listener. The handler is either the delegate given to
 * the constructor or an override of OnProcessRequest.
 */
namespace Utils.Common.Network
{
	using Logging;
	using System;
	using System.IO;
	using System.Net;

	public class HttpServer : BaseLoggerSource
	{
		private readonly Func<string, string> _newRequest;
		private HttpListener _listener;
		private string _address;
		private int _port;

		public HttpServer()
		{
			Address = "localhost";
			Port = 8080;
		}

		public HttpServer(Func<string, string> newRequest)
			: this()
		{
			if (newRequest == null)
				throw new ArgumentNullException("newRequest");

			_newRequest = newRequest;
		}

		public string Address
		{
			get { return _address; }
			set { _address = value; }
		}

		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}

		public void Start()
		{
			if (_listener != null)
				throw new InvalidOperationException("HttpServer already started.");

			var hostname = Address.CompareInvariant("*") ? "localhost" : Address;

			var prefix = string.Format("http://{0}:{1}/", hostname, Port);

			this.LogInfo("HttpServer starting on '{0}'.", prefix);

			_listener = new HttpListener();
			_listener.Prefixes.Add(prefix);
			_listener.Start();
			_listener.BeginGetContext(OnContext, _listener);

			this.LogInfo("HttpServer started.");
		}

		public void Stop()
		{
			if (_listener == null)
				return;

			this.LogInfo("HttpServer stopping...");

			_listener.Stop();
			_listener.Close();
			_listener = null;

			this.LogInfo("HttpServer stopped.");
		}

		protected virtual string OnProcessRequest(string request)
		{
			if (_newRequest == null)
				throw new InvalidOperationException("Request handler is not set.");

			return _newRequest(request);
		}

		private void OnContext(IAsyncResult ar)
		{
			try
			{
				var listener = (HttpListener)ar.AsyncState;
				// Re-arming before EndGetContext lets the next request be accepted while this one
				// is still being processed.
				listener.BeginGetContext(OnContext, listener);

				var context = listener.EndGetContext(ar);
				var request = context.Request;

				using (var response = context.Response)
				{
					string data;

					// POST requests pass their body, decoded with the request's encoding. Other
					// methods pass the raw URL, for example "/status?x=1".
					if (request.HttpMethod == "POST")
					{
						using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
							data = reader.ReadToEnd();
					}
					else
						data = request.RawUrl;

					this.LogInfo("HttpServer received request from '{0}': '{1}'.", request.RemoteEndPoint, data);

					// The reply is encoded with the request's encoding, and its byte length is
					// sent as Content-Length with chunking turned off.
					var buffer = OnProcessRequest(data).ToBytes(request.ContentEncoding);

					response.SendChunked = false;
					response.StatusCode = (int)HttpStatusCode.OK;
					response.Headers.Clear();
					response.Headers.Add(HttpResponseHeader.Pragma, string.Empty);
					response.Headers.Add(HttpResponseHeader.CacheControl, string.Empty);
					response.Headers.Add(HttpResponseHeader.Server, "localhost");
					response.ContentLength64 = buffer.Length;

					response.OutputStream.Write(buffer, 0, buffer.Length);
				}
			}
			catch (Exception ex)
			{
				// Any exception from accepting, reading, the handler or writing is logged here and
				// not rethrown from the callback.
				this.LogError("HttpServer ar error.", ex);
			}
		}
	}
}
