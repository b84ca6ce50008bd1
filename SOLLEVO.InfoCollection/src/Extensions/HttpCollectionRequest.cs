using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace SOLLEVO.InfoCollection.Extensions
{
    /// <summary>
    /// Each call sends one request to ReportURL. Failures do not throw; they return an HttpResult
    /// with IsSuccess false and empty Content.
    /// </summary>
    class HttpCollectionRequest
    {
        public HttpCollectionRequest(string reportUrl, string contentType)
        {
            ReportURL = reportUrl;
            ContentType = contentType;
        }

        public string ContentType { get; private set; }

        public string ReportURL { get; private set; }

        public HttpResult PostCommit(string postedStrings, Dictionary<string, string> headers)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(ReportURL);
            webRequest.Method = "POST";
            webRequest.ContentType = ContentType;

            // headers must not be null. Headers that HttpWebRequest restricts, such as
            // Content-Length, throw ArgumentException here, outside the try.
            foreach (var pair in headers)
            {
                webRequest.Headers.Add(pair.Key, pair.Value);
            }

            var byteArray = Encoding.UTF8.GetBytes(postedStrings);
            // Must be the UTF-8 byte count, not the string length, because non-ASCII characters
            // take more than one byte.
            webRequest.ContentLength = byteArray.Length;
           
            try
            {
                var newStream = webRequest.GetRequestStream();
                newStream.Write(byteArray, 0, byteArray.Length);
                newStream.Close();
            }
            catch (Exception ex)
            {
                Console.Write("连接服务器失败! " + ex.Message);
                return new HttpResult();
            }

            try
            {
                // GetResponse throws WebException for error status codes, so those replies also
                // end in the catch with IsSuccess false.
                return new HttpResult { Content = CommonResponse(webRequest), IsSuccess = true };
            }
            catch (Exception)
            {
                Console.Write("获取服务器返回失败");
                return new HttpResult();
            }
        }

        public HttpResult GetCommit()
        {
            var request = (HttpWebRequest)WebRequest.Create(ReportURL);
            request.ContentType = ContentType;
            request.Method = "GET";

            try
            {
                return new HttpResult { Content = CommonResponse(request), IsSuccess = true };
            }
            catch (Exception)
            {
                Console.Write("获取服务器返回失败");
                return new HttpResult();
            }
        }

        private string CommonResponse(HttpWebRequest webRequest)
        {
            var result = string.Empty;

            var response = webRequest.GetResponse() as HttpWebResponse;

            if (response == null)
            {
                return result;
            }

            using (var dataStream = response.GetResponseStream())
            {
                if (dataStream == null)
                {
                    return result;
                }

                // StreamReader decodes as UTF-8 by default, whatever charset the response
                // declares.
                using (var reader = new StreamReader(dataStream))
                {
                    result = reader.ReadToEnd();
                }
            }

            return result;
        }
    }

}
