/*
 * Metadata sharing customer details, built by ChatMessage for the action "customerData".
 * ChatCustomerInfo is also reused inside appointment requests.
 */
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataCustomerInfo : AppMetaData
    {
        [JsonProperty("customerInfo")]
        public ChatCustomerInfo CustomerInfo { get; set; }
    }

    /// <summary>
    /// Every field is a string, so ids, zip codes and phone numbers are kept exactly as sent
    /// without number parsing.
    /// </summary>
    public class ChatCustomerInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("addressAddition")]
        public string AddressAddition { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("zip")]
        public string Zip { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }
    }
}
