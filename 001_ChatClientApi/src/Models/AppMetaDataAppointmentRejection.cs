/*
 * Rejection of an appointment, holding only its id; the constructor presets action
 * "repairshopRejection".
 */
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataAppointmentRejection : AppMetaData
    {
        public AppMetaDataAppointmentRejection() : base("appointmentResponse", "repairshopRejection") { }

        [JsonProperty("appointmentId")]
        public string AppointmentId { get; set; }
    }
}
