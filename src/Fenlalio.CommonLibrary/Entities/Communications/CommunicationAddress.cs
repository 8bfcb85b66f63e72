/*
 * Describes the sender or a receiver of an NIE message, kept in memory by the shared static
 * Repository. ClientDispatcher saves it, which gives it an Id and a GlobalIdentifier, and later
 * sets its acknowledgement fields.
 */
using System;

namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public class CommunicationAddress : Entity
    {
        public static readonly Repository<CommunicationAddress> Repository = new Repository<CommunicationAddress>();

        public CommunicationAddressTypeEnum Type { get; set; }
        public EntityList<CommunicationAddressField> Fields { get; set; }
        public DateTime? AcknowledgeTimestamp { get; set; }
        public AcknowledgeTypeEnum AcknowledgeType { get; set; }
    }
}
