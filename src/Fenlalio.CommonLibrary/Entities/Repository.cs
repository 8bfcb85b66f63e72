using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace Fenlalio.CommonLibrary.Entities
{
    /// <summary>
    /// Keeps the entities of one type in memory. It is used from background sends, so every member
    /// is thread-safe.
    /// </summary>
    public class Repository<T> where T : Entity
    {
        private readonly ConcurrentDictionary<long, T> entities = new ConcurrentDictionary<long, T>();
        private long lastId;

        /// <summary>Stores the entity; a new one (Id 0) gets its Id and GlobalIdentifier first.</summary>
        public void Save(T entity)
        {
            if (entity.Id == 0)
            {
                entity.GlobalIdentifier = Guid.NewGuid();
                entity.Id = Interlocked.Increment(ref lastId);
            }
            entities[entity.Id] = entity;
        }

        public T GetById(long id)
        {
            return entities.TryGetValue(id, out var entity) ? entity : null;
        }

        public T GetByGlobalIdentifier(Guid globalIdentifier)
        {
            return entities.Values.FirstOrDefault(entity => entity.GlobalIdentifier == globalIdentifier);
        }
    }
}
