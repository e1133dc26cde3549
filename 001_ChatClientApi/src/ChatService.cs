/*
 * Calls a chat REST API on behalf of one API key. Authenticate trades the key for a JWT through
 * GeneratedService, stores it and sets it as the Bearer header on the shared HttpClient. Each
 * fetch or send method then checks IsAuthenticated and builds a URL from the trimmed domain. It
 * sends the request, throws on a non-success status and turns the JSON body into model objects
 * with Newtonsoft. Authenticate must therefore succeed before any of these calls; once the token's
 * Expiration passes they throw until Authenticate is called again.
 */
using ChatClient.Api.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ChatClient.Api
{
    public class ChatService
    {
        private readonly HttpClient _client;
        private readonly string _domain;
        /// <summary>
        /// Null until Authenticate succeeds; IsAuthenticated reads both its presence and its
        /// Expiration.
        /// </summary>
        private JwtAuthorizationItem _jwt;

        private readonly GeneratedService _svc;

        public ChatService(string domain)
        {
            _client = new HttpClient();
            _domain = domain.TrimEnd('/');
            // The generated service gets the same HttpClient instance whose DefaultRequestHeaders
            // Authenticate changes later.
            _svc = new GeneratedService(domain, _client);
        }

        public GeneratedService BaseApi => _svc;

        /// <summary>
        /// Returns true on success; a failed authentication surfaces as the rethrown ApiException,
        /// so the method never returns false.
        /// </summary>
        public async Task<bool> Authenticate(string apiKey)
        {
            AuthenticateModel authReq = new AuthenticateModel { ApiKey = apiKey };
            try
            {
                _jwt = await _svc.AuthenticateAsync(authReq);
                // Setting the header on DefaultRequestHeaders makes every later request sent
                // through _client carry the token, including the ones built by hand below.
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _jwt.Token);
                return true;
            }
            catch (ApiException)
            {
                throw;
            }
        }

        /// <summary>
        /// The token counts as expired at the exact instant of Expiration: with Expiration 10:00:00
        /// and DateTime.Now also 10:00:00 the result is false.
        /// </summary>
        public bool IsAuthenticated()
        {
            if (this._jwt == null || DateTime.Now >= this._jwt.Expiration)
            {
                return false;
            }

            return true;
        }

        public async Task<List<Chat>> GetChats()
        {
            // The check runs before any network call; an unauthenticated or expired state throws a
            // plain Exception rather than sending a request that would fail.
            if (!this.IsAuthenticated())
            {
                throw new Exception("Not authenticated");
            }

            // An error status throws HttpRequestException before the body is read as a chat list.
            string request = _domain + "/api/v1/user/chats/get";
            try
            {
                var response = await _client.GetAsync(request);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<Chat>>(content);
            }
            catch (ApiException)
            {
                throw;
            }
        }

        public async Task<List<ChatMessage>> GetMessagesForChat(string chatId)
        {
            if (!this.IsAuthenticated())
            {
                throw new Exception("Not authenticated");
            }

            // chatId is concatenated as given, with no URL escaping, so it must already be a valid
            // path segment.
            string request = _domain + "/api/v1/user/chats/messages/get/" + chatId;
            try
            {
                var response = await _client.GetAsync(request);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<ChatMessage>>(content);
            }
            catch (ApiException)
            {
                throw;
            }
        }

        public async Task<List<ChatMessage>> GetLatestMessages(string chatId, int count)
        {
            if (!this.IsAuthenticated())
            {
                throw new Exception("Not authenticated");
            }

            // For chatId "abc" and count 20 the URL is
            // {domain}/api/v1/user/chats/messages/getlast/abc/20.
            string request = $"{_domain}/api/v1/user/chats/messages/getlast/{chatId}/{count}";
            try
            {
                var response = await _client.GetAsync(request);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<ChatMessage>>(content);
            }
            catch (ApiException)
            {
                throw;
            }
        }

        public async Task<List<ChatUser>> GetForeignUsers(string chatId)
        {
            if (!this.IsAuthenticated())
            {
                throw new Exception("Not authenticated");
            }

            string request = _domain + "/api/v1/user/chats/getforeignuserswithdisplaynames/" + chatId;
            try
            {
                var response = await _client.GetAsync(request);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<ChatUser>>(content);
            }
            catch (ApiException)
            {
                throw;
            }
        }

        public async Task<List<Chat>> GetLastForeignActiveChats(int count)
        {
            if (!this.IsAuthenticated())
            {
                throw new Exception("Not authenticated");
            }

            // count goes straight into the path, so any int, including zero or a negative number,
            // is sent unchanged and left to the server.
            string request = $"{_domain}/api/v1/user/chats/getlastforeignactivechats/{count}";
            try
            {
                var response = await _client.GetAsync(request);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<Chat>>(content);
            }
            catch (ApiException)
            {
                throw;
            }
        }

        public async Task<OwnId> GetOwnId()
        {
            if (!this.IsAuthenticated())
            {
                throw new Exception("Not authenticated");
            }

            string request = _domain + "/api/v1/users/getownid";
            try
            {
                var response = await _client.GetAsync(request);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<OwnId>(content);
            }
            catch (ApiException)
            {
                throw;
            }
        }

        public async Task<DisplayNameModel> GetDisplayName(string id)
        {
            if (!this.IsAuthenticated())
            {
                throw new Exception("Not authenticated");
            }

            // The user id is passed as a query-string value and is not URL-encoded here.
            string request = $"{_domain}/api/v1/users/getdisplayname?userId={id}";
            try
            {
                var response = await _client.GetAsync(request);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<DisplayNameModel>(content);
            }
            catch (ApiException)
            {
                throw;
            }
        }

        public async Task<SendMessageResponse> SendMessage(NewChatMessage message)
        {
            if (!this.IsAuthenticated())
            {
                throw new Exception("Not authenticated");
            }

            string request = _domain + "/api/v1/user/chats/messages/send";
            try
            {
                // The message is serialized with Newtonsoft's default settings and sent as a UTF-8
                // application/json body.
                StringContent jsonPayload = new StringContent(JsonConvert.SerializeObject(message), Encoding.UTF8, "application/json");
                var response = await this._client.PostAsync(request, jsonPayload);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<SendMessageResponse>(content);
            }
            catch (ApiException)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts a file as multipart form data together with its chat, MIME type and optional text.
        /// It returns the ChatMessage contained in the server's SendMessageResponse.
        /// </summary>
        public async Task<ChatMessage> UploadFile(FileParameter file, string chatId, string mimeType, string message, string appMetaData)
        {
            if (!this.IsAuthenticated())
            {
                throw new Exception("Not authenticated");
            }

            string request = _domain + "/api/v1/user/chats/messages/uploadfile";
            try
            {
                // Disposing the request message also disposes its multipart content, and with it
                // the StreamContent wrapping file.Data, so the caller's stream is closed once the
                // upload finishes.
                using (var request_ = new HttpRequestMessage())
                {

                    // A fresh GUID boundary is used. The default Content-Type header is replaced
                    // without validation so that the boundary appears unquoted in the header.
                    string boundary = System.Guid.NewGuid().ToString();
                    var content = new MultipartFormDataContent(boundary);
                    content.Headers.Remove("Content-Type");
                    content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
                    {
                        // file, chatId and mimeType are required and throw ArgumentNullException
                        // before anything is sent. Message and AppMetaData are optional and are
                        // simply left out of the form when null.
                        if (file == null)
                            throw new System.ArgumentNullException("file");

                        var content_File = new StreamContent(file.Data);
                        if (!string.IsNullOrEmpty(file.ContentType))
                            content_File.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(file.ContentType);

                        // A null FileName falls back to the literal part file name "File".
                        content.Add(content_File, "File", file.FileName ?? "File");
                    }
                    {
                        if (chatId == null)
                            throw new System.ArgumentNullException("chatId");
                        var content_ChatId = new StringContent(chatId);
                        content.Add(content_ChatId, "ChatId");
                    }
                    if (message != null)
                    {
                        var content_Message = new StringContent(message);
                        content.Add(content_Message, "Message");
                    }

                    if (appMetaData != null)
                    {
                        var content_AppMetaData = new StringContent(appMetaData);
                        content.Add(content_AppMetaData, "AppMetaData");
                    }
                    {
                        if (mimeType == null)
                            throw new System.ArgumentNullException("mimeType");
                        var content_MimeType = new StringContent(mimeType);
                        content.Add(content_MimeType, "MimeType");
                    }

                    request_.Content = content;
                    request_.Method = new HttpMethod("POST");
                    // RelativeOrAbsolute accepts the string as given; with an absolute domain the
                    // result is an absolute URI, so the HttpClient's BaseAddress is not needed.
                    request_.RequestUri = new System.Uri(request, System.UriKind.RelativeOrAbsolute);

                    // The request goes through the shared _client, so it carries the Bearer header
                    // set by Authenticate.
                    var response = await _client.SendAsync(request_);
                    response.EnsureSuccessStatusCode();
                    var content2 = await response.Content.ReadAsStringAsync();

                    var reply = JsonConvert.DeserializeObject<SendMessageResponse>(content2);
                    // Only the inner Message is returned; an error status has thrown above, and a
                    // successful reply without a body makes this line throw NullReferenceException.
                    return reply.Message;
                }
            }
            catch (Exception)
            {
                // Every exception, including the ArgumentNullException thrown for missing fields
                // above, propagates unchanged to the caller.
                throw;
            }
        }
    }
}
