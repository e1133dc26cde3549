using ChatClient.Api.Models;

namespace ChatClient.Ui.ViewModels
{
	/// <summary>
	/// Base of every message model. A message with no DataTemplate of its own is shown as its text.
	/// </summary>
	public class ChatMessageModel
	{
		public ChatMessage ChatMessage { get; }

		public ChatMessageModel(ChatMessage message, OwnId ownId)
		{
			ChatMessage = message;
		}

		public override string ToString() => ChatMessage.Text;
	}
}
