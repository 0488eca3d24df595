/*
 * Tests the retry helpers and the mapping of exceptions to service faults. RetryAssistant and
 * Retry repeat a call on communication errors under named settings. FaultHandler and
 * ExceptionAssistant turn exceptions into faults, log entries and software audits. RecordingLog is
 * registered in the object factory as both logger and audit log and captures what these write.
 * Tests can then check priority, text and order; each test that needs it registers a fresh one,
 * and Dispose resets the resolver.
 */
namespace Framework.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Reflection;
    using Framework.Common.Auditing;
    using Framework.Common.ClientServices;
    using Framework.Common.Exceptions;
    using Framework.Common.Factory;
    using Framework.Common.Factory.Test;
    using Framework.Interfaces.Diagnostic;
    using Framework.Interfaces.Faults;
    using Xunit;

    // Retry (settings "ServiceCall" in App.config) and the exception-to-fault mapping. The test project does not reference
    // System.ServiceModel, so its types are reached by reflection; logger and audit log come from the object factory.
    [Collection("Object factory")]
    public sealed class RetryAndFaultTests : IDisposable
    {
        /// <summary>
        /// The return type of BusinessFault.CreateInvalidArgumentsException lives in the
        /// System.ServiceModel assembly. GetType on that assembly then reaches
        /// CommunicationException and EndpointNotFoundException by name.
        /// </summary>
        private static readonly Assembly ServiceModel = typeof(BusinessFault).GetMethod("CreateInvalidArgumentsException").ReturnType.Assembly;

        /// <summary>
        /// One object serves both interfaces, so logs and audits land in lists the test reads back.
        /// AuditUser throws, so any user audit would fail the test.
        /// </summary>
        private sealed class RecordingLog : ILogger, IAuditLog
        {
            public readonly List<LogEntry> Entries = new List<LogEntry>();
            public readonly List<object[]> Audits = new List<object[]>();

            public void Log(LogEntry entry) => Entries.Add(entry);

            public void AuditUser(string user, string applicationModule, string category, string description) => throw new NotSupportedException();

            public void AuditSoftware(string applicationModule, string category, string description, object state) =>
                Audits.Add(new[] { applicationModule, category, description, state });
        }

        public void Dispose() => ObjectFactory.Resolver = null;

        // A fresh registrar each time: TestObjectRegistrar's static one does not reinstall itself after Resolver = null.
        private RecordingLog RegisterLog()
        {
            var log = new RecordingLog();
            var registrar = new ObjectRegistrar();
            registrar.RegisterInstance<ILogger>(log);
            registrar.RegisterInstance<IAuditLog>(log);
            return log;
        }

        /// <summary>
        /// Builds a System.ServiceModel exception from its short type name and a message. The true
        /// argument makes an unknown name throw rather than return null.
        /// </summary>
        private static Exception ServiceModelError(string typeName, string message) =>
            (Exception)Activator.CreateInstance(ServiceModel.GetType("System.ServiceModel." + typeName, true), message);

        /// <summary>
        /// Passes the message and an empty argument array to the factory method, giving the
        /// exception a business fault maps to.
        /// </summary>
        private static Exception BusinessFaultError(string message) =>
            (Exception)typeof(BusinessFault).GetMethod("CreateInvalidArgumentsException").Invoke(null, new object[] { message, new object[0] });

        /// <summary>
        /// Calls HandleException by reflection and returns the exception it produces for the given
        /// source.
        /// </summary>
        private static Exception Handle(FaultHandler handler, string source, Exception error) =>
            (Exception)typeof(FaultHandler).GetMethod("HandleException").Invoke(handler, new object[] { source, error });

        /// <summary>
        /// Reads the fault exception's Detail property by reflection, giving the Fault carried
        /// inside.
        /// </summary>
        private static Fault Detail(Exception fault) => (Fault)fault.GetType().GetProperty("Detail").GetValue(fault);

        [Fact]
        public void RetryAssistant_RetriesCommunicationErrorsWithTheConfiguredSettings_UntilTheCallSucceeds()
        {
            int calls = 0;
            // The first two calls throw CommunicationException and the third returns 42, so the
            // call succeeds on the second retry.
            int result = RetryAssistant.Execute(() => ++calls < 3 ? throw ServiceModelError("CommunicationException", "down") : 42, "ServiceCall");

            Assert.Equal(42, result);
            Assert.Equal(3, calls);

            // maxRetryAttempts="2": the first call and two retries, then it gives up
            calls = 0;
            var error = Assert.Throws<RetryFailedException>(() => RetryAssistant.Execute(() => { calls++; throw ServiceModelError("CommunicationException", "still down"); }, "ServiceCall"));
            Assert.Equal(3, calls);
            Assert.Contains("still down", error.Message);
        }

        [Fact]
        public void Retry_DoesNotRetryOtherErrorsOrBusinessFaults_AndNeedsItsSettingsOnlyOnAFailure()
        {
            var log = RegisterLog();
            int calls = 0;
            // InvalidOperationException is not retried: it propagates unchanged after one call.
            Assert.Throws<InvalidOperationException>(() => RetryAssistant.Execute(() => { calls++; throw new InvalidOperationException(); }, "ServiceCall"));
            Exception business = BusinessFaultError("bad argument");
            // The business fault is rethrown as the same instance after one call, which with the
            // earlier call makes two in all.
            Assert.Same(business, Assert.ThrowsAny<Exception>(() => RetryAssistant.Execute(() => { calls++; throw business; }, "ServiceCall")));
            Assert.Equal(2, calls);
            // Exactly one log entry, at Debug priority, is written across both failures.
            Assert.Equal(LogPriority.Debug, log.Entries.Single().Priority);

            // Unknown settings do no harm while the call succeeds. They are read only when a
            // retryable error occurs, which then throws ConfigurationErrorsException naming them.
            RetryAssistant.Execute(() => calls++, "NoSuchSettings");
            var error = Assert.Throws<ConfigurationErrorsException>(() => RetryAssistant.Execute(() => throw ServiceModelError("CommunicationException", "down"), "NoSuchSettings"));
            Assert.Contains("NoSuchSettings", error.Message);
        }

        [Fact]
        public void Retry_AsksTheSleepEvaluatorBeforeEachRetry_AndStopsWhenTheContinueEvaluatorGivesUp()
        {
            var attemptsSeen = new List<int>();
            int sleeps = 0, calls = 0;
            // The first evaluator decides whether to continue and sees attempts 0, 1 and 2; at 2
            // it throws, ending the loop. The second gives the wait before each retry, so it runs
            // twice.
            var retry = new Retry(
                r => { attemptsSeen.Add(r.CurrentRetryAttempt); return r.CurrentRetryAttempt < 2 ? true : throw new RetryFailedException("gave up", r.LastException); },
                r => { sleeps++; return TimeSpan.Zero; },
                "ServiceCall");

            var error = Assert.Throws<RetryFailedException>(() => retry.Execute(() => throw ServiceModelError("EndpointNotFoundException", "call " + ++calls)));

            Assert.Equal(new[] { 0, 1, 2 }, attemptsSeen);
            Assert.Equal(2, sleeps);
            // The exception that gives up wraps the last call's error. Three calls were made, so
            // its message is call 3.
            Assert.Equal("call 3", error.InnerException.Message);

            // used again, it counts its attempts afresh
            Assert.Throws<RetryFailedException>(() => retry.Execute(() => throw ServiceModelError("EndpointNotFoundException", "again")));
            // The attempt count restarts at 0 on the second Execute, so it is counted per call,
            // not per Retry object.
            Assert.Equal(new[] { 0, 1, 2, 0, 1, 2 }, attemptsSeen);
        }

        [Fact]
        public void FaultHandler_MapsBusinessAndSystemExceptionsToTheirFaults()
        {
            var log = RegisterLog();
            var handler = new FaultHandler();

            Exception business = BusinessFaultError("bad argument");
            // A business fault passes through as the same instance.
            Assert.Same(business, Handle(handler, "Svc.Op", business));
            Assert.True(handler.ExceptionMapsToBusinessFault(business));

            // A TimeoutException becomes a SystemFault with code TimeoutFault and keeps its
            // message. The returned exception's Source is set to the operation name.
            Exception timeout = Handle(handler, "Svc.Op", new TimeoutException("too slow"));
            var fault = Assert.IsType<SystemFault>(Detail(timeout));
            Assert.Equal("TimeoutFault", fault.FaultCodeText);
            Assert.Equal("too slow", fault.Message);
            Assert.Equal("Svc.Op", timeout.Source);
            Assert.True(handler.ExceptionMapsToSystemFault(new TimeoutException()));
            Assert.False(handler.ExceptionMapsToBusinessFault(new TimeoutException()));

            // EndpointNotFoundException maps to ServiceNotAvailableFault.
            Assert.Equal("ServiceNotAvailableFault", Detail(Handle(handler, "Svc.Op", ServiceModelError("EndpointNotFoundException", "gone"))).FaultCodeText);
            Assert.Equal(2, log.Entries.Count); // the business fault is logged each time it is mapped
        }

        [Fact]
        public void FaultHandler_AuditsUnmappedExceptions_AndReportsNullAndUnresolvedTargets()
        {
            var log = RegisterLog();
            // The shared Default handler writes to the RecordingLog registered just above, as the
            // audit check shows.
            var handler = FaultHandler.Default;
            var unexpected = new InvalidOperationException("boom");

            // An exception with no mapping still becomes a SystemFault with its message. It is
            // audited as UnhandledException with the source, the message and the exception itself.
            var fault = Assert.IsType<SystemFault>(Detail(Handle(handler, "Svc.Op", unexpected)));
            Assert.Equal("boom", fault.Message);
            Assert.Equal(new object[] { "Svc.Op", SoftwareAuditCategory.UnhandledException, "boom", unexpected }, log.Audits.Single());
            Assert.True(handler.ExceptionMapsToSystemFault(unexpected));

            // A null exception yields a fault with a fixed message.
            Assert.Equal("Exception argument cannot be null.", Detail(Handle(handler, "Svc.Op", null)).Message);

            // A ResolutionFailedException maps to FactoryTargetMissingFault naming the missing
            // type, and is logged at Error priority.
            var missing = Detail(Handle(handler, "Svc.Op", new ResolutionFailedException(typeof(ILogger), "none", null)));
            Assert.Equal("FactoryTargetMissingFault", missing.FaultCodeText);
            Assert.Contains(typeof(ILogger).FullName, missing.Message);
            Assert.Equal(LogPriority.Error, log.Entries.Last().Priority);
        }

        [Fact]
        public void ExceptionAssistant_WrapsLogsAndAuditsUnderItsSource()
        {
            var log = RegisterLog();
            var assistant = new ExceptionAssistant("Module.Operation");
            var inner = new TimeoutException("late");

            // Wrap formats the message with its arguments and keeps the original exception as the
            // inner exception.
            ModuleException wrapped = assistant.Wrap(inner, "Reading {0} failed", "meter 7");
            Assert.Equal("Reading meter 7 failed", wrapped.Message);
            Assert.Same(inner, wrapped.InnerException);

            // The entry takes its location from the assistant's source and carries the exception
            // as extended information.
            assistant.LogDebug(inner, "step {0}", 2);
            LogEntry entry = log.Entries.Single();
            Assert.Equal(("Module.Operation", LogPriority.Debug, "step 2"), (entry.Location, entry.Priority, entry.Message));
            Assert.Same(inner, entry.ExtendedInformation);

            // The audit uses the assistant's source as the module, the UnhandledException
            // category, the formatted text, and the exception as state.
            assistant.AuditUnhandledException(inner, "lost {0}", "data");
            Assert.Equal(new object[] { "Module.Operation", SoftwareAuditCategory.UnhandledException, "lost data", inner }, log.Audits.Single());
        }
    }
}
