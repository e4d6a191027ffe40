// Stand-in for the user-management and configuration services: a small HTTP server on 127.0.0.1
// serving the paths UMSClient and LicensingClient call, from in-memory state seeded by users.json.
using LandeRen.Foundation.Common.UserMgnt.DTO;
using LandeRen.Foundation.Security.JWT;
using LandeRen.Foundation.UserManagement;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace LandeRen.Foundation.StandIn
{
    public class StandInServer
    {
        private const string UMS = "/svc-fnd-ums/services/ums/";
        private const string GROUPS = UMS + "groups/";

        private readonly HttpListener listener = new HttpListener();
        private readonly List<UMSModel> users;
        private readonly Dictionary<string, UMSGroupInfo> groups = new Dictionary<string, UMSGroupInfo>();
        private readonly HashSet<string> revokedTokens = new HashSet<string>();

        public StandInServer(int port, string usersFile)
        {
            users = JsonConvert.DeserializeObject<List<UMSModel>>(File.ReadAllText(usersFile));
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        /// <summary>
        /// Usage: UmsStandIn.exe PORT [USERS_FILE]. Serves until it is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            StandInServer server = new StandInServer(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.json"));
            server.listener.Start();
            Console.WriteLine("listening on " + server.listener.Prefixes.First());
            while (true)
            {
                HttpListenerContext context = server.listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => server.Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            Tuple<HttpStatusCode, string> answer;
            try
            {
                if (request.Url.AbsolutePath.Contains("/services/"))
                {
                    string authorization = request.Headers["Authorization"] ?? "";
                    ComponentAuthService.GetInstance(true).ValidateToken(authorization.Substring(authorization.IndexOf(' ') + 1));
                }
            }
            catch (Exception e)
            {
                Respond(context, Error(HttpStatusCode.Unauthorized, "unauthorized", "Service token refused: " + e.Message));
                return;
            }
            lock (users)
            {
                answer = Answer(request.HttpMethod, request.Url.AbsolutePath, body);
            }
            Respond(context, answer);
        }

        private Tuple<HttpStatusCode, string> Answer(string method, string path, string body)
        {
            if (path == "/svc-fnd-ums/auth/ums/login")
            {
                UMSModel login = JsonConvert.DeserializeObject<UMSModel>(body);
                UMSModel user = Find(login.tenantId, login.username, login.password);
                return user == null ? Error(HttpStatusCode.Unauthorized, "bad_credentials", "Wrong user name or password.")
                    : Ok(UserTokens.Issue(user.username, new SOLRAZOUserAuthDetails { tenantId = user.tenantId }));
            }
            if (path == "/svc-fnd-ums/public/changePasswordFirstLogin")
            {
                UMSChangePasswordModel change = JsonConvert.DeserializeObject<UMSChangePasswordModel>(body);
                UMSModel user = Find(change.tenantId, change.username, change.password);
                if (user == null)
                    return Error(HttpStatusCode.Unauthorized, "bad_credentials", "Wrong user name or password.");
                user.password = change.newPassword;
                return Ok("");
            }
            if (path == UMS + "isTokenRevoked")
                return Ok(revokedTokens.Contains(body) ? "true" : "false");
            if (path == UMS + "onLogout")
            {
                revokedTokens.Add(body);
                return Ok("");
            }
            if (path == UMS + "refreshToken")
            {
                if (revokedTokens.Contains(body))
                    return Error(HttpStatusCode.Unauthorized, "token_revoked", "The token was revoked.");
                var details = UATValidationService.GetInstance().ValidateToken(body);
                return Ok(UserTokens.Issue(details.Claims.sub, UserTokens.VERSION, details.UserAuthDetails, DateTime.UtcNow.AddMinutes(30)));
            }
            if (path.StartsWith(GROUPS))
                return AnswerGroups(method, path.Substring(GROUPS.Length), body);
            if (path == "/svc-fnd-config/services/license")
                return Error(HttpStatusCode.Forbidden, "license_server_notfound", "No licence server is reachable.");
            return Error(HttpStatusCode.NotFound, "not_found", "No such path.");
        }

        private Tuple<HttpStatusCode, string> AnswerGroups(string method, string name, string body)
        {
            UMSGroupInfo group = body == "" ? null : JsonConvert.DeserializeObject<UMSGroupInfo>(body);
            string known = method == "POST" ? group.origGroupName ?? group.groupName : method == "PUT" ? group.groupName : name;
            if (method == "GET" && name == "")
                return Ok(JsonConvert.SerializeObject(groups.Values));
            if (method == "PUT" && groups.ContainsKey(known))
                return Error(HttpStatusCode.Conflict, "group_exists", "The group exists.");
            if (method != "PUT" && !groups.ContainsKey(known))
                return Error(HttpStatusCode.NotFound, "group_not_found", "No such group.");
            if (method == "GET")
                return Ok(JsonConvert.SerializeObject(groups[known]));
            groups.Remove(known);
            if (method == "DELETE")
                return Ok("");
            groups[group.groupName] = group;
            return Ok(JsonConvert.SerializeObject(group));
        }

        private UMSModel Find(string tenantId, string username, string password)
        {
            return users.FirstOrDefault(u => u.tenantId == tenantId && u.username == username && u.password == password);
        }

        private static Tuple<HttpStatusCode, string> Ok(string body)
        {
            return Tuple.Create(HttpStatusCode.OK, body);
        }

        private static Tuple<HttpStatusCode, string> Error(HttpStatusCode status, string errorCode, string message)
        {
            return Tuple.Create(status, JsonConvert.SerializeObject(new { errorCode, message }));
        }

        private static void Respond(HttpListenerContext context, Tuple<HttpStatusCode, string> answer)
        {
            byte[] body = Encoding.UTF8.GetBytes(answer.Item2);
            context.Response.StatusCode = (int)answer.Item1;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
