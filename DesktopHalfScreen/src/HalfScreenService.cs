/*
 * Sends one authenticated POST through a local named pipe, with a JSON body that turns half-screen
 * mode on, and wraps the outcome in a result object. Any exception thrown while building or
 * sending the request is caught and becomes a failed result with the exception's HResult and
 * messages, so the caller never has to handle an exception. An HTTP reply keeps its status code,
 * and only a success status counts as success.
 */
using HttpOverStream.NamedPipe;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DesktopHalfScreen
{
    public class HalfScreenService
    {
        private const string Token = "YOUR_API_TOKEN";
        private const string UdiPipeName = @"com.ifpdos.udi.server";
        private const string ApiUrl = @"http://localhost/v1/system/screen/half/enable";

        public async Task<SetHalfScreenEnabledResponse> SetHalfScreenEnabledAsync()
        {
            try
            {
                // A new client is built and disposed on every call, and it carries the request
                // over the named pipe given here.
                using (HttpClient client = new NamedPipeHttpClientBuilder(UdiPipeName).Build())
                {
                    HttpRequestMessage message = this.MakeHalfScreenEnabledRequestMessage();
                    HttpResponseMessage responseMessage = await client.SendAsync(message);
                    return new SetHalfScreenEnabledResponse(responseMessage);
                }
            }
            catch (Exception ex)
            {
                return new SetHalfScreenEnabledResponse(ex);
            }
        }

        private HttpRequestMessage MakeHalfScreenEnabledRequestMessage()
        {
            // Through the JsonProperty name below, this serializes to {"enable":true}.
            var requestBody = JsonConvert.SerializeObject(new HalfScreenRequestBody(true));
            return new HttpRequestMessage()
            {
                RequestUri = new Uri(ApiUrl),
                Method = HttpMethod.Post,
                Content = new StringContent(requestBody),
                Headers =
                {
                    Authorization = new AuthenticationHeaderValue(scheme: "Bearer", parameter: Token)
                }
            };
        }
    }

    [JsonObject]
    public class HalfScreenRequestBody
    {
        public HalfScreenRequestBody(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        [JsonProperty("enable")] public bool IsEnabled { get; }
    }

    public class SetHalfScreenEnabledResponse
    {
        /// <summary>
        /// Marks a transport failure: ErrorCode holds the HResult, and Message joins the outer and
        /// inner exception texts with no separator, so "A" and "B" become "AB".
        /// </summary>
        public SetHalfScreenEnabledResponse(Exception ex)
        {
            this.Success = false;
            this.IsRequestError = true;
            this.ErrorCode = ex.HResult;
            this.Message = $"{ex.Message}{ex.InnerException?.Message}";
        }

        /// <summary>
        /// Here ErrorCode is the numeric HTTP status and Message is the enum name, so a 404 gives
        /// 404 and "NotFound".
        /// </summary>
        public SetHalfScreenEnabledResponse(HttpResponseMessage responseMessage)
        {
            this.IsRequestError = false;
            this.Success = responseMessage.IsSuccessStatusCode;
            this.ErrorCode = (int)responseMessage.StatusCode;
            this.Message = $"{responseMessage.StatusCode}";
        }

        public bool Success { get; }

        public int ErrorCode { get; }

        public bool IsRequestError { get; }

        public string Message { get; }
    }
}
