using Windows.Media.MediaProperties;

namespace LuckyRandom.UWP
{
    /// <summary>
    /// 摄像头的一种流格式：视频或图片格式时有宽高，其他格式为 0
    /// </summary>
    public class StreamPropertiesHelper
    {
        public StreamPropertiesHelper(IMediaEncodingProperties properties)
        {
            EncodingProperties = properties;
        }

        public IMediaEncodingProperties EncodingProperties { get; }

        /// <summary>
        /// Video encoding properties are tried before image properties; audio or other kinds give
        /// 0.
        /// </summary>
        public uint Width => (EncodingProperties as VideoEncodingProperties)?.Width ?? (EncodingProperties as ImageEncodingProperties)?.Width ?? 0;

        /// <summary>
        /// Same rule as Width, so both are 0 for a format that is neither video nor image.
        /// </summary>
        public uint Height => (EncodingProperties as VideoEncodingProperties)?.Height ?? (EncodingProperties as ImageEncodingProperties)?.Height ?? 0;
    }
}
