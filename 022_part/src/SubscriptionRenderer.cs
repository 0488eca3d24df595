/*
 * Runs one subscription delivery from the command line: Main configures the logger, ParseArguments
 * turns the two arguments into a subscription id and a schedule Guid, and ProcessSubscription
 * loads and delivers that subscription. If the subscription exists, it is delivered and then
 * deleted once its expiry has passed; if it is missing, the schedule for this run is deleted
 * instead. All output goes through the static Logger, so SetupLogger runs first.
 */
using System;
using RES = ValreNex.Apps.Services.ResourceStrings;
using ValreNex.SystemLog;
using ValreNex.Subscriptions;

namespace SubscriptionRenderer
{
    /// <summary>
    /// this app expects two arguments: subscriptionId and scheduleId
    /// 
    /// Command Line Arguments:
    /// 
    /// * integer subscriptionId
    /// * Guid scheduleId
    /// </summary>
    public class Program
    {
        const string _LogName = "Subscription Renderer";
        const int _ExpectedNumberOfArguments = 2;
        /// <summary>
        /// Threshold chosen in SetupLogger, which WriteInformation restores after each message.
        /// </summary>
        static LogPriority m_LoggerThreshold;

        /// <summary>
        /// A wrong count returns false at once; otherwise both values are checked, so "abc" and
        /// "xyz" log two errors in one run. A failed parse leaves subscriptionId at 0 or scheduleId
        /// at Guid.Empty.
        /// </summary>
        private static bool ParseArguments(string[] args, out int subscriptionId, out Guid scheduleId)       // out values returned back to the caller 
        {
            bool success = true;
            subscriptionId = 0;
            scheduleId = Guid.Empty;

            if (args.Length != _ExpectedNumberOfArguments) // Expect two arguments
            {
                WriteError(_LogName, string.Format("SubscriptionRenderer only found {0} arguments. Expected {1}.", args.Length, _ExpectedNumberOfArguments));
                return false;
            }

            if (!Int32.TryParse(args[0], out subscriptionId))
            {
                WriteError(_LogName, string.Format("Subsction Id: {0} could not be converted to int", args[0]));
                success = false;
            }

            if (!Guid.TryParse(args[1], out scheduleId))
            {
                WriteError(_LogName, string.Format("ScheduleId Id: {0} could not be converted to a Guid", args[1]));
                success = false;
            }


            return success;
        }

       

        static void SetupLogger(string applicationName)
        {
            // Initialize the logger
            Logger.LoggingMode currentLoggingMode = Logger.LoggingMode.SingleApplicationLogfileAndEventLog;
            m_LoggerThreshold = LogPriority.Informational;

            // Reset comes before Initialize; the threshold is then applied and kept in
            // m_LoggerThreshold.
            Logger.Reset();
            Logger.Initialize(applicationName, "Service", currentLoggingMode);
            Logger.SetThreshold(m_LoggerThreshold);
            
        }

        /// <summary>
        /// Looks up Subscription Id, renders view and sends out email
        /// 
        /// Delete Subscription Schedule
        /// </summary>
        /// <param name="subscriptionId"></param>
        static void ProcessSubscription(int subscriptionId, Guid scheduleId)
        {
            // Any failure, including from lookup or deletes, is rethrown with the subscription id
            // in the message and the original as inner exception; Main does not catch it.
            try
            {
                SubscriptionsFactory subsFactory = SubscriptionsFactory.GetSubscriptionsFactory();

                Subscription subscription = subsFactory.GetSubscription(subscriptionId);
                if (subscription != null)
                {
                    // Delivery runs before the expiry check, so an expired subscription still gets
                    // one last delivery before deletion. Delivery errors are only logged, so the
                    // check still runs.
                    SendSubscriptionNotification(subscription);
                    // Pre-filter the subscriptions that have expired.
                    if (subscription.ExpirationDateUtc < DateTime.UtcNow)
                    {
                        subsFactory.DeleteSubscription(subscriptionId);
                        WriteInformation(string.Format(RES.RemovedExpiredSubscription_1, subscriptionId));
                    }
                }
                else
                {
                    // No subscription exists for this id, so the schedule is removed by its Guid.
                    SubscriptionsFactory.DeleteSubscriptionSchedule(scheduleId);
                    WriteInformation(string.Format(RES.RemovedObsoleteSubscriptionSchedule_1, scheduleId));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(RES.ErrorProcessingSubscription_1, subscriptionId), ex);
            }

        }

        /// <summary>
        /// Catches every exception from delivery and only logs it. A SubscriptionDeliveryException
        /// puts its message into the text; any other exception passes an empty string there and
        /// relies on the exception object given to WriteError.
        /// </summary>
        private static void SendSubscriptionNotification(Subscription subscription)
        {
            try
            {
                SubscriptionDelivery subscriptionDelivery = new SubscriptionDelivery();
                subscriptionDelivery.DeliverSubscription(subscription);
            }
            catch (SubscriptionDeliveryException ex)
            {
                string message = string.Format(RES.ExceptionSendingNotificationforSubscription_1,subscription.SubscriptionId, ex.Message);
                WriteError("SendSubscriptionNotification", message, ex);
            }
            catch (Exception ex)
            {
                string message = string.Format(RES.ExceptionSendingNotificationforSubscription_1, subscription.SubscriptionId, string.Empty);
                WriteError("SendSubscriptionNotification", message, ex);
            }
        }



        #region Error and Information logging helper methods
        /// <summary>
        /// Sets the threshold to Informational for this one write, then puts back the value saved
        /// in m_LoggerThreshold.
        /// </summary>
        static void WriteInformation(string message)
        {
            // set logger to informational level, log it then reset it
            Logger.SetThreshold(LogPriority.Informational);
            Logger.WriteInformation(message);
            Logger.SetThreshold(m_LoggerThreshold);
        }

        /// <summary>
        /// Exceptions thrown by the logger itself are swallowed here, unlike in the two-argument
        /// overload.
        /// </summary>
        static void WriteError(string target, string message, Exception exception)
        {
            try
            {
                LogPriority priority = LogPriority.ErrorCritical;
                LogCategory category = LogCategory.ServiceError;

                Logger.Write(priority, target, category, message, exception);

            }
            catch { }
        }

        static void WriteError(string target, string message)
        {
            LogPriority priority = LogPriority.ErrorCritical;
            LogCategory category = LogCategory.ServiceError;

            Logger.Write(priority, target, category, message);
        }
        #endregion

        public static void Main(string[] args)
        {
            SetupLogger(_LogName);
            int subscriptionId = 0;
            Guid scheduleId = Guid.Empty;

            // An informational note follows the errors that ParseArguments has already logged.
            if (ParseArguments(args, out subscriptionId, out scheduleId))
            { 
                ProcessSubscription(subscriptionId, scheduleId);
            }
            else
            {
                WriteInformation("SubscriptionRenderer could not deliver subscription.");
            }
       }
    }
}
