using Newtonsoft.Json;

namespace Evribex.Tracking.Contract
{
    using System.Text.Json.Serialization;
    /// <summary>
    /// Plain message shape with no validator; the C# name MessageMessage is still written to JSON
    /// as "message".
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Gets or sets the type of the message.
        /// </summary>
        [JsonProperty("messageType")]
        [JsonPropertyName("messageType")]
        public string MessageType { get; set; }
        /// <summary>
        /// Gets or sets the message code.
        /// </summary>
        [JsonProperty("messageCode")]
        [JsonPropertyName("messageCode")]
        public long MessageCode { get; set; }
        /// <summary>
        /// Gets or sets the message. Should be short and informative for external users.
        /// </summary>
        [JsonProperty("message")]
        [JsonPropertyName("message")]
        public string MessageMessage { get; set; }
    }
}
