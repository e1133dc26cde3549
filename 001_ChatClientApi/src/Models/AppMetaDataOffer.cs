/*
 * Cost estimate metadata. ChatMessage builds AppMetaDataOffer for type "costEstimate" and
 * AppMetaDataOfferResponse for "costEstimateResponse".
 */
using System;
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataOffer : AppMetaData
    {
        [JsonProperty("offerId")]
        public string OfferId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("externalVehicleId")]
        public string ExternalVehicleId { get; set; }

        [JsonProperty("internalVehicleId")]
        public string InternalVehicleId { get; set; }

        [JsonProperty("vin")]
        public string Vin { get; set; }

        [JsonProperty("mileage")]
        public int Mileage { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("offerTotal")]
        public decimal OfferTotal { get; set; }
    }

    /// <summary>
    /// Answers an estimate, linked to it only by OfferId; the answer itself comes from the base
    /// type and action.
    /// </summary>
    public class AppMetaDataOfferResponse : AppMetaData
    {
        [JsonProperty("offerId")]
        public string OfferId { get; set; }
    }
}
