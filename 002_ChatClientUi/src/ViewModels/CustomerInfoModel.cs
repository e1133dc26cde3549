/*
 * Presents customer details that are either passed in directly or read from a chat message's
 * customer-info metadata.
 */
using ChatClient.Api.Models;
using ChatClient.Ui.Utils;

namespace ChatClient.Ui.ViewModels
{
	public class CustomerInfoModel : ChatMessageModel
	{
		ChatCustomerInfo ExplicitCustomerInfo { get; set; }

		/// <summary>
		/// An explicitly given customer takes precedence. Otherwise the metadata is cast, which
		/// throws for any other metadata type.
		/// </summary>
		public ChatCustomerInfo CustomerInfo => ExplicitCustomerInfo ?? ((AppMetaDataCustomerInfo) ChatMessage.AppMetaData).CustomerInfo;

		public CustomerInfoModel(ChatMessage message, OwnId ownId) : base(message, ownId)
		{ }

		public CustomerInfoModel(ChatCustomerInfo customer, ChatMessage message, OwnId ownId) : base(message, ownId)
		{
			ExplicitCustomerInfo = customer;
		}

		/// <summary>
		/// Blank or whitespace names count as missing: Anna and Berg give "Anna Berg", only Berg
		/// gives "Frau/Herr Berg", and neither gives an empty string.
		/// </summary>
		public string Name {
			get {
				bool firstNameGiven = !string.IsNullOrWhiteSpace(CustomerInfo.FirstName);
				bool lastNameGiven = !string.IsNullOrWhiteSpace(CustomerInfo.LastName);

				if(firstNameGiven && lastNameGiven)
					return $"{CustomerInfo.FirstName} {CustomerInfo.LastName}";

				if(lastNameGiven)
					return $"Frau/Herr {CustomerInfo.LastName}";

				if (firstNameGiven)
					return $"{CustomerInfo.FirstName ?? ""}";

				return "";
			}
		}

		public string Email => CustomerInfo.EmailAddress;

		public int LfdNr { get; set; }
	}
}
