/*
 * An NIE message; only its Subject goes into each request.
 */
namespace Fenlalio.CommonLibrary.Entities.Messages
{
    public class Message
    {
        public string Subject { get; set; }
    }
}
