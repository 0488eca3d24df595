// Stand-in for the maker's ValreNex.Subscriptions library: renders the subscribed report and mails it
// to the subscription's recipients through the program's SMTP settings (system.net/mailSettings).
// The report renderer is not rebuilt: a plain stand-in makes a small text document from the subscription.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;

namespace ValreNex.Subscriptions
{
    public class SubscriptionDelivery
    {
        public void DeliverSubscription(Subscription subscription)
        {
            if (string.IsNullOrWhiteSpace(subscription.Recipients))
            {
                throw new SubscriptionDeliveryException(string.Format(CultureInfo.InvariantCulture,
                    "Subscription {0} has no recipients.", subscription.SubscriptionId));
            }

            try
            {
                using (var message = new MailMessage())
                using (var smtp = new SmtpClient())
                {
                    Configure(smtp, message);
                    message.To.Add(subscription.Recipients);
                    message.Subject = subscription.ReportName;
                    message.Body = string.Format(CultureInfo.InvariantCulture, "The report '{0}' of subscription {1} is attached.",
                        subscription.ReportName, subscription.SubscriptionId);
                    message.Attachments.Add(new Attachment(new MemoryStream(Render(subscription)), subscription.ReportName + ".txt", "text/plain"));
                    smtp.Send(message);
                }
            }
            catch (Exception ex) when (ex is SmtpException || ex is FormatException || ex is InvalidOperationException)
            {
                throw new SubscriptionDeliveryException(ex.Message, ex);
            }
        }

        /// <summary>Applies the mail settings, which Mono's SmtpClient reads only in part; a relative pickup folder is under the program's folder.</summary>
        private static void Configure(SmtpClient smtp, MailMessage message)
        {
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            if (settings == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(settings.From))
            {
                message.From = new MailAddress(settings.From);
            }
            smtp.DeliveryMethod = settings.DeliveryMethod;
            if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
            {
                smtp.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.SpecifiedPickupDirectory.PickupDirectoryLocation);
                Directory.CreateDirectory(smtp.PickupDirectoryLocation);
            }
        }

        private static byte[] Render(Subscription subscription)
        {
            return Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture,
                "{0}{3}Subscription {1}{3}Rendered {2:u}{3}", subscription.ReportName, subscription.SubscriptionId, DateTime.UtcNow, Environment.NewLine));
        }
    }

    [Serializable]
    public class SubscriptionDeliveryException : Exception
    {
        public SubscriptionDeliveryException(string message)
            : base(message)
        {
        }

        public SubscriptionDeliveryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
