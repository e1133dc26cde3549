using ChatClient.Api;
using ChatClient.Api.Models;
using ChatClient.Client;
using Microsoft.AspNetCore.Builder;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Runs the chat service's stand-in with the shipped sample data on a free loopback port.</summary>
    public class ChatServerFixture : IAsyncLifetime
    {
        /// <summary>
        /// The tests compare against these ids, so they must match the entries in sample-data.json;
        /// DealerKey is the key the server accepts in Authenticate.
        /// </summary>
        public const string DealerKey = "dealer-key";
        public const string DealerId = "8e6acad1-5064-4a99-b711-5c6d64b0c1b2";
        public const string MaxId = "a7121888-1d60-43ed-9d0f-3eaba0fac574";
        public const string MaxChat = "6388d6d5-7050-41de-a98d-4b54f30b1948";
        public const string ErikaChat = "01ca7898-1a00-475f-adbb-a4498d4e7c12";

        WebApplication _app;

        public string Url { get; private set; }

        /// <summary>
        /// Walks up from the test's output folder until an ancestor holds
        /// stubs/ChatServer/sample-data.json, so the path works wherever the build output lands; if
        /// no ancestor has it, dir becomes null and the loop throws.
        /// </summary>
        public async Task InitializeAsync()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "ChatServer", "sample-data.json")))
            {
                dir = dir.Parent;
            }
            // Port 0 lets the operating system pick a free port, which is why Url is read from
            // _app.Urls only after StartAsync has bound it.
            _app = ChatServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", Path.Combine(dir.FullName, "stubs", "ChatServer", "sample-data.json") });
            await _app.StartAsync();
            Url = _app.Urls.First();
        }

        public async Task DisposeAsync() => await _app.StopAsync();

        /// <summary>
        /// The base address gets a trailing slash here, while A1 and A8 build their clients from
        /// Url without one.
        /// </summary>
        public async Task<ChatService> SignIn()
        {
            var service = new ChatService(Url + "/");
            await service.Authenticate(DealerKey);
            return service;
        }
    }

    public class ChatApiTests : IClassFixture<ChatServerFixture>
    {
        readonly ChatServerFixture _server;

        public ChatApiTests(ChatServerFixture server) => _server = server;

        [Fact]
        public async Task A1_SignInWithKey_WrongKeyThrowsApiException()
        {
            var service = await _server.SignIn();
            Assert.True(service.IsAuthenticated());

            // A fresh client with a wrong key must fail with an ApiException carrying HTTP status
            // 401.
            var ex = await Assert.ThrowsAsync<ApiException>(() => new ChatService(_server.Url).Authenticate("wrong"));
            Assert.Equal(401, ex.StatusCode);
        }

        [Fact]
        public async Task A2_ChatsAndLastForeignActiveChats()
        {
            var service = await _server.SignIn();

            var chats = await service.GetChats();
            // Assert.Equal on sequences also checks the order, so Max's chat must come before
            // Erika's.
            Assert.Equal(new[] { ChatServerFixture.MaxChat, ChatServerFixture.ErikaChat }, chats.Select(c => c.ChatId));
            Assert.Contains(chats[0].Users, u => u.DisplayName == "Max Mustermann");

            // With a count of 1, only Erika's chat is expected.
            var active = await service.GetLastForeignActiveChats(1);
            Assert.Equal(ChatServerFixture.ErikaChat, Assert.Single(active).ChatId);
        }

        [Fact]
        public async Task A3_MessagesWithTypedMetadata()
        {
            var service = await _server.SignIn();

            // Indexes 0, 1 and 2 follow the order of Max's messages in the sample data; each
            // message's raw metadata must come back as a different subclass.
            var messages = await service.GetMessagesForChat(ChatServerFixture.MaxChat);
            Assert.IsType<AppMetaDataCustomerInfo>(messages[0].AppMetaData);
            Assert.Equal(87000, Assert.IsType<AppMetaDataVehicleInfo>(messages[1].AppMetaData).VehicleInfo.Mileage);
            Assert.Equal("apt-1", Assert.IsType<AppMetaDataAppointment>(messages[2].AppMetaData).AppointmentId);

            var latest = await service.GetLatestMessages(ChatServerFixture.ErikaChat, 1);
            Assert.Equal("Ist mein Auto fertig?", Assert.Single(latest).Text);
        }

        [Fact]
        public async Task A4_People()
        {
            var service = await _server.SignIn();

            Assert.Equal(ChatServerFixture.DealerId, (await service.GetOwnId()).UserId);
            Assert.Equal("Max Mustermann", (await service.GetDisplayName(ChatServerFixture.MaxId)).DisplayName);
            Assert.Equal(ChatServerFixture.MaxId, Assert.Single(await service.GetForeignUsers(ChatServerFixture.MaxChat)).UserId);
        }

        [Fact]
        public async Task A5_SendMessageWithMetadata()
        {
            var service = await _server.SignIn();
            // Metadata is sent as a JSON string; the returned message must carry it parsed back
            // into the typed class.
            var rejection = Newtonsoft.Json.JsonConvert.SerializeObject(new AppMetaDataAppointmentRejection { AppointmentId = "apt-1" });

            var sent = await service.SendMessage(new NewChatMessage { Id = ChatServerFixture.MaxChat, Message = "Termin abgelehnt", AppMetaData = rejection });

            Assert.Equal("apt-1", Assert.IsType<AppMetaDataAppointmentRejection>(sent.Message.AppMetaData).AppointmentId);
            var last = Assert.Single(await service.GetLatestMessages(ChatServerFixture.MaxChat, 1));
            // Compared by id rather than text, which ties the latest message to this very send.
            Assert.Equal(sent.Message.Id, last.Id);
        }

        [Fact]
        public async Task A6_UploadFileIsServedBack()
        {
            var service = await _server.SignIn();
            var data = Encoding.UTF8.GetBytes("%PDF-1.4 test");

            var message = await service.UploadFile(new FileParameter(new MemoryStream(data), "offer.pdf"), ChatServerFixture.MaxChat,
                "application/pdf", "Angebot", "{\"type\":\"attachment\",\"name\":\"offer.pdf\"}");

            Assert.Equal(message.Attachment.Id, message.AttachmentId);
            Assert.Equal("offer.pdf", Assert.IsType<AppMetaDataAttachment>(message.AppMetaData).Name);
            // A plain HttpClient without the API key fetches the attachment's Uri and must get
            // back exactly the uploaded bytes.
            Assert.Equal(data, await new HttpClient().GetByteArrayAsync(message.Attachment.Uri));
        }

        /// <summary>
        /// The test expects HubClient to call NewMessageArrived once for each message it receives,
        /// and counts those calls.
        /// </summary>
        public class Handler
        {
            public int Calls;

            public void NewMessageArrived() => Calls++;
        }

        [Fact]
        public async Task A7_HubDeliversNewMessages()
        {
            var service = await _server.SignIn();
            var handler = new Handler();
            var hub = new HubClient { ApiKey = ChatServerFixture.DealerKey, Url = _server.Url, Handler = handler };
            // TrySetResult keeps only the first pushed JSON; later pushes are ignored instead of
            // throwing.
            var received = new TaskCompletionSource<string>();
            hub.NewMessage += (_, json) => received.TrySetResult(json);
            await hub.Start();

            await service.SendMessage(new NewChatMessage { Id = ChatServerFixture.MaxChat, Message = "live" });

            // WaitAsync bounds the wait to 10 seconds, so a missing push fails with a timeout
            // instead of hanging.
            var json = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("live", Newtonsoft.Json.JsonConvert.DeserializeObject<ChatMessage>(json).Text);
            Assert.Equal(1, handler.Calls);
            await hub.Stop();

            // A stopped hub stays stopped: what is sent afterwards reaches it no more.
            await Task.Delay(1000);
            await service.SendMessage(new NewChatMessage { Id = ChatServerFixture.MaxChat, Message = "after stop" });
            // The wait gives a late push time to arrive; Calls still being 1 shows that none did.
            await Task.Delay(1000);
            Assert.Equal(1, handler.Calls);
        }

        [Fact]
        public async Task A8_CallBeforeSignInThrows()
        {
            // ThrowsAsync<Exception> needs exactly Exception, not a subclass such as ApiException,
            // so an unsigned client must fail with a plain Exception.
            var ex = await Assert.ThrowsAsync<Exception>(() => new ChatService(_server.Url).GetChats());
            Assert.Equal("Not authenticated", ex.Message);
        }
    }

    public class ChatMessageMetadataTests
    {
        /// <summary>
        /// The "type" value picks the subclass, and an unknown type falls back to the base
        /// AppMetaData; the raw string must come back unchanged.
        /// </summary>
        [Theory]
        [InlineData("{\"type\":\"attachment\",\"action\":\"customerData\",\"name\":null}", typeof(AppMetaDataAttachment))]
        [InlineData("{\"type\":\"costEstimate\",\"offerId\":\"o1\"}", typeof(AppMetaDataOffer))]
        [InlineData("{\"type\":\"costEstimateResponse\",\"offerId\":\"o1\"}", typeof(AppMetaDataOfferResponse))]
        [InlineData("{\"type\":\"other\",\"action\":\"unknown\"}", typeof(AppMetaData))]
        public void MetadataKindPicksItsType(string json, Type expected)
        {
            // Setting AppMetaDataRaw alone is enough, since AppMetaData is read from it.
            var message = new ChatMessage { AppMetaDataRaw = json };

            Assert.IsType(expected, message.AppMetaData);
            Assert.Equal(json, message.AppMetaDataRaw);
        }

        [Fact]
        public void BadFieldsKeepDefaultsAndBlankClears()
        {
            // Without a "type" key, the action vehicleData picks AppMetaDataVehicleInfo; the empty
            // mileAge leaves Mileage at 0 while Vin is still read.
            var message = new ChatMessage { AppMetaDataRaw = "{\"action\":\"vehicleData\",\"vehicleInfo\":{\"vin\":\"V1\",\"mileAge\":\"\"}}" };
            var vehicle = ((AppMetaDataVehicleInfo)message.AppMetaData).VehicleInfo;
            Assert.Equal(("V1", 0), (vehicle.Vin, vehicle.Mileage));

            // "bald" is no date, yet the appointment id is still read.
            message.AppMetaDataRaw = "{\"action\":\"customerRequest\",\"preferedDate\":\"bald\",\"appointmentId\":\"a\"}";
            Assert.Equal("a", ((AppMetaDataAppointment)message.AppMetaData).AppointmentId);

            // A raw string of only whitespace clears the metadata to null.
            message.AppMetaDataRaw = "  ";
            Assert.Null(message.AppMetaData);
        }
    }
}
