/*
 * Wraps an HTTP API whose base address is fixed at construction. Get and Upload put the optional
 * application and function names into the URL path and send their arguments as an encoded query
 * string. Post instead sends a JSON object that repeats application and function beside a ticket
 * and the serialized data. Each method resolves its path against the base through MergeUrl, then
 * hands a configured HttpClient to Request. Request adds the shared Headers before the per-call
 * ones, sends, calls Tracker and builds a Response. ParseBody fills Status, Message and Data only
 * when the body is a JSON object with a non-empty status.
 */
using Apewer;
using Apewer.Network;
using System;
using System.Collections.Generic;
using System.Text;

public class ApiClient
{
    /// <summary>
    /// Request adds these to every request made through this instance, ahead of the headers passed
    /// to the individual call.
    /// </summary>
    public StringPairs Headers { get; set; }

    /// <summary>
    /// Called after each send, on success and on failure alike, with the client so the caller can
    /// inspect the request and the response.
    /// </summary>
    public Action<Apewer.Network.HttpClient> Tracker { get; set; }

    /// <summary>
    /// API 的地址。
    /// </summary>
    private string _api = null;

    /// <summary>
    /// Invoked once per request rather than once per instance, so it can hand out a fresh value
    /// each time.
    /// </summary>
    private Func<string> _ticket = null;

    /// <summary>
    /// api must be non-empty or ArgumentNullException is thrown; a null ticket means no ticket is
    /// ever added.
    /// </summary>
    public ApiClient(string api, Func<string> ticket = null)
    {
        if (api.IsEmpty()) throw new ArgumentNullException(nameof(api));
        _api = api;
        _ticket = ticket;
        Headers = new StringPairs();
    }

    /// <summary>
    /// 方式 = GET。合并 URL、application 与 function。
    /// </summary>
    public Response Get(string application = null, string function = null, TextSet data = null, StringPairs headers = null, int timeout = 30000)
    {
        var url = new StringBuilder();
        // A null set is replaced so the ticket step and the loop below still work; a set passed in
        // by the caller receives the ticket itself.
        if (data == null) data = new TextSet(false);

        // URL.
        if (application.NotEmpty())
        {
            url.Append("/");
            url.Append(application.EncodeUrl());
        }
        if (function.NotEmpty())
        {
            url.Append("/");
            url.Append(function.EncodeUrl());
        }

        // ticket.
        if (_ticket != null)
        {
            var ticket = _ticket.Invoke();
            // A ticket already present in data wins; the supplied one is added only when the
            // ticket key is empty.
            if (ticket.NotEmpty() && data["ticket"].IsEmpty()) data["ticket"] = ticket;
        }

        // 参数.
        var first = true;
        foreach (var item in data.Origin())
        {
            // The first pair opens the query with '?' and later pairs join with '&'; e.g. pairs
            // a=1 and b=2 append ?a=1&b=2 after the path.
            url.Append(first ? "?" : "&");
            if (first) first = false;
            url.Append(item.Key.EncodeUrl());
            url.Append("=");
            url.Append(item.Value.EncodeUrl());
        }

        var u = url.ToString();             // URL.
        u = MergeUrl(u);                    // 合并 URL 和基 URL.
        var client = new Apewer.Network.HttpClient();
        client.Method = HttpMethod.GET;     // 请求方式.
        client.Url = u;                     // 请求 URL.

        // 请求.
        return Request(client, headers, timeout);
    }

