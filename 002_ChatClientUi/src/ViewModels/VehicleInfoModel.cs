using ChatClient.Api.Models;

namespace ChatClient.Ui.ViewModels
{
	public class VehicleInfoModel : ChatMessageModel
	{
		ChatVehicleInfo ExplicitVehicleInfo { get; set; }

		/// <summary>
		/// A vehicle passed in explicitly wins. Otherwise the metadata must be
		/// AppMetaDataVehicleInfo, or the cast throws.
		/// </summary>
		public ChatVehicleInfo VehicleInfo => ExplicitVehicleInfo ?? ((AppMetaDataVehicleInfo) ChatMessage.AppMetaData).VehicleInfo;

		public VehicleInfoModel(ChatMessage message, OwnId ownId) : base(message, ownId)
		{ }

		public VehicleInfoModel(ChatVehicleInfo vehicle, ChatMessage message, OwnId ownId) : base(message, ownId)
		{
			ExplicitVehicleInfo = vehicle;
		}

		public string Id => VehicleInfo.Id;

		public string Vin => VehicleInfo.Vin;

		public string LicensePlate => VehicleInfo.PlateId;

		public int LfdNr { get; set; }
	}
}
