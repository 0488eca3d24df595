/*
 * Hosts a JSON greeting service and two worker services of its own through the framework's hosts
 * and launchers, and checks the addresses, statuses, access rules and inventory loading around
 * them. Describe picks a free loopback port for each hosted service, SetHostEnvironment stores the
 * environment that hosts and launchers read, and WriteInventory writes services into a temporary
 * inventory file. The AppDomain slots and the object factory's resolver are shared between tests,
 * so Dispose clears them before the next test of the collection; the registry value one test
 * writes is removed in its finally block. Tests that host over HTTP call the service with
 * WebClient or HttpWebRequest and compare the raw response.
 */
namespace Framework.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Web;
    using System.Threading;
    using System.Xml.Linq;
    using Framework.Common.ClientServices;
    using Framework.Common.Exceptions;
    using Framework.Common.Factory;
    using Framework.Common.Factory.Test;
    using Framework.Common.ServiceModel;
    using Framework.Interfaces.Diagnostic;
    using Framework.Interfaces.Faults;
    using Framework.Interfaces.Inventory;
    using Framework.Interfaces.ServiceModel;
    using Microsoft.Win32;
    using ValreNex.Configuration;
    using ValreNex.SystemLog;
    using Xunit;

    /// <summary>A web service of the tests' own, hosted by the framework (JSON over WebHttpBinding).</summary>
    [ServiceContract]
    public interface IGreetingService
    {
        /// <summary>
        /// A GET with the name taken from the path; the string result is sent as a JSON string, so
        /// the response body is the text in quotes.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "greet/{name}", ResponseFormat = WebMessageFormat.Json)]
        string Greet(string name);

        /// <summary>
        /// A POST whose JSON body is a bare string that binds to name.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "greet", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GreetPosted(string name);
    }

    /// <summary>
    /// Marks this class as what the object factory produces for IGreetingService, which lets a host
    /// built from the contract alone find a class for it.
    /// </summary>
    [FactoryProductionTarget(typeof(IGreetingService))]
    public sealed class GreetingService : IGreetingService
    {
        public string Greet(string name) => "Hello, " + name;

        /// <summary>
        /// Both operations return the same greeting.
        /// </summary>
        public string GreetPosted(string name) => Greet(name);
    }

    /// <summary>A worker service of the tests' own: it reports each change of its status.</summary>
    public sealed class CountingWorker : IWorkerService
    {
        /// <summary>
        /// The status stays Ready until the first start or stop.
        /// </summary>
        public ServiceStatus Status { get; private set; } = ServiceStatus.Ready;

        public event EventHandler<WorkerServiceStatusEventArgs> StatusChange;

        public void StartService() => Report(ServiceStatus.Running);

        public void StopService() => Report(ServiceStatus.Stopped);

        public void PauseService() => throw new NotSupportedException();

        public void ContinueService() => throw new NotSupportedException();

        public void ShutdownService() => throw new NotSupportedException();

        /// <summary>
        /// The status is set before the event is raised, so a handler that reads Status sees the
        /// new value.
        /// </summary>
        private void Report(ServiceStatus status)
        {
            Status = status;
            StatusChange?.Invoke(this, new WorkerServiceStatusEventArgs(status));
        }
    }

    /// <summary>A worker service of the tests' own whose start fails.</summary>
    public sealed class FailingWorker : IWorkerService
    {
        public ServiceStatus Status => ServiceStatus.Ready;

        /// <summary>
        /// With empty accessors no handler is ever kept, so this worker never reports a status
        /// change itself.
        /// </summary>
        public event EventHandler<WorkerServiceStatusEventArgs> StatusChange { add { } remove { } }

        /// <summary>
        /// The launcher test expects this failure to reach the host as a notification.
        /// </summary>
        public void StartService() => throw new InvalidOperationException("The worker cannot start.");

        public void StopService() { }

        public void PauseService() => throw new NotSupportedException();

        public void ContinueService() => throw new NotSupportedException();

        public void ShutdownService() => throw new NotSupportedException();
    }

    // WCF hosting (CommunicationServiceHost, EndpointConfigurator, UriAssistant, the local-only filter), the launchers and
    // service discovery (ServiceInventoryLoader, ServiceLocator, ServiceFactory) on 127.0.0.1 under Mono.
    // Mono's HTTP channel gives a GET request no caller address, so a [WebGet] call passes only where the host
    // environment turns the local-only filter off; and Mono's client cannot do the Windows (Negotiate) authentication
    // that every BasicHttp endpoint of the framework demands, so no framework-made client calls a hosted service here.
    // No test opens a metadata (MEX) endpoint: under Mono that leaves a TransactionScope on the opening thread.
    [Collection("Object factory")]
    public sealed class ServiceHostingTests : IDisposable
    {
        /// <summary>
        /// Clears the host environment, the service registry slot and the resolver, so the next
        /// test starts without any of them.
        /// </summary>
        public void Dispose()
        {
            AppDomain.CurrentDomain.SetData("ServiceHostEnvironment", null);
            AppDomain.CurrentDomain.SetData("ServiceRegistry", null);
            ObjectFactory.Resolver = null;
        }

        /// <summary>
        /// Binding the loopback listener to port 0 lets the system choose a free port, which is
        /// read back and then released for the service to use.
        /// </summary>
        private static ushort FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // HostedService keeps the port as an unsigned short.
                return (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }

        private static HostedService Describe(string binding, string endpointName, Type contract) => new HostedService
        {
            Id = 1,
            Binding = binding,
            ServerName = "127.0.0.1",
            Port = FreePort(),
            ServiceHostName = "Tests",
            EndpointName = endpointName,
            ServiceContractAssemblyQualifiedName = contract.AssemblyQualifiedName,
        };

        // What the service host program puts in the AppDomain before it starts its services.
        private static void SetHostEnvironment(bool localAccessOnly)
        {
            var environment = new ServiceHostEnvironment { HostName = "Tests" };
            // The flag is stored as text, True or False, under LocalAccessOnly.
            environment.HostConfiguration["LocalAccessOnly"] = localAccessOnly.ToString();
            ServiceHostEnvironment.SetInstance(AppDomain.CurrentDomain, environment);
        }

        private static string WriteInventory(params HostedService[] services)
        {
            // A temporary file; callers delete it once the host that reads it is closed.
            string file = Path.GetTempFileName();
            // One HostedService element per service under a Services root, holding what
            // FileServiceInventory.Serialize gives for that service.
            new XElement("Services", services.Select(s => new XElement("HostedService", FileServiceInventory.Serialize(s)))).Save(file);
            return file;
        }

        [Fact]
        public void CommunicationServiceHost_ServesAWebGetJsonService_AtTheAddressUriAssistantBuilds()
        {
            // Local-only access is turned off so that the GET below is admitted under Mono.
            SetHostEnvironment(localAccessOnly: false);
            HostedService greeting = Describe("WebHttpBinding", "Framework/Greeting", typeof(IGreetingService));

            // The contract is an interface: the host asks the object factory for its class
            using (var host = new CommunicationServiceHost(greeting))
            {
                host.Start();
                Assert.Equal(ServiceStatus.Running, host.Status());
                // The host listens at the address UriAssistant builds for the described service.
                Assert.Equal(new UriAssistant(greeting).Uri.ToString(), host.ServiceAddress);
                // The JSON response is a quoted string.
                Assert.Equal("\"Hello, Ann\"", new WebClient().DownloadString(host.ServiceAddress + "/greet/Ann"));

                // Stopping leaves the host Unavailable, not Stopped.
                host.Stop();
                Assert.Equal(ServiceStatus.Unavailable, host.Status());
            }
        }

        [Fact]
        public void LocalAccessFilter_AdmitsCallersOfThisMachineOnly()
        {
            // Without a host environment the WebHttp endpoint is local-only: a POST from 127.0.0.1 passes
            using (var host = new CommunicationServiceHost(Describe("WebHttpBinding", "Framework/Greeting", typeof(IGreetingService))))
            {
                host.Start();
                var client = new WebClient();
                // The JSON content type lets the body bind as the name parameter.
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                Assert.Equal("\"Hello, Bob\"", client.UploadString(host.ServiceAddress + "/greet", "\"Bob\""));
            }

            // Builds a bare request that has a remote-endpoint property naming the caller when one
            // is given.
            Message Request(IPAddress caller)
            {
                Message message = Message.CreateMessage(MessageVersion.None, "greet");
                if (caller != null)
                {
                    message.Properties.Add(RemoteEndpointMessageProperty.Name, new RemoteEndpointMessageProperty(caller.ToString(), 80));
                }

                return message;
            }

            // No other machine can call here, so the refusal is shown on the request the filter is given
            Message remote = Request(IPAddress.Broadcast);
            var refusal = Assert.Throws<FaultException<BusinessFault>>(() => new LocalAccessEndpointBehavior().AfterReceiveRequest(ref remote, null, null));
            Assert.Equal("RequestNotAuthorizedFault", refusal.Detail.FaultCodeText);
            // Loopback counts as local, while a request with no caller address does not.
            Assert.True(LocalAddressFilter.IsLocalRequest(Request(IPAddress.Loopback)));
            Assert.False(LocalAddressFilter.IsLocalRequest(Request(null)));
        }

        [Fact]
        public void CommunicationServiceHost_ServesTheFileInventoryOnBasicHttp_ToWindowsAuthenticatedCallersOnly()
        {
            HostedService inventory = Describe("BasicHttpBinding", "Framework/ServiceInventory", typeof(IServiceInventory));
            // The inventory file lists this same service.
            string file = WriteInventory(inventory);

            using (var host = new CommunicationServiceHost(inventory, new FileServiceInventory(file)))
            {
                host.Start();
                Assert.Equal(ServiceStatus.Running, host.Status());

                // An anonymous SOAP call is refused: the endpoint demands Windows authentication
                string ns = Framework.Interfaces.Inventory.NamespaceInfo.NamespaceV1;
                // A hand-written SOAP 1.1 request that carries no credentials.
                var request = (HttpWebRequest)WebRequest.Create(host.ServiceAddress);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                // The SOAP action is built from the contract namespace, the contract name and the
                // operation.
                request.Headers["SOAPAction"] = "\"" + ns + "/ServiceInventory/GetServicesInSystem\"";
                using (var body = new StreamWriter(request.GetRequestStream()))
                {
                    body.Write("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GetServicesInSystem xmlns=\"" + ns + "\" /></s:Body></s:Envelope>");
                }

                // The 401 reply surfaces as a WebException whose response carries the status.
                var error = Assert.Throws<WebException>(() => request.GetResponse());
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
            }

            // Deleted only after the host that reads it has been disposed.
            File.Delete(file);
        }

        [Fact]
        public void CommunicationServiceHost_RefusesServicesItCannotHost()
        {
            HostedService unknown = Describe("BasicHttpBinding", "Framework/Unknown", typeof(IGreetingService));
            unknown.ServiceContractAssemblyQualifiedName = "No.Such.Contract, Nowhere";
            // A contract type name that does not load is refused as soon as the host is built.
            Assert.Throws<InvalidOperationException>(() => new CommunicationServiceHost(unknown));

            // An interface that no class is registered for
            Assert.Throws<ResolutionFailedException>(() => new CommunicationServiceHost(Describe("BasicHttpBinding", "Framework/Health", typeof(IHostHealthService))));

            HostedService webWithMetadata = Describe("WebHttpBinding", "Framework/Greeting", typeof(IGreetingService));
            webWithMetadata.IsMetadataExchangeEnabled = true;
            // A WebHttp endpoint cannot have metadata exchange, and the host refuses it when
            // built.
            Assert.Throws<InvalidOperationException>(() => new CommunicationServiceHost(webWithMetadata));

            // A service instance needs InstanceContextMode.Single: the host logs the failure to open and stays unopened
            using (var host = new CommunicationServiceHost(Describe("WebHttpBinding", "Framework/Greeting", typeof(IGreetingService)), new GreetingService()))
            {
                // Start does not throw; the failure shows only in the status.
                host.Start();
                Assert.NotEqual(ServiceStatus.Running, host.Status());
            }
        }

        [Fact]
        public void UriAssistant_ConvertsBetweenServiceAddressesAndHostedServices()
        {
            // The scheme gives the binding (here http gives BasicHttpBinding), the first path
            // segment gives the host name, and the rest gives the endpoint name.
            HostedService service = new UriAssistant(new Uri("http://127.0.0.1:8080/Tests/Framework/Greeting")).ToHostedService();
            Assert.Equal(("127.0.0.1", "Tests", "Framework/Greeting", "BasicHttpBinding", (ushort)8080),
                (service.ServerName, service.ServiceHostName, service.EndpointName, service.Binding, service.Port));

            // A named pipe has no port
            var pipe = new HostedService { Binding = "NetNamedPipeBinding", ServerName = "localhost", Port = 8080, ServiceHostName = "Tests", EndpointName = "Framework/Greeting" };
            // The port is left out of a net.pipe address even though one is set.
            Assert.Equal("net.pipe://localhost/Tests/Framework/Greeting", new UriAssistant(pipe).Uri.ToString());
            // Parsing that address back yields port 0.
            Assert.Equal(0, new UriAssistant(new UriAssistant(pipe).Uri).ToHostedService().Port);

            // A path of only Tests/Greeting lacks the two-part endpoint name and is refused.
            Assert.Throws<ModuleException>(() => new UriAssistant(new Uri("http://127.0.0.1:8080/Tests/Greeting")));
            // A worker service has no address to build.
            Assert.Throws<ArgumentException>(() => new UriAssistant(new HostedService { HostingType = "WorkerService" }));
        }

        [Fact]
        public void WebServiceLauncher_HostsTheServiceItIsGiven_AndReportsItsStatus()
        {
            // A launcher runs inside a service host and needs its environment
            Assert.Throws<ModuleException>(() => new WebServiceLauncher());

            SetHostEnvironment(localAccessOnly: false);
            HostedService greeting = Describe("WebHttpBinding", "Framework/Greeting", typeof(IGreetingService));
            using (var launcher = new WebServiceLauncher())
            using (var notification = new AutoResetEvent(false))
            {
                // Before start the status is Unknown.
                Assert.Equal(ServiceStatus.Unknown, launcher.Status);
                // The event is how the launcher tells the service host about its service; the
                // checks below show when it is set.
                launcher.Start(greeting, notification);
                Assert.Equal(ServiceStatus.Running, launcher.Status);
                // Starting records when the status last changed.
                Assert.NotNull(launcher.LastStatusUpdateTime);
                Assert.Equal("\"Hello, Cy\"", new WebClient().DownloadString(new UriAssistant(greeting).Uri + "/greet/Cy"));

                launcher.Halt();
                // Halting closes the host, leaving it Unavailable.
                Assert.Equal(ServiceStatus.Unavailable, launcher.Status);
                Assert.False(notification.WaitOne(0)); // only a faulted host notifies
            }
        }

        [Fact]
        public void WorkerServiceLauncher_CreatesTheWorkerByTypeName_StartsAndStopsIt()
        {
            SetHostEnvironment(localAccessOnly: true);
            // A worker is named by its type's assembly-qualified name; it needs no address, port
            // or binding.
            var worker = new HostedService { Id = 3, HostingType = "WorkerService", ServiceContractAssemblyQualifiedName = typeof(CountingWorker).AssemblyQualifiedName };
            var launcher = new WorkerServiceLauncher();
            using (var notification = new AutoResetEvent(false))
            {
                // A worker launcher starts in NotYetInitialized, while the web launcher starts in
                // Unknown.
                Assert.Equal(ServiceStatus.NotYetInitialized, launcher.Status);
                launcher.Start(worker, notification);
                // The worker reaches Running some time after Start returns, so the test waits up
                // to ten seconds for it.
                Assert.True(SpinWait.SpinUntil(() => launcher.Status == ServiceStatus.Running, TimeSpan.FromSeconds(10)));
                // Reaching Running does not by itself set the notification.
                Assert.False(notification.WaitOne(0));

                launcher.Halt();
                Assert.Equal(ServiceStatus.Stopped, launcher.Status);
                Assert.NotNull(launcher.LastStatusUpdateTime);
                Assert.True(notification.WaitOne(0)); // a stopped worker notifies the host
            }

            var missing = new HostedService { HostingType = "WorkerService", ServiceContractAssemblyQualifiedName = "No.Such.Worker, Nowhere" };
            // A worker type that does not load makes Start throw ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new WorkerServiceLauncher().Start(missing, null));
        }

        [Fact]
        public void WorkerServiceLauncher_OfAWorkerWhoseStartFails_NotifiesTheHost()
        {
            SetHostEnvironment(localAccessOnly: true);
            var worker = new HostedService { Id = 4, HostingType = "WorkerService", ServiceContractAssemblyQualifiedName = typeof(FailingWorker).AssemblyQualifiedName };
            using (var notification = new AutoResetEvent(false))
            {
                new WorkerServiceLauncher().Start(worker, notification);
                // The failed start is reported on the event within ten seconds.
                Assert.True(notification.WaitOne(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void ServiceInventoryLoader_LoadsTheInventory_ThatServiceFactoryResolvesServicesFrom()
        {
            // The inventory lists the inventory service by a contract name without version: a prefix of the full name
            HostedService listed = Describe("BasicHttpBinding", "Framework/ServiceInventory", typeof(IServiceInventory));
            // Version, culture and key are left off this name.
            listed.ServiceContractAssemblyQualifiedName = "Framework.Interfaces.Inventory.IServiceInventory, Framework.Interfaces";
            string file = WriteInventory(listed);

            // With no ServiceInventoryEndpoint setting nor registry value, the loader asks the object factory for the inventory
            var registrar = new ObjectRegistrar();
            // This instance is what the loader gets when it asks the object factory for the
            // inventory.
            registrar.RegisterInstance<IServiceInventory>(new FileServiceInventory(file));
            registrar.RegisterType<IServiceLocator, ServiceLocator>();
            registrar.RegisterType<IGreetingService, GreetingService>();
            registrar.RegisterInstance<ILogger>(new SystemLogWriter());
            // With no setting and no registry value, the address is empty.
            Assert.Equal(string.Empty, ServiceInventoryLoader.GetServiceInventoryAddress());

            ServiceInventoryLoader.Load();
            Assert.True(ServiceInventoryLoader.IsLoaded());
            // The listed short name is a prefix of the full contract name, and the locator still
            // finds the entry, with the port it was described with.
            Assert.Equal(listed.Port, new ServiceLocator().Find(typeof(IServiceInventory)).Port);

            using (var factory = new ServiceFactory())
            {
                // A listed contract gets a WCF proxy to the listed address, an unlisted one the object factory's class
                var proxy = (IClientChannel)factory.ResolveService<IServiceInventory>();
                Assert.Equal(new UriAssistant(listed).Uri, proxy.RemoteAddress.Uri);
                // GreetingService is not listed, so the call runs in this process on the
                // registered class.
                Assert.Equal("Hello, Dee", factory.ResolveService<IGreetingService>().Greet("Dee"));
            }

            File.Delete(file);
        }

        [Fact]
        public void ServiceInventoryLoader_TakesItsEndpointFromTheRegistry_AndTryLoadSaysWhatItCouldNotLoad()
        {
            // Neither an endpoint nor an inventory in the object factory: that is an error, not a miss
            Assert.Throws<ModuleException>(() => ServiceInventoryLoader.TryLoad());

            const string Address = "http://127.0.0.1:8080/ServiceInventory";
            // Writes the endpoint value under the product key in the local machine's registry.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductRegistry.ProductKey))
            {
                key.SetValue(ServiceInventoryLoader.ServiceInventoryEndpointKey, Address);
            }

            try
            {
                Assert.Equal(Address, ServiceInventoryLoader.GetServiceInventoryAddress());

                // The address lacks the host/category/contract path of a service address
                Assert.False(ServiceInventoryLoader.TryLoad());
                Assert.False(ServiceInventoryLoader.IsLoaded());
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductRegistry.ProductKey, true))
                {
                    // The value is removed even when an assertion fails, so no later test reads
                    // it.
                    key.DeleteValue(ServiceInventoryLoader.ServiceInventoryEndpointKey);
                }
            }
        }
    }
}
