/*
 * Uploads an image to the Gyazo upload endpoint as a multipart/form-data POST and returns the
 * permalink URL from the JSON reply. PostImage writes the title and description fields and then
 * the image part through the WriteString and WriteFile helpers, then closes the body with the
 * final boundary. Only after that does it request the response. The reply is parsed into the
 * private GyazoResponse shape by a shared serializer. An HTTP failure is turned by
 * CreateGatewayError into an InvalidOperationException that carries the status and, when
 * available, the server's error body.
 */
namespace Utils.Common;

using System;
using System.IO;
using System.Net;
using Utils.Common.Serialization;

public class GyazoExtensions
{
    private static readonly ISerializer _serializer = new NewtonsoftJsonSerializer();

    public static string PostImage(string title, string description, byte[] image)
    {
        // A new GUID for each request makes it very unlikely that the boundary appears inside the
        // field values or the image bytes; each part starts with "--" followed by this string.
        var boundary = $"------------------------{Guid.NewGuid()}";
        var nl = "\r\n";
        var request = (HttpWebRequest)WebRequest.Create("https://upload.gyazo.com/api/upload");
        request.ContentType = $"multipart/form-data; boundary={boundary}";
        request.Method = "POST";

        // Doubled braces survive interpolation as {0} and {1}, so the result is a string.Format
        // template: {0} becomes the field name and {1} the field text, followed by CRLF.
        var headerBodyTemplate = $"--{boundary}{nl}Content-Disposition: form-data; name=\"{{0}}\"{nl}{nl}{{1}}{nl}";
        // The header ends with a blank line so the raw image bytes follow directly. The title
        // doubles as the upload's filename, and the part is always declared as image/png.
        var headerFileTemplate = $"--{boundary}{nl}Content-Disposition: form-data; name=\"{{0}}\"; filename=\"{title}\"{nl}Content-Type: image/png{nl}{nl}";

        // The whole body must be written and the request stream disposed before GetResponse is
        // called, which is why the response is read in a separate block afterwards.
        using (var reqStream = request.GetRequestStream())
        {
            WriteString(reqStream, headerBodyTemplate, "title", title);
            WriteString(reqStream, headerBodyTemplate, "desc", description);
            WriteFile(reqStream, headerFileTemplate, "imagedata", image);
            // The boundary followed by "--" marks the end of the multipart body.
            WriteString(reqStream, $"{nl}--{boundary}--");
        }

        try
        {
            using (var response = request.GetResponse())
            using (var resStream = response.GetResponseStream())
            {
                if (resStream == null)
                    throw new InvalidOperationException(LocalizeResources.ResponseStreamIsNull);

                using (var sr = new StreamReader(resStream))
                {
                    var data = sr.ReadToEnd();

                    var resultImage = _serializer.Deserialize<GyazoResponse>(data.ToBytes());
                    
                    return resultImage.permalink_url;
                }
            }
        }
        catch (WebException ex)
        {
            throw CreateGatewayError(ex);
        }
    }

    private sealed class GyazoResponse
    {
        public string type { get; set; }
        public string thumb_url { get; set; }
        public DateTime created_at { get; set; }
        public string image_id { get; set; }
        public string permalink_url { get; set; }
        public string url { get; set; }
    }

    private static void WriteString(Stream reqStream, string template, string value, string filename)
    {
        // The arguments fill the template as (field name, field text); for "title" and "My shot"
        // the part has the name line, a blank line, then "My shot".
        var data = string.Format(template, value, filename).ToBytes();
        reqStream.Write(data, 0, data.Length);
    }    
    
    private static void WriteFile(Stream reqStream, string template, string filename, byte[] value)
    {
        // The file template's only placeholder {0} receives the field name; the image bytes are
        // not formatted but written raw below.
        var data = string.Format(template, filename, value).ToBytes();
        var newLine = "\r\n".ToBytes();

        reqStream.Write(data, 0, data.Length);
        reqStream.Write(value, 0, value.Length);
        // A CRLF ends the file part before the next delimiter.
        reqStream.Write(newLine, 0, newLine.Length);
    }

    private static void WriteString(Stream reqStream, string value)
    {
        var data = value.ToBytes();
        reqStream.Write(data, 0, data.Length);
    }

    private static Exception CreateGatewayError(WebException ex)
    {
        // The response is null when no HTTP reply was received, so only the exception's own
        // message is available.
        var errResponse = (HttpWebResponse)ex.Response;
        if (errResponse == null)
            return new InvalidOperationException(ex.Message, ex);

        using (var errStream = errResponse.GetResponseStream())
        {
            string message;
            if (errStream != null)
            {
                using var errReader = new StreamReader(errStream);
                var txt = errReader.ReadToEnd();
                message = string.Format(LocalizeResources.ApiGatewayError, errResponse.StatusCode, errResponse.StatusDescription, txt);
            }
            else
            {
                message = string.Format(LocalizeResources.ApiGatewayError2, errResponse.StatusCode, errResponse.StatusDescription);
            }

            return new InvalidOperationException(message, ex);
        }
    }
}
