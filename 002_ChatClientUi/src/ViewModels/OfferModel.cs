/*
 * Exposes an offer message's metadata, cast from AppMetaData, and the attachment that the message
 * carries.
 */
using ChatClient.Api.Models;

namespace ChatClient.Ui.ViewModels
{
	public class OfferModel : ChatMessageModel
	{
		public AppMetaDataOffer Offer => (AppMetaDataOffer)ChatMessage.AppMetaData;

		public ChatAttachment Attachment => ChatMessage.Attachment;

		public OfferModel(ChatMessage message, OwnId ownId) : base(message, ownId)
		{ }
	}
}
