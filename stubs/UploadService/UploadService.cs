// Stand-in for the screenshot upload service that GyazoExtensions.PostImage posts to; it is NOT
// the real service. A small HTTP server on loopback: it takes the multipart upload, keeps what it
// received and answers with JSON whose links are made from the received image. Reach it without
// changing the caller's address by WebRequest.RegisterPrefix(address, new UploadService.Redirect(BaseAddress)).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace UploadService
{
	public sealed class UploadService : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();

		public UploadService()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			BaseAddress = $"http://127.0.0.1:{port}/";
			_listener.Prefixes.Add(BaseAddress);
			_listener.Start();
			_listener.BeginGetContext(OnContext, null);
		}

		public string BaseAddress { get; }

		/// <summary>Path of the last upload request.</summary>
		public string LastPath { get; private set; }

		/// <summary>Parts of the last upload (text fields and files), by field name.</summary>
		public Dictionary<string, byte[]> LastFields { get; private set; }

		/// <summary>File name and content of the first file part of the last upload.</summary>
		public string LastFileName { get; private set; }

		public byte[] LastImage { get; private set; }

		public void Dispose()
		{
			_listener.Close();
		}

		private void OnContext(IAsyncResult ar)
		{
			HttpListenerContext context;
			try
			{
				context = _listener.EndGetContext(ar);
				_listener.BeginGetContext(OnContext, null);
			}
			catch (Exception)
			{
				return;
			}

			using (var response = context.Response)
			{
				try
				{
					var contentType = context.Request.ContentType ?? string.Empty;
					var index = contentType.IndexOf("boundary=", StringComparison.Ordinal);
					if (context.Request.HttpMethod != "POST" || index < 0)
						throw new InvalidDataException("multipart/form-data POST expected.");

					var body = new MemoryStream();
					context.Request.InputStream.CopyTo(body);
					LastImage = null;
					var fields = Parse(body.ToArray(), contentType.Substring(index + 9));
					var image = LastImage ?? throw new InvalidDataException("No file part.");

					LastPath = context.Request.Url.AbsolutePath;
					LastFields = fields;

					string id;
					using (var sha = SHA1.Create())
						id = BitConverter.ToString(sha.ComputeHash(image), 0, 10).Replace("-", "").ToLowerInvariant();

					var json = "{\"type\":\"png\",\"image_id\":\"" + id + "\",\"created_at\":\"" + DateTime.UtcNow.ToString("o")
						+ "\",\"permalink_url\":\"" + BaseAddress + id + "\",\"url\":\"" + BaseAddress + id + ".png\",\"thumb_url\":\""
						+ BaseAddress + "thumb/" + id + ".png\"}";
					Write(response, 200, json);
				}
				catch (Exception ex)
				{
					Write(response, 400, ex.Message);
				}
			}
		}

		private static void Write(HttpListenerResponse response, int status, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = status == 200 ? "application/json" : "text/plain";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Splits a multipart body into its parts (CRLF or LF line ends).
		/// </summary>
		private Dictionary<string, byte[]> Parse(byte[] body, string boundary)
		{
			var fields = new Dictionary<string, byte[]>();
			var delimiter = Encoding.ASCII.GetBytes("--" + boundary.Trim('"'));
			var position = IndexOf(body, delimiter, 0);
			while (position >= 0)
			{
				var start = position + delimiter.Length;
				if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
					break;

				var next = IndexOf(body, delimiter, start);
				if (next < 0)
					break;

				var part = new byte[next - start];
				Buffer.BlockCopy(body, start, part, 0, part.Length);
				AddPart(fields, part);
				position = next;
			}

			return fields;
		}

		private void AddPart(Dictionary<string, byte[]> fields, byte[] part)
		{
			var latin1 = Encoding.GetEncoding(28591);
			var text = latin1.GetString(part);
			var skip = text.StartsWith("\r\n") ? 2 : text.StartsWith("\n") ? 1 : 0;
			var crlf = text.IndexOf("\r\n\r\n", skip, StringComparison.Ordinal);
			var lf = text.IndexOf("\n\n", skip, StringComparison.Ordinal);
			var dataStart = crlf >= 0 && (lf < 0 || crlf < lf) ? crlf + 4 : lf + 2;
			var headers = Encoding.UTF8.GetString(part, skip, dataStart - skip);

			// The line end before the next delimiter belongs to the delimiter.
			var end = part.Length;
			if (end > dataStart && part[end - 1] == '\n')
				end -= end - 1 > dataStart && part[end - 2] == '\r' ? 2 : 1;

			var data = new byte[end - dataStart];
			Buffer.BlockCopy(part, dataStart, data, 0, data.Length);

			var name = Between(headers, "name=\"", "\"");
			var fileName = Between(headers, "filename=\"", "\"");
			if (fileName != null && LastImage == null)
			{
				LastFileName = fileName;
				LastImage = data;
			}

			if (name != null)
				fields[name] = data;
		}

		private static string Between(string text, string before, string after)
		{
			var index = text.IndexOf(before, StringComparison.Ordinal);
			if (index < 0)
				return null;

			index += before.Length;
			var end = text.IndexOf(after, index, StringComparison.Ordinal);
			return end < 0 ? null : text.Substring(index, end - index);
		}

		private static int IndexOf(byte[] data, byte[] pattern, int start)
		{
			for (var i = start; i <= data.Length - pattern.Length; i++)
			{
				var j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
					j++;
				if (j == pattern.Length)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Request creator for WebRequest.RegisterPrefix: sends a request for the registered address
		/// to the same path on this service.
		/// </summary>
		public sealed class Redirect : IWebRequestCreate
		{
			private readonly Uri _target;

			public Redirect(string baseAddress)
			{
				_target = new Uri(baseAddress);
			}

			public WebRequest Create(Uri uri)
			{
				return WebRequest.CreateHttp(new Uri(_target, uri.PathAndQuery));
			}
		}
	}
}
