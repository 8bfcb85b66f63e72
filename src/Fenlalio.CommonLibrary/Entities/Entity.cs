/*
 * Base of stored entities; Repository keys them by Id, where 0 means unsaved.
 */
using System;

namespace Fenlalio.CommonLibrary.Entities
{
    public abstract class Entity
    {
        public long Id { get; set; }
        public Guid GlobalIdentifier { get; set; }
    }
}
