/*
 * An empty class with no members; BusinessTransaction only stores the instance.
 */
namespace Fenlalio.CommonLibrary.Common
{
    public class ProcessInfo
    {
    }
}
