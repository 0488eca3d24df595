// Stand-in for the cloud's site registration endpoint: accepts the registration POST on 127.0.0.1 and answers with a connection string.
namespace RegistrationEndpoint
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A plain HTTP registration endpoint on a free port of 127.0.0.1. Each POST is recorded; for a site id it
    /// answers <see cref="Status"/> (201 Created unless the starter asks for another) with a connection string
    /// made from the site id it was given.
    /// </summary>
    public sealed class RegistrationServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _requests = new List<string>();
        private readonly Thread _thread;

        public RegistrationServer()
        {
            this.Status = HttpStatusCode.Created;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            this.Address = $"http://127.0.0.1:{port}/";
            this._listener.Prefixes.Add(this.Address);
            this._listener.Start();
            this._thread = new Thread(this.Serve) { IsBackground = true, Name = "Registration endpoint" };
            this._thread.Start();
        }

        /// <summary>Gets the address to give the agent as its registration endpoint.</summary>
        public string Address { get; }

        /// <summary>Gets or sets the status answered to a registration with a site id.</summary>
        public HttpStatusCode Status { get; set; }

        /// <summary>Gets the JSON bodies received, in order.</summary>
        public IList<string> Requests
        {
            get { lock (this._requests) return this._requests.ToArray(); }
        }

        /// <summary>Gets the connection string this endpoint gives the site.</summary>
        public static string ConnectionStringFor(string siteId)
        {
            using (var sha = SHA256.Create())
            {
                var key = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(siteId)));
                return $"HostName=127.0.0.1;DeviceId={siteId};SharedAccessKey={key}";
            }
        }

        public void Dispose()
        {
            try
            {
                this._listener.Stop();
                this._listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }

            this._thread.Join(TimeSpan.FromSeconds(5));
        }

        private void Serve()
        {
            while (this._listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this._listener.GetContext();
                }
                catch (Exception) when (!this._listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }

                try
                {
                    this.Answer(context);
                }
                catch (Exception)
                {
                    // A client that went away mid-answer does not stop the endpoint.
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            if (context.Request.HttpMethod != "POST")
            {
                Reply(response, HttpStatusCode.MethodNotAllowed, "text/plain", "Only POST is accepted.");
                return;
            }

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            lock (this._requests)
            {
                this._requests.Add(body);
            }

            string siteId;
            try
            {
                siteId = (string)JObject.Parse(body)["SiteId"];
            }
            catch (JsonException)
            {
                siteId = null;
            }

            if (string.IsNullOrWhiteSpace(siteId))
            {
                Reply(response, HttpStatusCode.BadRequest, "text/plain", "A JSON body with a SiteId is required.");
                return;
            }

            var status = this.Status;
            if (status != HttpStatusCode.Created)
            {
                Reply(response, status, "text/plain", string.Empty);
                return;
            }

            var answer = new JObject
            {
                ["version"] = "1.0",
                ["siteId"] = siteId,
                ["siteDeviceId"] = siteId,
                ["status"] = "Registered",
                ["connectionString"] = ConnectionStringFor(siteId),
            };
            Reply(response, HttpStatusCode.Created, "application/json", answer.ToString(Formatting.None));
        }

        private static void Reply(HttpListenerResponse response, HttpStatusCode status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = (int)status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
