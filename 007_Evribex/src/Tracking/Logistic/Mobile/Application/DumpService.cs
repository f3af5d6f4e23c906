/*
 * Talks to the device service to upload a zipped crash dump in parts. StartUpload posts the zip's
 * MD5 and size and gets back a dump id and a part size. The caller then calls UploadPart once per
 * part, and each PUT sends one byte range of the same seekable stream through PartialStream, a
 * bounded window over that range. Both calls use the authenticated client's HttpClient and turn a
 * failed status into the exception built by BaseRestClient. Both URLs come from the known URLs in
 * the app settings.
 */
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using System.Net.Http;
using System.Net.Http.Json;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System.Net;
using System;
using System.Threading;

namespace Evribex.Tracking.Logistic.Mobile.Application
{
    /// <summary>
    /// StartUpload must succeed before any UploadPart call, since the part URLs need the dump id it
    /// returns.
    /// </summary>
    public class DumpService
    {
        private readonly RestClientFactory clientFactory;
        private readonly IAppSettingsManager appSettings;

        public DumpService(RestClientFactory clientFactory, IAppSettingsManager appSettings)
        {
            this.appSettings = appSettings;
            this.clientFactory = clientFactory;
        }

        /// <summary>
        /// This is read anew on each call. Both methods cast it to TokenizedRestClient, which
        /// throws InvalidCastException if the factory returns another IRestClient.
        /// </summary>
        private IRestClient Authenticated => this.clientFactory.Authenticated;

        /// <summary>
        /// Returns the server's upload plan for the dump. isRetrying is set only by the method's
        /// own retry.
        /// </summary>
        public async Task<StartUploadResponse> StartUpload(CrashDumpInfo dumpInfo, bool isRetrying = false)
        {
            var url = this.BuildBaseUrl("upload");
            var request = new StartUploadRequest()
            {
                Md5 = dumpInfo.ZipMd5,
                SizeInBytes = dumpInfo.ZipSize,
                Message = "",
            };
            // The request is serialized by Newtonsoft on a pool thread, and the MD5 bytes go out
            // as a base64 string.
            var content = new StringContent(await Task.Run(() => JsonConvert.SerializeObject(request)), Encoding.UTF8,
                "application/json");
            var r = await HttpClientHelper.PostX(((TokenizedRestClient)this.Authenticated).Client, url, content);
            // A 401 response gets exactly one more attempt through the same Authenticated
            // property. A second 401 falls through to the throw below.
            if (!r.IsSuccessStatusCode && r.StatusCode == HttpStatusCode.Unauthorized && !isRetrying)
            {
                return await this.StartUpload(dumpInfo, true);
            }
            if (r.IsSuccessStatusCode)
            {
                // The body is parsed with System.Text.Json. A body of "null" yields null, which
                // CrashDump.Upload checks for.
                return await r.Content.ReadFromJsonAsync<StartUploadResponse>();
            }
            else
            {
                // The status code is kept before the body is read so that both go into the
                // exception.
                var sc = r.StatusCode;
                var msg = await BaseRestClient.FromResponse(r);
                throw BaseRestClient.BuildResponseException(sc, msg);
            }
        }

        /// <summary>
        /// Sends bytes start through start+length-1 of the stream as part partNb of the dump. The
        /// stream must be seekable and the range must lie inside it; otherwise the PartialStream
        /// constructor throws ArgumentException before any request is made.
        /// </summary>
        public async Task UploadPart(Guid dumpId, int partNb, Stream stream, long start, long length)
        {
            var allUrl = this.BuildBaseUrl("upload");
            // Produces "{upload URL}/{dumpId}/{partNb}". CrashDump numbers the parts from 0.
            allUrl = string.Format("{0}/{1}/{2}", allUrl, dumpId, partNb);

            // The three-argument constructor leaves the caller's stream open when the window is
            // disposed, so one stream can serve every part.
            var content = new StreamContent(new PartialStream(stream, start, length));
            // Any existing Content-Type is removed first so the request carries only the
            // octet-stream value.
            content.Headers.Remove("Content-Type");
            content.Headers.Add("Content-Type", "application/octet-stream");

            var r = await HttpClientHelper.PutX(((TokenizedRestClient)this.Authenticated).Client, allUrl, content);
            if (!r.IsSuccessStatusCode)
            {
                var sc = r.StatusCode;
                var msg = await BaseRestClient.FromResponse(r);
                throw BaseRestClient.BuildResponseException(sc, msg);
            }
        }

        /// <summary>
        /// Builds the device-service URL for the given method from the known URLs in the app
        /// settings.
        /// </summary>
        private string BuildBaseUrl(string method)
        {
            return this.appSettings.GetKnownUrls().BuildUrl(ServiceTypes.Device, method);
        }

