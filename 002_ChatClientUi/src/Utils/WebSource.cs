using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;

namespace ChatClient.Ui.Utils
{
	public static class WebSource
	{
		/// <summary>
		/// Downloads the file at uri into the temp folder under the given name and returns its path.
		/// </summary>
		public static async Task<string> SaveToTemp(string uri, string name)
		{
			var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(name));
			using (var client = new HttpClient())
			{
				File.WriteAllBytes(path, await client.GetByteArrayAsync(uri));
			}
			return path;
		}

		/// <summary>
		/// The MIME type that the file's extension stands for; the extension alone decides, whichever
		/// upload button (fileType) chose the file.
		/// </summary>
		public static string GetMimeType(string file, string fileType) => MimeMapping.GetMimeMapping(file);

		/// <summary>
		/// Whether Windows counts the file's type as one that can run code, such as a program, a script
		/// or a shortcut. Windows drops trailing dots and spaces from a file name, so they hide no
		/// extension.
		/// </summary>
		public static bool IsDangerous(string file) => AssocIsDangerous(Path.GetExtension(file.TrimEnd('.', ' ')));

		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool AssocIsDangerous(string pszAssoc);
	}
}
