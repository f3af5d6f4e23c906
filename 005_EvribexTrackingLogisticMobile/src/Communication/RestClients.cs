/*
 * Sends JSON requests through three kinds of client that differ only in the HttpMessageHandler
 * under a shared HttpClient: bearer token, none, or device certificate. Every reply passes through
 * BaseRestClient.SendAsync. That method reads the body, maps a failure status to a typed exception
 * and then deserializes with the chosen library. The token client's handler retries a 401 once
 * with a refreshed token from AccessTokenHolder. RestClientFactory creates each client lazily on
 * first use and then keeps returning that same instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Security.Shared;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Newtonsoft.Json;
using StjSerializer = System.Text.Json.JsonSerializer;
using StjOptions = System.Text.Json.JsonSerializerOptions;

namespace Evribex.Tracking.Logistic.Mobile.Communication
{
    /// <summary>
    /// A client of the server's JSON services. Requests go to absolute URLs; a reply is read with Newtonsoft.Json, with
    /// the given serializer, or with System.Text.Json when useStj is set (an object reply is then a JsonElement).
    /// </summary>
    public interface IRestClient
    {
        bool HasCredentials { get; }

        void SetCurrentCredentials(string refreshToken, string accessToken);

        void ClearCredentials();

        Task<T> GetJsonAsync<T>(string url, JsonSerializer serializer = null, bool useStj = false);

        Task<T> PostJsonAsync<T>(string url, object body = null, JsonSerializer serializer = null, bool useStj = false);
    }

    /// <summary>
    /// A client that sends the device's access token.
    /// </summary>
    public interface ITokenizedRestClient : IRestClient
    {
    }

    /// <summary>
    /// A client that authenticates with the device's certificate.
    /// </summary>
    public interface ISecureRestClient
    {
        bool HasCredentials { get; }

        void ClearCredentials();

        Task<T> GetJsonAsync<T>(string url, JsonSerializer serializer = null, bool useStj = false);
    }

    public interface ICertifiedRestClient : ISecureRestClient
    {
    }

    /// <summary>
    /// Sends the requests and turns failures into the exceptions the callers catch.
    /// </summary>
    public abstract class BaseRestClient
    {
        /// <summary>
        /// Web defaults give camelCase names and case-insensitive property matching, so a reply
        /// like {"messageCode":1} fills MessageCode.
        /// </summary>
        private static readonly StjOptions StjWeb = new StjOptions(System.Text.Json.JsonSerializerDefaults.Web);

        protected BaseRestClient(HttpMessageHandler handler)
        {
            // Each client owns one HttpClient for its whole life, and a request that runs past 100
            // seconds fails with the HttpClient timeout.
            Client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(100) };
        }

        public HttpClient Client { get; }

        public Task<T> GetJsonAsync<T>(string url, JsonSerializer serializer = null, bool useStj = false) =>
            SendAsync<T>(() => Client.GetX(url), serializer, useStj);

        /// <summary>
        /// The body goes gzip-compressed; with a serializer (the legacy contract) it goes as plain JSON written by it.
        /// </summary>
        public Task<T> PostJsonAsync<T>(string url, object body = null, JsonSerializer serializer = null, bool useStj = false) =>
            SendAsync<T>(() => Client.PostX(url, Content(body, serializer)), serializer, useStj);

        /// <summary>
        /// A null body still sends an empty application/json string rather than no content.
        /// </summary>
        private static HttpContent Content(object body, JsonSerializer serializer)
        {
            if (body == null) return new StringContent(string.Empty, Encoding.UTF8, "application/json");
            if (serializer == null) return new CompressedJsonHttpContent(body);
            using var writer = new StringWriter();
            serializer.Serialize(writer, body);
            return new StringContent(writer.ToString(), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// The body is read before the status check so that a failure's text can feed
        /// BuildResponseException.
        /// </summary>
        private static async Task<T> SendAsync<T>(Func<Task<HttpResponseMessage>> send, JsonSerializer serializer, bool useStj)
        {
            using var response = await send();
            var text = await FromResponse(response);
            if (!response.IsSuccessStatusCode) throw BuildResponseException(response.StatusCode, text);
            // An empty or whitespace reply gives default(T), which is null for reference types and
            // 0 for int.
            if (string.IsNullOrWhiteSpace(text)) return default;
            if (useStj)
            {
                // When T is object, the reply is read as a JsonElement without the Web options.
                // Any other T uses them.
                return typeof(T) == typeof(object)
                    ? (T)(object)StjSerializer.Deserialize<System.Text.Json.JsonElement>(text)
                    : StjSerializer.Deserialize<T>(text, StjWeb);
            }

            using var reader = new JsonTextReader(new StringReader(text));
            // Without a serializer, CreateDefault applies Newtonsoft's global default settings, if
            // any are set.
            return (serializer ?? JsonSerializer.CreateDefault()).Deserialize<T>(reader);
        }

        public static async Task<string> FromResponse(HttpResponseMessage response) =>
            response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync();

        /// <summary>
        /// 401 is an unauthorized CommunicationException, 404 the "NotFound response from server" HttpRequestException,
        /// a rejected request with validation messages a TransmissionValidationException, a refused enrollment an
        /// EnrollmentException with its error code; other failures a CommunicationException with their status.
        /// </summary>
        public static Exception BuildResponseException(HttpStatusCode statusCode, string body)
        {
            switch (statusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return new CommunicationException("Unauthorized response from server", statusCode);
                case HttpStatusCode.NotFound:
                    return new HttpRequestException("NotFound response from server");
            }

            // The enrollment check runs for every status except 401 and 404, so a 400 reply
            // carrying one of the four error codes becomes an EnrollmentException even if it also
            // carries validation messages.
            if (TryRead(body, out ServerError error) && error?.ErrorCode is { } code
                && code is EnrollmentException.InvalidActivationCode or EnrollmentException.InvalidToken
                    or EnrollmentException.EnrollmentNotAllowedInSubscription or EnrollmentException.MaxDeviceQuotaReached)
            {
                // When the server sends no message, the error code itself becomes the exception
                // message.
                return new EnrollmentException(error.Message ?? code, code);
            }

            // Only the first validation message survives. A 400 whose body has no messages falls
            // through to the generic exception.
            if (statusCode is HttpStatusCode.BadRequest or HttpStatusCode.UnprocessableEntity
                && TryRead(body, out Response response) && response?.Messages?.FirstOrDefault() is { } message)
            {
                return new TransmissionValidationException(message.MessageCode, message.Message);
            }

            // The body is embedded verbatim, for example "500 InternalServerError: <reply text>".
            return new CommunicationException($"{(int)statusCode} {statusCode}: {body}", statusCode);
        }

        /// <summary>
        /// Only JsonException is caught, and a body that deserializes to null counts as not read.
        /// </summary>
        private static bool TryRead<T>(string body, out T value)
        {
            try
            {
                value = JsonConvert.DeserializeObject<T>(body);
                return value != null;
            }
            catch (JsonException)
            {
                value = default;
                return false;
            }
        }

        private sealed class ServerError
        {
            public string ErrorCode { get; set; }
            public string Message { get; set; }
        }
    }

    /// <summary>
    /// Sends the device's access token with each request; a 401 makes it refresh the token once and send again.
    /// </summary>
    public class TokenizedRestClient : BaseRestClient, ITokenizedRestClient
    {
        private readonly AccessTokenHolder holder;

        public TokenizedRestClient(AccessTokenHolder holder) : base(new BearerHandler(holder))
        {
            this.holder = holder;
        }

        public bool HasCredentials => holder.HasRefreshToken;

        /// <summary>
        /// With no expiry passed, AccessTokenHolder sets the expiry to DateTimeOffset.MaxValue. The
        /// given access token is then reused until a 401 forces a refresh.
        /// </summary>
        public void SetCurrentCredentials(string refreshToken, string accessToken) => holder.Set(refreshToken, accessToken);

        public void ClearCredentials() => holder.Clear();

        private sealed class BearerHandler : DelegatingHandler
        {
            private readonly AccessTokenHolder holder;

            public BearerHandler(AccessTokenHolder holder) : base(new HttpClientHandler())
            {
                this.holder = holder;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The body is buffered before the first send so the retry can carry the same
                // bytes. StreamContent is not buffered, and such requests are never retried.
                var body = request.Content is StreamContent ? null : request.Content == null ? null : await request.Content.ReadAsByteArrayAsync(cancellationToken);
                var contentHeaders = request.Content?.Headers.ToList();
                // GetAccessToken(false) returns the cached token while it is valid and refreshes
                // it otherwise. It returns null when no refresh token is stored.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await holder.GetAccessToken(false));
                var response = await base.SendAsync(request, cancellationToken);
                // A retry happens only for a 401 whose body could be replayed (no content, or
                // buffered) and when a refresh token exists to obtain a new access token.
                if (response.StatusCode != HttpStatusCode.Unauthorized || (request.Content != null && body == null) || !holder.HasRefreshToken)
                    return response;

                // The token may have expired on the server: refresh it once and send the request again.
                response.Dispose();
                // The retry carries only the method, the URI, the buffered body and its content
                // headers. Other request headers of the first message are not copied.
                var retry = new HttpRequestMessage(request.Method, request.RequestUri);
                if (body != null)
                {
                    retry.Content = new ByteArrayContent(body);
                    foreach (var header in contentHeaders) retry.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                // Forcing the refresh bypasses the cached token. If another caller refreshed
                // during the wait, the holder returns that newer token instead of calling the
                // server again.
                retry.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await holder.GetAccessToken(true));
                return await base.SendAsync(retry, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Sends requests with no credentials (enrollment and token refresh).
    /// </summary>
    public class AnomymousRestClient : BaseRestClient, IRestClient
    {
        public AnomymousRestClient() : base(new HttpClientHandler())
        {
        }

        /// <summary>
        /// This client never holds credentials, so the set and clear calls below do nothing.
        /// </summary>
        public bool HasCredentials => false;

        public void SetCurrentCredentials(string refreshToken, string accessToken)
        {
        }

        public void ClearCredentials()
        {
        }
    }

    /// <summary>
    /// Authenticates with the device certificate (Device.crt and Device.key in the config folder) when it is there.
    /// </summary>
    public class CertificatedRestClient : BaseRestClient, ICertifiedRestClient
    {
        private readonly string crtPath;
        private readonly string keyPath;

        /// <summary>
        /// Both files live in the storage service's config folder, and the path is resolved once
        /// per client.
        /// </summary>
        public CertificatedRestClient(IStorageService storageService) : this(
            Path.Combine(storageService.GetConfigFolderPath(), "Device.crt"),
            Path.Combine(storageService.GetConfigFolderPath(), "Device.key"))
        {
        }

        private CertificatedRestClient(string crtPath, string keyPath) : base(Handler(crtPath, keyPath))
        {
            this.crtPath = crtPath;
            this.keyPath = keyPath;
        }

        private static HttpMessageHandler Handler(string crtPath, string keyPath)
        {
            var handler = new HttpClientHandler();
            // The certificate is loaded only when the handler is built. Files that appear later
            // are not used by this client's HttpClient, even though HasCredentials checks the
            // files on every read.
            if (File.Exists(crtPath) && File.Exists(keyPath))
                handler.ClientCertificates.Add(new BriveriaCertificate(crtPath, keyPath).X509Certificate);
            return handler;
        }

        public bool HasCredentials => File.Exists(crtPath) && File.Exists(keyPath);

        public void ClearCredentials()
        {
            // Deleting the files does not remove the certificate already added to the handler.
            File.Delete(crtPath);
            File.Delete(keyPath);
        }
    }

    /// <summary>
    /// Hands out one client of each kind.
    /// </summary>
    public class RestClientFactory
    {
        private readonly Lazy<ITokenizedRestClient> authenticated;
        private readonly Lazy<IRestClient> anonymous;
        private readonly Lazy<ICertifiedRestClient> certified;

        /// <summary>
        /// Each factory delegate runs at most once, on the first read of its property, because Lazy
        /// defaults to thread-safe single creation.
        /// </summary>
        public RestClientFactory(Func<ITokenizedRestClient> authenticated, Func<IRestClient> anonymous, Func<ICertifiedRestClient> certified)
        {
            this.authenticated = new Lazy<ITokenizedRestClient>(authenticated);
            this.anonymous = new Lazy<IRestClient>(anonymous);
            this.certified = new Lazy<ICertifiedRestClient>(certified);
        }

        public IRestClient Authenticated => authenticated.Value;

        public IRestClient Anonymous => anonymous.Value;

        /// <summary>
        /// The certified client is exposed only through ISecureRestClient, which offers GET and no
        /// POST.
        /// </summary>
        public ISecureRestClient Certified => certified.Value;
    }
}
