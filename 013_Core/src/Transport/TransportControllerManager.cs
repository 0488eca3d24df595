/*
 * Routes each outgoing message to a transport controller chosen by its ContentType, falling back
 * to a DefaultTransportController for unregistered types. The constructor registers the built-in
 * controllers, and Set can add or replace one per content type. Flush asks every controller,
 * including the default, to send what it holds, and Dispose releases the registered controllers
 * that are disposable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    public sealed class TransportControllerManager : IDisposable
    {
        private const string LOG_TARGET = "Transport Controller";

        private readonly IMessageTransport _transporter;
        private readonly Dictionary<string, ITransportController> _controllers = new Dictionary<string, ITransportController>();
        private readonly ITransportController _defaultController;

        public TransportControllerManager(IMessageTransport transporter)
        {
            if (transporter == null)
                throw new ArgumentNullException(nameof(transporter));

            _transporter = transporter;
            _defaultController = new DefaultTransportController(_transporter);

            InitializeControllers();
        }

        public void Send(CloudAgentMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // Lookup uses the dictionary's default string comparer, so content types must match
            // exactly, including case.
            GetController(message.ContentType).Send(message);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Flush()
        {
            // The +1 accounts for the default controller, which is kept outside the dictionary.
            CloudLog.WriteVerbose(LOG_TARGET, $"Flushing {_controllers.Count + 1} controllers in preparation for shutdown.");
            foreach (var controller in _controllers.Values.Concat(new[] { _defaultController }))
            {
                try
                {
                    // Each controller is flushed on its own, so one failure is logged as a warning
                    // and does not stop the rest.
                    controller.Flush();
                }
                catch (Exception ex)
                {
                    CloudLog.WriteWarning(LOG_TARGET, $"Could not flush transport controller {controller.GetType().Name}", ex);
                }
            }
        }

        public void Set(ITransportController controller)
        {
            if (controller == null)
                throw new ArgumentNullException(nameof(controller));

            // Registration is by the controller's ContentType; a later controller with the same
            // content type replaces the earlier one.
            _controllers[controller.ContentType] = controller;
        }

        private ITransportController GetController(string contentType)
        {
            // A null content type makes TryGetValue throw ArgumentNullException; unknown types get
            // the default controller.
            if (!_controllers.TryGetValue(contentType, out ITransportController controller))
            {
                controller = _defaultController;
            }

            return controller;
        }

        /// <summary>
        /// We ignore the warning about _transporter potentially being disposed because the 
        /// instance interface allows safe multiple calls to Dispose(), but would be impacted
        /// by the analysis rule as-is.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void InitializeControllers()
        {
            // All built-in controllers share the one transporter given to the manager.
            Set(new SiteInformationTransportController(_transporter));
            Set(new TimeSeriesTransportController(_transporter));
            Set(new BurstRmsTransportController(_transporter));
            Set(new EventTransportController(_transporter));
            Set(new SourceSettingsTransportController(_transporter));
            Set(new WaveformTransportController(_transporter));
        }

        public void Dispose()
        {
            // Only dictionary entries are visited; the default controller is not disposed here.
            foreach (var controller in _controllers.Values)
            {
                (controller as IDisposable)?.Dispose();
            }
        }
    }
}
