/*
 * Models appointment request metadata, which ChatMessage builds for the action "customerRequest"
 * with every parse error swallowed. A bad member therefore stays at its default instead of failing
 * the whole message. The request bundles customer, repair shop, vehicle and service details.
 * ChatServiceInfo holds totals and lists of repair services, parts and consumables, and
 * ChatRepairService derives a display line from its own fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataAppointment : AppMetaData
    {
        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("appointmentId")]
        public string AppointmentId { get; set; }

        /// <summary>
        /// The JSON key is spelled "preferedDate" and must stay so to match. A missing or bad value
        /// leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("preferedDate")]
        public DateTime PreferredDate { get; set; }

        [JsonProperty("customerInfo")]
        public ChatCustomerInfo CustomerInfo { get; set; }

        [JsonProperty("repairShopInfo")]
        public ChatRepairShopInfo RepairShopInfo { get; set; }

        [JsonProperty("vehicleInfo")]
        public ChatVehicleInfo VehicleInfo { get; set; }

        [JsonProperty("serviceInfo")]
        public ChatServiceInfo ServiceInfo { get; set; }

        [JsonProperty("promotion")]
        public string Promotion { get; set; }
    }

    public class ChatRepairShopInfo
    {
        [JsonProperty("@id")]
        public string ApiUrl { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("addressLine1")]
        public string AddressLine1 { get; set; }

        [JsonProperty("addressLine2")]
        public string AddressLine2 { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// Coordinates stay strings, so no numeric parsing or culture rules apply on read.
        /// </summary>
        [JsonProperty("latitude")]
        public string Latitude { get; set; }

        [JsonProperty("longitude")]
        public string Longitude { get; set; }
    }

    public class ChatServiceInfo
    {
        [JsonProperty("fastCalculatorSessionId")]
        public string FastCalculatorSessionId { get; set; }

        [JsonProperty("totalGross")]
        public decimal TotalGross { get; set; }

        [JsonProperty("totalNet")]
        public decimal TotalNet { get; set; }

        [JsonProperty("repairServices")]
        public List<ChatRepairService> RepairServices { get; set; }

        /// <summary>
        /// The key "genArts" fills Parts, and Consumables reuses the same ChatPart shape.
        /// </summary>
        [JsonProperty("genArts")]
        public List<ChatPart> Parts { get; set; }

        [JsonProperty("consumables")]
        public List<ChatPart> Consumables { get; set; }
    }

    public class ChatRepairService
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Quantity and Duration are kept as text and used as-is in Description.
        /// </summary>
        [JsonProperty("quantity")]
        public string Quantity { get; set; }

        [JsonProperty("duration")]
        public string Duration { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("hours")]
        public decimal Hours { get; set; }

        /// <summary>
        /// Description uses Label whenever it is non-null, even if empty. For example, "Oil change"
        /// with Duration "1.5" gives "Oil change - 1.5h". Otherwise DisplayName and Hours rounded
        /// to one decimal are used, so 2.34 gives "2.3h" with the current culture's separator.
        /// </summary>
        public string Description
        {
            get
            {
                if (Label != null)
                {
                    return $"{Label} - {Duration}h";
                }

                return $"{DisplayName} - {Hours:F1}h";
            }
        }
    }

    public class ChatPart
    {
        [JsonProperty("genArtLabel")]
        public string PartLabel { get; set; }

        [JsonProperty("genArtNr")]
        public string PartNumber { get; set; }
    }
}
