// Stand-in for the Microsoft sign-in and for the Microsoft Graph service, which this machine cannot
// reach. StandInCredential signs in without a browser as the account the run names and issues a
// token naming it; GraphStandInServer refuses (401) a request without such a bearer token, answers
// GET /v1.0/me with the account the token names and keeps each POST /v1.0/me/sendMail body as a
// .json file in the folder the run names (answering 202 as Graph does). It listens on 127.0.0.1 only.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;

namespace GraphStandIn
{
    public class StandInCredential : TokenCredential
    {
        private readonly string _account;

        public StandInCredential(string account)
        {
            _account = account;
        }

        public const string TokenPrefix = "standin-";

        public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            return new AccessToken(TokenPrefix + _account, DateTimeOffset.Now.AddHours(1));
        }

        public override ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            return new ValueTask<AccessToken>(GetToken(requestContext, cancellationToken));
        }
    }

    public sealed class GraphStandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private int _count;

        /// <summary>Serves http://127.0.0.1:{port}/v1.0 for the account each request's token names.</summary>
        public GraphStandInServer(int port, string folder)
        {
            _folder = folder;
            BaseUrl = "http://127.0.0.1:" + port + "/v1.0";
            Directory.CreateDirectory(folder);
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            var response = context.Response;
            const string bearer = "Bearer " + StandInCredential.TokenPrefix;
            var authorization = context.Request.Headers["Authorization"];
            if (authorization == null || !authorization.StartsWith(bearer, StringComparison.Ordinal))
            {
                Write(response, 401, "{\"error\":{\"code\":\"InvalidAuthenticationToken\",\"message\":\"Access token is empty or not issued by the sign-in.\"}}");
            }
            else if (context.Request.HttpMethod == "GET" && path == "/v1.0/me")
            {
                var account = authorization.Substring(bearer.Length);
                Write(response, 200, "{\"id\":\"" + Guid.NewGuid() + "\",\"mail\":\"" + account + "\",\"userPrincipalName\":\"" + account + "\"}");
            }
            else if (context.Request.HttpMethod == "POST" && path == "/v1.0/me/sendMail")
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    File.WriteAllText(Path.Combine(_folder, "sendMail-" + Interlocked.Increment(ref _count) + ".json"), reader.ReadToEnd());
                }
                response.StatusCode = 202;
                response.Close();
            }
            else
            {
                Write(response, 404, "{\"error\":{\"code\":\"ResourceNotFound\",\"message\":\"" + context.Request.HttpMethod + " " + path + " is not served here\"}}");
            }
        }

        private static void Write(HttpListenerResponse response, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
