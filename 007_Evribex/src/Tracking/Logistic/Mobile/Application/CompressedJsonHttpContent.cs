/*
 * Supplies an object as HTTP request content that is serialized to JSON with Newtonsoft and
 * gzip-compressed straight into the outgoing stream. Properties whose value is null are left out,
 * and the Content-Type and Content-Encoding headers are set to match.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Evribex.Tracking.Logistic.Mobile.Application
{
    public class CompressedJsonHttpContent : HttpContent
    {
        private readonly object _payload;
        /// <summary>
        /// One serializer is shared by every instance, and it skips properties whose value is null.
        /// </summary>
        private static readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        public CompressedJsonHttpContent(object payload)
        {
            _payload = payload;

            Headers.ContentType = new MediaTypeHeaderValue("application/json");
            Headers.ContentEncoding.Add("gzip");
        }

        /// <summary>
        /// The compressed size is not known until serialization runs, so no length is reported.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = -1;
            return false;
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // leaveOpen keeps the transport stream open. The writer is disposed first, which
            // flushes the JSON into the gzip stream before the gzip stream writes its trailer.
            using var gzip = new GZipStream(stream, CompressionLevel.Fastest, true);
            using var writer = new StreamWriter(gzip);
            _serializer.Serialize(writer, _payload);

            return Task.CompletedTask;
        }
    }
}
