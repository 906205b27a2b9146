/*
 * Calls GyazoExtensions.PostImage with a file name, a description and a short image byte array,
 * while WebRequest.RegisterPrefix routes its fixed upload address to a local UploadService, then
 * checks the path, fields and image the service received and that the link starts with its
 * address.
 */
using System.Linq;
using System.Net;
using System.Text;
using Utils.Common;
using Xunit;

namespace Tests.Network
{
	/// <summary>
	/// GyazoExtensions.PostImage reaches the stand-in upload service (stubs/UploadService) at
	/// the address the code names, redirected by WebRequest.RegisterPrefix.
	/// </summary>
	public class UploadTests
	{
		[Fact]
		public void PostImageReturnsLinkFromService()
		{
			using (var service = new UploadService.UploadService())
			{
				WebRequest.RegisterPrefix("https://upload.gyazo.com/", new UploadService.UploadService.Redirect(service.BaseAddress));
				var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D, 1, 2, 3 };

				var link = GyazoExtensions.PostImage("chart.png", "EURUSD H1", png);

				Assert.Equal("/api/upload", service.LastPath);
				Assert.Equal("chart.png", service.LastFileName);
				Assert.Equal("EURUSD H1", Encoding.UTF8.GetString(service.LastFields["desc"]));
				// Only the first png.Length bytes are compared, so any bytes the service kept
				// beyond them do not count.
				Assert.Equal(png, service.LastImage.Take(png.Length));
				Assert.Equal(png, service.LastFields["imagedata"].Take(png.Length));
				Assert.StartsWith(service.BaseAddress, link);
				Assert.True(link.Length > service.BaseAddress.Length);
			}
		}
	}
}
