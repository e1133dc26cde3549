/*
 * Metadata for a file sent in chat, built by ChatMessage when the type is "attachment"; it ties a
 * named, categorised file to a vehicle.
 */
using System;
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataAttachment : AppMetaData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("externalVehicleId")]
        public string ExternalVehicleId { get; set; }

        [JsonProperty("internalVehicleId")]
        public string InternalVehicleId { get; set; }

        [JsonProperty("dmsVehicleId")]
        public string DmsVehicleId { get; set; }

        [JsonProperty("vin")]
        public string Vin { get; set; }

        /// <summary>
        /// ChatMessage parses this type ignoring nulls, so a null mileage leaves 0 instead of
        /// failing the parse.
        /// </summary>
        [JsonProperty("mileage")]
        public int Mileage { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }
    }
}
