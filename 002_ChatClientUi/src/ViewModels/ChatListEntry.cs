using ChatClient.Api.Models;
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ChatClient.Ui.ViewModels
{
	/// <summary>
	/// One chat in the chat list, with its last message and whether it has unread messages.
	/// </summary>
	public class ChatListEntry : INotifyPropertyChanged
	{
		public string ChatId { get; }
		public ChatUser[] Users { get; }

		public ChatListEntry(Chat chat)
		{
			ChatId = chat.ChatId;
			Users = chat.Users;
		}

		string lastMessageText;
		public string LastMessageText {
			get => lastMessageText;
			set => Set(ref lastMessageText, value);
		}

		DateTime lastMessageDateTime;
		public DateTime LastMessageDateTime {
			get => lastMessageDateTime;
			set => Set(ref lastMessageDateTime, value);
		}

		bool unread;
		public bool Unread {
			get => unread;
			set => Set(ref unread, value);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// Sorts the chat list by its last message, newest first.
	/// </summary>
	public class ChatListEntryComparer : IComparer
	{
		public int Compare(object x, object y) => ((ChatListEntry)y).LastMessageDateTime.CompareTo(((ChatListEntry)x).LastMessageDateTime);
	}
}