        /// <summary>A partial implementation of stream.</summary>
        private class PartialStream : Stream
        {
            /// <summary>
            /// Every read or write seeks the wrapped stream to start plus position first, so
            /// several windows can share one stream as long as they are not used at the same time.
            /// </summary>
            private readonly Stream stream;
            private readonly bool closeOnDispose;
            /// <summary>
            /// Offset inside the window, from 0 up to length; length means the end of the window.
            /// </summary>
            private long position;
            private readonly long length;
            private readonly long start;

            public PartialStream(Stream stream, long start, long length) :
                this(stream, start, length, false)
            {
            }

            /// <summary>
            /// Checks that start and length lie within the stream. For example, a 100-byte stream
            /// accepts start 90 with length 10, but start 90 with length 11 fails the last check
            /// because 100 - 90 &lt; 11.
            /// </summary>
            public PartialStream(Stream stream, long start, long length, bool closeOnDispose)
            {
                // for argments, do validation same as framework so that users get expected exception object and message

                if (stream == null)
                {
                    throw new ArgumentNullException("stream");
                }
                if (!stream.CanSeek)
                {
                    throw new System.ArgumentException("Stream doesn't support seeking.");
                }
                if (start < 0L)
                {
                    throw new System.ArgumentException("start (" + start.ToString() + ") is less than 0");
                }
                if (start > stream.Length)
                {
                    throw new System.ArgumentException("start (" + start.ToString() + ") is more than " + stream.Length.ToString());
                }
                if (length < 0L)
                {
                    throw new System.ArgumentException("length (" + length.ToString() + ") is less than 0");
                }
                if (length > stream.Length)
                {
                    throw new System.ArgumentException("length (" + length.ToString() + ") is more than " + stream.Length.ToString());
                }
                if (stream.Length - start < length)
                {
                    throw new System.ArgumentException("stream's length minus " + start.ToString() + " (" + (stream.Length - start).ToString() + ") is less than " + length.ToString());
                }

                this.stream = stream;
                this.length = length;
                this.start = start;
                this.closeOnDispose = closeOnDispose;
            }

            public override bool CanRead => stream.CanRead;

            public override bool CanSeek => stream.CanSeek;

            public override bool CanWrite => stream.CanWrite;

            /// <summary>
            /// Reports the window size, not the size of the wrapped stream.
            /// </summary>
            public override long Length => length;

            public override long Position
            {
                get
                {
                    return position;
                }

                // Accepts values from 0 to length inclusive. Anything outside that range throws,
                // rather than being clamped as Seek does.
                set
                {
                    if (value < 0L)
                    {
                        throw new System.ArgumentException("value (" + value.ToString() + ") is less than 0");
                    }
                    if (value > length)
                    {
                        throw new System.ArgumentException("value (" + value.ToString() + ") is more than " + length.ToString());
                    }

                    position = value;
                }
            }

            public override void Flush()
            {
                stream.Flush();
            }

            public override async Task FlushAsync(CancellationToken cancellationToken)
            {
                await stream.FlushAsync(cancellationToken);
            }

            /// <summary>
            /// Moves within the window and clamps the result to 0..length. With length 100 and
            /// position 90, Seek(30, Current) ends at 100 and Seek(-200, Current) ends at 0. For
            /// End, the offset is subtracted from length.
            /// </summary>
            public override long Seek(long offset, SeekOrigin origin)
            {
                if (origin == SeekOrigin.Begin)
                {
                    position = offset;
                }

                if (origin == SeekOrigin.Current)
                {
                    position += offset;
                }

                if (origin == SeekOrigin.End)
                {
                    position = length - offset;
                }

                position = Math.Max(0L, position);
                position = Math.Min(position, length);
                return position;
            }

            /// <summary>
            /// The window has a fixed size.
            /// </summary>
            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Reads from the window's current position and never past its end, returning 0 once
            /// position equals length.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                // for argments, do validation same as framework so that users get expected exception object and message

                if (buffer == null)
                {
                    throw new ArgumentNullException("buffer");
                }
                if (offset < 0)
                {
                    throw new System.ArgumentException("offset (" + offset.ToString() + ") is less than 0");
                }
                if (offset > buffer.Length)
                {
                    throw new System.ArgumentException("offset (" + offset.ToString() + ") is more than " + buffer.Length.ToString());
                }
                if (count < 0)
                {
                    throw new System.ArgumentException("count (" + count.ToString() + ") is less than 0");
                }
                if (count > buffer.Length)
                {
                    throw new System.ArgumentException("count (" + count.ToString() + ") is more than " + buffer.Length.ToString());
                }
                if (buffer.Length - offset < count)
                {
                    throw new System.ArgumentException("buffer's length minus " + offset.ToString() + " (" + (buffer.Length - offset).ToString() + ") is less than " + count.ToString());
                }

