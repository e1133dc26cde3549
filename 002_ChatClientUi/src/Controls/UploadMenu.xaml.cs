using System;
using System.Windows;
using System.Windows.Controls;

namespace ChatClient.Ui.Controls
{
	public class ULClickEventArgs : EventArgs
	{
		/// <summary>
		/// The clicked button: Pdf, Image, Audio or Video.
		/// </summary>
		public string ButtonName { get; set; }
	}

	/// <summary>
	/// The + menu: one button for each kind of file to upload.
	/// </summary>
	public partial class UploadMenu
	{
		public event EventHandler<ULClickEventArgs> ShowUploadDialog;

		public UploadMenu()
		{
			InitializeComponent();
		}

		private void ButtonClick(object sender, RoutedEventArgs e)
		{
			ShowUploadDialog?.Invoke(this, new ULClickEventArgs { ButtonName = ((Button)sender).Name });
		}
	}
}
