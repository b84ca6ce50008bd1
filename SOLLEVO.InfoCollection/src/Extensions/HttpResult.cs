namespace SOLLEVO.InfoCollection.Extensions
{
    /// <summary>
    /// Starts with IsSuccess false and empty Content, which is exactly what the failure paths
    /// return.
    /// </summary>
    class HttpResult
    {
        internal bool IsSuccess { get; set; }

        internal string Content { get; set; } = string.Empty;
    }
}
