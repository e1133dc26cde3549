/*
 * Turns incoming ChatMessage objects into typed view models, chosen by the runtime type of their
 * AppMetaData, and appends them to this observable collection so that bound views see each one. It
 * also fills the shared ChatContext. A customer-info message always replaces Context.Customer, but
 * an appointment sets the customer only while none is set yet. Vehicles from vehicle-info messages
 * and from appointments are added unless one with the same Id and Vin is already there. A proposal
 * is linked to a request that was added before it, so messages must arrive in order.
 */
using ChatClient.Api.Models;
using ChatClient.Ui.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ChatClient.Ui.Client
{
	/// <summary>
	/// The messages of the open chat as typed models. Customer and vehicle data found in them go to
	/// the chat context.
	/// </summary>
	public class MessagesCollection : ObservableCollection<ChatMessageModel>
	{
		readonly OwnId OwnId;
		readonly ChatContext Context;

		public MessagesCollection(OwnId ownId, ChatContext context)
		{
			OwnId = ownId;
			Context = context;
		}

		public void AddRange(IEnumerable<ChatMessage> messages)
		{
			foreach (var message in messages)
			{
				// This calls the ChatMessage overload below, so each message goes through the type
				// switch.
				Add(message);
			}
		}

		public ChatMessageModel Add(ChatMessage message)
		{
			ChatMessageModel model;
			switch (message.AppMetaData)
			{
				case AppMetaDataCustomerInfo _:
					var customer = new CustomerInfoModel(message, OwnId);
					Context.Customer = customer;
					model = customer;
					break;
				case AppMetaDataVehicleInfo _:
					var vehicle = new VehicleInfoModel(message, OwnId);
					AddVehicle(vehicle);
					model = vehicle;
					break;
				case AppMetaDataAppointment appointment:
					if (appointment.CustomerInfo != null && Context.Customer == null)
						Context.Customer = new CustomerInfoModel(appointment.CustomerInfo, message, OwnId);
					if (appointment.VehicleInfo != null)
						AddVehicle(new VehicleInfoModel(appointment.VehicleInfo, message, OwnId));
					model = new AppointmentRequestModel(message, OwnId);
					break;
				case AppMetaDataAppointmentProposal proposal:
					// Request is the last earlier request with the same AppointmentId, or null if
					// none has been added yet.
					model = new AppointmentProposalModel(message, OwnId)
					{
						Request = this.OfType<AppointmentRequestModel>().LastOrDefault(r => r.Appointment.AppointmentId == proposal.AppointmentId)
					};
					break;
				case AppMetaDataAppointmentConfirmation _:
					model = new AppointmentConfirmationModel(message, OwnId);
					break;
				case AppMetaDataAppointmentRejection _:
					model = new AppointmentRejectionModel(message, OwnId);
					break;
				case AppMetaDataOffer _:
					model = new OfferModel(message, OwnId);
					break;
				case AppMetaDataOfferResponse _:
					model = new OfferResponseModel(message, OwnId);
					break;
				case AppMetaDataAttachment _:
					model = new AttachmentModel(message, OwnId);
					break;
				// A null AppMetaData or any unlisted type gives a plain model.
				default:
					model = new ChatMessageModel(message, OwnId);
					break;
			}

			// The argument is a ChatMessageModel, so this resolves to the base collection's Add
			// rather than recursing.
			Add(model);
			return model;
		}

		void AddVehicle(VehicleInfoModel vehicle)
		{
			// Both Id and Vin must match to count as a duplicate; the same Id with another Vin is
			// added as a second vehicle.
			if (!Context.Vehicles.Any(v => v.Id == vehicle.Id && v.Vin == vehicle.Vin))
			{
				Context.Vehicles.Add(vehicle);
			}
		}
	}
}
