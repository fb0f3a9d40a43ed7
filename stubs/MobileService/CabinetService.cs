// Stand-in of the Mobile Cabinet Service behind its API gateway, of its sign-in (Cognito user pool
// and identity pool) and of S3, as one program on Kestrel at 127.0.0.1. The API answers at
// /{ROUTE}, S3 at /{bucket}/{key}, and the sign-in at / by the operation in X-Amz-Target.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanteRex.MobileService
{
    public sealed class CabinetService : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private CabinetService(int port, string dataDir, string seedDir)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, port);
                k.Limits.MaxRequestBodySize = null;
            });
            _app = builder.Build();
            _app.Run(Dispatch);
            SignIn = new SignIn(dataDir);
            Store = new ObjectStore(SignIn);
            Data = CabinetData.Load(seedDir, Store);
        }

        public string BaseUrl { get; private set; }
        /// <summary>The pairing code of this start, for the phone user's new mobile user.</summary>
        public string PairingCode { get; private set; }
        public string PairingCodeFile { get; private set; }
        public string MobileUserName { get; private set; }
        public SignIn SignIn { get; }
        public ObjectStore Store { get; }
        public CabinetData Data { get; }

        /// <summary>Starts on 127.0.0.1:<paramref name="port"/> (0 picks a free port) and makes a new pairing.</summary>
        public static async Task<CabinetService> StartAsync(int port, string dataDir, string seedDir = null)
        {
            Directory.CreateDirectory(dataDir);
            var service = new CabinetService(port, dataDir, seedDir ?? Path.Combine(AppContext.BaseDirectory, "Seed"));
            await service._app.StartAsync();
            service.BaseUrl = service._app.Urls.First();
            service.PairingCodeFile = Path.Combine(dataDir, "qrcode.txt");
            await service.NewPairingAsync();
            return service;
        }

        /// <summary>Creates a new mobile user of the phone user, with a temporary password, and its pairing code.</summary>
        public async Task<string> NewPairingAsync()
        {
            var phoneUser = Data.Users.First(u => u.Id == Data.PhoneUserId);
            var (name, password) = SignIn.CreateUser(phoneUser.Id, phoneUser.UserName);
            MobileUserName = name;
            PairingCode = QrCode.Create(DateTime.UtcNow, name, password, SignIn.UserPoolId, SignIn.ClientId, SignIn.IdentityPoolId, BaseUrl);
            await File.WriteAllTextAsync(PairingCodeFile, PairingCode);
            return PairingCode;
        }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync() => await _app.DisposeAsync();

        private Task Dispatch(HttpContext context)
        {
            var path = context.Request.Path.Value?.TrimStart('/') ?? string.Empty;
            if (path.Length == 0) return SignInCall(context);
            var slash = path.IndexOf('/');
            return slash < 0 ? ApiCall(context, path) : Store.Handle(context, path.Substring(0, slash), path.Substring(slash + 1));
        }

        private async Task SignInCall(HttpContext context)
        {
            var target = context.Request.Headers["X-Amz-Target"].ToString();
            var request = JObject.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
            var (status, reply) = SignIn.Handle(target.Substring(target.IndexOf('.') + 1), request);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/x-amz-json-1.1";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(reply));
        }

        /// <summary>One API call: the id token signs it; arguments come as ?payload= or {"payload": ...}.</summary>
        private async Task ApiCall(HttpContext context, string route)
        {
            var request = context.Request;
            var mobileUser = SignIn.UserOfToken(request.Headers.Authorization.ToString().Replace("Bearer ", string.Empty));
            if (mobileUser == null)
            {
                context.Response.StatusCode = 401;
                return;
            }
            var account = SignIn.Find(mobileUser);
            var caller = new Caller { User = Data.Users.First(u => u.Id == account.UserId), MobileUser = mobileUser, IdentityId = account.IdentityId };
            var payload = HttpMethods.IsGet(request.Method)
                ? (string)request.Query["payload"]
                : (string)JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync())["payload"];
            var args = string.IsNullOrEmpty(payload) ? new JObject() : JObject.Parse(payload);

            object reply;
            lock (Data) reply = Data.Handle($"{request.Method} {route}", args, caller);
            if (reply == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(new
            {
                payload = JsonConvert.SerializeObject(reply),
                sessionInfo = JsonConvert.SerializeObject(Data.SessionInfo(caller.User))
            }));
        }
    }
}
