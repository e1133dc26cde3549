/*
 * Presents a chat message's app metadata as an offer response. The cast throws on any other
 * metadata type.
 */
using ChatClient.Api.Models;

namespace ChatClient.Ui.ViewModels
{
	public class OfferResponseModel : ChatMessageModel
	{
		public AppMetaDataOfferResponse Response => (AppMetaDataOfferResponse)ChatMessage.AppMetaData;

		public OfferResponseModel(ChatMessage message, OwnId ownId) : base(message, ownId)
		{ }
	}
}
