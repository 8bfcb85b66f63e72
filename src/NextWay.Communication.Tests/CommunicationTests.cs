/*
 * NUnit tests that drive ClientDispatcher through five kinds of send: NIE messages, SMS, mail,
 * BASE and INCM. Each send runs inside a BusinessTransaction built from the CommonSettings
 * application, user and company. NIE tests go through SendNIEMessageInternal, which hands back the
 * receiver's Id through an out parameter. The test then reloads that receiver with
 * CommunicationAddress.Repository.GetById and checks AcknowledgeTimestamp. Sync sends with an
 * acknowledge type expect the timestamp to be set already, and async sends expect it null until
 * AcknowledgeRecipients is called. The error-path region opens transactions through
 * OpenTransaction and asserts false returns for empty or missing routing data.
 */
using NextWay.Communication.Dispatcher.Client;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Entities.Messages;

namespace NextWay.Communication.Tests
{
    /// <summary>
    /// Every test here talks to a live dispatcher and repository, and runs no setup or teardown of
    /// its own.
    /// </summary>
    [TestFixture]
    public class CommunicationTests
    {
        #region NIE, SMS and Mail

        /*
         * SEND NIE - SYNC
         */

        [Test]
        public void SendNIEInSyncMode()
        {
            // Passed as the first BusinessTransaction argument, so the transaction carries the
            // test's name.
            const string trxMessageId = "SendNIEInSyncMode TEST";
            long recipientId;

            // The transaction spans both the send and the repository re-read, and is disposed only
            // after the assertions have run.
            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                // Sender and receiver share one organization code; false selects sync mode, so the
                // acknowledgement should be recorded before Send returns.
                var ret = SendNIEMessageInternal("Acmeinc", "Acmeinc", "Test Sync", false, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered, out recipientId);

                Assert.IsTrue(ret);
                var receiver = CommunicationAddress.Repository.GetById(recipientId);
                // In sync mode with ReceivedInRecipientPlatformAndDelivered, a null timestamp here
                // means the dispatcher returned before delivery was acknowledged.
                Assert.IsNotNull(receiver.AcknowledgeTimestamp);
            }
        }

