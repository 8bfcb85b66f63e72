/*
 * Sends one message on each channel of ClientDispatcher inside one BusinessTransaction and prints
 * each result. Send and SendSMS read the current transaction's session, so every call runs inside
 * the using block. The NIE part shows that a sync send records acknowledgement at once, while an
 * async send leaves it to a later AcknowledgeRecipients call. The attachment file is written to
 * the file store before SendMail reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Entities.Messages;
using NextWay.Communication.Dispatcher.Client;

namespace NextWay.Communication.Example
{
    /// <summary>
    /// Sends once on each channel of ClientDispatcher, all sync but one NIE message, and prints what
    /// came of it. Start the stand-in (dotnet run --project stubs/Gateways) first.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var client = new ClientDispatcher();
            // Until the block ends, this transaction is BusinessTransaction.Current for this
            // thread, and the sends take their SessionInfo from it.
            using (new BusinessTransaction("Example", new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                var receivers = new List<CommunicationAddress> { Organization("WidgetCorp"), Organization("Globex") };
                // Send saves each address, giving it an Id, and stamps each receiver the platform
                // accepts, so the Print calls after it show a timestamp.
                Console.WriteLine($"NIE sync: {client.Send(Organization("Acmeinc"), receivers, new Message { Subject = "Hello, sync" }, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered, false)}");
                receivers.ForEach(Print);

                var asyncReceiver = Organization("WidgetCorp");
                // The async send returns true before posting and records no acknowledgement, so
                // the next Print shows an Id but a null timestamp.
                Console.WriteLine($"NIE async: {client.Send(Organization("Acmeinc"), new List<CommunicationAddress> { asyncReceiver }, new Message { Subject = "Hello, async" }, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered, true)}");
                Print(asyncReceiver);
                // The GlobalIdentifier exists because Send saved the receiver. The repository
                // holds this same object, so the lookup by Id prints the new timestamp.
                client.AcknowledgeRecipients(new List<Guid> { asyncReceiver.GlobalIdentifier }, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered);
                Print(CommunicationAddress.Repository.GetById(asyncReceiver.Id));

                // The /sms endpoint of GatewayServer accepts only digits with an optional leading
                // +, and both numbers match.
                Console.WriteLine($"SMS: {client.SendSMS("NextWay Platform", new List<string> { "912345678", "+351934567890" }, "Greetings from NextWay!", AcknowledgeTypeEnum.None, false)}");

                // SendMail opens each attachment from the file-store folder by FileId, so the file
                // must exist first or the send returns false.
                Directory.CreateDirectory(CommonSettings.FileStoreFolder);
                File.WriteAllText(Path.Combine(CommonSettings.FileStoreFolder, "example-report.txt"), "The example's attachment.");
                var mail = new MailMessage { Sender = new MailContact { EmailAddress = "platform@nextway.example" }, Subject = "Example", Priority = MailPriorityEnum.Normal, Body = "A mail from the example." };
                mail.Receivers.Add(new MailContact { EmailAddress = "first@acmeinc.example" });
                mail.Receivers.Add(new MailContact { EmailAddress = "second@widgetcorp.example" });
                mail.Attachments.Add(new MailAttachment { FileId = "example-report.txt", Name = "Report.txt" });
                // The mail is written as a file into the mail pickup folder that the output names.
                Console.WriteLine($"Mail: {client.SendMail(CommonSettings.SystemCompanyCode, CommonSettings.SystemUserCode, mail, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered, false)} (in {CommonSettings.MailPickupFolder})");

                // The BASE and INCM sends take no session data and send only their arguments.
                Console.WriteLine($"BASE: {client.SendToBASE("Acme, inc.", "User Acme, inc.", CommunicationsHelper.BASEOperationEnum.CreateProcedure, CommunicationsHelper.BASEModeEnum.SimplifiedProcedureCreation, "PT1.REQ.1", false)}");
                Console.WriteLine($"INCM: {client.SendToINCM("Acme, inc.", "User Acme, inc.", CommunicationsHelper.INCMOperationEnum.NovoActo, "1", false)}");
            }
        }

        /// <summary>
        /// Builds an unsaved address (Id 0) of type Application whose one field carries the
        /// organization code.
        /// </summary>
        private static CommunicationAddress Organization(string organizationCode)
        {
            return new CommunicationAddress { Type = CommunicationAddressTypeEnum.Application, Fields = new EntityList<CommunicationAddressField> { new CommunicationAddressField { Name = AddressFieldNameEnum.OrganizationCode, Value = organizationCode } } };
        }

        private static void Print(CommunicationAddress recipient)
        {
            // Prints the repository Id and the acknowledgement time in round-trip format, or null
            // when the address is not acknowledged.
            Console.WriteLine($"  recipient {recipient.Id}: acknowledged {recipient.AcknowledgeTimestamp?.ToString("o") ?? "null"}");
        }
    }
}
