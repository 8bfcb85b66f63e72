/*
 * Turns each kind of message into a request for its outside service: JSON posts for NIE, SMS, BASE
 * and INCM, and a file in the pickup folder for mail. Each public send wraps its work in a
 * delivery function passed to Deliver, which runs it now or on a pool thread. TryDeliver turns
 * refusals and exceptions into false. NIE sends save the sender and receivers in the shared
 * CommunicationAddress repository, so their acknowledgement can be recorded at once or later
 * through AcknowledgeRecipients.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Mail;
using System.Threading.Tasks;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Entities.Messages;

namespace NextWay.Communication.Dispatcher.Client
{
    /// <summary>
    /// Sends messages on every channel under one rule: a sync call delivers now and returns whether
    /// the receiving side accepted it; an async call delivers in the background and returns true at
    /// once. A refusal or a failure returns false and is written to the error output; no send throws.
    /// </summary>
    public class ClientDispatcher
    {
        /// <summary>
        /// One HttpClient is shared by every instance and thread; Post uses it synchronously.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Posts one request per receiver and returns true only if all were accepted. A refusal
        /// does not stop the others, but an exception ends the loop.
        /// </summary>
        public bool Send(CommunicationAddress sender, List<CommunicationAddress> receivers, Message message, AcknowledgeTypeEnum ackType, bool isAsyncCall)
        {
            // The session is read before Deliver, so an async send still carries the caller's
            // session; the ThreadStatic Current is not this transaction on a pool thread.
            var session = BusinessTransaction.Current.SessionInfo;
            CommunicationAddress.Repository.Save(sender);
            // Saving first gives each new address its Id and GlobalIdentifier, which the request
            // carries as Receiver and AcknowledgeRecipients looks up.
            receivers.ForEach(CommunicationAddress.Repository.Save);

            return Deliver("NIE message", isAsyncCall, () =>
            {
                var accepted = true;
                foreach (var receiver in receivers)
                {
                    var request = new { message.Subject, SenderOrganization = OrganizationCode(sender), ReceiverOrganization = OrganizationCode(receiver), Receiver = receiver.GlobalIdentifier, session.LoggedCompanyCode, session.ResponsibleUser };
                    // Acknowledgement is recorded only for accepted receivers of a sync send with
                    // a type other than None.
                    if (!Post(CommonSettings.RecipientsPlatformUrl, request))
                        accepted = false;
                    else if (!isAsyncCall && ackType != AcknowledgeTypeEnum.None)
                        Acknowledge(receiver, ackType);
                }
                return accepted;
            });
        }

        /// <summary>
        /// Stamps each saved address that has one of the given GlobalIdentifiers. Unknown
        /// identifiers are skipped, and a repeated one is stamped again with a later time.
        /// </summary>
        public void AcknowledgeRecipients(List<Guid> recipients, AcknowledgeTypeEnum ackType)
        {
            foreach (var globalIdentifier in recipients)
            {
                // Scans all saved addresses once per identifier.
                var recipient = CommunicationAddress.Repository.GetByGlobalIdentifier(globalIdentifier);
                if (recipient != null)
                    Acknowledge(recipient, ackType);
            }
        }

        public bool SendSMS(string senderName, List<string> receivers, string messageBody, AcknowledgeTypeEnum acknowledgeType, bool isAsyncCall)
        {
            var session = BusinessTransaction.Current.SessionInfo;
            // DeliveryReport is true for every acknowledgement type except None.
            var request = new { senderName, receivers, messageBody, DeliveryReport = acknowledgeType != AcknowledgeTypeEnum.None, session.LoggedCompanyCode, session.ResponsibleUser };
            return Deliver("SMS", isAsyncCall, () => Post(CommonSettings.SmsGatewayUrl, request));
        }

        /// <summary>
        /// The delivery returns true once the file is written; a bad address, a missing attachment
        /// or an I/O error throws, and TryDeliver turns that into false.
        /// </summary>
        public bool SendMail(string companyCode, string userCode, Fenlalio.CommonLibrary.Entities.Messages.MailMessage message, AcknowledgeTypeEnum acknowledgeType, bool isAsyncCall)
        {
            return Deliver("Mail", isAsyncCall, () =>
            {
                // Disposing the message also disposes its attachments, which closes the files
                // opened for them.
                using (var mail = new System.Net.Mail.MailMessage { From = new MailAddress(message.Sender.EmailAddress), Subject = message.Subject, Body = message.Body, Priority = Enum.Parse<MailPriority>(message.Priority.ToString()) })
                {
                    message.Receivers.ForEach(receiver => mail.To.Add(new MailAddress(receiver.EmailAddress)));
                    // FileId is joined to the file-store folder, so "example-report.txt" opens
                    // that name inside FileStoreFolder.
                    message.Attachments.ForEach(attachment => mail.Attachments.Add(new Attachment(File.OpenRead(Path.Combine(CommonSettings.FileStoreFolder, attachment.FileId)), attachment.Name)));
                    mail.Headers.Add("X-Company-Code", companyCode);
                    mail.Headers.Add("X-User-Code", userCode);
                    // Asks for a read receipt to the sender's own address when any acknowledgement
                    // is requested.
                    if (acknowledgeType != AcknowledgeTypeEnum.None)
                        mail.Headers.Add("Disposition-Notification-To", mail.From.Address);

                    // The pickup folder is created first; the send then writes one .eml file there
                    // instead of contacting a server.
                    Directory.CreateDirectory(CommonSettings.MailPickupFolder);
                    using (var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = CommonSettings.MailPickupFolder })
                        smtp.Send(mail);
                    return true;
                }
            });
        }

        /// <summary>
        /// Sends no session data, and enum values go as their names, for example "CreateProcedure".
        /// </summary>
        public bool SendToBASE(string senderOrgName, string senderUser, CommunicationsHelper.BASEOperationEnum operation, CommunicationsHelper.BASEModeEnum mode, string requestBatchId, bool isAsyncCall)
        {
            var request = new { senderOrgName, senderUser, Operation = operation.ToString(), Mode = mode.ToString(), requestBatchId };
            return Deliver("BASE request", isAsyncCall, () => Post(CommonSettings.BASEUrl, request));
        }

        /// <summary>
        /// Works like SendToBASE, but with no mode and with requestId in place of the batch id.
        /// </summary>
        public bool SendToINCM(string senderOrgName, string senderUser, CommunicationsHelper.INCMOperationEnum operation, string requestId, bool isAsyncCall)
        {
            var request = new { senderOrgName, senderUser, Operation = operation.ToString(), requestId };
            return Deliver("INCM request", isAsyncCall, () => Post(CommonSettings.INCMUrl, request));
        }

        /// <summary>
        /// A sync call returns the delivery's own result. An async call starts it on the thread
        /// pool and reports true at once, so a later refusal reaches only the error output.
        /// </summary>
        private static bool Deliver(string what, bool isAsyncCall, Func<bool> delivery)
        {
            if (!isAsyncCall)
                return TryDeliver(what, delivery);
            Task.Run(() => TryDeliver(what, delivery));
            return true;
        }

        /// <summary>
        /// Turns both a false result and any exception into false and writes which one it was, so
        /// callers never see the exception.
        /// </summary>
        private static bool TryDeliver(string what, Func<bool> delivery)
        {
            try
            {
                if (delivery())
                    return true;
                Console.Error.WriteLine($"{what} was refused");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{what} failed: {e.Message}");
            }
            return false;
        }

        /// <summary>
        /// Blocks until the response arrives. JsonContent writes the properties in camelCase, and
        /// any 2xx status counts as accepted. Network errors throw to TryDeliver.
        /// </summary>
        private static bool Post(string url, object request)
        {
            using (var response = http.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = JsonContent.Create(request) }))
                return response.IsSuccessStatusCode;
        }

        private static string OrganizationCode(CommunicationAddress address)
        {
            // Returns null when the address has no fields or no OrganizationCode field; the /nie
            // endpoint refuses an empty receiver organization.
            return address.Fields?.FirstOrDefault(field => field.Name == AddressFieldNameEnum.OrganizationCode)?.Value;
        }

        /// <summary>
        /// Stamps the time in UTC and saves again. The address already has an Id, so Save keeps it
        /// and only re-stores the entry.
        /// </summary>
        private static void Acknowledge(CommunicationAddress address, AcknowledgeTypeEnum ackType)
        {
            address.AcknowledgeTimestamp = DateTime.UtcNow;
            address.AcknowledgeType = ackType;
            CommunicationAddress.Repository.Save(address);
        }
    }
}
