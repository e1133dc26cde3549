/*
 * Defines the JSON shapes, read and written with Newtonsoft.Json, for chat messages and their
 * metadata. ChatMessage receives its metadata as a raw JSON string. Setting AppMetaDataRaw parses
 * that string once as the base AppMetaData to read its type and action. It then parses the same
 * string again as the matching subclass and stores the result in the AppMetaData property. The
 * remaining types are plain carriers for attachments, outgoing messages, chats, users and the send
 * response.
 */
using System;
using Newtonsoft.Json;

namespace ChatClient.Api.Models
{
    public class AppMetaData
    {
        /// <summary>
        /// Stamps CreationDate with local time; subclasses call this to preset their type and
        /// action.
        /// </summary>
        public AppMetaData(string type, string action)
        {
            MetaDataType = type;
            Action = action;
            CreationDate = DateTime.Now;
        }

        /// <summary>
        /// Json.NET uses this when it builds a base instance, so CreationDate comes only from the
        /// JSON and is DateTime.MinValue if the key is missing.
        /// </summary>
        public AppMetaData() {}

        [JsonProperty("type")]
        public string MetaDataType { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }
    }

    public class ChatMessage
    {
        private string AppMetaDataRawField;

        [JsonProperty("appMetaData")]
        public string AppMetaDataRaw
        {
            get => AppMetaDataRawField;
            set
            {
                // The raw text is stored before parsing, so if parsing throws, the getter still
                // returns the new text while AppMetaData keeps its previous object.
                AppMetaDataRawField = value;
                // Null, empty or whitespace text clears the parsed object instead of being parsed.
                if (string.IsNullOrWhiteSpace(value))
                {
                    AppMetaData = null;
                    return;
                }

                // Invalid JSON throws out of this setter. The literal text "null" yields a null
                // object, which no typed case matches, so the default branch stores null.
                var appMetaData = JsonConvert.DeserializeObject<AppMetaData>(value);
                // Cases are tried top to bottom and the first match wins. For example, type
                // "costEstimate" with action "customerData" becomes AppMetaDataCustomerInfo,
                // because the action cases come before the costEstimate type checks.
                switch (appMetaData)
                {
                    case AppMetaData amd when amd.MetaDataType == "attachment":
                        // Null JSON values are skipped and leave defaults, so a null mileage
                        // leaves the int at 0 instead of throwing.
                        AppMetaData = JsonConvert.DeserializeObject<AppMetaDataAttachment>(value, new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        });
                        break;
                    case AppMetaData amd when amd.Action == "customerData":
                        AppMetaData = JsonConvert.DeserializeObject<AppMetaDataCustomerInfo>(value);
                        break;
                    case AppMetaData amd when amd.Action == "vehicleData":
                        AppMetaData = JsonConvert.DeserializeObject<AppMetaDataVehicleInfo>(value, new JsonSerializerSettings
                        {
                            Error = (sender, args) =>
                            {
                                // Only a JsonSerializationException at this exact path is
                                // swallowed, leaving Mileage at 0. Any other error still throws,
                                // and renaming the JSON key or the vehicleInfo property changes
                                // this path.
                                if (args.ErrorContext.Path == "vehicleInfo.mileAge" && args.ErrorContext.Error is JsonSerializationException)
                                {
                                    args.ErrorContext.Handled = true;
                                }
                            },
                        });
                        break;
                    case AppMetaData amd when amd.Action == "repairshopData":
                        AppMetaData = JsonConvert.DeserializeObject<AppMetaDataRepairShopData>(value);
                        break;
                    case AppMetaData amd when amd.Action == "customerRequest":
                        AppMetaData = JsonConvert.DeserializeObject<AppMetaDataAppointment>(value, new JsonSerializerSettings
                        {
                            Error = (sender, args) =>
                            {
                                // Every error is marked handled, so this parse does not throw on a
                                // bad member. That member keeps its default and the rest of the
                                // object is still filled.
                                args.ErrorContext.Handled = true;
                            }
                        });
                        break;
                    case AppMetaData amd when amd.Action == "repairshopConfirmation":
                        AppMetaData = JsonConvert.DeserializeObject<AppMetaDataAppointmentConfirmation>(value, new JsonSerializerSettings
                        {
                            Error = (sender, args) =>
                            {
                                // As with the appointment request, all errors are swallowed; an
                                // unreadable confirmedDate stays DateTime.MinValue.
                                args.ErrorContext.Handled = true;
                            }
                        });
                        break;
                    case AppMetaData amd when amd.Action == "repairshopProposal":
                        AppMetaData = JsonConvert.DeserializeObject<AppMetaDataAppointmentProposal>(value);
                        break;
                    case AppMetaData amd when amd.Action == "repairshopRejection":
                        AppMetaData = JsonConvert.DeserializeObject<AppMetaDataAppointmentRejection>(value);
                        break;
                    case AppMetaData amd when amd.MetaDataType == "costEstimate":
                        AppMetaData = JsonConvert.DeserializeObject<AppMetaDataOffer>(value);
                        break;
                    case AppMetaData amd when amd.MetaDataType == "costEstimateResponse":
                        AppMetaData = JsonConvert.DeserializeObject<AppMetaDataOfferResponse>(value);
                        break;
                    default:
                        // Unknown type and action pairs keep the base object from the first parse,
                        // so only type, action and creationDate survive.
                        AppMetaData = appMetaData;
                        break;
                }
            }
        }

        /// <summary>
        /// Has no JsonProperty, so Json.NET writes it under its own name. Setting it directly does
        /// not update AppMetaDataRaw.
        /// </summary>
        public AppMetaData AppMetaData { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("chatId")]
        public Guid ChatId { get; set; }

        [JsonProperty("authorId")]
        public Guid AuthorId { get; set; }

        /// <summary>
        /// Nullable, so a message without an attachment reads as null rather than an empty Guid.
        /// </summary>
        [JsonProperty("attachmentId")]
        public Guid? AttachmentId { get; set; }

        [JsonProperty("attachment")]
        public ChatAttachment Attachment { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("inserted")]
        public DateTime Inserted { get; set; }

        [JsonProperty("modified")]
        public DateTime Modified { get; set; }
    }

    public class ChatAttachment
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("inserted")]
        public DateTime Inserted { get; set; }

        [JsonProperty("modified")]
        public DateTime Modified { get; set; }
    }

    public class NewChatMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Carries metadata as a string, so the caller must serialize the metadata object to JSON
        /// before sending.
        /// </summary>
        [JsonProperty("appMetaData")]
        public string AppMetaData { get; set; }
    }

    public class Chat
    {
        /// <summary>
        /// Without JsonProperty these map by member name; Json.NET matches names case-insensitively
        /// when reading.
        /// </summary>
        public string ChatId { get; set; }
        public ChatUser[] Users { get; set; }
    }

    public class ChatUser
    {
        public string UserId { get; set; }
        public string DisplayName { get; set; }
    }

    public class OwnId
    {
        /// <summary>
        /// A public field, which Json.NET reads and writes like a property.
        /// </summary>
        public string UserId;
    }

    public class DisplayNameModel
    {
        public string DisplayName;
    }

    public class SendMessageResponse
    {
        [JsonProperty("message")]
        public ChatMessage Message { get; set; }
    }
}
