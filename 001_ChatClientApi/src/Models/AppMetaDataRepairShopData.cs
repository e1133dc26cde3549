/*
 * Metadata built by ChatMessage for the action "repairshopData". It links a customer and their
 * vehicles across several systems, holding one separate id per system.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataRepairShopData : AppMetaData
    {
        [JsonProperty("vehicles")]
        public List<ChatRepairShopVehicle> Vehicles { get; set; }

        [JsonProperty("customer")]
        public ChatRepairShopCustomer Customer { get; set; }
    }

    public class ChatRepairShopVehicle
    {
        [JsonProperty("tmWorkTaskId")]
        public string TmWorkTaskId { get; set; }

        [JsonProperty("tmVehicleId")]
        public string TmVehicleId { get; set; }

        [JsonProperty("seatbeltVehicleId")]
        public string SeatbeltVehicleId { get; set; }

        /// <summary>
        /// The key is "dmsVehicleID" with a capital D in ID. Writing uses that exact spelling,
        /// while reading matches any case.
        /// </summary>
        [JsonProperty("dmsVehicleID")]
        public string DmsVehicleId { get; set; }
    }

    public class ChatRepairShopCustomer
    {
        [JsonProperty("tmCustomerId")]
        public string TmCustomerId { get; set; }

        [JsonProperty("seatbeltCustomerId")]
        public string SeatbeltCustomerId { get; set; }

        [JsonProperty("dmsCustomerId")]
        public string DmsCustomerId { get; set; }
    }
}
