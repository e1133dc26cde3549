using ChatClient.Ui;
using System;
using System.Windows;

namespace ChatControlHost
{
	/// <summary>
	/// Hosts a ChatControl in a window, as the dealer-management program does.
	/// Usage: ChatControlHost.exe &lt;url&gt; &lt;apiKey&gt;
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			var chat = new ChatControl { ChatUrl = args[0], Key = args[1], Handler = new DmsHandler() };
			var window = new Window { Title = "Chat", Width = 1100, Height = 700, Content = chat };
			window.Loaded += (sender, e) => chat.Load();
			new Application().Run(window);
		}
	}
}
