/*
 * Kinds of document; UploadContext maps its categories onto Invoice or Attachment.
 */
namespace ChatClient.Ui.Models
{
	public enum DocumentTypes
	{
		Attachment,
		Offer,
		Invoice
	}
}
