/*
 * Starts the server program once per test run and checks an enrollment followed by a full
 * synchronization against it. The Lazy in StandInServer runs Start on the first access to BaseUrl.
 * Every later caller therefore shares one process and port, including callers of Setting. The test
 * wires the app's token holder, facade, context and synchronization engine by hand on a fresh
 * Realm. It then enrolls with an activation code, stores the returned tokens and synchronizes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Evribex.Tests.Mobile
{
    /// <summary>
    /// The server stand-in of stubs/Server, started once for the test run on a free port. The app reads its server
    /// settings once per process, so every test's settings name it (ServerSetting_L).
    /// </summary>
    public static class StandInServer
    {
        private static readonly Lazy<string> baseUrl = new Lazy<string>(Start);

        public static string BaseUrl => baseUrl.Value;

        /// <summary>
        /// The value holds four endpoint URLs separated by semicolons, followed by the server's
        /// display name.
        /// </summary>
        public static string Setting => $"{BaseUrl}Certificate/;{BaseUrl}Device/;{BaseUrl}DeviceTransmission/v1/;{BaseUrl}Transactional/v1/;Local server";

        private static string Start()
        {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped right away
            // so the server process can bind that port.
            var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var url = $"http://127.0.0.1:{port}/";
            var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Server/bin/Debug/net10.0/Evribex.Server.dll"));
            // The path climbs from the test output folder to the server's build output.
            var server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --Server:Port={port}") { WorkingDirectory = Path.GetDirectoryName(dll), RedirectStandardOutput = true });
            // The server process is killed when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => server.Kill();
            using var http = new HttpClient();
            // Polls GET /stored up to 100 times, 100 ms apart, until the server answers; Wait
            // surfaces connection failures as AggregateException. After the last try, the URL is
            // returned whether or not the server ever answered.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    http.GetAsync(url + "stored").Wait();
                    break;
                }
                catch (AggregateException)
                {
                    Task.Delay(100).Wait();
                }
            }

            return url;
        }
    }

    /// <summary>The app enrolled with, and synchronized from, the server stand-in.</summary>
    public class ServerStandInTests : ServerTest
    {
        [Fact]
        public async Task AnEnrolledDeviceSynchronizesTheServersMasterData()
        {
            settings.AddOrUpdateSetting("CommSettingsIdentifier", "L");
            // facade starts as null because the token holder takes a lambda that reads it, while
            // the facade's constructor needs the holder. The lambda sees the assigned facade when
            // it runs later.
            FacadeService facade = null;
            var tokens = new AccessTokenHolder(new RealmTokenGate(Storage, NullLogger<RealmTokenGate>.Instance, new TestDevice()), () => facade, NullLogger<AccessTokenHolder>.Instance);
            facade = new FacadeService(settings, new RestClientFactory(() => new TokenizedRestClient(tokens), () => new AnomymousRestClient(), () => new CertificatedRestClient(Storage)));
            var gate = NewGate();
            var context = new ApplicationContext(() => new RoleAuthorizationProvider(gate.GetInstance), gate, NullLogger<ApplicationContext>.Instance);
            var engine = new SynchronizationEngine(NullLogger<SynchronizationEngine>.Instance, context, facade, new TestDevice(), Storage, gate,
                new RealmStockGate(Storage, NullLogger<RealmStockGate>.Instance, new TestDevice()), tokens, null);
            // The Xamarin.Forms dependency resolver is pointed at a provider holding the gate,
            // SsccService and the resolver engine.
            Xamarin.Forms.Internals.DependencyResolver.ResolveUsing(new ServiceCollection().AddSingleton(gate)
                .AddSingleton(new SsccService(facade, gate, null, NullLogger<SsccService>.Instance)).AddResolverEngine().BuildServiceProvider().GetService);

            var token = await facade.Enroll("ACT002L002");
            // The tokens are set before synchronizing, so that its requests carry them.
            tokens.Set(token.RefreshToken, token.AccessToken, token.ExpiresIn);
            // The full synchronization runs on the main thread.
            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => engine.GoSynchronize(SyncTypes.Full));

            using var realm = gate.GetInstance();
            // The device name, the single user's login and the five SSCC codes all come from the
            // server's master data.
            Assert.Equal("Scanner 1", realm.All<RDevice>().Single().Name);
            Assert.Equal("ana", realm.All<RUser>().Single().LoginName);
            Assert.Equal(5, realm.All<RSsccCode>().Count());
        }
    }
}
