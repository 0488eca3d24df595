// Stand-in for the maker's SE.Communications.Diagnostics library: a diagnostic server. Constructed, it listens on
// 127.0.0.1 at the port its configuration gives and answers each client's request with GetDiagnosticData, as JSON
// (see DiagnosticProtocol); disposed, it stops listening. A port already taken makes the constructor throw.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;

namespace SE.Communications.Diagnostics
{
    public abstract class DiagnosticServerBase : IDisposable
    {
        private readonly object _readLock = new object();
        private readonly TcpListener _listener;
        private readonly Thread _acceptThread;
        private readonly int _readTimeoutMilliseconds;
        private volatile bool _disposed;

        protected DiagnosticServerBase()
        {
            var configuration = GetConfiguration();
            if (configuration == null)
                throw new InvalidOperationException("The diagnostic server has no configuration.");

            ushort port = configuration.Port;
            _readTimeoutMilliseconds = configuration.ReadTimeoutMilliseconds;
            _listener = new TcpListener(configuration.Address, port);
            try
            {
                _listener.Start();
            }
            catch (SocketException e)
            {
                throw new InvalidOperationException(
                    $"The diagnostic server '{DiagnosticName}' cannot listen on {configuration.Address}:{port}: {e.Message}", e);
            }

            _acceptThread = new Thread(AcceptConnections)
            {
                IsBackground = true,
                Name = "Diagnostic server " + DiagnosticName
            };
            _acceptThread.Start();
        }

        /// <summary>The tables this server hands out.</summary>
        protected abstract IList<DiagnosticData> GetDiagnosticData();

        /// <summary>Where the server listens.</summary>
        protected abstract DiagnosticConfiguration GetConfiguration();

        /// <summary>Name of the server, sent with each answer.</summary>
        protected abstract string DiagnosticName { get; }

        private void AcceptConnections()
        {
            while (!_disposed)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    if (!_disposed)
                        Trace.TraceError("Diagnostic server '{0}' stopped accepting clients: {1}", DiagnosticName, e.Message);
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, DiagnosticProtocol.Encoding))
                using (var writer = new StreamWriter(stream, DiagnosticProtocol.Encoding))
                {
                    stream.ReadTimeout = _readTimeoutMilliseconds;
                    stream.WriteTimeout = _readTimeoutMilliseconds;

                    var response = Answer(reader.ReadLine());
                    writer.WriteLine(JsonConvert.SerializeObject(response, Formatting.None,
                        new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                    writer.Flush();

                    // The client closes first, so the closed connection lingers on its side, not on the port.
                    while (reader.Read() >= 0)
                    {
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                Trace.TraceWarning("Diagnostic server '{0}' lost a client: {1}", DiagnosticName, e.Message);
            }
        }

        private DiagnosticProtocol.ResponseMessage Answer(string requestLine)
        {
            var response = new DiagnosticProtocol.ResponseMessage { Server = DiagnosticName };

            DiagnosticProtocol.RequestMessage request = null;
            try
            {
                request = requestLine == null ? null : JsonConvert.DeserializeObject<DiagnosticProtocol.RequestMessage>(requestLine);
            }
            catch (JsonException)
            {
            }

            if (request == null || request.Request != DiagnosticProtocol.GetDiagnosticDataRequest)
            {
                response.Error = "Unknown request.";
                return response;
            }

            try
            {
                lock (_readLock)
                {
                    response.Diagnostics = new List<DiagnosticData>(GetDiagnosticData() ?? new DiagnosticData[0]);
                }
            }
            catch (Exception e)
            {
                response.Error = $"Diagnostic data could not be read: {e.Message}";
            }

            return response;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
            if (disposing)
            {
                _listener.Stop();
                _acceptThread.Join(TimeSpan.FromSeconds(5));
            }
        }
    }
}
