// Stand-in for the maker's SE.Communications.Diagnostics library: a diagnostic client. GetDiagnosticData connects to
// the server at 127.0.0.1 and the port its configuration gives, asks for the tables and returns them (see
// DiagnosticProtocol); it throws InvalidOperationException when no server answers or the server reports an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json;

namespace SE.Communications.Diagnostics
{
    public class DiagnosticClient : IDisposable
    {
        private readonly string _clientName;
        private readonly DiagnosticConfiguration _configuration;
        private bool _disposed;

        public DiagnosticClient(string clientName, DiagnosticConfiguration configuration)
        {
            _clientName = clientName;
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>Reads the tables of the diagnostic server.</summary>
        public IList<DiagnosticData> GetDiagnosticData()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);

            var address = _configuration.Address;
            ushort port = _configuration.Port;
            string endpoint = $"{address}:{port}";

            DiagnosticProtocol.ResponseMessage response;
            try
            {
                using (var client = new TcpClient(address.AddressFamily))
                {
                    if (!client.ConnectAsync(address, port).Wait(_configuration.ConnectTimeoutMilliseconds))
                        throw new TimeoutException("The connection timed out.");

                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream, DiagnosticProtocol.Encoding))
                    using (var writer = new StreamWriter(stream, DiagnosticProtocol.Encoding))
                    {
                        stream.ReadTimeout = _configuration.ReadTimeoutMilliseconds;
                        stream.WriteTimeout = _configuration.ReadTimeoutMilliseconds;

                        var request = new DiagnosticProtocol.RequestMessage { Client = _clientName, Request = DiagnosticProtocol.GetDiagnosticDataRequest };
                        writer.WriteLine(JsonConvert.SerializeObject(request, Formatting.None));
                        writer.Flush();

                        string line = reader.ReadLine();
                        if (line == null)
                            throw new IOException("The server closed the connection without an answer.");

                        response = JsonConvert.DeserializeObject<DiagnosticProtocol.ResponseMessage>(line);
                    }
                }
            }
            catch (Exception e) when (e is AggregateException || e is SocketException || e is IOException || e is TimeoutException || e is JsonException)
            {
                var cause = e is AggregateException aggregate ? aggregate.GetBaseException() : e;
                throw new InvalidOperationException($"No diagnostic server answers at {endpoint}: {cause.Message}", cause);
            }

            if (response == null)
                throw new InvalidOperationException($"The diagnostic server at {endpoint} sent no answer.");
            if (!string.IsNullOrEmpty(response.Error))
                throw new InvalidOperationException($"The diagnostic server '{response.Server}' at {endpoint} reports: {response.Error}");

            return (IList<DiagnosticData>)response.Diagnostics ?? new List<DiagnosticData>();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _disposed = true;
        }
    }
}
