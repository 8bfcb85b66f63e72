/*
 * A mail attachment: FileId names a file in the file-store folder, and Name is the attached name.
 */
namespace Fenlalio.CommonLibrary.Entities.Messages
{
    public class MailAttachment
    {
        public string FileId { get; set; }
        public string Name { get; set; }
    }
}
