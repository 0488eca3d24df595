// Stand-in for the product's provider engine host (the IRequest service) and, behind it, the licence server's providers, which refuse every request.
// Like the engine, it loads the providers (ProviderCommonBase subclasses) of the assemblies beside the program and answers for their [ProviderMethod] methods.
namespace Framework.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.ServiceModel.Channels;
    using System.Threading.Tasks;
    using Framework.Common.ProviderEngine;
    using Framework.Common.Serialization;
    using Framework.Interfaces.ProviderEngine;
    using Modules.ProviderBase;

    /// <summary>
    /// Runs the provider a request names by GUID, on a worker, and reports it the way the engine does: InProgress while the
    /// provider runs, then ImmediateResult with the serialized result, ServerError when the provider throws, InvalidParameters
    /// when no provider is registered under the GUID or the parameters do not fit it. The licence providers are always
    /// registered and cannot be replaced; the providers found beside the program (see LoadProviders) are registered next,
    /// and the caller may register more.
    /// </summary>
    public class ProviderEngineService : IRequest
    {
        public const string LicenseProviderGuid = "FF12C7B8-B94E-486F-B572-0B137CE66E8C";
        public const string AggregatedLicenseProviderGuid = "FF12C7B8-B94E-486F-B572-0B137CE66E8D";
        public const string ReserveLicensesProviderGuid = "006DE0FB-C0E5-4C02-BA78-92ADC7E0CFE7";
        public const string ValidateDeviceLicensesProviderGuid = "1E65D86C-4967-462E-86E5-64206E8C09B5";

        private readonly ConcurrentDictionary<Guid, Provider> _providers = new ConcurrentDictionary<Guid, Provider>();
        private readonly ConcurrentDictionary<string, Ticket> _tickets = new ConcurrentDictionary<string, Ticket>();

        public ProviderEngineService()
        {
            var licenseServer = new RefusingLicenseServer();
            RegisterProvider(new Guid(LicenseProviderGuid), new Func<string, bool>(licenseServer.IsFeatureActive), typeof(string));
            RegisterProvider(new Guid(AggregatedLicenseProviderGuid), new Func<string, string>(licenseServer.AreFeaturesActive), typeof(string));
            RegisterProvider(new Guid(ReserveLicensesProviderGuid), new Func<string, int, bool, bool, int>(licenseServer.ReserveLicenses),
                typeof(string), typeof(int), typeof(bool), typeof(bool));
            RegisterProvider(new Guid(ValidateDeviceLicensesProviderGuid), new Func<string>(licenseServer.ValidateDeviceLicenses));
            LoadProviders(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Registers, as the engine does, every public method marked [ProviderMethod(guid)] of every non-abstract ProviderCommonBase
        /// subclass in the assemblies (*.dll, *.exe) of the folder that reference Modules.ProviderBase, one instance per class.
        /// Its type hints are the method's [ProviderMethodTypeHint] types, its parameter types and its return type. A GUID that is
        /// taken (a licence provider's, or an earlier method's) keeps its provider.
        /// </summary>
        private void LoadProviders(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return;
            }

            string providerBase = typeof(ProviderCommonBase).Assembly.GetName().Name;
            var files = Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")).OrderBy(f => f, StringComparer.Ordinal);
            foreach (string file in files)
            {
                Assembly assembly = LoadAssembly(file);
                if (assembly == null || !assembly.GetReferencedAssemblies().Any(r => string.Equals(r.Name, providerBase, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException error)
                {
                    types = error.Types.Where(t => t != null).ToArray();
                }

                foreach (Type type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(ProviderCommonBase).IsAssignableFrom(t)))
                {
                    MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .Where(m => m.IsDefined(typeof(ProviderMethodAttribute), true) && !m.IsGenericMethodDefinition).ToArray();
                    if (methods.Length == 0 || type.GetConstructor(Type.EmptyTypes) == null)
                    {
                        continue;
                    }

                    object provider;
                    try
                    {
                        provider = Activator.CreateInstance(type);
                    }
                    catch (TargetInvocationException)
                    {
                        continue; // a provider that cannot be created answers nothing
                    }

                    foreach (MethodInfo method in methods)
                    {
                        Guid providerId;
                        if (!Guid.TryParse(method.GetCustomAttribute<ProviderMethodAttribute>(true).ProviderId, out providerId))
                        {
                            continue;
                        }

                        Type[] parameterTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
                        var signature = parameterTypes.Concat(new[] { method.ReturnType }).ToArray();
                        var typeHints = method.GetCustomAttributes<ProviderMethodTypeHintAttribute>(true).Select(a => a.TypeHint)
                            .Concat(parameterTypes).Concat(new[] { method.ReturnType })
                            .Where(t => t != null && t != typeof(void)).Distinct().ToArray();
                        Delegate call = method.CreateDelegate(Expression.GetDelegateType(signature), provider);
                        _providers.TryAdd(providerId, new Provider { Method = call, TypeHints = typeHints });
                    }
                }
            }
        }

        /// <summary>The managed assembly in the file, loaded by name (or as already loaded); null when it is none or does not load.</summary>
        private static Assembly LoadAssembly(string file)
        {
            try
            {
                AssemblyName name = AssemblyName.GetAssemblyName(file);
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name.FullName) ?? Assembly.Load(name);
            }
            catch (Exception error) when (error is BadImageFormatException || error is FileLoadException || error is FileNotFoundException)
            {
                return null;
            }
        }

        /// <summary>Registers the method that answers requests for the provider.</summary>
        /// <param name="providerId">The provider's GUID.</param>
        /// <param name="providerMethod">The provider method; its parameters are the request's parameters.</param>
        /// <param name="typeHints">The types the provider's parameters and result are serialized with.</param>
        public void RegisterProvider(Guid providerId, Delegate providerMethod, params Type[] typeHints)
        {
            if (providerMethod == null) throw new ArgumentNullException(nameof(providerMethod));
            if (!_providers.TryAdd(providerId, new Provider { Method = providerMethod, TypeHints = typeHints ?? new Type[0] }))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "A provider is already registered under {0}.", providerId));
            }
        }

        public ClaimCheck SubmitRequest(Message request)
        {
            var ticket = new Ticket();
            var claimCheck = new ClaimCheck { RequestToken = Guid.NewGuid().ToString() };
            _tickets[claimCheck.RequestToken] = ticket;

            var providerId = ProviderMessage.GetProviderId(request);
            Provider provider;
            if (!_providers.TryGetValue(providerId, out provider))
            {
                ticket.Report(RequestState.InvalidParameters, string.Format(CultureInfo.InvariantCulture, "No provider is registered under {0}.", providerId));
                return claimCheck;
            }

            object[] parameters;
            try
            {
                parameters = ResultSerializer.Deserialize<object[]>(ProviderMessage.GetRequestParameters(request), provider.TypeHints) ?? new object[0];
            }
            catch (Exception error) when (error is System.Xml.XmlException || error is System.Runtime.Serialization.SerializationException)
            {
                ticket.Report(RequestState.InvalidParameters, error.Message);
                return claimCheck;
            }

            ticket.Report(RequestState.InProgress, null);
            Task.Run(() => Run(ticket, provider, parameters));
            return claimCheck;
        }

        public TicketStatusReport GetRequestStatus(ClaimCheck claimCheck)
        {
            Ticket ticket;
            if (claimCheck == null || claimCheck.RequestToken == null || !_tickets.TryGetValue(claimCheck.RequestToken, out ticket))
            {
                return new TicketStatusReport { CurrentState = RequestState.Unknown, ReasonForLastRetryOrFailure = "Unknown request." };
            }
            return ticket.Status;
        }

        public Message GetResults(ClaimCheck claimCheck)
        {
            Ticket ticket;
            if (claimCheck == null || claimCheck.RequestToken == null || !_tickets.TryGetValue(claimCheck.RequestToken, out ticket))
            {
                return null;
            }
            return ProviderMessage.CreateResultMessage(ticket.Status.ImmediateResult);
        }

        public void CancelRequest(ClaimCheck claimCheck)
        {
            throw new NotSupportedException();
        }

        private static void Run(Ticket ticket, Provider provider, object[] parameters)
        {
            ParameterInfo[] expected = provider.Method.Method.GetParameters();
            if (expected.Length != parameters.Length ||
                expected.Where((p, i) => parameters[i] != null && !p.ParameterType.IsInstanceOfType(parameters[i])).Any())
            {
                ticket.Report(RequestState.InvalidParameters, string.Format(CultureInfo.InvariantCulture,
                    "The provider takes ({0}).", string.Join(", ", expected.Select(p => p.ParameterType.Name))));
                return;
            }

            try
            {
                object result = provider.Method.DynamicInvoke(parameters);
                ticket.Report(RequestState.ImmediateResult, null, ResultSerializer.Serialize(result, provider.TypeHints));
            }
            catch (TargetInvocationException error)
            {
                ticket.Report(RequestState.ServerError, error.InnerException.Message);
            }
        }

        private sealed class Provider
        {
            public Delegate Method { get; set; }

            public Type[] TypeHints { get; set; }
        }

        private sealed class Ticket
        {
            private readonly DateTime _submitted = DateTime.UtcNow;

            public volatile TicketStatusReport Status = new TicketStatusReport { CurrentState = RequestState.Pending };

            public void Report(RequestState state, string reason, string result = null)
            {
                Status = new TicketStatusReport
                {
                    CurrentState = state,
                    PercentComplete = state == RequestState.ImmediateResult ? 100 : 0,
                    TimeElapsed = DateTime.UtcNow - _submitted,
                    Information = state.ToString(),
                    ReasonForLastRetryOrFailure = reason ?? string.Empty,
                    ImmediateResult = result ?? string.Empty
                };
            }
        }

        /// <summary>The licence server's providers: no feature is active and no licence is granted.</summary>
        private sealed class RefusingLicenseServer
        {
            public bool IsFeatureActive(string featureKey)
            {
                return false;
            }

            public string AreFeaturesActive(string serializedFeatureKeys)
            {
                var serializer = new JsonSerializer();
                return serializer.Serialize(serializer.Deserialize<string[]>(serializedFeatureKeys).Select(key => false).ToArray());
            }

            public int ReserveLicenses(string featureKey, int totalToReserve, bool refresh, bool queryAvailable)
            {
                return 0;
            }

            public string ValidateDeviceLicenses()
            {
                return "The licence server refused: no device licences are granted.";
            }
        }
    }
}
