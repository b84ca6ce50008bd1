/*
 * Wraps a success flag and message in MailResult and turns it into JSON, where the keys come from
 * the DataMember names "Result" and "Message".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MailService
{
    public static class JsonExtension
    {
        public static string SerializeToJson(this MailResult mailResult)
        {
            return JsonConvert.SerializeObject(mailResult);
        }
    }

    [DataContract]
    public class MailResult
    {
        /// <summary>
        /// Message defaults to an empty string, so a plain success can be built from the flag
        /// alone.
        /// </summary>
        public MailResult(bool result, string message = "")
        {
            Result = result;
            Message = message;
        }

        [DataMember(Name = "Result")]
        public bool Result { get; }

        [DataMember(Name = "Message")]
        public string Message { get; }
    }
}
