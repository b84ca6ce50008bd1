namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 消息头
    /// </summary>
    public class RequestMessageHeader
    {
        /// <param name="targetId">目标：客户端Id、服务名或 BuildinTargetId.AllUser</param>
        /// <param name="timeout">等待送达或回复的超时时间，单位秒</param>
        /// <param name="sourceId">发送者Id，为null时由发送方填入自己的Id</param>
        public RequestMessageHeader(string targetId, int timeout, string sourceId = null)
        {
            TargetId = targetId;
            // Timeout is in seconds and is not validated here, so zero or negative values pass
            // through unchanged.
            Timeout = timeout;
            // When SourceId is null, ServerService.Notify uses the service name as the source.
            SourceId = sourceId;
        }

        public string TargetId { get; }

        public int Timeout { get; }

        public string SourceId { get; }
    }

    /// <summary>
    /// 请求或通知消息
    /// </summary>
    public class RequestMessage
    {
        public RequestMessage(RequestMessageHeader header, string body)
        {
            Header = header;
            Body = body;
        }

        public RequestMessageHeader Header { get; }

        public string Body { get; }
    }

    /// <summary>
    /// 请求的回复
    /// </summary>
    public class ResponseMessage
    {
        public ResponseMessage(string body)
        {
            Body = body;
        }

        public string Body { get; }

        /// <summary>
        /// Returns the body as is, which may be null.
        /// </summary>
        public override string ToString() => Body;
    }
}
