/*
 * Metadata carrying one vehicle, built by ChatMessage for the action "vehicleData".
 * ChatVehicleInfo is also embedded in appointment requests.
 */
using System;
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataVehicleInfo : AppMetaData
    {
        [JsonProperty("vehicleInfo")]
        public ChatVehicleInfo VehicleInfo { get; set; }
    }

    public class ChatVehicleInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("tecDocTypeId")]
        public int TecDocTypeId { get; set; }

        [JsonProperty("tecDocManufacturerId")]
        public int TecDocManufacturerId { get; set; }

        [JsonProperty("tecDocModelId")]
        public int TecDocModelId { get; set; }

        [JsonProperty("plateId")]
        public string PlateId { get; set; }

        [JsonProperty("vin")]
        public string Vin { get; set; }

        /// <summary>
        /// Nullable, so a missing registration date reads as null, while the int ids below default
        /// to 0.
        /// </summary>
        [JsonProperty("initialRegistration")]
        public DateTime? InitialRegistration { get; set; }

        /// <summary>
        /// The key "mileAge" is the exact path ChatMessage's error handler matches. Renaming it
        /// would make a bad mileage fail the whole vehicle parse.
        /// </summary>
        [JsonProperty("mileAge")]
        public int Mileage { get; set; }

        [JsonProperty("mileType")]
        public int MileType { get; set; }

        [JsonProperty("engineCode")]
        public string EngineCode { get; set; }
    }
}
