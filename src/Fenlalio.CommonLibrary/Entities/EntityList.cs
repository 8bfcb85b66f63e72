/*
 * A List of entities under its own name, with no added members.
 */
using System.Collections.Generic;

namespace Fenlalio.CommonLibrary.Entities
{
    public class EntityList<T> : List<T>
    {
    }
}
