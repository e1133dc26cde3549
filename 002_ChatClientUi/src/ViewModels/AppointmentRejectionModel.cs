/*
 * Presents a chat message's app metadata as an appointment rejection.
 */
using ChatClient.Api.Models;

namespace ChatClient.Ui.ViewModels
{
	public class AppointmentRejectionModel : ChatMessageModel
	{
		/// <summary>
		/// The cast throws if the message carries another metadata type.
		/// </summary>
		public AppMetaDataAppointmentRejection Rejection => (AppMetaDataAppointmentRejection) ChatMessage.AppMetaData;

		public AppointmentRejectionModel(ChatMessage message, OwnId ownId) : base(message, ownId)
		{ }
	}
}
