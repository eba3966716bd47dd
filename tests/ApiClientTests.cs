/*
 * Tests the HTTP client against a loopback HttpListener. Each test binds a listener to a free
 * port, and Serve answers exactly one request on a background task, recording its path and query,
 * content type and body in shared fields. The test starts Serve, calls the client, then waits on
 * the served task so those fields are filled. Finally it compares them and the parsed reply with
 * the expected values.
 */
using Apewer;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace RFIDForm.Tests
{
    public class ApiClientTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly int port;
        /// <summary>
        /// Written by Serve's task and read only after that task has been waited on.
        /// </summary>
        private string url, contentType, body;

        public ApiClientTests()
        {
            port = Stands.FreePort();
            // HttpListener prefixes must end in a slash; the base URLs given to the client below
            // point at this same port.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
        }

        public void Dispose() => listener.Close();

        /// <summary>Serves one request with the reply given, keeping what was asked.</summary>
        private Task Serve(int status, string reply)
        {
            return Task.Run(() =>
            {
                // Blocks until the request arrives. Serve is started before each client call
                // because that call blocks until this task answers.
                var context = listener.GetContext();
                url = context.Request.Url.PathAndQuery;
                contentType = context.Request.ContentType;
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response sends it and ends the exchange; until then the client keeps
                // waiting.
                context.Response.Close();
            });
        }

        [Fact]
        public void GetPostAndUploadSendTheirRequestAndParseTheReply()
        {
            // The ticket contains +, / and =, so the tests show it percent-escaped in query
            // strings and left as is in JSON bodies.
            var client = new ApiClient($"http://127.0.0.1:{port}/api", () => "T+1/=");
            const string ok = "{\"status\":\"success\",\"message\":\"done\",\"data\":{\"sn\":\"JS2612010001\",\"pmax\":590.12}}";

            var served = Serve(200, ok);
            var response = client.Get("module", "get", new TextSet(false) { ["sn"] = "JS 01" });
            served.Wait();
            // The ticket is appended after the given parameters, and both values are escaped: "JS
            // 01" becomes JS%2001 and "T+1/=" becomes T%2B1%2F%3D.
            Assert.Equal("/api/module/get?sn=JS%2001&ticket=T%2B1%2F%3D", url);
            Assert.Equal("success", response.Status);
            Assert.Equal("done", response.Message);
            Assert.Equal("JS2612010001", response.Data["sn"]);
            // The number 590.12 in the reply is compared as the text "590.12".
            Assert.Equal("590.12", response.Data["pmax"]);

            served = Serve(200, ok);
            response = client.Post("module", "save", new { sn = "JS2612010001" });
            served.Wait();
            Assert.Equal("/api/module/save", url);
            Assert.Equal("application/json", contentType);
            // Post puts everything in the JSON body in this order: application, function, ticket
            // and data. The query string stays empty.
            Assert.Equal("{\"application\":\"module\",\"function\":\"save\",\"ticket\":\"T+1/=\",\"data\":{\"sn\":\"JS2612010001\"}}", body);
            Assert.Equal("success", response.Status);

            served = Serve(200, ok);
            response = client.Upload("file", "put", new TextSet(false) { ["name"] = "log" }, Encoding.UTF8.GetBytes("bytes"));
            served.Wait();
            // Upload builds its query like Get and sends the raw bytes as the body.
            Assert.Equal("/api/file/put?name=log&ticket=T%2B1%2F%3D", url);
            Assert.Equal("application/octet-stream", contentType);
            Assert.Equal("bytes", body);
            Assert.Equal("done", response.Message);
        }

        [Fact]
        public void ReplyThatIsNotSuccessfulKeepsItsJson()
        {
            // With no ticket provider, no ticket parameter is added, and the base's trailing slash
            // leaves a single slash before module.
            var client = new ApiClient($"http://127.0.0.1:{port}/");

            // A 400 status with a JSON body still yields its status and message rather than an
            // error.
            var served = Serve(400, "{\"status\":\"failure\",\"message\":\"sn missing\"}");
            var response = client.Get("module", "get");
            served.Wait();
            Assert.Equal("/module/get", url);
            Assert.Equal("failure", response.Status);
            Assert.Equal("sn missing", response.Message);

            served = Serve(500, "not json");
            response = client.Get("module", "get");
            served.Wait();
            // A body that is not JSON is kept as Text, and Status becomes "ProtocolError".
            Assert.Equal("ProtocolError", response.Status);
            Assert.Equal("not json", response.Text);
        }
    }
}
