/*
 * Wraps a message whose metadata is an appointment; the cast throws for any other type. Tags lists
 * the requested repair services' descriptions, or an empty list when service info or services are
 * missing.
 */
using ChatClient.Api.Models;
using System.Collections.Generic;
using System.Linq;

namespace ChatClient.Ui.ViewModels
{
	public class AppointmentRequestModel : ChatMessageModel
	{
		public AppMetaDataAppointment Appointment => (AppMetaDataAppointment)ChatMessage.AppMetaData;

		/// <summary>
		/// The descriptions of the requested repair services.
		/// </summary>
		public List<string> Tags => Appointment.ServiceInfo?.RepairServices?.Select(s => s.Description).ToList() ?? new List<string>();

		public AppointmentRequestModel(ChatMessage message, OwnId ownId) : base(message, ownId)
		{ }
	}
}
