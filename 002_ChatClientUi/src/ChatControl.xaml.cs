/*
 * Code-behind for a WPF chat panel. It lists chats, shows the selected chat's messages and reacts
 * to messages pushed over a hub connection. Appointment, customer, vehicle and upload actions go
 * to a dynamically typed Handler. Load must run after ChatUrl, Key and Handler are set: it builds
 * the ChatContext, reads the own id, wires the list events, loads the chats and then connects the
 * hub. Selecting a chat reloads Messages through RefreshMessages, and the upload flows share
 * FileSelector's UploadContext from ShowDialog through GetUpload to HandleCloseDialog. Many server
 * calls block the UI thread with Task.Run(...).Wait() or .Result.
 */
using ChatClient.Api.Models;
using ChatClient.Client;
using ChatClient.Ui.Client;
using ChatClient.Ui.Controls;
using ChatClient.Ui.Utils;
using ChatClient.Ui.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ChatClient.Ui
{
    /// <summary>
    /// Interaktionslogik für ChatControl.xaml
    /// </summary>
    public partial class ChatControl
    {
        /// <summary>
        /// Created only in ConnectHub; its NewMessage events are handled in OnNewMessage, which
        /// runs all UI work through Dispatcher.Invoke.
        /// </summary>
        private HubClient ChatHub;

        /// <summary>
        /// Filled by LoadData and bound directly as the chat list's ItemsSource; entries are
        /// changed in place and the default view is refreshed afterwards so filter and sort run
        /// again.
        /// </summary>
        private List<ChatListEntry> Chats;
        private MessagesCollection Messages;
        private ChatContext Context;

        private OwnId OwnId;
        /// <summary>
        /// Selected chat id as a string, or null when nothing is selected; it is compared through
        /// Guid.Parse, so when set it must be a valid Guid string.
        /// </summary>
        private string ChatId;

        /// <summary>
        /// Mirrors FileMenu's visibility: ToggleUploadMenu flips it and the attach ShowDialog
        /// resets it to false.
        /// </summary>
        private bool UploadMenuVisible = false;

        public string ChatUrl { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// Dynamic, so calls such as FindCustomer or AcceptAppointment are bound at run time, and a
        /// missing member fails only when that call is made.
        /// </summary>
        public dynamic Handler { get; set; }

        public ChatControl()
        {
            InitializeComponent();
        }

        public void Load()
        {
            Context = new ChatContext(ChatUrl, Key);
            DataContext = Context;

            // Task.Run starts GetOwnId without the UI synchronization context, so blocking on
            // Result here does not wait on a continuation queued to this same thread; OwnId must
            // exist before MessagesCollection is built.
            OwnId = Task.Run(Context.GetOwnId).Result;

            Messages = new MessagesCollection(OwnId, Context);
            Messages.CollectionChanged += (c, e) =>
            {
                // The ListView's first visual child is taken to be a Border that wraps a
                // ScrollViewer; the child count is zero until the template is applied, and in that
                // case scrolling is skipped.
                if (VisualTreeHelper.GetChildrenCount(ChatMessagesListView) > 0)
                {
                    var border = (Border)VisualTreeHelper.GetChild(ChatMessagesListView, 0);
                    var scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);

                    scrollViewer.ScrollToBottom();
                }
            };

            // Every selection change reloads the messages, including the one Refresh makes when it
            // selects the first chat, so this handler must be attached before Refresh runs.
            ChatsListView.SelectionChanged += (c, e) =>
            {
                RefreshMessages();
            };

            FileMenu.ShowUploadDialog += ShowDialog;

            // Refresh runs before the hub connects so that Chats is already filled when pushed
            // messages reach UpdateLastMessage.
            Refresh();
            Task.Run(ConnectHub).Wait();
        }

        private async Task ConnectHub()
        {
            ChatHub = new HubClient() { ApiKey = Key, Url = ChatUrl };
            ChatHub.NewMessage += OnNewMessage;

            await ChatHub.Start();
        }

        public void OnNewMessage(object sender, string msg)
        {
            // The Error callback marks each deserialization error as handled, so a malformed
            // payload yields null or a partly filled message instead of an exception; the null
            // case is dropped below.
            var chatMessage = JsonConvert.DeserializeObject<ChatMessage>(msg, new JsonSerializerSettings()
            {
                Error = (_, args) => { args.ErrorContext.Handled = true; }
            });

            if (chatMessage == null)
            {
                return;
            }

            // A message for the open chat is appended and that chat stays read; a message for any
            // other chat only updates that chat's preview and sets its Unread flag to true.
            if (ChatId != null && Guid.Parse(ChatId) == chatMessage.ChatId)
            {
                Dispatcher.Invoke(() =>
                {
                    UpdateLastMessage(chatMessage);

                    // Adding to Messages raises CollectionChanged, which scrolls the list to the
                    // bottom; the value returned by Add becomes the selected row.
                    ChatMessagesListView.SelectedItem = Messages.Add(chatMessage);
                    MarkChatAsRead(chatMessage.ChatId);

                    // Runs again after each new message in the open chat, so a customer or vehicle
                    // in Context that still has LfdNr 0 is looked up again.
                    CheckKfzWinData();
                });
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    UpdateLastMessage(chatMessage);
                    MarkChatAsUnread(chatMessage.ChatId);
                });
            }
        }

        private void UpdateLastMessage(ChatMessage chatMessage)
        {
            // Linear search that parses each entry's ChatId; a message whose chat is not in Chats
            // changes nothing.
            var chatEntry = Chats.FirstOrDefault(item => Guid.Parse(item.ChatId).Equals(chatMessage.ChatId));

            if (chatEntry != null)
            {
                chatEntry.LastMessageText = chatMessage.Text;
                chatEntry.LastMessageDateTime = chatMessage.Modified;
            }
        }

        private void MarkChatAsUnread(Guid chatId)
        {
            var chatEntry = Chats.FirstOrDefault(item => Guid.Parse(item.ChatId).Equals(chatId));

            // SetReadStatus ignores a null entry, so ids of unknown chats are dropped silently.
            SetReadStatus(chatEntry, true);
        }

        private void MarkChatAsRead(Guid chatId)
        {
            var chatEntry = Chats.FirstOrDefault(item => Guid.Parse(item.ChatId).Equals(chatId));

            SetReadStatus(chatEntry, false);
        }

        private void SetReadStatus(ChatListEntry chat, bool unread)
        {
            if (chat != null)
            {
                chat.Unread = unread;

                // Refreshing the view applies UserFilter and ChatListEntryComparer again, so a
                // change in the Unread flag can move the entry or hide it.
                var view = (ListCollectionView)CollectionViewSource.GetDefaultView(ChatsListView.ItemsSource);
                view.Refresh();
            }
        }

        private void Refresh()
        {
            // Blocks until all chats and their latest messages have loaded; because of Task.Run,
            // the awaits inside LoadData do not need the blocked UI thread to resume.
            Task.Run(LoadData).Wait();

            ChatsListView.ItemsSource = Chats;

            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(ChatsListView.ItemsSource);
            // Filter and sort are set on the default view of the list that was just assigned,
            // because each Refresh binds a new Chats instance.
            view.Filter = UserFilter;
            view.CustomSort = new ChatListEntryComparer();

            // Chats[0] is the first entry of the unsorted list, which need not be the top row
            // after CustomSort; selecting it triggers RefreshMessages.
            if (Chats.Count > 0)
            {
                ChatsListView.SelectedItem = Chats[0];
            }
        }

        private void RefreshMessages()
        {
            // Both are cleared before the null check, so an empty selection leaves an empty
            // message list and ChatId set to null.
            Messages.Clear();
            Context.Reset();

            if (ChatsListView.SelectedItem == null)
            {
                ChatId = null;
                return;
            }

            var chatEntry = (ChatListEntry)ChatsListView.SelectedItem;

            ChatId = chatEntry.ChatId;

            var messages = Task.Run(() => Context.GetMessagesForChat(ChatId)).Result;
            Messages.AddRange(messages);

            // Example: 0 vehicles gives Collapsed, and 1 or more gives Visible.
            Context.HasVehicles = (Context.Vehicles.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

            CheckKfzWinData();

            ChatMessagesListView.ItemsSource = Messages;

            if (Messages.Count > 0)
            {
                ChatMessagesListView.ScrollIntoView(Messages[Messages.Count - 1]);
            }

            // Opening a chat always clears its unread mark.
            SetReadStatus(chatEntry, false);
        }

        /// <summary>
        /// Gives the context customer and each vehicle a non-zero LfdNr through Handler, where 0
        /// means not yet resolved. A null customer is skipped because null compared with 0 is
        /// false. A customer not found is created. A vehicle not found is created only if it has a
        /// license plate or a VIN, otherwise it keeps 0. Each dynamic result is cast to int.
        /// </summary>
        void CheckKfzWinData()
        {
            var customer = Context.Customer;
            if (customer?.LfdNr == 0)
            {
                customer.LfdNr = (int)Handler.FindCustomer(customer.CustomerInfo, 0);
                if (customer.LfdNr == 0)
                {
                    customer.LfdNr = (int)Handler.CreateCustomer(customer.CustomerInfo);
                }
            }

            foreach (var vehicle in Context.Vehicles)
            {
                if (vehicle.LfdNr == 0)
                {
                    vehicle.LfdNr = (int)Handler.FindVehicle(vehicle.VehicleInfo);
                    if (vehicle.LfdNr == 0)
                    {
                        if (!string.IsNullOrWhiteSpace(vehicle.LicensePlate)
                            || !string.IsNullOrWhiteSpace(vehicle.Vin))
                        {
                            vehicle.LfdNr = (int)Handler.CreateVehicle(vehicle.VehicleInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the chats, then asks for the single latest message of every chat at once and waits
        /// for all of them; a failing request makes WhenAll throw. A chat with no messages keeps
        /// its preview as it was.
        /// </summary>
        private async Task LoadData()
        {
            Chats = await Context.GetChats();

            var tasks = new List<Task<List<ChatMessage>>>();
            foreach (var chat in Chats)
            {
                tasks.Add(Context.GetLatestMessages(chat.ChatId, 1));
            }

            await Task.WhenAll(tasks);

            foreach (var task in tasks)
            {
                var messages = task.Result;

                if (messages.Count > 0)
                {
                    UpdateLastMessage(messages[0]);
                }
            }
        }

        /// <summary>
        /// An empty filter shows every chat; otherwise a chat is kept when any user's DisplayName
        /// contains the text, ignoring case. Example: "team" keeps a chat with the user "Service
        /// Team".
        /// </summary>
        private bool UserFilter(object item)
        {
            if (string.IsNullOrEmpty(FilterTextBox.Text))
            {
                return true;
            }

            if (((ChatListEntry)item).Users.Count(user =>
                    user.DisplayName.IndexOf(FilterTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0
                ) > 0)
            {
                return true;
            }

            return false;
        }

        private void FilterTextBox_OnTextChangedTextChanged(object sender, TextChangedEventArgs e)
        {
            var view = CollectionViewSource.GetDefaultView(ChatsListView.ItemsSource);
            view.Refresh();
        }

        /// <summary>
        /// Needs an AppointmentRequestModel as the button's DataContext. If Handler returns DBNull,
        /// nothing is sent; otherwise the ConfirmedDate of the result is read at run time and sent
        /// to the current chat as confirmation metadata.
        /// </summary>
        private void AcceptAppointment(object sender, RoutedEventArgs e)
        {
            var req = ((Button)sender).DataContext as AppointmentRequestModel;
            var appointmentData = req?.Appointment;
            if (appointmentData == null)
            {
                return;
            }

            dynamic confirmedDate = Handler.AcceptAppointment(appointmentData);
            if (confirmedDate is DBNull)
            {
                return;
            }

            var confirmation = new AppMetaDataAppointmentConfirmation()
            {
                AppointmentId = req.Appointment.AppointmentId,
                ConfirmedDate = confirmedDate.ConfirmedDate
            };

            Task.Run(() => Context.SendMessage(ChatId, "Termin angenommen", confirmation)).Wait();
        }

        private void MessageTextChanged(object sender, RoutedEventArgs e)
        {
            // Send is enabled only while the text has something other than whitespace.
            btnSend.IsEnabled = !string.IsNullOrWhiteSpace(MessageTextBox.Text);
        }

        /// <summary>
        /// The text box is cleared only after the send has completed, so the text stays in place
        /// while the message is on its way.
        /// </summary>
        private async void SendMessage(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(MessageTextBox.Text))
            {
                await Context.SendMessage(ChatId, MessageTextBox.Text, null);
                MessageTextBox.Text = "";
            }
        }

        /// <summary>
        /// Same flow as AcceptAppointment: DBNull from Handler stops the flow, and otherwise the
        /// ProposedDate of the result is sent as a proposal.
        /// </summary>
        private void SuggestDate(object sender, RoutedEventArgs e)
        {
            var req = ((Button)sender).DataContext as AppointmentRequestModel;
            var appointmentData = req?.Appointment;
            if (appointmentData == null)
            {
                return;
            }

            dynamic appointmentContext = Handler.SuggestDate(appointmentData);
            if (appointmentContext is DBNull)
            {
                return;
            }

            var proposal = new AppMetaDataAppointmentProposal()
            {
                AppointmentId = appointmentData.AppointmentId,
                ProposedDate = appointmentContext.ProposedDate
            };

            Task.Run(() => Context.SendMessage(ChatId, "Terminvorschlag", proposal)).Wait();
        }

        /// <summary>
        /// Sends the rejection straight away, without asking Handler.
        /// </summary>
        private void RejectAppointment(object sender, RoutedEventArgs e)
        {
            var req = ((Button)sender).DataContext as AppointmentRequestModel;
            var appointmentData = req?.Appointment;
            if (appointmentData == null)
            {
                return;
            }

            var rejection = new AppMetaDataAppointmentRejection
            {
                AppointmentId = req.Appointment.AppointmentId
            };

            Task.Run(() => Context.SendMessage(ChatId, "Termin abgelehnt", rejection)).Wait();
        }

        private void ShowVehicle(object sender, RoutedEventArgs e)
        {
            var vehicle = ((Button)sender).DataContext as VehicleInfoModel;
            if (vehicle == null)
            {
                return;
            }

            // LfdNr stays 0 when CheckKfzWinData found no vehicle and created none, so a notice is
            // shown instead of calling Handler.
            if (vehicle.LfdNr == 0)
            {
                MessageBox.Show("Dieses Fahrzeug konnte nicht gefunden werden.");
                return;
            }

            Handler.ShowVehicle(vehicle.LfdNr);
        }

        private void ShowCustomer(object sender, RoutedEventArgs e)
        {
            if (Context.Customer.LfdNr == 0)
            {
                MessageBox.Show("Der Kunde konnte nicht gefunden werden.");
                return;
            }

            Handler.ShowCustomer(Context.Customer.LfdNr);
        }

        private void ToggleUploadMenu(object sender, RoutedEventArgs e)
        {
            UploadMenuVisible = !UploadMenuVisible;
            FileMenu.Visibility = UploadMenuVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Raised by FileMenu: the clicked button's name becomes the FileType. "Pdf" turns on
        /// document types and the category and vehicle panels; "Image", "Audio" and "Video" hide
        /// those panels; any other name leaves their visibility as it was. The first vehicle, or
        /// null, is preselected, and the offer and invoice sections are hidden.
        /// </summary>
        private void ShowDialog(object sender, ULClickEventArgs e)
        {
            FileMenu.Visibility = Visibility.Collapsed;
            UploadMenuVisible = false;

            Context.FileType = e.ButtonName;

            FileSelector.SetOrderMode(Visibility.Visible);

            var ctx = FileSelector.Context;

            ctx.Handler = Handler;
            ctx.CalledFrom = "Attach";
            ctx.FileType = Context.FileType;

            if (Context.FileType == "Pdf")
            {
                ctx.SelectedDocType = "Sonstiges";
                ctx.DocTypesEnabled = true;

                FileSelector.SelectCategory.Visibility = Visibility.Visible;
                FileSelector.VehicleDetails.Visibility = Visibility.Visible;
            }

            if (new[] { "Image", "Audio", "Video" }.Contains(Context.FileType))
            {
                FileSelector.SelectCategory.Visibility = Visibility.Collapsed;
                FileSelector.VehicleDetails.Visibility = Visibility.Collapsed;
            }

            ctx.SelectedVehicle = Context.Vehicles.ToList().FirstOrDefault();

            ctx.HasDocuments = Visibility.Collapsed;
            ctx.HasOffers = Visibility.Collapsed;
            ctx.HasInvoices = Visibility.Collapsed;

            ctx.NewOfferVisible = Visibility.Collapsed;
            ctx.NewInvoiceVisible = Visibility.Collapsed;

            GetUpload(ctx);
        }

        /// <summary>
        /// Opened from a vehicle's button: "Offer" or "Invoice" fixes the category and locks the
        /// document types, and any other button name leaves the category unchanged; order mode is
        /// hidden here, while the attach overload shows it.
        /// </summary>
        private void ShowDialog(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;

            var vehicle = button.DataContext as VehicleInfoModel;
            if (vehicle == null)
            {
                return;
            }

            var ctx = FileSelector.Context;

            ctx.Handler = Handler;
            ctx.CalledFrom = "Vehicle";

            FileSelector.SelectCategory.Visibility = Visibility.Visible;
            FileSelector.VehicleDetails.Visibility = Visibility.Visible;

            ctx.SelectedVehicle = vehicle;

            switch (button.Name)
            {
                case "Offer":
                    ctx.SetCategory("Angebot");
                    ctx.DocTypesEnabled = false;
                    break;
                case "Invoice":
                    ctx.SetCategory("Rechnung");
                    ctx.DocTypesEnabled = false;
                    break;
            }

            FileSelector.SetOrderMode(Visibility.Collapsed);

            GetUpload(ctx);
        }

        /// <summary>
        /// Shared final step of both ShowDialog overloads: it fills the shared customer and vehicle
        /// data, disables the chat and lifts the upload panel above it.
        /// </summary>
        private void GetUpload(UploadContext ctx)
        {
            ctx.Handler = Handler;
            ctx.DocumentDate = DateTime.Now;

            ctx.Vehicles = Context.Vehicles.ToList();
            ctx.SelectedCustomer = Context.Customer;

            ChatPanel.IsEnabled = false;
            Panel.SetZIndex(UploadPanel, 10);

            // Removing before adding keeps exactly one subscription, however often the dialog is
            // opened, so each close is handled once.
            FileSelector.CloseDialog -= HandleCloseDialog;
            FileSelector.CloseDialog += HandleCloseDialog;
        }

        /// <summary>
        /// Uploads only when the dialog reports SendUpload and the sender is an UploadDialog. The
        /// text is chosen by category name: "Offer" and "Invoice" get fixed texts, and other
        /// categories send an empty text. After the upload finishes, the panel goes back behind the
        /// chat and the chat is enabled again.
        /// </summary>
        private async void HandleCloseDialog(object sender, CloseDialogEventArgs e)
        {
            if (e.SendUpload)
            {
                if (sender is UploadDialog control)
                {
                    // GetMetaString throws for the Offer document type and for unknown types, so
                    // the upload is not started in those cases.
                    var meta = GetMetaString(control.Context);

                    var message = "";
                    if (control.Context.SelectedCategory.Name == "Offer") message = "Hier ist der Kostenvoranschlag für Ihre Anfrage:";
                    if (control.Context.SelectedCategory.Name == "Invoice") message = "Hier die Rechnung:";

                    await Context.UploadFile(control.Context.DocumentFile, ChatId, message, meta);
                }
            }

            Panel.SetZIndex(UploadPanel, -1);
            ChatPanel.IsEnabled = true;
        }

        /// <summary>
        /// Chooses by the runtime type name of the button's DataContext: offers and attachments
        /// supply a uri and a name, and any other type returns. Nothing opens unless both are
        /// non-empty and WebSource.IsDangerous rejects the name; the file is saved to a temporary
        /// path, which goes to Process.Start.
        /// </summary>
        private async void ShowDocument(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;

            string uri = null;
            string name = null;

            switch (button.DataContext.GetType().Name)
            {
                case nameof(OfferModel):
                    var offer = button.DataContext as OfferModel;
                    if (offer != null)
                    {
                        uri = offer.Attachment.Uri;
                        name = offer.Offer.Name;
                    }
                    break;
                case nameof(AttachmentModel):
                    var attachment = button.DataContext as AttachmentModel;
                    if (attachment != null)
                    {
                        uri = attachment.FileLocation;
                        name = attachment.Attachment.Name;
                    }
                    break;
                default:
                    return;
            }

            if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(name))
            {
                if (WebSource.IsDangerous(name))
                {
                    MessageBox.Show("Dateien dieses Typs können Programme starten und werden deshalb nicht geöffnet.");
                    return;
                }

                Process.Start(await WebSource.SaveToTemp(uri, name));
            }
        }

        /// <summary>
        /// Same check as ShowDocument for an image's attachment, using its FileLocation and name.
        /// </summary>
        private async void ShowImage(object sender, RoutedEventArgs e)
        {
            var image = (Image)sender;

            var attachment = image.DataContext as AttachmentModel;
            if (attachment != null)
            {
                if (WebSource.IsDangerous(attachment.Attachment.Name))
                {
                    MessageBox.Show("Dateien dieses Typs können Programme starten und werden deshalb nicht geöffnet.");
                    return;
                }

                Process.Start(await WebSource.SaveToTemp(attachment.FileLocation, attachment.Attachment.Name));
            }
        }

        /// <summary>
        /// Serializes upload metadata by DocumentType. MetaDataType is set after the initializer as
        /// "attachment" or "invoice". Vehicle fields are null when no vehicle is selected, and the
        /// invoice Id comes from OfferId.
        /// </summary>
        private string GetMetaString(UploadContext ctx)
        {
            switch (ctx.DocumentType)
            {
                case Models.DocumentTypes.Attachment:
                    var attachment = new AppMetaDataAttachment()
                    {
                        Name = ctx.DocumentName,
                        Category = ctx.SelectedCategory.Name,
                        ExternalVehicleId = ctx.SelectedVehicle?.Id,
                        Vin = ctx.SelectedVehicle?.Vin,
                        Mileage = ctx.Mileage,
                        Date = ctx.DocumentDate
                    };
                    attachment.MetaDataType = "attachment";

                    return JsonConvert.SerializeObject(attachment);
                case Models.DocumentTypes.Offer:
                    throw new NotSupportedException();
                case Models.DocumentTypes.Invoice:
                    var invoice = new AppMetaDataInvoice()
                    {
                        Id = ctx.OfferId,
                        Name = ctx.DocumentName,
                        ExternalVehicleId = ctx.SelectedVehicle?.Id,
                        Vin = ctx.SelectedVehicle?.Vin,
                        Mileage = ctx.Mileage,
                        Date = ctx.DocumentDate,
                        Total = ctx.Total
                    };
                    invoice.MetaDataType = "invoice";

                    return JsonConvert.SerializeObject(invoice);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
