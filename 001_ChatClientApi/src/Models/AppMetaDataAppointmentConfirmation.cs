/*
 * Metadata confirming an appointment date; the constructor presets type "appointmentResponse" and
 * action "repairshopConfirmation", the action ChatMessage selects it by.
 */
using System;
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataAppointmentConfirmation : AppMetaData
    {
        public AppMetaDataAppointmentConfirmation() : base("appointmentResponse", "repairshopConfirmation") { }

        [JsonProperty("appointmentId")]
        public string AppointmentId { get; set; }

        [JsonProperty("confirmedDate")]
        public DateTime ConfirmedDate { get; set; }
    }
}
