/*
 * Metadata for a document tied to an offer and a vehicle. It repeats the vehicle identifiers and
 * adds a description and the offer total.
 */
using System;
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataDocument : AppMetaData
    {
        [JsonProperty("offerId")]
        public string OfferId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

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
        /// An int, so a null or non-numeric mileage makes Json.NET throw unless the caller's
        /// settings handle it.
        /// </summary>
        [JsonProperty("mileage")]
        public int Mileage { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Decimal keeps the total's exact decimal digits, unlike double.
        /// </summary>
        [JsonProperty("offerTotal")]
        public decimal OfferTotal { get; set; }
    }
}
