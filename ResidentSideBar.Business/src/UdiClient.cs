/*
 * Process-wide client for the UDI service, reached over a named pipe. Building the single instance
 * creates a random uuid and a pipe-backed HttpClient, opens a server-sent event stream tagged with
 * that uuid, and starts a background loop that registers the wanted event names under the same
 * uuid. GET and POST calls share that HttpClient and a bearer header, and throw
 * UDIResponseException on any status but 200. Stream messages are repackaged as NotifyInfo and
 * raised through UdiNotify.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Sytazo.IO;
using HttpOverStream.NamedPipe;
using LaunchDarkly.EventSource;
using Newtonsoft.Json;

namespace ResidentSideBar.Business
{
    public class NotifyInfo
    {
        public string EventName { get; set; }
        public string Content { get; set; }
    }

    public class UdiClient
    {
        private static readonly object SingleLock = new object();
        private static UdiClient _udiClient;
        /// <summary>
        /// Identifies this client to the service: it appears both in the stream URL and in every
        /// subscribe and unsubscribe body, which links the two.
        /// </summary>
        private readonly string _uuid;
        private readonly HttpClient _httpClient;
        private EventSource _es;

        private const string Token = "<UDI_TOKEN>";
        private const string UdiPipeName = "com.ifpdos.udi.server";
        private const string SubscribeUrl = "/v1/udi/events/add";
        private const string UnSubscribeUrl = "/v1/udi/events/remove";

        public event EventHandler<NotifyInfo> UdiNotify;

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner one stops two threads that both saw null from each building a client.
        /// </summary>
        public static UdiClient GetInstance()
        {
            if (_udiClient == null)
            {
                lock (SingleLock)
                {
                    if (_udiClient == null)
                    {
                        _udiClient = new UdiClient();
                    }
                }
            }

            return _udiClient;
        }

        private UdiClient()
        {
            _uuid = Guid.NewGuid().ToString();
            _httpClient = new NamedPipeHttpClientBuilder(UdiPipeName).Build();
            StartEventSource();
        }

        public async Task<string> GetAsync(string uri)
        {
            return await SendRequestAsync(MakeRequestMessage(uri));
        }

        public async Task<string> PostAsync(string uri, string data)
        {
            return await SendRequestAsync(MakeRequestMessage(uri, data));
        }

        /// <summary>
        /// Registers event names under this client's uuid; matching events then arrive on the
        /// stream opened in the constructor.
        /// </summary>
        public async Task<string> Subscribe(string[] name)
        {
            return await PostAsync(SubscribeUrl, MakeEventListData(name));
        }

        public async Task<string> UnSubscribe(string[] name)
        {
            return await PostAsync(UnSubscribeUrl, MakeEventListData(name));
        }

        /// <summary>
        /// Paths are appended to a localhost base, so uri must start with a slash, as the
        /// UdiCommand request paths do. An empty data string keeps the default GET method, so
        /// PostAsync with empty data sends a GET with no body.
        /// </summary>
        private HttpRequestMessage MakeRequestMessage(string uri, string data = "")
        {
            var request = new HttpRequestMessage
            {
                RequestUri = new Uri("http://localhost" + uri)
            };

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            if (!string.IsNullOrEmpty(data))
            {
                request.Method = HttpMethod.Post;
                request.Content = new StringContent(data);
            }

            return request;
        }

        private async Task<string> SendRequestAsync(HttpRequestMessage requestMessage)
        {
            // The body is read before the status check so that a failure's body becomes the
            // exception message; any status other than 200, other success codes included, throws.
            var response = await _httpClient.SendAsync(requestMessage);
            var result = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new UDIResponseException(response.StatusCode, result);
            }

            return result;
        }

        private string MakeEventListData(string[] name)
        {
            // Newtonsoft keeps the property names as written, giving for example
            // {"Uuid":"...","EventNames":["v1/picture/autolight/enable"]}.
            return JsonConvert.SerializeObject(new { Uuid = _uuid, EventNames = name });
        }

        private void StartEventSource()
        {
            var url = $"http://localhost/v1/udi/events/subscribe?uuid={_uuid}";
            var config = Configuration.Builder(new Uri(url))
                .HttpClient(_httpClient)
                .RequestHeader("Authorization", "Bearer " + Token)
                .Build();
            _es = new EventSource(config);
            _es.MessageReceived += EventSource_OnMessageReceived;
            _es.Closed += EventSource_OnClosed;
            _es.Error += EventSource_OnError;
            // StartAsync is not awaited, so subscribing begins at once without waiting for the
            // stream to connect.
            _es.StartAsync();

            StartSubscribe();
        }

        /// <summary>
        /// True while a subscribe loop runs; the error and close handlers check it so they do not
        /// start a second loop beside one that is already retrying.
        /// </summary>
        private bool _isSubscribing;

        private void StartSubscribe()
        {
            // Set before the thread starts so an error or close raised straight away already sees
            // the loop as running.
            _isSubscribing = true;

            new Thread(async () =>
            {
                //循环订阅是为了防止订阅失败
                var isSucceed = false;
                // Retries every 3000 ms until one Subscribe call returns without throwing; a
                // non-200 reply throws UDIResponseException and so counts as a failure too.
                while (!isSucceed)
                {
                    try
                    {
                        var result = await Subscribe(new[]
                        {
                            UdiCommand.AutoLightEnableEvent,
                            UdiCommand.EnergySaveEnableEvent,
                            UdiCommand.EyeCareEnableEvent,
                            UdiCommand.ReadModeEnableEvent,
                            UdiCommand.BackLight,
                        });
                        Log.Info($"订阅事件通知结果: {result}");
                        isSucceed = true;
                    }
                    catch (Exception e)
                    {
                        Log.Poll($"订阅事件通知失败，{e.Message}, 重新订阅");
                        Thread.Sleep(3000);
                    }
                }

                _isSubscribing = false;
            })
            { IsBackground = true }.Start();
        }


        private void EventSource_OnError(object sender, ExceptionEventArgs e)
        {
            // An error while a loop runs is ignored, since that loop keeps retrying anyway.
            if (_isSubscribing)
            {
                return;
            }

            Log.Error("UDI 的事件监听 Error, 重新订阅");
            StartSubscribe();
        }

        private void EventSource_OnClosed(object sender, StateChangedEventArgs e)
        {
            if (_isSubscribing)
            {
                return;
            }

            Log.Error("UDI 的事件监听 Close, 重新订阅");
            StartSubscribe();
        }

        /// <summary>
        /// The original sender, the event source, is passed on to UdiNotify listeners.
        /// </summary>
        private void EventSource_OnMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            var notifyInfo = new NotifyInfo()
            {
                EventName = args.EventName,
                Content = args.Message.Data
            };

            UdiNotify?.Invoke(sender, notifyInfo);
        }
    }

    public class UDIResponseException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public string ErrorMessage { get; }

        /// <summary>
        /// The status is printed as its number, so NotFound shows as 404.
        /// </summary>
        public override string ToString()
        {
            return $"UDI Response Exception: status code: {(int)StatusCode}, message: {ErrorMessage}";
        }

        public UDIResponseException(HttpStatusCode statusCode, string errorMessage) : base(errorMessage)
        {
            StatusCode = statusCode;
            ErrorMessage = errorMessage;
        }
    }
}