    /// <summary>
    /// 方式 = POST。调用指定的 API 方法。以 application/json 格式传递数据。
    /// </summary>
    public Response Post(string application = null, string function = null, object data = null, StringPairs headers = null, int timeout = 30000)
    {
        var url = new StringBuilder();
        var j = Json.NewObject();

        // URL.
        if (application.NotEmpty())
        {
            url.Append("/");
            url.Append(application.EncodeUrl());
            // Application and function go both into the URL path and into the JSON body.
            j.SetProperty("application", application);
        }
        if (function.NotEmpty())
        {
            url.Append("/");
            url.Append(function.EncodeUrl());
            j.SetProperty("function", function);
        }

        // ticket.
        if (_ticket != null)
        {
            var ticket = _ticket.Invoke();
            // Unlike Get there is no caller data to take precedence, so a non-empty ticket is
            // always set.
            if (ticket.NotEmpty()) j.SetProperty("ticket", ticket);
        }

        // 参数.
        j.SetProperty("data", Json.From(data, false, 8, true));

        string u = url.ToString();              // URL.
        byte[] body = j.ToString().Bytes();     // 数据内容.

        var client = new Apewer.Network.HttpClient();
        client.Method = HttpMethod.POST;        // 请求方式.
        client.Url = MergeUrl(u);               // 请求 URL.
        client.RequestContentType = "application/json";
        client.RequestData = body;              // 数据内容.

        // 请求.
        return Request(client, headers, timeout);
    }

    /// <summary>
    /// 方式 = POST。调用指定的 API 方法。
    /// </summary>
    public Response Upload(string application = null, string function = null, TextSet args = null, byte[] body = null, StringPairs headers = null, int timeout = 180000)
    {
        var url = new StringBuilder();
        // A null set is replaced so the ticket can be added; a caller's set receives the ticket
        // itself.
        if (args == null) args = new TextSet(false);

        // URL.
        if (application.NotEmpty())
        {
            url.Append("/");
            url.Append(application.EncodeUrl());
        }
        if (function.NotEmpty())
        {
            url.Append("/");
            url.Append(function.EncodeUrl());
        }

        // ticket.
        if (_ticket != null)
        {
            var ticket = _ticket.Invoke();
            // As in Get, the ticket travels in the query string, because the body carries raw
            // bytes.
            if (ticket.NotEmpty() && args["ticket"].IsEmpty()) args["ticket"] = ticket;
        }

        // 参数.
        var first = true;
        foreach (var item in args.Origin())
        {
            url.Append(first ? "?" : "&");
            if (first) first = false;
            url.Append(item.Key.EncodeUrl());
            url.Append("=");
            url.Append(item.Value.EncodeUrl());
        }

        string u = url.ToString();              // URL.
        u = MergeUrl(u);                        // 合并 URL 和基 URL.

        var client = new Apewer.Network.HttpClient();
        client.Method = HttpMethod.POST;        // 请求方式.
        client.Url = u;                         // 请求 URL.
        // The body goes out as given; its default is null.
        client.RequestContentType = "application/octet-stream";
        client.RequestData = body;              // 请求的数据体.

        // 请求.
        return Request(client, headers, timeout);
    }

    /// <summary>
    /// 合并 API-URL 和 URL。
    /// </summary>
    public string MergeUrl(string url)
    {
        // Starts from the base address with a trailing slash, then appends the path segments with
        // empty ones dropped, so leading or doubled slashes in url collapse.
        var merge = new StringBuilder();
        if (_api.NotEmpty())
        {
            var a = _api.AssureEnds("/");
            merge.Append(a);
        }

        if (url.NotEmpty())
        {
            // Only the text before the first '?' is treated as path; every later piece is
            // re-joined with '?', so 'a?b?c' keeps its query as '?b?c'.
            var queryStart = url.Split('?');
            var parts = queryStart[0].Split('/');
            bool first = true;
            foreach (var part in parts)
            {
                // Empty segments come from leading, trailing or doubled slashes; e.g. '//app/'
                // contributes only 'app'.
                if (part.IsEmpty())
                {
                    continue;
                }
                // No slash goes before the first segment, because the base already ends with '/'.
                if (first) first = false; else merge.Append("/");
                merge.Append(part);
            }
            for (int i = 1; i < queryStart.Length; i++)
            {
                merge.Append("?");
                merge.Append(queryStart[i]);
            }
        }

        return merge.ToString();
    }

