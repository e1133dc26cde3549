// Stand-in for the chat service, which can't be had here: a small in-memory ASP.NET Core server
// with the HTTP API routes and the SignalR hub that ChatClient.Api calls. Users, chats and
// messages come from the JSON file named by --data; tokens live for --tokenMinutes (default 60).
using Microsoft.AspNetCore.SignalR;
using System.Text.Json;
using System.Text.Json.Serialization;

ChatServerApp.Build(args).Run();

public static class ChatServerApp
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.AddSignalR();
        var app = builder.Build();

        var store = new ChatStore(app.Configuration["data"], TimeSpan.FromMinutes(app.Configuration.GetValue("tokenMinutes", 60.0)));
        var hub = app.Services.GetRequiredService<IHubContext<ChatHub>>();

        // Every route but sign-in and the files needs an unexpired token, as a bearer header or,
        // for the hub, as the access_token query.
        app.Use(async (ctx, next) =>
        {
            var path = ctx.Request.Path;
            if (!path.StartsWithSegments("/api/v1/users/authenticate") && !path.StartsWithSegments("/files"))
            {
                var header = ctx.Request.Headers.Authorization.ToString();
                var token = header.StartsWith("Bearer ") ? header.Substring(7) : ctx.Request.Query["access_token"].ToString();
                var user = store.UserOf(token);
                if (user == null)
                {
                    ctx.Response.StatusCode = 401;
                    return;
                }
                ctx.Items["user"] = user;
            }
            await next();
        });

        app.MapPost("/api/v1/users/authenticate", (AuthRequest body) =>
        {
            var jwt = store.Authenticate(body.ApiKey);
            return jwt == null ? Results.Unauthorized() : Results.Json(jwt);
        });

        app.MapGet("/api/v1/users/getownid", (HttpContext ctx) => Results.Json(new { userId = Caller(ctx).Id }));

        app.MapGet("/api/v1/users/getdisplayname", (Guid userId) =>
        {
            var user = store.Users.FirstOrDefault(u => u.Id == userId);
            return user == null ? Results.NotFound() : Results.Json(new { displayName = user.DisplayName });
        });

        app.MapGet("/api/v1/user/chats/get", (HttpContext ctx) =>
            Results.Json(store.ChatsOf(Caller(ctx)).Select(c => store.ChatJson(c, null))));

        app.MapGet("/api/v1/user/chats/getlastforeignactivechats/{count:int}", (HttpContext ctx, int count) =>
        {
            var caller = Caller(ctx);
            return Results.Json(store.ChatsOf(caller)
                .OrderByDescending(c => store.MessagesOf(c).Where(m => m.AuthorId != caller.Id).Select(m => m.Inserted).DefaultIfEmpty(DateTime.MinValue).Max())
                .Take(count)
                .Select(c => store.ChatJson(c, null)));
        });

        app.MapGet("/api/v1/user/chats/getforeignuserswithdisplaynames/{chatId:guid}", (HttpContext ctx, Guid chatId) =>
            WithChat(ctx, chatId, chat => Results.Json(store.ChatJson(chat, Caller(ctx)).Users)));

        app.MapGet("/api/v1/user/chats/messages/get/{chatId:guid}", (HttpContext ctx, Guid chatId) =>
            WithChat(ctx, chatId, chat => Results.Json(store.MessagesOf(chat))));

        app.MapGet("/api/v1/user/chats/messages/getlast/{chatId:guid}/{count:int}", (HttpContext ctx, Guid chatId, int count) =>
            WithChat(ctx, chatId, chat => Results.Json(store.MessagesOf(chat).TakeLast(count))));

        app.MapPost("/api/v1/user/chats/messages/send", async (HttpContext ctx, SendRequest body) =>
            await WithChatAsync(ctx, body.Id, chat => Post(chat, Caller(ctx), body.Message, body.AppMetaData, null)));

        app.MapPost("/api/v1/user/chats/messages/uploadfile", async (HttpContext ctx) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files["File"];
            if (file == null || !Guid.TryParse(form["ChatId"], out var chatId) || string.IsNullOrEmpty(form["MimeType"]))
            {
                return Results.BadRequest();
            }
            using var data = new MemoryStream();
            await file.CopyToAsync(data);
            var attachment = store.KeepFile(data.ToArray(), form["MimeType"], $"{ctx.Request.Scheme}://{ctx.Request.Host}/files/");
            return await WithChatAsync(ctx, chatId, chat => Post(chat, Caller(ctx), form["Message"], form["AppMetaData"], attachment));
        }).DisableAntiforgery();

        app.MapGet("/files/{id:guid}", (Guid id) =>
        {
            var file = store.FileOf(id);
            return file == null ? Results.NotFound() : Results.File(file.Value.Data, file.Value.MimeType);
        });

        app.MapHub<ChatHub>("/chatHub");

        IResult WithChat(HttpContext ctx, Guid chatId, Func<ChatRecord, IResult> action)
        {
            var chat = store.Chats.FirstOrDefault(c => c.Id == chatId);
            if (chat == null) return Results.NotFound();
            return chat.Members.Contains(Caller(ctx).Id) ? action(chat) : Results.StatusCode(403);
        }

        async Task<IResult> WithChatAsync(HttpContext ctx, Guid chatId, Func<ChatRecord, Task<IResult>> action)
        {
            IResult refused = WithChat(ctx, chatId, _ => null);
            return refused ?? await action(store.Chats.First(c => c.Id == chatId));
        }

        // Stores the message, then hands it to every connection of every member, the sender too.
        async Task<IResult> Post(ChatRecord chat, UserRecord author, string text, string appMetaData, AttachmentJson attachment)
        {
            var message = store.Add(chat, author, text, appMetaData, attachment);
            await hub.Clients.Groups(chat.Members.Select(m => m.ToString()).ToList())
                .SendAsync("ReceiveMessage", JsonSerializer.Serialize(message, JsonSerializerOptions.Web));
            return Results.Json(new { message });
        }

        return app;
    }

    static UserRecord Caller(HttpContext ctx) => (UserRecord)ctx.Items["user"];
}