        [Test]
        public void SendBigMsgInSyncMode()
        {
            const string trxMessageId = "SendBigMsgInSyncMode TEST";
            long recipientId;

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                // 8192 random bytes become 4 × ceil(8192 / 3) = 4 × 2731 = 10924 Base64
                // characters, so the subject sent is far longer than the short text cases.
                var bufferSize = 1024 * 8; // 8KB
                var buffer = new byte[bufferSize];
                Random r = new Random();
                // The payload differs on every run, so a failure tied to specific content may not
                // repeat.
                r.NextBytes(buffer);
                var msg = Convert.ToBase64String(buffer);

                // The Base64 text ends up as the Message Subject, because SendNIEMessageInternal
                // puts msgTxt there.
                var ret = SendNIEMessageInternal("WidgetCorp", "WidgetCorp", msg, false, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered, out recipientId);

                Assert.IsTrue(ret);
                var receiver = CommunicationAddress.Repository.GetById(recipientId);
                Assert.IsNotNull(receiver.AcknowledgeTimestamp);
            }
        }
        /*
       * SEND NIE - ASYNC
       */

        [Test]
        public void SendNIEInAsyncMode()
        {
            const string trxMessageId = "SendNIEInAsyncMode TEST";
            long recipientId;

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                // true selects async mode; the acknowledge type matches the sync test, so only the
                // call mode differs.
                var ret = SendNIEMessageInternal("WidgetCorp", "WidgetCorp", "Test Async", true, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered, out recipientId);

                Assert.IsTrue(ret);
                var receiver = CommunicationAddress.Repository.GetById(recipientId);
                // Passes only if the acknowledgement has not been stored by the time of this
                // re-read; a fast async delivery would make this assertion fail.
                Assert.IsNull(receiver.AcknowledgeTimestamp);
            }
        }

        [Test]
        public void SendBigMsgInAsyncMode()
        {
            const string trxMessageId = "SendBigMsgInAsyncMode TEST";
            long recipientId;

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                var bufferSize = 1024 * 8; // 8KB
                var buffer = new byte[bufferSize];
                Random r = new Random();
                r.NextBytes(buffer);
                // Same 10924-character payload as the sync big-message test, sent asynchronously.
                var msg = Convert.ToBase64String(buffer);

                var ret = SendNIEMessageInternal("WidgetCorp", "WidgetCorp", msg, true, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered, out recipientId);

                Assert.IsTrue(ret);
                var receiver = CommunicationAddress.Repository.GetById(recipientId);
                // Like the small async case, this expects no acknowledgement yet.
                Assert.IsNull(receiver.AcknowledgeTimestamp);
            }
        }

        /*
         * SEND NIE - Acknowledge
         */
        [Test]
        public void AcknowledgeMessageRecipientsAsync()
        {
            const string trxMessageId = "AcknowledgeMessageRecipientsAsync TEST";
            long recipientId;

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                // The send's return value is not checked here; the test relies only on the out Id
                // to find the receiver.
                SendNIEMessageInternal("Acmeinc", "WidgetCorp", "Test ACK", true, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered, out recipientId);

                var receiver = CommunicationAddress.Repository.GetById(recipientId);

                // A second ClientDispatcher instance does the acknowledging, apart from the one
                // used inside SendNIEMessageInternal.
                ClientDispatcher client = new ClientDispatcher();

                // Receivers are acknowledged by GlobalIdentifier, not by the numeric Id used for
                // repository lookups.
                client.AcknowledgeRecipients(new List<Guid> { receiver.GlobalIdentifier }, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered);

                // The receiver is reloaded because the instance read before the acknowledgement
                // would still show the old timestamp.
                receiver = CommunicationAddress.Repository.GetById(recipientId);

                Assert.IsNotNull(receiver.AcknowledgeTimestamp);

            }
        }

        /*
         * SEND SMS - SYNC
         */
        [Test]
        public void SendSMSInSyncMode()
        {
            // No acknowledgement is requested, so only the dispatcher's boolean result is
            // asserted.
            Assert.IsTrue(SendSMS(AcknowledgeTypeEnum.None, false));
        }

        /*
         * SEND SMS - ASYNC
         */
        [Test]
        public void SendSMSInAsyncMode()
        {
            Assert.IsTrue(SendSMS(AcknowledgeTypeEnum.None, true));
        }

        /*
       * SEND Mail - SYNC
       */

        [Test]
        public void SendMailInSyncMode()
        {
            // As with SMS, the mail tests check only the returned flag and never read anything
            // back from a repository.
            Assert.IsTrue(SendMail(AcknowledgeTypeEnum.None, false));
        }

        /*
       * SEND Mail - ASYNC
       */

        [Test]
        public void SendMailInAsyncMode()
        {
            Assert.IsTrue(SendMail(AcknowledgeTypeEnum.None, true));
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Fixed sender, body and a single receiver number; opens its own transaction and returns
        /// the dispatcher's result after the transaction is disposed.
        /// </summary>
        private bool SendSMS(AcknowledgeTypeEnum acknowledge, bool isAsyncCall)
        {
            string messageBody = "Greetings from NextWay!!!";
            string senderName = "NextWay Platform";
            List<string> receivers = new List<string>
            {
                "912345678"
            };

            const string trxMessageId = "SendSMS TEST";
            // Starts false, so a result is returned only once SendSMS has assigned one inside the
            // using block.
            bool result = false;
            using (var transaction = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                var client = new ClientDispatcher();
                result = client.SendSMS(senderName, receivers, messageBody, acknowledge, isAsyncCall);
            }
            return result;
        }

        /// <summary>
        /// Builds a mail with two receivers, one attachment and low priority, then sends it in its
        /// own transaction with the system company and user codes.
        /// </summary>
        private bool SendMail(AcknowledgeTypeEnum acknowledge, bool isAsyncCall)
        {
            MailMessage message = new MailMessage() { Sender = new MailContact() { EmailAddress = "platform@nextway.example" } };

            message.Receivers.Add(new MailContact() { EmailAddress = "first@acmeinc.example" });
            message.Receivers.Add(new MailContact() { EmailAddress = "second@widgetcorp.example" });

            // FileId is only a name string here; nothing in this test creates the file it refers
            // to.
            message.Attachments.Add(new MailAttachment() { FileId = "test-attachment.txt", Name = "Attachment.txt" });


            message.Subject = "Testing Mail";
            message.Priority = MailPriorityEnum.Low;
            message.Body = "This is a test e-mail from a new platform......";

            string transactionId = "SendMail TEST";
            bool result = false;

            using (var transaction = new BusinessTransaction(transactionId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {

                var client = new ClientDispatcher();

                // The company and user codes passed are the same ones set in the transaction's
                // SessionInfo.
                result = client.SendMail(CommonSettings.SystemCompanyCode, CommonSettings.SystemUserCode, message, acknowledge, isAsyncCall);

            }

            return result;


        }
        /// <summary>
        /// Wraps msgTxt in a Message subject and sends it from one Application address to one
        /// other. recipientId is read from the receiver object after Send, so it holds whatever Id
        /// the dispatcher left on that object.
        /// </summary>
        private bool SendNIEMessageInternal(string origCode, string destCode, string msgTxt, bool isAsyncCall, AcknowledgeTypeEnum ackType, out long recipientId)
        {
            // The receiver is routed only by a single OrganizationCode field set to destCode; a
            // null destCode leaves that field without a value.
            var receiver1 = new CommunicationAddress { Type = CommunicationAddressTypeEnum.Application, Fields = new EntityList<CommunicationAddressField> { new CommunicationAddressField { Name = AddressFieldNameEnum.OrganizationCode, Value = destCode } } };
            var sender = new CommunicationAddress { Type = CommunicationAddressTypeEnum.Application, Fields = new EntityList<CommunicationAddressField> { new CommunicationAddressField { Name = AddressFieldNameEnum.OrganizationCode, Value = origCode } } };
            var msg = new Message { Subject = msgTxt };

            ClientDispatcher client = new ClientDispatcher();

            // The receiver list always has exactly one entry, so recipientId covers the whole
            // recipient set.
            var result = client.Send(sender, new List<CommunicationAddress> { receiver1 }, msg, ackType, isAsyncCall);

            // Must come after Send; read before it, the Id would not reflect anything the
            // dispatcher did to receiver1.
            recipientId = receiver1.Id;

            return result;
        }
        #endregion

        /*
         * SEND BASE -  ASYNC
         */

        [Test]
        public void BASECreateProcedure()
        {
            const string trxMessageId = "BASECreateProcedure TEST";

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                var senderOrgName = "Acme, inc.";
                var senderUser = "User Acme, inc.";
                var operation = CommunicationsHelper.BASEOperationEnum.CreateProcedure;
                var destMode = CommunicationsHelper.BASEModeEnum.SimplifiedProcedureCreation;
                // The batch id is the enum name, "CreateProcedure", so each run of this test
                // reuses the same id.
                var requestBatchId = operation.ToString();

                ClientDispatcher client = new ClientDispatcher();

                // The final true selects async mode; the return value is ignored, so the test
                // fails only if the call throws.
                client.SendToBASE(senderOrgName, senderUser, operation, destMode, requestBatchId, true);
            }


        }

        /*
         * SEND BASE - SYNC
         */

        [Test]
        public void BASECreateProcedure_SYNC()
        {
            // Reuses the async test's transaction id, so the two runs can't be told apart by that
            // label.
            const string trxMessageId = "BASECreateProcedure TEST";

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                var senderOrgName = "Acme, inc.";
                var senderUser = "User Acme, inc.";
                var operation = CommunicationsHelper.BASEOperationEnum.CreateProcedure;
                var destMode = CommunicationsHelper.BASEModeEnum.SimplifiedProcedureCreation;
                // A fixed batch id, the same one SendToBASEAndINCMInSyncModeAreAccepted sends.
                var requestBatchId = "PT1.REQ.2";

                ClientDispatcher client = new ClientDispatcher();

                // The sync BASE call, whose result is likewise not asserted.
                client.SendToBASE(senderOrgName, senderUser, operation, destMode, requestBatchId, false);
            }
        }

        /*
    * SEND INCM - ASYNC
    */

        [Test]
        public void INCMGetAnuncio()
        {
            const string trxMessageId = "INCMGetAnuncio TEST";

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                var senderOrgName = "Acme, inc.";
                var senderUser = "User Acme, inc.";
                var operation = CommunicationsHelper.INCMOperationEnum.GetAnuncio;
                // The request id is the numeric value of the operation enum, turned into a string
                // for SendToINCM.
                long requestId = (long)operation;

                ClientDispatcher client = new ClientDispatcher();

                // The INCM tests assert nothing; they only check that the async call completes
                // without throwing.
                client.SendToINCM(senderOrgName, senderUser, operation, requestId.ToString(), true);
            }

        }

        /*
         * SEND INCM - SYNC
         */

        [Test]
        public void INCMGetAnuncio_SYNC()
        {
            // Shares its transaction id with the async GetAnuncio test.
            const string trxMessageId = "INCMGetAnuncio TEST";

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                var senderOrgName = "Acme, inc.";
                var senderUser = "User Acme, inc.";
                var operation = CommunicationsHelper.INCMOperationEnum.GetAnuncio;
                long requestId = (long)operation;

                ClientDispatcher client = new ClientDispatcher();

                client.SendToINCM(senderOrgName, senderUser, operation, requestId.ToString(), false);
            }
        }

        /// <summary>
        /// The remaining INCM tests differ only in the operation value, and so in the request id
        /// derived from it.
        /// </summary>
        [Test]
        public void INCMNovoActo()
        {
            const string trxMessageId = "INCMNovoActo TEST";

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                var senderOrgName = "Acme, inc.";
                var senderUser = "User Acme, inc.";
                var operation = CommunicationsHelper.INCMOperationEnum.NovoActo;
                long requestId = (long)operation;

                ClientDispatcher client = new ClientDispatcher();

                client.SendToINCM(senderOrgName, senderUser, operation, requestId.ToString(), true);
            }

        }

        [Test]
        public void INCMRectificacaoActo()
        {
            const string trxMessageId = "RectificacaoActo TEST";

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                var senderOrgName = "Acme, inc.";
                var senderUser = "User Acme, inc.";
                var operation = CommunicationsHelper.INCMOperationEnum.RectificacaoActo;
                long requestId = (long)operation;

                ClientDispatcher client = new ClientDispatcher();

                client.SendToINCM(senderOrgName, senderUser, operation, requestId.ToString(), true);
            }

        }

        [Test]
        public void INCMContinuarActo()
        {
            const string trxMessageId = "ContinuarActo TEST";

            using (var tr = new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
            {
                var senderOrgName = "Acme, inc.";
                var senderUser = "User Acme, inc.";
                var operation = CommunicationsHelper.INCMOperationEnum.ContinuarActo;
                long requestId = (long)operation;

                ClientDispatcher client = new ClientDispatcher();

                client.SendToINCM(senderOrgName, senderUser, operation, requestId.ToString(), true);
            }

        }

        #region Error paths

        /// <summary>
        /// Builds the same transaction the earlier tests construct inline; the caller owns it and
        /// must dispose it, which the tests do with using.
        /// </summary>
        private static BusinessTransaction OpenTransaction(string trxMessageId)
        {
            return new BusinessTransaction(trxMessageId, new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo());
        }

        [Test]
        public void SendToBASEAndINCMInSyncModeAreAccepted()
        {
            // The transaction is never referenced by name, only kept open while the dispatcher
            // calls run.
            using (OpenTransaction("SendToBASEAndINCM TEST"))
            {
                var client = new ClientDispatcher();
                // Unlike the earlier BASE and INCM tests, this one asserts that both sync sends
                // return true.
                Assert.IsTrue(client.SendToBASE("Acme, inc.", "User Acme, inc.", CommunicationsHelper.BASEOperationEnum.CreateProcedure, CommunicationsHelper.BASEModeEnum.SimplifiedProcedureCreation, "PT1.REQ.2", false));
                Assert.IsTrue(client.SendToINCM("Acme, inc.", "User Acme, inc.", CommunicationsHelper.INCMOperationEnum.NovoActo, "1", false));
            }
        }

        [Test]
        public void SendNIEToReceiverWithoutOrganizationCodeFails()
        {
            long recipientId;
            using (OpenTransaction("SendNIEWithoutOrganizationCode TEST"))
            {
                // A null destination code is expected to make Send return false. The second assert
                // still dereferences the record loaded by the Id left on receiver1, so the test
                // expects that record to be retrievable after a failed send.
                Assert.IsFalse(SendNIEMessageInternal("Acmeinc", null, "Test unroutable", false, AcknowledgeTypeEnum.ReceivedInRecipientPlatformAndDelivered, out recipientId));
                Assert.IsNull(CommunicationAddress.Repository.GetById(recipientId).AcknowledgeTimestamp);
            }
        }

        [Test]
        public void SendNIEInSyncModeWithoutAcknowledgeLeavesNoTimestamp()
        {
            long recipientId;
            using (OpenTransaction("SendNIEWithoutAcknowledge TEST"))
            {
                // Same sync call as SendNIEInSyncMode but with AcknowledgeTypeEnum.None, so a
                // successful send must leave the timestamp null.
                Assert.IsTrue(SendNIEMessageInternal("Acmeinc", "WidgetCorp", "Test no ACK", false, AcknowledgeTypeEnum.None, out recipientId));
                Assert.IsNull(CommunicationAddress.Repository.GetById(recipientId).AcknowledgeTimestamp);
            }
        }

        [Test]
        public void SendSMSRefusedByGatewayFails()
        {
            using (OpenTransaction("SendSMSRefused TEST"))
            {
                // An empty receiver list is expected to yield false rather than an exception.
                Assert.IsFalse(new ClientDispatcher().SendSMS("NextWay Platform", new List<string>(), "No receiver", AcknowledgeTypeEnum.None, false));
            }
        }

        [Test]
        public void SendMailToEmptyAddressFails()
        {
            // The message is built before the transaction opens; only the send runs inside it.
            var message = new MailMessage { Sender = new MailContact { EmailAddress = "platform@nextway.example" }, Subject = "Testing Mail" };
            // The single receiver has an empty address, which the dispatcher is expected to reject
            // with a false return.
            message.Receivers.Add(new MailContact { EmailAddress = "" });
            using (OpenTransaction("SendMailToEmptyAddress TEST"))
            {
                Assert.IsFalse(new ClientDispatcher().SendMail(CommonSettings.SystemCompanyCode, CommonSettings.SystemUserCode, message, AcknowledgeTypeEnum.None, false));
            }
        }

        #endregion
    }
}