    private Response Request(Apewer.Network.HttpClient client, StringPairs headers, int timeout)
    {
        if (client == null) return null;

        // A zero or negative timeout falls back to 30000.
        client.Timeout = (timeout > 0 ? timeout : 30000);       // 超时.
        // The header set is rebuilt here, replacing whatever was on the client before.
        client.RequestHeaders = new StringPairs();

        // API 请求头.
        if (Headers != null)
        {
            foreach (var header in Headers)
                client.RequestHeaders.Add(header);
        }

        // 请求的请求头.
        if (headers != null)
        {
            foreach (var header in headers)
                client.RequestHeaders.Add(header);
        }

        // Send hands back the failure, if any, as a value, so every outcome is turned into a
        // Response below.
        var exception = client.Send(true);      // 发送请求.
        // Tracker sees the client before the Response is built, on every path.
        Tracker?.Invoke(client);

        // 构造返回.
        var response = new Response();
        if (exception == null)
        {
            response.Headers = client.ResponseHeaders;
            response.Body = client.ResponseData;
            ParseBody(response);
            return response;
        }
        else
        {
            // WebException.
            if (exception is System.Net.WebException ex)
            {
                // A WebException that carries a response, such as an HTTP error status, keeps the
                // server's headers and body, so a JSON error body can still set Status and Message
                // in ParseBody.
                response.Status = ex.Status.ToString();
                response.Message = ex.Message;

                // 从响应中转化.
                var rsp = ex.Response;
                if (rsp != null)
                {
                    response.Headers = new StringPairs();

                    // A header name can hold several values; each value is added as its own pair.
                    foreach (var key in rsp.Headers.AllKeys)
                    {
                        var values = rsp.Headers.GetValues(key);
                        foreach (var value in values)
                            response.Headers.Add(key, value);
                    }
                    response.Body = ex.Response.GetResponseStream().Read();
                    ParseBody(response);
                    return response;
                }
                else return response;
            }
            else
            {
                // Any other exception yields status 'exception' and a message such as
                // '<TimeoutException> text', with no headers or body.
                response.Status = "exception";
                response.Message = $"<{exception.GetType().Name}> {exception.Message}";
                return response;
            }
        }
    }

    /// <summary>
    /// 尝试解析 JSON 格式的请求体。
    /// </summary>
    private static void ParseBody(Response response)
    {
        // 变量.
        if (response == null || response.Body.IsEmpty()) return;
        // Text is set for any non-empty body, even one that turns out not to be JSON.
        response.Text = response.Body.Text();
        if (response.Text.IsEmpty()) return;

        // 转化为 json.
        var json = Json.From(response.Text);
        // Only a JSON object goes on; arrays, scalars and unparsable text leave Status as it was.
        if (!json || !json.IsObject) return;

        // 状态码.
        var status = json["status"];
        // Without a status nothing more is set, so Message and Data are only ever filled together
        // with Status.
        if (status.IsEmpty()) return;

        // 响应对象.
        response.Status = status;
        response.Message = json["message"];
        response.Data = json.GetProperty("data");
    }

    /// <summary>
    /// API 的处理响应。
    /// </summary>
    [Serializable]
    public class Response
    {
        /// <summary>
        /// 获取响应头。
        /// </summary>
        public StringPairs Headers { get; internal set; }

        /// <summary>
        /// 获取响应体。
        /// </summary>
        public byte[] Body { get; internal set; }

        /// <summary>
        /// 获取已解码的响应体。
        /// </summary>
        public string Text { get; internal set; }

        /// <summary>
        /// [success | failure] 成功。
        /// </summary>
        public string Status { get; internal set; }

        /// <summary>
        /// 消息。
        /// </summary>
        public string Message { get; internal set; }

        /// <summary>
        /// 数据。
        /// </summary>
        public Json Data { get; internal set; }
    }

    /// <summary>
    /// 数据列表。
    /// </summary>
    [Serializable]
    public class DataList<T>
    {
        /// <summary>
        /// 列表的项数。
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 数据。
        /// </summary>
        public T[] List { get; set; }

        /// <summary>
        /// 判断实例是否有效。
        /// </summary>
        public static implicit operator bool(DataList<T> data)
        {
            // Valid only when Count is at least 1 and equals the length of a non-null List; e.g.
            // Count 3 with 2 items is false.
            if (data == null) return false;
            if (data.Count < 1) return false;
            if (data.List == null) return false;
            if (data.List.Length < 1) return false;
            if (data.List.Length != data.Count) return false;
            return true;
        }
    }
}
