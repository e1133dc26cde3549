/*
 * Metadata proposing another appointment date; the constructor presets type "appointmentResponse"
 * and action "repairshopProposal", which ChatMessage matches.
 */
using System;
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaDataAppointmentProposal : AppMetaData
    {
        public AppMetaDataAppointmentProposal() : base("appointmentResponse", "repairshopProposal") { }

        [JsonProperty("appointmentId")]
        public string AppointmentId { get; set; }

        [JsonProperty("proposedDate")]
        public DateTime ProposedDate { get; set; }
    }
}
