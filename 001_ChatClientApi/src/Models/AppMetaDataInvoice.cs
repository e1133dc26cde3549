/*
 * Metadata for an invoice tied to a vehicle, with name, date and total.
 */
using System;
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataInvoice : AppMetaData
    {
        /// <summary>
        /// Unlike the other models, the keys "Id" and "Total" are capitalised and the internal
        /// vehicle id reads "internalTMVehicleId". Writing uses these exact names, while reading
        /// matches case-insensitively.
        /// </summary>
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("externalVehicleId")]
        public string ExternalVehicleId { get; set; }

        [JsonProperty("internalTMVehicleId")]
        public string InternalVehicleId { get; set; }

        [JsonProperty("dmsVehicleId")]
        public string DmsVehicleId { get; set; }

        [JsonProperty("vin")]
        public string Vin { get; set; }

        [JsonProperty("mileage")]
        public int Mileage { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("Total")]
        public decimal Total { get; set; }
    }
}
