/*
 * Exposes an attachment message's cast metadata and the attachment's URI, which is null when the
 * message carries no attachment.
 */
using ChatClient.Api.Models;

namespace ChatClient.Ui.ViewModels
{
	public class AttachmentModel : ChatMessageModel
	{
		public AppMetaDataAttachment Attachment => (AppMetaDataAttachment)ChatMessage.AppMetaData;

		public string FileLocation => ChatMessage.Attachment?.Uri;

		public AttachmentModel(ChatMessage message, OwnId ownId) : base(message, ownId)
		{ }
	}
}
