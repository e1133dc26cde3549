using ChatClient.Api;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatClient.Api
{
    /// <summary>
    /// Wraps a SignalR hub connection and re-raises each incoming hub message as the
    /// MessageReceived event.
    /// </summary>
    public class SignalRClient
    {
        /// <summary>
        /// Fetches a token with the API key, then opens the hub. The token is fixed into the URL,
        /// so every reconnect reuses the same token.
        /// </summary>
        public async Task<HubConnection> Create(string apiKey, string chatUrl)
        {
            var jwt = await GetJwtToken(chatUrl, apiKey);
            var connectUrl = $"{chatUrl}/chatHub?access_token={jwt.Token}";
            var conn = new HubConnectionBuilder()
                .WithUrl(connectUrl)
                .WithAutomaticReconnect()
                .Build();

            // Method to listen for messages
            conn.On<string>("ReceiveMessage", (msg) =>
            {
                ReceiveMessage(msg);
            }
            );

            // The connection is started before the Closed handler is attached, so a failure during
            // this first start is not retried here.
            await conn.StartAsync();

            //On connection lost
            conn.Closed += async (error) =>
            {
                // A deliberate StopAsync closes without an error, or with a cancellation while
                // reconnecting, and stays closed. Otherwise Closed fires only after automatic
                // reconnect has given up, so this restarts the connection by hand; a restart that
                // fails is reported, as nothing else sees it.
                if (error == null || error is OperationCanceledException)
                {
                    return;
                }
                try
                {
                    await conn.StartAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Signalr restart failed: " + ex.Message);
                }
            };

            return conn;
        }

        public void ReceiveMessage(string msg)
        {
            Console.WriteLine("Signalr Received message");
            // Listeners get the raw JSON string and must parse it themselves.
            this.MessageReceived?.Invoke(this, msg);
        }

        public event EventHandler<string> MessageReceived;

        /// <summary>
        /// A new HttpClient is created for each call.
        /// </summary>
        private static async Task<JwtAuthorizationItem> GetJwtToken(string domain, string apiKey)
        {
            GeneratedService generatedService = new GeneratedService(domain, new HttpClient());
            AuthenticateModel authenticateModel = new AuthenticateModel
            {
                ApiKey = apiKey
            };

            return await generatedService.AuthenticateAsync(authenticateModel);
        }
    }
}
