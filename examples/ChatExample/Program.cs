/*
 * Exercises the chat client against a server given on the command line. It signs in with the key,
 * prints the own id and display name, then lists each chat with its foreign users and last message
 * and dumps the first chat's messages. It then starts a hub connection that prints each pushed
 * message. The optional third argument is sent as text and the optional fourth is uploaded as a
 * file, both into the first chat. Finally it waits three seconds, stops the hub and prints the
 * handler's Count. It exits with 1 when fewer than two arguments are given and 0 at the end.
 */
using ChatClient.Api;
using ChatClient.Api.Models;
using ChatClient.Client;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

// Usage: ChatExample <url> <apiKey> [text] [file]
if (args.Length < 2)
{
    Console.WriteLine("usage: ChatExample <url> <apiKey> [text] [file]");
    return 1;
}

string url = args[0], apiKey = args[1];
var service = new ChatService(url);
await service.Authenticate(apiKey);
Console.WriteLine($"Signed in: {service.IsAuthenticated()}");

var ownId = await service.GetOwnId();
Console.WriteLine($"Own id: {ownId.UserId}, display name: {(await service.GetDisplayName(ownId.UserId)).DisplayName}");

var chats = await service.GetChats();
foreach (var chat in chats)
{
    var foreign = await service.GetForeignUsers(chat.ChatId);
    var last = (await service.GetLatestMessages(chat.ChatId, 1)).LastOrDefault();
    Console.WriteLine($"Chat {chat.ChatId} with {string.Join(", ", foreign.Select(u => u.DisplayName))}: last message \"{last?.Text}\"");
}

// First throws when the user has no chats, so everything below needs at least one chat.
var firstChat = chats.First().ChatId;
Console.WriteLine($"Messages of chat {firstChat}:");
foreach (var message in await service.GetMessagesForChat(firstChat))
{
    Console.WriteLine($"  {message.Inserted:g} {message.Text} [{message.AppMetaData?.GetType().Name ?? "no metadata"}]");
}

var active = await service.GetLastForeignActiveChats(1);
Console.WriteLine($"Last foreign-active chat: {string.Join(", ", active.Select(c => c.ChatId))}");

var handler = new Handler();
var hub = new HubClient { ApiKey = apiKey, Url = url, Handler = handler };
hub.NewMessage += (sender, json) =>
{
    var message = JsonConvert.DeserializeObject<ChatMessage>(json);
    Console.WriteLine($"Received: {message.Text} [{message.AppMetaData?.GetType().Name ?? "no metadata"}] {message.Attachment?.Uri}");
};
await hub.Start();

if (args.Length > 2)
{
    var sent = await service.SendMessage(new NewChatMessage { Id = firstChat, Message = args[2] });
    Console.WriteLine($"Sent message {sent.Message.Id}");
}

if (args.Length > 3)
{
    // The attachment metadata is serialized with Newtonsoft and passed to the upload as its
    // AppMetaData text.
    var attachment = new AppMetaDataAttachment { Name = Path.GetFileName(args[3]), Category = "Other", Date = DateTime.Now };
    attachment.MetaDataType = "attachment";
    using (var stream = File.OpenRead(args[3]))
    {
        var uploaded = await service.UploadFile(new FileParameter(stream, Path.GetFileName(args[3])), firstChat,
            "application/octet-stream", "Datei", JsonConvert.SerializeObject(attachment));
        Console.WriteLine($"Uploaded {uploaded.Attachment.Uri}");
    }
}

// The pause leaves time for messages pushed after the send and upload to arrive before the hub
// stops.
await Task.Delay(TimeSpan.FromSeconds(3));
await hub.Stop();
Console.WriteLine($"Handler was told of {handler.Count} new message(s)");
return 0;

public class Handler
{
    /// <summary>
    /// Count grows only through NewMessageArrived and is read once, at the end.
    /// </summary>
    public int Count;

    public void NewMessageArrived() => Count++;
}
