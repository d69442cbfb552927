// Stand-in for the note server the client talks to, which can't be had here: routes and start-up.
using System.Text.Encodings.Web;
using NoteServer;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory,
});
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
});
builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = 256L * 1024 * 1024);
var app = builder.Build();
var config = app.Configuration;

// The newest client version and its installer, from the Upgrade settings.
var latest = Normalize(Version.Parse(config["Upgrade:Version"] ?? "1.0.0.0"));
var minimum = Normalize(Version.Parse(config["Upgrade:MinimumVersion"] is { Length: > 0 } m ? m : "0.0.0.0"));
var installer = new FileInfo(config["Upgrade:InstallerPath"] is { Length: > 0 } path
    ? Path.GetFullPath(path, app.Environment.ContentRootPath)
    : typeof(Store).Assembly.Location);
if (!installer.Exists)
{
    Console.Error.WriteLine($"Upgrade:InstallerPath {installer.FullName} does not exist.");
    return 1;
}

var store = new Store(config.GetValue("Account:TotalSpace", 1L << 30), TimeSpan.FromDays(config.GetValue("Account:TokenDays", 30.0)));

// Plain routes
app.MapPost("/login", Open(store.Login));
app.MapPost("/register", Open(store.Register));
app.MapPost("/resetPwd", Open(store.ResetPassword));
app.MapPost("/vcode", Open(p => store.IssueCode(p, false)));
app.MapPost("/vcode/mail", Open(p => store.IssueCode(p, true)));
app.MapPost("/ubc/thirdlogin", Open(store.ThirdLogin));
app.MapPost("/ubc/thirdbind", Open(store.ThirdBind));
app.MapPut("/users/pswd", Auth(store.ChangePassword));
app.MapPut("/users/info", Auth(store.ChangeUserInfo));
app.MapGet("/v7.users.info", Auth(store.UserInfo));
app.MapGet("/v7.users.upgrade", Auth(Upgrade));
app.MapGet("/api/folders", Auth(store.Folders));
app.MapPost("/notes/folder", Auth(store.CreateFolder));
app.MapPut("/notes/folder", Auth(store.RenameFolder));
app.MapPost("/move", Auth(store.MoveFolder));
app.MapGet("/api/note", Auth(store.NoteDetail));
app.MapPut("/notes/change_note", Auth(store.ChangeNote));
app.MapGet("/api/notes", Auth(store.Notes));
app.MapGet("/v7.notes.trash", Auth(store.Trash));
app.MapDelete("/v7.notes.trash/clear", Auth(store.ClearTrash));
app.MapGet("/v8.notes.getTagList", Auth(store.TagList));

// Hidden routes, as the client sends them
app.MapGet(Hidden.GetAllFolderListRoute, Auth(store.AllFolders));
app.MapGet(Hidden.GetAllNoteIdListRoute, Auth(store.NoteIds));
app.MapPost(Hidden.CreateNoteRoute, Auth(store.CreateNote));
app.MapDelete(Hidden.DeleteNoteRoute, Auth(store.DeleteNote));
app.MapDelete(Hidden.DeleteTrashRoute, Auth(store.PurgeNote));
app.MapDelete(Hidden.DeleteFolderRoute, Auth(store.DeleteFolder));
app.MapPost(Hidden.CreateTagRoute, Auth(store.CreateTag));
app.MapPut(Hidden.CreateTagRoute, Auth(store.RenameTag));
app.MapDelete(Hidden.CreateTagRoute, Auth(store.DeleteTag));
app.MapPost(Hidden.FeedbackRoute, Auth(store.AddFeedback));

// Attachments
app.MapPost("/api/files", Open(store.Upload));
app.MapGet("/api/files/{id}", Open(store.Download));

// The installer that the upgrade reply's url points at (DownloadNewVersionService sends no token).
app.MapGet("/download/installer", () => Results.File(installer.FullName, "application/octet-stream", installer.Name));
app.MapFallback(() => Results.Json(Store.Fail(404, "接口不存在"), statusCode: 404));

app.Run();
return 0;

// Parameters in, reply out: JSON with HTTP 200, or a result of its own. One lock, the store itself,
// is held around every use of the store.
RequestDelegate Open(Func<P, object> answer) => async context =>
{
    object reply = Store.Fail(400, "请求格式错误");
    try
    {
        var p = await P.FromAsync(context.Request);
        lock (store)
        {
            reply = answer(p);
        }
    }
    catch (InvalidDataException)
    {
    }
    await (reply is IResult result ? result.ExecuteAsync(context) : context.Response.WriteAsJsonAsync(reply));
};

// A request that needs login: access_token is checked first.
RequestDelegate Auth(Func<long, P, object> answer) =>
    Open(p => store.Authorize(p["access_token"], out var uid) ?? answer(uid, p));

// GET /v7.users.upgrade: the client's version is client_version, else the User-Agent's first field.
object Upgrade(long uid, P p)
{
    var request = p.Request;
    var sent = p["client_version"] ?? request.Headers.UserAgent.ToString().Split(';')[0].Trim();
    var origin = $"{request.Scheme}://{request.Host}";
    installer.Refresh();
    return new
    {
        code = 0,
        msg = "ok",
        needs_upgrade = Version.TryParse(sent, out var client) && Normalize(client) < latest ? 1 : 0,
        below_client_version = minimum.ToString(),
        data = new
        {
            content = config["Upgrade:Content"] ?? "",
            url = origin + "/download/installer",
            version = latest.ToString(),
            update_at = config["Upgrade:UpdateAt"] is { Length: > 0 } at ? at : Store.D(installer.LastWriteTime),
            host = origin,
            size = installer.Length,
        },
    };
}

static Version Normalize(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
