/*
 * Tests the provider engine path end to end. Providers are registered on an in-process
 * ProviderEngineService by id, along with their parameter and result types, and requests travel as
 * messages. ProviderEngineHelper submits a request, polls for the outcome, and either reads the
 * deserialized result or throws ProviderRequestException carrying the last status. RegisterEngine
 * installs the engine, service locator and logger in the object factory before each use, and
 * Dispose resets the resolver afterwards. Other tests cover the licensing client, provider message
 * headers and XML form, and the result serializer's handling of null and unserializable data.
 */
namespace Framework.Tests
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using System.Xml;
    using Framework.Common.ClientServices;
    using Framework.Common.Exceptions;
    using Framework.Common.Factory;
    using Framework.Common.Factory.Test;
    using Framework.Common.ProviderEngine;
    using Framework.Interfaces.Diagnostic;
    using Framework.Interfaces.Inventory;
    using Framework.Interfaces.ProviderEngine;
    using Framework.Services;
    using ValreNex.SystemLog;
    using Xunit;

    // The provider engine (IRequest) is reached as the program reaches it: ServiceFactory finds no hosted service and takes the
    // in-process engine from the object factory. Its licence providers are the licence server's, which refuse every request.
    [Collection("Object factory")]
    public sealed class ProviderEngineTests : IDisposable
    {
        /// <summary>
        /// Fixed id under which the test's meter provider functions are registered. The helper and
        /// the request messages address the provider by this id.
        /// </summary>
        private static readonly Guid MeterProviderId = new Guid("5B0C3A57-0F7E-4C4B-9A57-2C1D8E6A1F01");

        // A provider of the test's own: readings of a meter, a meter that is offline, and one that answers only when released.
        private sealed class MeterProvider
        {
            /// <summary>
            /// Keeps Slow blocked until the test sets it, so the timeout case expires while the
            /// provider is still busy.
            /// </summary>
            public readonly ManualResetEventSlim Released = new ManualResetEventSlim(false);

            /// <summary>
            /// Each reading is the meter name's length times its position, plus 0.5. For Main:
            /// 4*1+0.5, 4*2+0.5, 4*3+0.5 give 4.5, 8.5, 12.5. For Feeder with count 1: 6*1+0.5
            /// gives 6.5.
            /// </summary>
            public double[] Readings(string meter, int count) => Enumerable.Range(1, count).Select(i => meter.Length * i + 0.5).ToArray();

            public double[] Offline(string meter) => throw new InvalidOperationException("Meter " + meter + " is offline.");

            public double[] Slow(string meter)
            {
                Released.Wait();
                return new double[0];
            }
        }

        /// <summary>
        /// Its only constructor takes an argument, so the data contract serializer cannot handle
        /// it; Serialize then returns an empty string.
        /// </summary>
        public sealed class NoDefaultConstructor
        {
            public NoDefaultConstructor(int value) => Value = value;

            public int Value { get; }
        }

        /// <summary>
        /// Resets the process-wide resolver so one test's registrations do not reach the next.
        /// </summary>
        public void Dispose() => ObjectFactory.Resolver = null;

        private ProviderEngineService RegisterEngine()
        {
            var engine = new ProviderEngineService();
            // The registrar is never handed to ObjectFactory, so its registrations reach the
            // factory through the registrar itself. These are what ServiceFactory and the
            // licensing client then resolve.
            var registrar = new ObjectRegistrar();
            registrar.RegisterInstance<IRequest>(engine);
            registrar.RegisterType<IServiceLocator, ServiceLocator>();
            registrar.RegisterInstance<ILogger>(new SystemLogWriter());
            return engine;
        }

        [Fact]
        public void ProviderEngineHelper_SubmitsThroughTheServiceFactory_PollsAndReadsTheProvidersResult()
        {
            var engine = RegisterEngine();
            var provider = new MeterProvider();
            // The delegate is described by its parameter types followed by its result type, in the
            // delegate's own order.
            engine.RegisterProvider(MeterProviderId, new Func<string, int, double[]>(provider.Readings), typeof(string), typeof(int), typeof(double[]));

            var helper = new ProviderEngineHelper<double[]>(MeterProviderId);
            // Parameters and their type hints go in parallel arrays: Main with a count of 3 gives
            // three readings.
            double[] readings = helper.GetData(new object[] { "Main", 3 }, new[] { typeof(string), typeof(int) }, false, null);

            Assert.Equal(new[] { 4.5, 8.5, 12.5 }, readings);
            Assert.Same(readings, helper.Result);
            Assert.Equal(RequestState.ImmediateResult, helper.Status.CurrentState);

            // Callers that forward the data take the serialized result as it is
            var request = ProviderMessage.CreateRequestMessage(MeterProviderId, new object[] { "Feeder", 1 }, new[] { typeof(string), typeof(int) }, true);
            // GetSerializedResult hands back the serialized text untouched, so the test
            // deserializes it with ResultSerializer before comparing.
            string serialized = new ProviderEngineHelperSerialized().GetSerializedResult(request, null);
            Assert.Equal(new[] { 6.5 }, ResultSerializer.Deserialize<double[]>(serialized, null));
        }

        [Fact]
        public void LicensingClient_ReportsTheLicenceServersRefusal()
        {
            RegisterEngine();

            // Each feature query answers false, with one entry per feature asked, and reserving
            // three licences gives zero.
            Assert.False(LicensingClient.IsFeatureActive("IE7_Override_Bannerless_Apps"));
            Assert.Equal(new[] { false, false }, LicensingClient.AreFeaturesActive(new[] { "IE7_Web_Client", "PSW_Cloud_Agent" }));
            Assert.Empty(LicensingClient.AreFeaturesActive(new string[0])); // nothing asked, nothing sent
            Assert.Equal(0, LicensingClient.ReserveLicenses("IE7_Web_Client", 3, false, false));
            // The refusal comes back as text from ValidateDeviceLicenses rather than as an
            // exception.
            Assert.Contains("refused", LicensingClient.ValidateDeviceLicenses());
        }

        [Fact]
        public void LicensingClient_WithoutAProviderEngine_FailsTheSingleRequestsAndAnswersNoFeatures()
        {
            // Only the locator and logger are registered, so no IRequest can be resolved and every
            // call to the engine fails at resolution.
            var registrar = new ObjectRegistrar();
            registrar.RegisterType<IServiceLocator, ServiceLocator>();
            registrar.RegisterInstance<ILogger>(new SystemLogWriter());

            // The exception names the licence provider id in lower case, lists the feature in
            // brackets, and wraps the resolution failure as its inner exception.
            var error = Assert.Throws<ProviderRequestException>(() => LicensingClient.IsFeatureActive("IE7_Web_Client", true));
            Assert.Equal(ProviderEngineService.LicenseProviderGuid.ToLowerInvariant(), error.ProviderId);
            Assert.Contains("[\"IE7_Web_Client\"]", error.Message);
            Assert.IsType<ResolutionFailedException>(error.InnerException);

            // The array query fails quietly with an empty array, while ReserveLicenses throws.
            Assert.Empty(LicensingClient.AreFeaturesActive(new[] { "IE7_Web_Client" }));
            Assert.Throws<ProviderRequestException>(() => LicensingClient.ReserveLicenses("IE7_Web_Client", 1, true, true));
        }

        [Fact]
        public void ProviderEngineHelper_ReportsFailedRefusedAndTimedOutRequests_WithTheirStatus()
        {
            var engine = RegisterEngine();
            var provider = new MeterProvider();
            // Offline is registered under the meter id here, so requests to that id end in the
            // provider's exception.
            engine.RegisterProvider(MeterProviderId, new Func<string, double[]>(provider.Offline), typeof(string), typeof(double[]));
            var slowId = Guid.NewGuid();
            engine.RegisterProvider(slowId, new Func<string, double[]>(provider.Slow), typeof(string), typeof(double[]));
            var hints = new[] { typeof(string) };

            // A provider that throws gives ServerError. Its message is appended to the text, and
            // there is no inner exception.
            var failed = Assert.Throws<ProviderRequestException>(() => new ProviderEngineHelper<double[]>(MeterProviderId).GetData(new object[] { "Main" }, hints, null));
            Assert.Equal(RequestState.ServerError, failed.Status.CurrentState);
            Assert.Equal($"A problem occurred calling provider {MeterProviderId} with parameters [\"Main\"]: Meter Main is offline.", failed.Message);
            Assert.Null(failed.InnerException);

            var unknown = Guid.NewGuid();
            // This request names an unregistered id and passes two parameters against one type
            // hint. The engine refuses it as InvalidParameters, and ProviderId holds the id as a
            // string.
            var refused = Assert.Throws<ProviderRequestException>(() => new ProviderEngineHelper<double[]>(unknown).GetData(new object[] { "Main", 2 }, hints, null));
            Assert.Equal(RequestState.InvalidParameters, refused.Status.CurrentState);
            Assert.Equal(unknown.ToString(), refused.ProviderId);

            // Slow waits until Released is set, so 300 ms always runs out first; the message
            // reports this as 0.3 seconds.
            var slow = new ProviderEngineHelper<double[]>(slowId) { ResponseTimeout = TimeSpan.FromMilliseconds(300) };
            try
            {
                var timedOut = Assert.Throws<ProviderRequestException>(() => slow.GetData(new object[] { "Main" }, hints, null));
                // The helper raises the timeout as a ModuleException inside the
                // ProviderRequestException.
                Assert.Equal("Provider request timed out after 0.3 seconds.", Assert.IsType<ModuleException>(timedOut.InnerException).Message);
                Assert.Equal(RequestState.InProgress, timedOut.Status.CurrentState); // the engine's last report, not the timeout's
            }
            finally
            {
                // Setting Released lets the blocked provider call return, whatever the assertions
                // did.
                provider.Released.Set();
            }
        }

        [Fact]
        public void ProviderMessage_CarriesProviderCacheAndClientHeaders_ThroughItsXmlForm()
        {
            var hints = new[] { typeof(string), typeof(int), typeof(DateTime) };
            var parameters = new object[] { "Main", 7, new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc) };
            // The request carries a client id and use-cache false. The XML round trip must keep
            // the provider id, cache flag, client id and parameters.
            Message request = ProviderMessage.CreateRequestMessage("client-7", MeterProviderId, parameters, hints, false);

            Message copy = ProviderMessage.MessageXmlToMessage(ProviderMessage.MessageToXml(request));
            Assert.Equal(MeterProviderId, ProviderMessage.GetProviderId(copy));
            Assert.False(ProviderMessage.GetUseCacheValue(copy, true));
            Assert.Equal("client-7", ProviderMessage.GetClientIdValue(copy));
            // The parameters come back as serialized text and need the same type hints to rebuild
            // the original values, including the UTC date.
            Assert.Equal(parameters, ResultSerializer.Deserialize<object[]>(ProviderMessage.GetRequestParameters(copy), hints));

            // Without the headers: no provider, the caller's cache default, no client
            Message result = ProviderMessage.CreateResultMessage("<data/>");
            Assert.Equal(Guid.Empty, ProviderMessage.GetProviderId(result));
            Assert.True(ProviderMessage.GetUseCacheValue(result, true));
            // A blank client id is not kept, so reading it back gives null.
            Assert.Null(ProviderMessage.GetClientIdValue(ProviderMessage.CreateRequestMessage(" ", MeterProviderId, new object[0], null, true)));

            // Only a result message yields data. A null message or a fault message gives false and
            // sets data to null.
            Assert.True(ProviderMessage.TryGetSerializedResultData(ProviderMessage.CreateResultMessage("<data/>"), out string data));
            Assert.Equal("<data/>", data);
            Assert.False(ProviderMessage.TryGetSerializedResultData(null, out data));
            Assert.False(ProviderMessage.TryGetSerializedResultData(Message.CreateMessage(MessageVersion.Soap11,
                MessageFault.CreateFault(FaultCode.CreateSenderFaultCode("Busy", string.Empty), "busy"), "GetResults"), out data));
            Assert.Null(data);
        }

        [Fact]
        public void ResultSerializer_GivesUpQuietlyOnUnserializableResults_AndNamesMissingData()
        {
            // Serialize returns an empty string both for null and for data it cannot serialize,
            // instead of throwing.
            Assert.Equal(string.Empty, ResultSerializer.Serialize(null, null));
            Assert.Equal(string.Empty, ResultSerializer.Serialize(new NoDefaultConstructor(1), null)); // invalid data contract

            // Deserialize checks for null and whitespace-only input itself and throws XmlException
            // with these texts.
            Assert.Equal("The string to deserialize is null.", Assert.Throws<XmlException>(() => ResultSerializer.Deserialize<int>(null, null)).Message);
            Assert.Equal("The string to deserialize is empty or whitespace.", Assert.Throws<XmlException>(() => ResultSerializer.Deserialize<int>(" ", null)).Message);
            // Text that is not XML at all is refused by the data contract serializer itself, before the descriptive message
            Assert.IsType<XmlException>(Assert.Throws<SerializationException>(() => ResultSerializer.Deserialize<int>("result: 99", null)).InnerException);
        }
    }
}
