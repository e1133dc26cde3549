using ChatClient.Ui.ViewModels;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace ChatClient.Ui.Controls
{
	public class CloseDialogEventArgs : EventArgs
	{
		/// <summary>
		/// True when the user chose to send the upload, false when cancelled.
		/// </summary>
		public bool SendUpload { get; set; }
	}

	/// <summary>
	/// Lets the user pick a file and describe it. Send and Cancel raise CloseDialog; the dialog then
	/// starts again from a fresh context.
	/// </summary>
	public partial class UploadDialog
	{
		public event EventHandler<CloseDialogEventArgs> CloseDialog;

		public UploadContext Context { get; private set; }

		public UploadDialog()
		{
			InitializeComponent();
			Reset();
		}

		/// <summary>
		/// Shows or hides the choice of the vehicle.
		/// </summary>
		public void SetOrderMode(Visibility visibility)
		{
			VehicleChoice.Visibility = visibility;
		}

		private void Reset()
		{
			Context = new UploadContext();
			DataContext = Context;
		}

		private void ChooseFile(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog { Filter = Filter(Context.FileType) };
			if (dialog.ShowDialog() == true)
			{
				Context.DocumentFile = dialog.FileName;
				if (string.IsNullOrWhiteSpace(Context.DocumentName))
				{
					Context.DocumentName = Path.GetFileName(dialog.FileName);
				}
			}
		}

		private static string Filter(string fileType)
		{
			switch (fileType)
			{
				case "Image": return "Bilder|*.jpg;*.jpeg;*.png;*.gif;*.bmp";
				case "Audio": return "Audio|*.mp3;*.wav;*.m4a;*.ogg";
				case "Video": return "Video|*.mp4;*.avi;*.mov;*.wmv";
				default: return "PDF|*.pdf";
			}
		}

		private void Send(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(Context.DocumentFile))
			{
				return;
			}
			Close(true);
		}

		private void Cancel(object sender, RoutedEventArgs e)
		{
			Close(false);
		}

		private void Close(bool sendUpload)
		{
			CloseDialog?.Invoke(this, new CloseDialogEventArgs { SendUpload = sendUpload });
			Reset();
		}
	}
}
