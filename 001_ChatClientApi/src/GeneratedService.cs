/*
 * Sends the chat API's sign-in call and turns its answer into typed results. AuthenticateAsync
 * serializes the AuthenticateModel to JSON with Newtonsoft and posts it to the base URL plus
 * "/api/v1/users/authenticate" through the HttpClient given to the constructor. It reads the whole
 * body as text before looking at the status. A status outside 2xx becomes an ApiException that
 * keeps the numeric code and that text; otherwise the text is deserialized into a
 * JwtAuthorizationItem. FileParameter only bundles a stream, a file name and an optional content
 * type.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ChatClient.Api
{
    /// <summary>
    /// Typed client of the chat API's sign-in call; it shares the HttpClient it is given.
    /// </summary>
    public class GeneratedService
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public GeneratedService(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl.TrimEnd('/');
            _httpClient = httpClient;
        }

        public async Task<JwtAuthorizationItem> AuthenticateAsync(AuthenticateModel body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(_baseUrl + "/api/v1/users/authenticate", content);
            // The body is read first so that a failure can still carry it in the exception.
            var responseText = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                // For example, a 401 reply gives the message "...expected (401)." with StatusCode
                // 401.
                throw new ApiException("The HTTP status code of the response was not expected (" + (int)response.StatusCode + ").", (int)response.StatusCode, responseText);
            }

            return JsonConvert.DeserializeObject<JwtAuthorizationItem>(responseText);
        }
    }

    public class AuthenticateModel
    {
        /// <summary>
        /// The key goes out under the lower-case JSON name "apiKey".
        /// </summary>
        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }
    }

    public class JwtAuthorizationItem
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("expiration")]
        public DateTime Expiration { get; set; }
    }

    public class ApiException : Exception
    {
        public int StatusCode { get; }

        public string Response { get; }

        public ApiException(string message, int statusCode, string response) : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    public class FileParameter
    {
        public FileParameter(Stream data, string fileName, string contentType = null)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public Stream Data { get; }

        public string FileName { get; }

        public string ContentType { get; }
    }
}
