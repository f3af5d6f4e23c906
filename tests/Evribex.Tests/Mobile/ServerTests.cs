/*
 * Runs the app's facade against an HTTP listener on a free loopback port and checks what reaches
 * it. LoopbackServer is one shared instance: a background loop accepts each request and hands it
 * to Answer, which records the path, body and request and replies with the status and body set for
 * that path, or 404. ServerTest clears those answers, stores server settings that point the app's
 * services at the listener, and builds a FacadeService whose token holder starts with a fixed
 * access token. Each test sets answers, makes one facade call and inspects what was recorded.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Evribex.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Evribex.Tests.Mobile
{
    /// <summary>
    /// A server on this machine that answers each path with what the test set for it and keeps the last request.
    /// </summary>
    public sealed class LoopbackServer
    {
        /// <summary>
        /// Every test in the process shares this one listener, so LastRequest and LastBody hold
        /// whatever request arrived last from any test.
        /// </summary>
        public static readonly LoopbackServer Instance = new LoopbackServer();

        /// <summary>
        /// Keyed by absolute path without the query; a path missing here is answered 404 with an
        /// empty body.
        /// </summary>
        public readonly ConcurrentDictionary<string, (int Status, string Body)> Answers = new();
        public HttpListenerRequest LastRequest;
        /// <summary>
        /// Path and query of each request in arrival order, while Bodies keeps only the latest body
        /// per path.
        /// </summary>
        public readonly ConcurrentQueue<string> Requests = new();
        public readonly ConcurrentDictionary<string, string> Bodies = new();
        public string LastBody;
        public readonly string BaseUrl;

        private LoopbackServer()
        {
            // Binding to port 0 lets the system pick a free port; the probe is stopped at once so
            // HttpListener can take that port number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://localhost:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            // Runs for the life of the process; each request is answered on its own task so the
            // loop can go straight back to accepting.
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        private void Answer(HttpListenerContext context)
        {
            Stream body = context.Request.InputStream;
            // Gzip bodies are unzipped before reading, so LastBody holds plain text, as
            // AnEventIsPostedAsGzipJson relies on.
            if (context.Request.Headers["Content-Encoding"] == "gzip") body = new GZipStream(body, CompressionMode.Decompress);
            // Body and request are recorded before the response is closed, so once the client's
            // call has returned they belong to that call.
            LastBody = new StreamReader(body).ReadToEnd();
            LastRequest = context.Request;
            Requests.Enqueue(context.Request.Url.PathAndQuery);
            Bodies[context.Request.Url.AbsolutePath] = LastBody;
            // For example, with no answer set for /Device/v1/GetTrackingLocationRevokedUsers the
            // reply is (404, "").
            var (status, text) = Answers.TryGetValue(context.Request.Url.AbsolutePath, out var answer) ? answer : (404, "");
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    /// <summary>The app's server calls, pointed by a ServerSetting entry at the loopback server.</summary>
    public abstract class ServerTest : AppDataTest
    {
        protected readonly LoopbackServer server = LoopbackServer.Instance;
        protected readonly AccessTokenHolder tokens;
        protected readonly FacadeService facade;
        protected readonly AppSettingsManager settings;

        public static string TestServerSetting
        {
            get
            {
                var b = LoopbackServer.Instance.BaseUrl;
                // Four service base URLs and a display name, joined by semicolons, all on the
                // loopback server.
                return $"{b}Certificate/;{b}Device/v1/;{b}Transmission/v1/;{b}External/v1/;Test server";
            }
        }

        protected ServerTest()
        {
            // Each test sets the answers it needs.
            server.Answers.Clear();
            settings = new AppSettingsManager(Storage);
            // The _T suffix matches the identifier T stored two lines down; a second entry is kept
            // under L.
            settings.AddOrUpdateSetting("ServerSetting_T", TestServerSetting);
            settings.AddOrUpdateSetting("ServerSetting_L", StandInServer.Setting);
            settings.AddOrUpdateSetting("CommSettingsIdentifier", "T");
            // The lambda reads the facade field when it runs, not now, so assigning facade
            // afterwards still gives the holder the finished service.
            tokens = new AccessTokenHolder(new RealmTokenGate(Storage, NullLogger<RealmTokenGate>.Instance, new TestDevice()), () => facade, NullLogger<AccessTokenHolder>.Instance);
            // The first test expects this access token on the wire as Bearer access-1.
            tokens.Set("refresh-1", "access-1", 3600);
            facade = new FacadeService(settings, new RestClientFactory(() => new TokenizedRestClient(tokens), () => new AnomymousRestClient(),
                () => new CertificatedRestClient(Storage)));
        }

        /// <summary>
        /// Builds a full service URL from the settings and keeps only its path, the key Answers is
        /// looked up by.
        /// </summary>
        protected string PathOf(ServiceTypes type, string method) => new Uri(settings.GetKnownUrls().BuildUrl(type, method)).AbsolutePath;
    }

    public class ServerTests : ServerTest
    {
        [Fact]
        public async Task AnAuthenticatedCallSendsTheBearerTokenToTheConfiguredServer()
        {
            server.Answers["/Device/v1/GetCodeFormats"] = (200, "[{\"CodeFormatId\":3,\"IsoCountryCode\":\"FR\"}]");

            var formats = await facade.GetCodeFormats(null);

            Assert.Equal("FR", formats.Single().IsoCountryCode);
            Assert.Equal("Bearer access-1", server.LastRequest.Headers["Authorization"]);
        }

        [Fact]
        public async Task AnUnauthorizedAnswerBecomesTheCommunicationExceptionTheSyncChecks()
        {
            server.Answers["/Device/v1/GetConfig"] = (401, "");
            // The refresh path answers 401 as well, so with both failing the 401 must surface as
            // the exception's StatusCode.
            server.Answers[PathOf(ServiceTypes.Idp, "Refresh")] = (401, "");

            var e = await Assert.ThrowsAsync<CommunicationException>(() => facade.GetDeviceConfiguration(null));

            Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
        }

        [Fact]
        public async Task NotFoundRevokedUsersAreAnEmptyList()
        {
            // Removing any answer makes the server reply 404, which the facade is expected to turn
            // into an empty list rather than an exception.
            server.Answers.TryRemove("/Device/v1/GetTrackingLocationRevokedUsers", out _);

            Assert.Empty(await facade.GetTrackingLocationRevokedUsers(DateTimeOffset.UtcNow));
        }

        [Fact]
        public async Task AnEventIsPostedAsGzipJson()
        {
            server.Answers["/Transmission/v1/StoreEvent"] = (200, "{}");

            await facade.SendStoreEvent(new ObjectEvent { EventFlags = 5 });

            Assert.Equal("gzip", server.LastRequest.Headers["Content-Encoding"]);
            // The property name is matched with a lower-case first letter, as the facade
            // serializes it.
            Assert.Contains("\"eventFlags\":5", server.LastBody);
        }

        [Fact]
        public void EveryServiceOfAServerSettingHasAnAbsoluteAddressOnThatServer()
        {
            // Every ServiceTypes value is tried, so a service without an address on this server
            // fails the test.
            foreach (ServiceTypes type in Enum.GetValues(typeof(ServiceTypes)))
            {
                Assert.StartsWith(server.BaseUrl, settings.GetKnownUrls().BuildUrl(type, "Method"));
            }
        }
    }
}