public class ChatHub : Hub
{
    public override async Task OnConnectedAsync()
    {
        var user = (UserRecord)Context.GetHttpContext().Items["user"];
        await Groups.AddToGroupAsync(Context.ConnectionId, user.Id.ToString());
    }
}

public record AuthRequest(string ApiKey);
public record SendRequest(Guid Id, string Message, string AppMetaData);
public record ChatUserJson(Guid UserId, string DisplayName);
public record ChatJson(Guid ChatId, List<ChatUserJson> Users);
public record AttachmentJson(Guid Id, string Uri, string MimeType, DateTime Inserted, DateTime Modified);
public record MessageJson(Guid Id, Guid ChatId, Guid AuthorId, string Text, string AppMetaData, Guid? AttachmentId, AttachmentJson Attachment, DateTime Inserted, DateTime Modified);

public class UserRecord
{
    public Guid Id { get; set; }
    public string DisplayName { get; set; }
    public string ApiKey { get; set; }
}

public class SeedMessage
{
    public Guid Author { get; set; }
    public string Text { get; set; }
    public string AppMetaData { get; set; }
    public DateTime Time { get; set; }
}

public class ChatRecord
{
    public Guid Id { get; set; }
    public List<Guid> Members { get; set; } = new();
    [JsonPropertyName("messages")]
    public List<SeedMessage> Seed { get; set; } = new();
    [JsonIgnore]
    public List<MessageJson> Messages { get; } = new();
}

public class SeedData
{
    public List<UserRecord> Users { get; set; } = new();
    public List<ChatRecord> Chats { get; set; } = new();
}

public class ChatStore
{
    readonly object _lock = new();
    readonly TimeSpan _tokenLifetime;
    readonly Dictionary<string, (UserRecord User, DateTime Expiration)> _tokens = new();
    readonly Dictionary<Guid, (byte[] Data, string MimeType)> _files = new();

    public List<UserRecord> Users { get; }
    public List<ChatRecord> Chats { get; }

    public ChatStore(string dataFile, TimeSpan tokenLifetime)
    {
        _tokenLifetime = tokenLifetime;
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        var data = dataFile == null ? new SeedData() : JsonSerializer.Deserialize<SeedData>(File.ReadAllText(dataFile), options);
        Users = data.Users;
        Chats = data.Chats;
        foreach (var chat in Chats)
        {
            foreach (var seed in chat.Seed)
            {
                chat.Messages.Add(new MessageJson(Guid.NewGuid(), chat.Id, seed.Author, seed.Text, seed.AppMetaData, null, null, seed.Time, seed.Time));
            }
        }
    }

    public object Authenticate(string apiKey)
    {
        var user = Users.FirstOrDefault(u => apiKey != null && u.ApiKey == apiKey);
        if (user == null) return null;
        var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        var expiration = DateTime.Now + _tokenLifetime;
        lock (_lock) _tokens[token] = (user, expiration);
        return new { token, expiration };
    }

    public UserRecord UserOf(string token)
    {
        lock (_lock)
        {
            return token != null && _tokens.TryGetValue(token, out var entry) && DateTime.Now < entry.Expiration ? entry.User : null;
        }
    }

    public IEnumerable<ChatRecord> ChatsOf(UserRecord user) => Chats.Where(c => c.Members.Contains(user.Id));

    /// <summary>The chat with its members, leaving out the one given.</summary>
    public ChatJson ChatJson(ChatRecord chat, UserRecord except) => new(chat.Id, chat.Members
        .Where(id => id != except?.Id)
        .Select(id => new ChatUserJson(id, Users.FirstOrDefault(u => u.Id == id)?.DisplayName))
        .ToList());

    public List<MessageJson> MessagesOf(ChatRecord chat)
    {
        lock (_lock) return chat.Messages.ToList();
    }

    public MessageJson Add(ChatRecord chat, UserRecord author, string text, string appMetaData, AttachmentJson attachment)
    {
        var now = DateTime.Now;
        var message = new MessageJson(Guid.NewGuid(), chat.Id, author.Id, text, appMetaData, attachment?.Id, attachment, now, now);
        lock (_lock) chat.Messages.Add(message);
        return message;
    }

    public AttachmentJson KeepFile(byte[] data, string mimeType, string baseUri)
    {
        var id = Guid.NewGuid();
        lock (_lock) _files[id] = (data, mimeType);
        return new AttachmentJson(id, baseUri + id, mimeType, DateTime.Now, DateTime.Now);
    }

    public (byte[] Data, string MimeType)? FileOf(Guid id)
    {
        lock (_lock) return _files.TryGetValue(id, out var file) ? file : null;
    }
}
