// Stand-in for the Apewer library, which no registry here serves: its HTTP client, handed on to HttpWebRequest.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Apewer.Network
{
    /// <summary>
    /// The HTTP client runs on HttpWebRequest. Send writes a body only for POST, gathers the
    /// response headers and body, and stores any exception, rethrowing it unless catch is true.
    /// Post sends with catch set, and MergeForm percent-encodes each pair and joins the pairs with
    /// '&amp;'.
    /// </summary>
    public enum HttpMethod
    {
        GET,
        POST,
    }

    public class HttpClient
    {
        public HttpMethod Method { get; set; } = HttpMethod.GET;
        public string Url { get; set; }
        public int Timeout { get; set; } = 30000;
        public StringPairs RequestHeaders { get; set; }
        public string RequestContentType { get; set; }
        public byte[] RequestData { get; set; }
        public StringPairs ResponseHeaders { get; private set; }
        public byte[] ResponseData { get; private set; }
        public Exception Exception { get; private set; }

        /// <summary>发送请求。catch 为 true 时返回异常，否则抛出。</summary>
        public Exception Send(bool @catch)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = Method.ToString();
                request.Timeout = Timeout;
                if (RequestHeaders != null) foreach (var header in RequestHeaders) request.Headers.Add(header.Key, header.Value);
                if (Method == HttpMethod.POST)
                {
                    if (RequestContentType.NotEmpty()) request.ContentType = RequestContentType;
                    var data = RequestData ?? new byte[0];
                    request.ContentLength = data.Length;
                    using (var stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    ResponseHeaders = new StringPairs();
                    foreach (var key in response.Headers.AllKeys) ResponseHeaders.Add(key, response.Headers[key]);
                    using (var stream = response.GetResponseStream()) ResponseData = stream.Read();
                }
                Exception = null;
            }
            catch (Exception ex)
            {
                Exception = ex;
                if (!@catch) throw;
            }
            return Exception;
        }

        public static HttpClient Post(string url, byte[] data, int timeout, string contentType)
        {
            var client = new HttpClient { Method = HttpMethod.POST, Url = url, RequestData = data, Timeout = timeout, RequestContentType = contentType };
            client.Send(true);
            return client;
        }

        /// <summary>组织为 URL 编码的表单。</summary>
        public static string MergeForm(TextSet form)
        {
            return string.Join("&", form.Origin().Select(item => item.Key.EncodeUrl() + "=" + item.Value.EncodeUrl()));
        }
    }
}
