using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Sytazo.Net.Http
{
    /// <summary>
    /// JSON 接口的 GET 请求：相对地址和请求头
    /// </summary>
    public abstract class JsonRequest
    {
        /// <summary>
        /// 相对于客户端基地址的地址（可带查询串）
        /// </summary>
        public string Url { get; protected set; }

        public WebHeaderCollection HeaderCollection { get; protected set; } = new WebHeaderCollection();
    }

    /// <summary>
    /// JSON 接口的回复
    /// </summary>
    public abstract class JsonResponse
    {
        /// <summary>
        /// 业务上是否成功（HTTP 成功之外，由接口自己的返回码决定）
        /// </summary>
        public virtual bool IsSuccessBusiness => true;
    }

    /// <summary>
    /// 发送 JsonRequest 并把回复的 JSON 转成 JsonResponse
    /// </summary>
    public class JsonHttpClient
    {
        private readonly Uri _baseAddress;

        public JsonHttpClient(string baseAddress)
        {
            _baseAddress = new Uri(baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/");
        }

        /// <summary>
        /// HTTP 失败或回复不是 JSON 时抛出异常
        /// </summary>
        public async Task<TResponse> SendAsync<TResponse>(JsonRequest request) where TResponse : JsonResponse
        {
            // A Url starting with "/" resolves against the host root, and an absolute Url replaces
            // the base address.
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(_baseAddress, request.Url));
            webRequest.Method = "GET";
            webRequest.Accept = "application/json";
            foreach (string name in request.HeaderCollection)
            {
                // HttpWebRequest rejects restricted headers such as Host or User-Agent set through
                // Headers with an ArgumentException.
                webRequest.Headers[name] = request.HeaderCollection[name];
            }

            // A non-success status surfaces as a WebException here; IsSuccessBusiness is not
            // checked in this method.
            using (var response = await webRequest.GetResponseAsync())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JsonConvert.DeserializeObject<TResponse>(await reader.ReadToEndAsync());
            }
        }
    }
}
