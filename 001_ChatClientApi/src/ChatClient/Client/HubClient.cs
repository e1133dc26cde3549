/*
 * Connects to a chat hub and relays incoming messages. Start builds a SignalRClient, attaches
 * OnMessageReceived to its MessageReceived event and keeps the HubConnection that Create returns.
 * Each message first reaches the optional Handler object and then the NewMessage subscribers. Stop
 * stops that stored connection.
 */
using ChatClient.Api;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Threading.Tasks;

namespace ChatClient.Client
{
    public class HubClient
    {
        private HubConnection _conn;

        public string ApiKey { get; set; }
        public string Url { get; set; }

        public object Handler { get; set; }

        public async Task Start()
        {
            SignalRClient cli = new SignalRClient();

            // The handler is attached before Create is awaited, so it is in place by the time a
            // connection object exists.
            cli.MessageReceived += OnMessageReceived;

            this._conn = await cli.Create(this.ApiKey, this.Url);
        }

        public void Start2()
        {
            Start();
        }

        public event EventHandler<string> NewMessage;

        public void OnMessageReceived(object sender, string msg)
        {
            // Handler is called through dynamic binding, so any object with a public parameterless
            // NewMessageArrived works; a Handler without that method throws at runtime, before
            // NewMessage is raised.
            if (this.Handler != null)
            {
                ((dynamic)this.Handler).NewMessageArrived();
            }
            if (this.NewMessage != null)
            {
                this.NewMessage(this, msg);
            }
        }

        public async Task Stop()
        {
            // _conn is null until Create returns, and stays null if Start failed; Stop then has
            // nothing to stop.
            if (this._conn != null)
            {
                await this._conn.StopAsync();
            }
        }
    }
}
