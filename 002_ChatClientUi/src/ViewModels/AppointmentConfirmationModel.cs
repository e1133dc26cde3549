/*
 * Presents a chat message's app metadata as an appointment confirmation.
 */
using ChatClient.Api.Models;

namespace ChatClient.Ui.ViewModels
{
	public class AppointmentConfirmationModel : ChatMessageModel
	{
		/// <summary>
		/// The cast throws if the message carries another metadata type.
		/// </summary>
		public AppMetaDataAppointmentConfirmation Confirmation => (AppMetaDataAppointmentConfirmation) ChatMessage.AppMetaData;

		public AppointmentConfirmationModel(ChatMessage message, OwnId ownId) : base(message, ownId)
		{ }
	}
}