                // don't get beyond length
                stream.Position = start + position;
                // When more than int.MaxValue bytes remain, count (an int) cannot reach past the
                // end, so no clamp is needed. Otherwise count is cut to what remains: with length
                // 100, position 90 and count 50, at most 10 bytes are read.
                if (length - position > int.MaxValue)
                {
                    int numRead = stream.Read(buffer, offset, count);
                    // checked makes a position overflow throw instead of wrapping around.
                    position = checked(position + numRead);
                    return numRead;
                }
                else
                {
                    int numRead = stream.Read(buffer, offset, (int)Math.Min(count, length - position));
                    position = checked(position + numRead);
                    return numRead;
                }
            }

            /// <summary>
            /// Uses the same bounds and clamping as Read, but reads the wrapped stream
            /// asynchronously.
            /// </summary>
            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                // for argments, do validation same as framework so that users get expected exception object and message

                if (buffer == null)
                {
                    throw new ArgumentNullException("buffer");
                }

                if (offset < 0)
                {
                    throw new System.ArgumentException("offset (" + offset.ToString() + ") is less than 0");
                }

                if (offset > buffer.Length)
                {
                    throw new System.ArgumentException("offset (" + offset.ToString() + ") is more than " + buffer.Length.ToString());
                }

                if (count < 0)
                {
                    throw new System.ArgumentException("count (" + count.ToString() + ") is less than 0");
                }

                if (count > buffer.Length)
                {
                    throw new System.ArgumentException("count (" + count.ToString() + ") is more than " + buffer.Length.ToString());
                }

                if (buffer.Length - offset < count)
                {
                    throw new System.ArgumentException("buffer's length minus " + offset.ToString() + " (" + (buffer.Length - offset).ToString() + ") is less than " + count.ToString());
                }

                // don't get beyond length
                stream.Position = start + position;
                if (length - position > int.MaxValue)
                {
                    int numRead = await this.stream.ReadAsync(buffer, offset, count, cancellationToken);
                    position = checked(position + numRead);
                    return numRead;
                }
                else
                {
                    int numRead = await this.stream.ReadAsync(buffer, offset, (int)Math.Min(count, this.length - position), cancellationToken);
                    position = checked(position + numRead);
                    return numRead;
                }
            }

            /// <summary>
            /// Writes at the window position. Bytes that would go past the end of the window are
            /// dropped.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                // for argments, do validation same as framework so that users get expected exception object and message

                if (buffer == null)
                {
                    throw new ArgumentNullException("buffer");
                }
                if (offset < 0)
                {
                    throw new System.ArgumentException("offset (" + offset.ToString() + ") is less than 0");
                }
                if (offset > buffer.Length)
                {
                    throw new System.ArgumentException("offset (" + offset.ToString() + ") is more than " + buffer.Length.ToString());
                }
                if (count < 0)
                {
                    throw new System.ArgumentException("count (" + count.ToString() + ") is less than 0");
                }
                if (count > buffer.Length)
                {
                    throw new System.ArgumentException("count (" + count.ToString() + ") is more than " + buffer.Length.ToString());
                }
                if (buffer.Length - offset < count)
                {
                    throw new System.ArgumentException("buffer's length minus " + offset.ToString() + " (" + (buffer.Length - offset).ToString() + ") is less than " + count.ToString());
                }

                stream.Position = start + position;
                // Uses the same clamping as Read: with length 100, position 95 and count 20, only
                // 5 bytes are written.
                if (length - position <= int.MaxValue)
                {
                    count = (int)Math.Min(count, length - position);
                }

                // Zero-byte writes at the end of the window are skipped, leaving position
                // unchanged.
                if (count > 0)
                {
                    stream.Write(buffer, offset, count);
                    position = checked(position + count);
                }
            }

            /// <summary>
            /// The wrapped stream is disposed only when closeOnDispose was set. The base call runs
            /// either way.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (this.closeOnDispose)
                {
                    stream.Dispose();
                }

                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Body of the start-upload POST: the zip's MD5 and size, plus a message.
    /// </summary>
    public class StartUploadRequest
    {
        public string Message { get; set; }
        public byte[] Md5 { get; set; }
        public long SizeInBytes { get; set; }
    }

    /// <summary>
    /// The server's answer to StartUpload. DumpId is used in the part URLs, and PartSize is the
    /// size CrashDump uses to split the zip.
    /// </summary>
    public class StartUploadResponse
    {
        public Guid DumpId { get; set; }
        public int PartSize { get; set; }
        public int PartCount { get; set; }
    }
}
