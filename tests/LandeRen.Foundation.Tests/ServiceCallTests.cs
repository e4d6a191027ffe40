/*
 * Runs the UmsStandIn executable under mono as a child process on a free loopback port. The tests
 * then drive UMSClient, HttpClientUtility and LicensingClient against it. xUnit's IClassFixture
 * makes one StandInProcess for all ServiceCallTests and disposes it after them, so users, tokens
 * and groups changed by one test are still there for the others. UMSClient and LicensingClient are
 * set up through static properties, and those settings hold for the whole test run.
 */
using LandeRen.Foundation.Common;
using LandeRen.Foundation.Common.UserMgnt.Exception;
using LandeRen.Foundation.HttpClient;
using LandeRen.Foundation.Licensing;
using LandeRen.Foundation.Security.JWT;
using LandeRen.Foundation.UserManagement;
using LandeRen.Foundation.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LandeRen.Foundation.Tests
{
    /// <summary>
    /// Runs the stand-in services (stubs/UmsStandIn) as a process of their own on a free port.
    /// </summary>
    public sealed class StandInProcess : IDisposable
    {
        public readonly string BaseUrl;
        private readonly Process process;

        public StandInProcess()
        {
            BaseUrl = "http://127.0.0.1:" + FreePort();
            process = Process.Start(new ProcessStartInfo("mono", "UmsStandIn.exe " + BaseUrl.Split(':')[2])
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // ReadLine blocks until the child writes its first line. This keeps every test waiting
            // until the listener is up. If the process exits first, ReadLine returns null and the
            // fixture fails here.
            Assert.StartsWith("listening", process.StandardOutput.ReadLine());
            // UMSBaseUrl is static, so every later UMSClient call in the run goes to this process.
            UMSClient.UMSBaseUrl = BaseUrl;
        }

        internal static int FreePort()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped at once so that the
            // child process or an HttpListener can bind that port next.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill is needed because nothing else stops the child's listener; without it the
            // process would outlive the test run.
            process.Kill();
        }
    }

    public class ServiceCallTests : IClassFixture<StandInProcess>
    {
        /// <summary>
        /// Every UMSClient call here uses tenant1 with CAPTURE_MANAGER as the calling service,
        /// matching the tenantId placed in each model.
        /// </summary>
        private static readonly RequestContext context = new RequestContext { TenantId = "tenant1", CallingService = ServiceType.CAPTURE_MANAGER };
        private readonly StandInProcess standIn;

        public ServiceCallTests(StandInProcess standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// As the tests use the result, Item1 is success, Item2 the HTTP status, Item3 the token
        /// and Item4 the error on refusal.
        /// </summary>
        private static Tuple<bool, HttpStatusCode, string, HttpClientException> Login(string username, string password)
        {
            return UMSClient.UMSLogin(context, new UMSModel { tenantId = "tenant1", username = username, password = password });
        }

        [Fact]
        public void LoginGivesAUserTokenAndTheFirstPasswordCanBeChanged()
        {
            var login = Login("alice", "alice-first-password");
            Assert.True(login.Item1);
            Assert.Equal(HttpStatusCode.OK, login.Item2);
            // The login token is checked with the shared TokenTests.UatLoader after the "Bearer "
            // prefix is added, so it must carry tenant1.
            Assert.Equal("tenant1", UATValidationService.GetInstance(TokenTests.UatLoader).ValidateToken("Bearer " + login.Item3).UserAuthDetails.tenantId);

            var refused = Login("alice", "wrong");
            Assert.False(refused.Item1);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.Item2);
            Assert.Equal("bad_credentials", refused.Item4.ErrorCode);

            var change = new UMSChangePasswordModel { tenantId = "tenant1", username = "alice", password = "alice-first-password", newPassword = "alice-new" };
            Assert.True(UMSClient.UMSChangePassword(context, change).Item1);
            // The change lives in the child process, so after it the first password is refused for
            // alice for the rest of the run.
            Assert.False(Login("alice", "alice-first-password").Item1);
            Assert.True(Login("alice", "alice-new").Item1);
        }

        [Fact]
        public void RequestsStartedAtOnceByANewIssuerAllCarryAToken()
        {
            // The Barrier holds all four tasks until each has reached SignalAndWait, so the four
            // token requests start at the same time. LongRunning gives each task its own thread,
            // so the barrier does not wait on thread-pool growth.
            Barrier start = new Barrier(4);
            Task<string>[] tokens = Enumerable.Range(0, 4).Select(i => Task.Factory.StartNew(() =>
            {
                start.SignalAndWait();
                return HttpClientUtility.GetServiceAuthToken(ServiceType.RMM_SERVICE, ServiceType.RMM_SERVICE, ServiceType.USER_MANAGEMENT_SERVICE);
            }, TaskCreationOptions.LongRunning)).ToArray();
            // Result blocks for each task and rethrows any failure. "Bearer ey" is the start of a
            // Bearer JWT whose JSON header is Base64url-encoded.
            Assert.All(tokens, token => Assert.StartsWith("Bearer ey", token.Result));
        }

        [Fact]
        public void TokensAreRefreshedAndRevokedAtLogout()
        {
            string token = Login("bob", "bob-password").Item3;
            string refreshed = UMSClient.RefreshToken(context, token);
            Assert.NotEqual(token, refreshed);
            Assert.Equal("tenant1", UATValidationService.GetInstance(TokenTests.UatLoader).ValidateToken(refreshed).UserAuthDetails.tenantId);

            // The order matters: the token is valid before logout, revoked after it, and then
            // refreshing it throws UserManagementException.
            Assert.False(UMSClient.IsTokenRevoked(context, token));
            Assert.True(UMSClient.UMSLogout(token, context).Item1);
            Assert.True(UMSClient.IsTokenRevoked(context, token));
            Assert.Throws<UserManagementException>(() => UMSClient.RefreshToken(context, token));
        }

        [Fact]
        public void GroupsAreCreatedEditedReadAndDeleted()
        {
            UMSGroupInfo group = new UMSGroupInfo { groupName = "auditors", description = "Audit", tenantId = "tenant1" };
            Assert.True(UMSClient.CreateUMSSecurityGroup(context, group).Item1);
            // A second create with the same name must give Conflict rather than a second group.
            Assert.Equal(HttpStatusCode.Conflict, UMSClient.CreateUMSSecurityGroup(context, group).Item2);

            // origGroupName names the group to rename, so "auditors" becomes "reviewers".
            UMSGroupInfo edited = new UMSGroupInfo { groupName = "reviewers", origGroupName = "auditors", description = "Review" };
            Assert.True(UMSClient.EditUMSSecurityGroup(context, edited).Item1);
            var one = UMSClient.GetUMSSecurityGroup(context, new UMSGroupInfo { groupName = "reviewers" });
            Assert.Equal(HttpStatusCode.OK, one.Item1);
            Assert.Equal("Review", JsonConvert.DeserializeObject<UMSGroupInfo>(one.Item2).description);
            // Calling without a group lists all of tenant1's groups. Exactly one is expected, so
            // any other group left in the process would fail this.
            var all = JsonConvert.DeserializeObject<UMSGroupInfo[]>(UMSClient.GetUMSSecurityGroup(context).Item2);
            Assert.Equal(new[] { "reviewers" }, all.Select(g => g.groupName));

            Assert.Equal(HttpStatusCode.OK, UMSClient.DeleteUMSSecurityGroup(context, edited).Item1);
            // The second delete gives NotFound. Neither the new name nor the old name can be read
            // afterwards.
            Assert.Equal(HttpStatusCode.NotFound, UMSClient.DeleteUMSSecurityGroup(context, edited).Item1);
            Assert.Equal(HttpStatusCode.NotFound, UMSClient.GetUMSSecurityGroup(context, edited).Item1);
            Assert.Equal(HttpStatusCode.NotFound, UMSClient.GetUMSSecurityGroup(context, group).Item1);
        }

        [Fact]
        public async Task ServiceRequestsWithoutAValidServiceTokenAreRefused()
        {
            // A raw HttpClient is used so that no service token is attached.
            string url = standIn.BaseUrl + "/svc-fnd-ums/services/ums/groups/";
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(url)).StatusCode);
                // TryAddWithoutValidation lets a header that is not a valid token through
                // unchanged, so the refusal comes from the service rather than from the client.
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer not.a.token");
                Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(url)).StatusCode);
            }
        }

        [Fact]
        public async Task FilesArePostedAsAPartNamedFileWithTheServiceToken()
        {
            // A local HttpListener takes the place of the target service, so the raw multipart
            // body and the Authorization header can be inspected.
            string url = "http://127.0.0.1:" + StandInProcess.FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            try
            {
                Action[] posts =
                {
                    () => HttpClientUtility.DoPostStream(context, ServiceType.CONFIG_SERVICE, url, new MemoryStream(new byte[] { 1 }), "a.bin", new { kind = "scan" }),
                    () => HttpClientUtility.DoPostImages(context, ServiceType.CONFIG_SERVICE, url, new MemoryStream(new byte[] { 1 }), "a.png", new Dictionary<string, string>()),
                };
                foreach (Action post in posts)
                {
                    // The post runs on another task because it waits for a response that only
                    // arrives once the listener below has accepted and closed the request.
                    Task sent = Task.Run(post);
                    HttpListenerContext received = await listener.GetContextAsync();
                    string body = new StreamReader(received.Request.InputStream).ReadToEnd();
                    string token = received.Request.Headers["Authorization"];
                    // The body is read before Close, and Close sends the reply that lets the post
                    // return. Awaiting sent then surfaces any exception from the post.
                    received.Response.Close();
                    await sent;
                    // The part may be named with or without quotes, as file or "file".
                    Assert.Matches("name=\"?file\"?;", body);
                    // The token's sub comes from the CONFIG_SERVICE call made with context, and is
                    // expected to be "CM:CM:GLOBAL".
                    Assert.Equal("CM:CM:GLOBAL", ComponentAuthService.GetInstance(true).ValidateToken(token.Substring("Bearer ".Length)).sub);
                }
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void LicenceLookupIsRefused()
        {
            LicensingClient.ApplicationName = "CM";
            LicensingClient.LicenseFeatureId = "capture";
            // LicensingClient settings are static. A null base URL and a URL with no licence
            // service behind it must both end in LicenseNotVerifiedException.
            LicensingClient.LicensingBaseUrl = null;
            Assert.Throws<LicenseNotVerifiedException>(() => LicensingClient.GetLicenseInfo(context));
            LicensingClient.LicensingBaseUrl = standIn.BaseUrl;
            LicenseNotVerifiedException refused = Assert.Throws<LicenseNotVerifiedException>(() => LicensingClient.GetLicenseInfo(context));
            Assert.StartsWith("License Server not found", refused.Message);
        }
    }
}
