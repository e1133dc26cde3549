/*
 * Holds the customer and vehicle state bound to the detail view and wraps a ChatService built from
 * the given URL. Each read call first authenticates with the stored key when the service reports
 * no session, then fetches its data, and chat lists are mapped into ChatListEntry objects. Setting
 * Customer toggles DetailVisibility, and Reset clears both the customer and the vehicles. Sending
 * and uploading go to the service directly, with metadata passed as JSON text.
 */
using ChatClient.Api;
using ChatClient.Api.Models;
using ChatClient.Ui.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ChatClient.Ui.ViewModels
{
	public class ChatContext : INotifyPropertyChanged
	{
		readonly ChatService ChatService;
		CustomerInfoModel CustomerInfoField;

		public ObservableCollection<VehicleInfoModel> Vehicles { get; set; } = new ObservableCollection<VehicleInfoModel>();

		readonly AuthInfo authInfo;
		/// <summary>
		/// The URL and key are kept in AuthInfo. The service receives only the URL, and the key is
		/// used later when authenticating.
		/// </summary>
		public ChatContext(string url, string key)
		{
			authInfo = new AuthInfo(url, key);
			ChatService = new ChatService(authInfo.Url);
		}

		public CustomerInfoModel Customer {
			get => CustomerInfoField;
			set {
				CustomerInfoField = value;
				OnPropertyChanged(nameof(Customer));

				// Runs after the change event for Customer, so listeners see the new Customer
				// first. Null hides the detail area and any other value shows it.
				DetailVisibility = Customer == null ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		Visibility detailVisibility;
		public Visibility DetailVisibility {
			get => detailVisibility;
			set {
				detailVisibility = value;
				OnPropertyChanged(nameof(DetailVisibility));
			}
		}

		Visibility hasVehicles;
		public Visibility HasVehicles {
			get => hasVehicles;
			set {
				hasVehicles = value;
				OnPropertyChanged(nameof(HasVehicles));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Authenticates only when the service reports no session, so repeated calls reuse that
		/// session. The other read methods follow the same pattern.
		/// </summary>
		public async Task<OwnId> GetOwnId()
		{
			if (!ChatService.IsAuthenticated())
				await ChatService.Authenticate(authInfo.Key);

			return await ChatService.GetOwnId();
		}

		public async Task<List<ChatListEntry>> GetChats()
		{
			if (!ChatService.IsAuthenticated())
				await ChatService.Authenticate(authInfo.Key);

			return (await ChatService.GetChats())
				.Select(c => new ChatListEntry(c))
				.ToList();
		}

		public async Task<List<ChatListEntry>> GetLastActiveChats(int count)
		{
			if (!ChatService.IsAuthenticated())
				await ChatService.Authenticate(authInfo.Key);

			return (await ChatService.GetLastForeignActiveChats(count))
				.Select(c => new ChatListEntry(c))
				.ToList();
		}

		public async Task<List<ChatMessage>> GetMessagesForChat(string chatId)
		{
			if (!ChatService.IsAuthenticated())
				await ChatService.Authenticate(authInfo.Key);

			return await ChatService.GetMessagesForChat(chatId);
		}

		public async Task<List<ChatMessage>> GetLatestMessages(string chatId, int count)
		{
			if (!ChatService.IsAuthenticated())
				await ChatService.Authenticate(authInfo.Key);

			return await ChatService.GetLatestMessages(chatId, count);
		}

		public async Task<SendMessageResponse> SendMessage(string chatId, string text, AppMetaData data)
		{
			// Null metadata becomes an empty string rather than the JSON text "null".
			var newMessage = new NewChatMessage
			{
				Id = chatId,
				Message = text,
				AppMetaData = data == null ? "" : JsonConvert.SerializeObject(data)
			};

			return await ChatService.SendMessage(newMessage);
		}

		/// <summary>
		/// Setting Customer to null also collapses the detail view through its setter.
		/// </summary>
		public void Reset()
		{
			Customer = null;
			Vehicles.Clear();
		}

		public string FileType { get; set; }
		public async Task<ChatMessage> UploadFile(string file, string chatId, string message, string appMetaData)
		{
			// The MIME type is derived from the file path together with the FileType property,
			// which may be set before calling.
			var mimeType = WebSource.GetMimeType(file, FileType);
			// FileMode.Open throws if the file is missing. The file is only read, and another program
			// may keep it open for writing. The stream stays open until the awaited upload finishes and
			// is then disposed.
			using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				var content = new FileParameter(stream, file);
				return await ChatService.UploadFile(content, chatId, mimeType, message, appMetaData);
			}
		}
	}
}
