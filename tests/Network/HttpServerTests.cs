/*
 * Runs an HttpServer on a free port and checks, through one WebClient, that the handler's return
 * value comes back as the response and that a stopped server serves requests again once started.
 */
using System.Net;
using Utils.Common.Network;
using Xunit;

namespace Tests.Network
{
	/// <summary>
	/// HttpServer answers through its handler, and starts again after Stop.
	/// </summary>
	public class HttpServerTests
	{
		[Fact]
		public void AnswersThroughHandlerAndRestartsAfterStop()
		{
			var server = new HttpServer(request => "got:" + request) { Port = NetworkTestKit.FreePort() };
			var address = $"http://localhost:{server.Port}/";
			using (var web = new WebClient())
			{
				server.Start();
				Assert.Equal("got:hello", web.UploadString(address, "hello"));
				// A GET passes the handler the path with its query, where a POST passed the body.
				Assert.Equal("got:/quote?id=7", web.DownloadString(address + "quote?id=7"));
				server.Stop();

				server.Start();
				Assert.Equal("got:again", web.UploadString(address, "again"));
				server.Stop();
			}
		}
	}
}
