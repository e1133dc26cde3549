/*
 * Holds a URL and key pair, fixed at construction.
 */
namespace ChatClient.Ui.Utils
{
	public class AuthInfo
	{
		public string Url { get; }
		public string Key { get; }

		public AuthInfo(string url, string key)
		{
			Url = url;
			Key = key;
		}
	}
}
