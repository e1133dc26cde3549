/*
 * Presents an appointment proposal message by combining its proposal metadata with the request
 * model assigned to Request, which supplies the vehicle and tag data.
 */
using ChatClient.Api.Models;
using System.Collections.Generic;

namespace ChatClient.Ui.ViewModels
{
	public class AppointmentProposalModel : ChatMessageModel
	{
		public AppMetaDataAppointmentProposal Proposal => (AppMetaDataAppointmentProposal)ChatMessage.AppMetaData;
		/// <summary>
		/// Reads through Request, so Request must be assigned before these properties are bound.
		/// </summary>
		public AppMetaDataAppointment Appointment => Request.Appointment;
		public AppointmentRequestModel Request { get; set; }

		public AppointmentProposalModel(ChatMessage message, OwnId ownId) : base(message, ownId)
		{ }

		public string VehicleDisplayName => Appointment.VehicleInfo.DisplayName;
		public List<string> Tags => Request.Tags;
		public string Text => ChatMessage.Text;

		/// <summary>
		/// A proposed date of 5 March gives "5 Mar", with the month abbreviation taken from the
		/// current culture.
		/// </summary>
		public string Day => $"{Proposal.ProposedDate.Day} {Proposal.ProposedDate:MMM}";
		public string Time => $"{Proposal.ProposedDate:HH:mm}";
	}
}
