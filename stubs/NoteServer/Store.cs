// Stand-in for the note server the client talks to, which can't be had here: its data, held in memory.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace NoteServer;

// Hidden routes and keys (Encrypt.Decrypt returns them unchanged), exactly as the client sends
// them, named after its item classes and properties.
static class Hidden
{
    public const string GetAllFolderListRoute = "/jvl37SBRQT0ZLR5e46Svug==";
    public const string GetAllNoteIdListRoute = "/1ndAMaD9G/oiZ8WU1zal4Q==";
    public const string CreateNoteRoute = "/2dMhJH5wG3eO0sh/MfBiaw==";
    public const string DeleteNoteRoute = CreateNoteRoute;
    public const string DeleteTrashRoute = "/2dMhJH5wG3dKH7URw7hC/Q==";
    public const string DeleteFolderRoute = "/2dMhJH5wG3fBPEee4vCo+Q==";
    public const string CreateTagRoute = "/2dMhJH5wG3f8/GC7hWvXwQ==";
    public const string FeedbackRoute = "/2dMhJH5wG3eL8ZKv/G9Ahg==";

    public const string CreateNoteTitleKey = "2dMhJH5wG3f8cBT+y5R6kA==";
    public const string CreateNoteContentKey = "2dMhJH5wG3fwoWRjcP2BIQ==";
    public const string CreateNoteTagsKey = "2dMhJH5wG3fBbILv+E+FrA==";
    public const string CreateNoteFolderIdKey = "2dMhJH5wG3fdagGQ/KlX1g==";
    public const string CreateNoteLongitudeKey = "2dMhJH5wG3eO0sh/MfDbEA==";
    public const string CreateNoteLatitudeKey = "2dMhJH5wG3eeJ1hB5H/ffw==";
    public const string CreateNoteAddressKey = "2dMhJH5wG3cTcl9uMLELtw==";
    public const string CreateNoteRadiusKey = "2dMhJH5wG3eQ0FTi782hnw==";
    public const string DeleteNoteNoteIdKey = "2dMhJH5wG3euF94/g8PPCA==";
    public const string DeleteTrashNoteIdKey = DeleteNoteNoteIdKey;
    public const string DeleteFolderFolderIdKey = CreateNoteFolderIdKey;
    public const string CreateTagNameKey = CreateNoteTitleKey;
    public const string ChangeTagTagIdKey = "2dMhJH5wG3eUI4M3IDUE8A==";
    public const string FeedbackPicIdKey = "2dMhJH5wG3dZB037HtyAbw==";
    public const string FeedbackContentKey = CreateNoteContentKey;
    public const string FeedbackScoreKey = "2dMhJH5wG3ebjTCO9mx1Ew==";
    public const string FeedbackEmailKey = "2dMhJH5wG3ciVfomtu9Zug==";
}

// A request's parameters (query, then form body), keys compared exactly; empty reads as missing.
sealed class P
{
    private readonly Dictionary<string, string> values = new(StringComparer.Ordinal);

    private P(HttpRequest request)
    {
        Request = request;
    }

    public HttpRequest Request { get; }

    // The multipart part named "file", if any.
    public (string Name, string Type, byte[] Bytes)? File { get; private set; }

    public string? this[string key] => values.TryGetValue(key, out var v) && v.Length > 0 ? v : null;

    public long? Long(string key) =>
        long.TryParse(this[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : null;

    public static async Task<P> FromAsync(HttpRequest request)
    {
        var p = new P(request);
        foreach (var pair in request.Query)
        {
            p.values[pair.Key] = pair.Value.ToString();
        }
        foreach (var pair in request.RouteValues)
        {
            p.values[pair.Key] = pair.Value?.ToString() ?? "";
        }
        if (!HttpMethods.IsGet(request.Method) && request.HasFormContentType)
        {
            var form = await request.ReadFormAsync();
            foreach (var pair in form)
            {
                p.values[pair.Key] = pair.Value.ToString();
            }
            if (form.Files.GetFile("file") is { } file)
            {
                using var buffer = new MemoryStream();
                await file.CopyToAsync(buffer);
                p.File = (Path.GetFileName(file.FileName), file.ContentType ?? "application/octet-stream", buffer.ToArray());
            }
        }
        return p;
    }
}

sealed class User
{
    public long Id, DefaultFolder;
    public string Phone = "", Email = "", Nickname = "";
    public byte[]? Salt, Hash;
}

sealed class Folder
{
    public long Id, UserId, ParentId;
    public int Deep;
    public string Name = "";
    public DateTime CreateAt, UpdateAt;
}

sealed class Note
{
    public long Id, UserId, FolderId;
    public string Title = "", Content = "", Summary = "", Digest = "";
    public DateTime CreateAt, UpdateAt, AcceptAt;
    public int AccessTimes;
    public bool Trash;
    public List<long> TagIds = new(), AttachIds = new();
    public Dictionary<string, string> Place = new();
}

sealed class Tag
{
    public long Id, UserId;
    public string Name = "";
}

sealed class StoredFile
{
    public long Id, UserId;
    public string Name = "", Md5 = "", ContentType = "";
    public byte[] Bytes = [];
}

sealed class Code
{
    public string Value = "";
    public DateTime ExpireUtc;
}

sealed record Session(long UserId, DateTime ExpireUtc);

sealed record Binding(long UserId, string? Name, string? AccessToken, string? RefreshToken);

sealed record Feedback(long UserId, string Content, string? Score, string? Email, long? PicId, DateTime At);

// All the data. Program holds one lock (the store) around every call. Each public method answers
// one request with what the client's result model reads, or Fail(code, msg).
sealed class Store(long totalSpace, TimeSpan tokenLife)
{
    // What ThirdLoginItem and ThirdLoginBindItem append to the text they sign.
    private const string SignSalt = "SIGN_SALT_PLACEHOLDER";

    private static readonly Regex PhoneRx = new(@"^\+?\d{5,20}$");
    private static readonly Regex EmailRx = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    private static readonly Regex HeadRx = new(@"<(head|style|script)\b[^>]*>.*?</\1\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    private static readonly Regex TagRx = new(@"<[^>]*>");
    private static readonly Regex SpaceRx = new(@"\s+");

    // The client's AttachmentItemCategory by extension; others are 50000.
    private static readonly Dictionary<string, int> Categories = new(StringComparer.OrdinalIgnoreCase)
    {
        [".gif"] = 10001, [".jpg"] = 10002, [".jpeg"] = 10002, [".bmp"] = 10003, [".png"] = 10004, [".svg"] = 10005,
        [".ico"] = 10006, [".tif"] = 10007, [".mp3"] = 20001, [".mid"] = 20002, [".wav"] = 20003, [".mpeg"] = 30001,
        [".mov"] = 30002, [".avi"] = 30003, [".pdf"] = 40001, [".txt"] = 40002, [".doc"] = 40003, [".docx"] = 40003,
        [".rtf"] = 40004, [".ppt"] = 40005, [".html"] = 40006, [".htm"] = 40007, [".xml"] = 40008, [".xls"] = 40009,
        [".xlsx"] = 40009,
    };

    private readonly Dictionary<long, User> users = new();
    private readonly Dictionary<string, Session> sessions = new();
    private readonly Dictionary<string, Code> codes = new();
    private readonly Dictionary<string, Binding> bindings = new();
    private readonly Dictionary<long, Folder> folders = new();
    private readonly Dictionary<long, Note> notes = new();
    private readonly Dictionary<long, Tag> tags = new();
    private readonly Dictionary<long, StoredFile> files = new();
    private readonly List<Feedback> feedback = new();
    private long lastId;

    public static object Ok(string msg = "ok") => new { code = 0, msg };

    public static object Fail(int code, string msg) => new { code, msg };

    // Local time, no zone, whole seconds: the client reads back the same value.
    public static string D(DateTime t) => t.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);

    private static DateTime Second(DateTime t) => new(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Local);

    private static DateTime Now() => Second(DateTime.Now);

    private static long Unix(DateTime t) => new DateTimeOffset(t).ToUnixTimeSeconds();

    private static string Md5Hex(byte[] bytes) => Convert.ToHexStringLower(MD5.HashData(bytes));

    private long NewId() => ++lastId;

    // ---- accounts, codes and sessions

    public object? Authorize(string? token, out long userId)
    {
        userId = 0;
        if (string.IsNullOrEmpty(token)) return Fail(401, "请先登录");
        if (!sessions.TryGetValue(token, out var s)) return Fail(401, "登录已失效，请重新登录");
        if (s.ExpireUtc <= DateTime.UtcNow)
        {
            sessions.Remove(token);
            return Fail(401, "登录已过期，请重新登录");
        }
        userId = s.UserId;
        return null;
    }

    private User? FindAccount(string? account)
    {
        var a = account?.Trim();
        if (string.IsNullOrEmpty(a)) return null;
        return users.Values.FirstOrDefault(u => u.Phone == a || string.Equals(u.Email, a, StringComparison.OrdinalIgnoreCase));
    }

    // Each account has a default folder, which can't be deleted.
    private User NewUser(string phone, string email, string nickname)
    {
        var u = new User { Id = NewId(), Phone = phone, Email = email, Nickname = nickname };
        var f = new Folder { Id = NewId(), UserId = u.Id, Name = "默认笔记本", CreateAt = Now(), UpdateAt = Now() };
        folders[f.Id] = f;
        u.DefaultFolder = f.Id;
        users[u.Id] = u;
        return u;
    }

    private static string? PasswordProblem(string? password) =>
        password == null || password.Length < 6 || password.Length > 64 ? "密码长度应为6到64位" : null;

    private static byte[] Derive(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, 20000, HashAlgorithmName.SHA256, 32);

    private static void SetPassword(User u, string password)
    {
        u.Salt = RandomNumberGenerator.GetBytes(16);
        u.Hash = Derive(password, u.Salt);
    }

    private static bool CheckPassword(User u, string? password) => password != null && u.Salt != null
        && CryptographicOperations.FixedTimeEquals(Derive(password, u.Salt), u.Hash);

    private void EndSessions(long userId)
    {
        sessions.Where(s => s.Value.UserId == userId).Select(s => s.Key).ToList().ForEach(t => sessions.Remove(t));
    }

    // The reply of /login and /ubc/thirdlogin; expire_at in Unix seconds.
    private object NewSession(User u)
    {
        var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        var expire = DateTime.UtcNow + tokenLife;
        sessions[token] = new Session(u.Id, expire);
        var username = u.Nickname.Length > 0 ? u.Nickname : u.Phone.Length > 0 ? u.Phone : u.Email;
        return new { code = 0, msg = "ok", username, user_id = u.Id, expire_at = Unix(expire), token };
    }

    // POST /vcode (phone, t) and /vcode/mail (email, t): a 6-digit code, printed in place of an SMS
    // or mail gateway, valid 10 minutes, once. No t (register) or t=change_phone: the account must
    // be new; t=p (reset): known.
    public object IssueCode(P p, bool mail)
    {
        var target = (mail ? p["email"] : p["phone"])?.Trim();
        var purpose = p["t"];
        if (p["access_token"] != null && Authorize(p["access_token"], out _) is { } refusal) return refusal;
        if (target == null || !(mail ? EmailRx : PhoneRx).IsMatch(target)) return Fail(400, mail ? "邮箱地址不正确" : "手机号不正确");
        var owner = FindAccount(target);
        if ((purpose == null || purpose == "change_phone") && owner != null) return Fail(409, "该账号已被使用");
        if (purpose == "p" && owner == null) return Fail(404, "该账号未注册");
        var value = RandomNumberGenerator.GetInt32(1000000).ToString("D6", CultureInfo.InvariantCulture);
        codes[target.ToLowerInvariant()] = new Code { Value = value, ExpireUtc = DateTime.UtcNow.AddMinutes(10) };
        Console.WriteLine($"[verification code] {(mail ? "e-mail" : "phone")} {target} (t={purpose ?? "-"}): {value}");
        return Ok("验证码已发送");
    }

    // Null when right (and used up).
    private string? UseCode(string? target, string? value)
    {
        var key = target?.Trim().ToLowerInvariant() ?? "";
        if (!codes.TryGetValue(key, out var c) || c.ExpireUtc < DateTime.UtcNow) return "验证码无效或已过期";
        if (c.Value != value?.Trim()) return "验证码错误";
        codes.Remove(key);
        return null;
    }

    // POST /register: phone (or an e-mail), password, vcode.
    public object Register(P p)
    {
        var account = p["phone"]?.Trim() ?? "";
        var isMail = EmailRx.IsMatch(account);
        if (!isMail && !PhoneRx.IsMatch(account)) return Fail(400, "手机号不正确");
        if (FindAccount(account) != null) return Fail(409, "该账号已注册");
        if (PasswordProblem(p["password"]) is { } bad) return Fail(400, bad);
        if (UseCode(account, p["vcode"]) is { } wrong) return Fail(400, wrong);
        SetPassword(NewUser(isMail ? "" : account, isMail ? account : "", ""), p["password"]!);
        return Ok("注册成功");
    }

    // POST /login: account (phone or e-mail), password.
    public object Login(P p)
    {
        var u = FindAccount(p["account"]);
        return u != null && CheckPassword(u, p["password"]) ? NewSession(u) : Fail(403, "账号或密码错误");
    }

    // POST /resetPwd: phone (a phone or an e-mail), vcode, password; ends all sessions.
    public object ResetPassword(P p)
    {
        var u = FindAccount(p["phone"]);
        if (u == null) return Fail(404, "该账号未注册");
        if (PasswordProblem(p["password"]) is { } bad) return Fail(400, bad);
        if (UseCode(p["phone"], p["vcode"]) is { } wrong) return Fail(400, wrong);
        SetPassword(u, p["password"]!);
        EndSessions(u.Id);
        return Ok("密码已重置");
    }

    // PUT /users/pswd: oldpassword, newpassword; ends all sessions. An account with no phone bound
    // is not asked for the old password (the client's window doesn't show that box then).
    public object ChangePassword(long uid, P p)
    {
        if (users[uid].Phone.Length > 0 && !CheckPassword(users[uid], p["oldpassword"])) return Fail(403, "原密码错误");
        if (PasswordProblem(p["newpassword"]) is { } bad) return Fail(400, bad);
        SetPassword(users[uid], p["newpassword"]!);
        EndSessions(uid);
        return Ok("密码已修改");
    }

    // PUT /users/info: any of email, username (the nickname), phone (with vcode, password).
    public object ChangeUserInfo(long uid, P p)
    {
        string? email = p["email"]?.Trim(), name = p["username"]?.Trim(), phone = p["phone"]?.Trim();
        var u = users[uid];
        if (email == null && name == null && phone == null) return Fail(400, "没有要修改的信息");
        if ((phone != null || p["password"] != null) && !CheckPassword(u, p["password"])) return Fail(403, "密码错误");
        if (email != null && !EmailRx.IsMatch(email)) return Fail(400, "邮箱地址不正确");
        if (phone != null && !PhoneRx.IsMatch(phone)) return Fail(400, "手机号不正确");
        if (new[] { email, phone }.Any(a => FindAccount(a) is { } other && other != u)) return Fail(409, "该账号已被使用");
        if (phone != null && UseCode(phone, p["vcode"]) is { } wrong) return Fail(400, wrong);
        u.Phone = phone ?? u.Phone;
        u.Email = email ?? u.Email;
        u.Nickname = name ?? u.Nickname;
        return Ok("修改成功");
    }

    private long UsedSpace(long uid) =>
        notes.Values.Where(n => n.UserId == uid).Sum(n => (long)Encoding.UTF8.GetByteCount(n.Content))
        + files.Values.Where(f => f.UserId == uid).Sum(f => f.Bytes.LongLength);

    // GET /v7.users.info → profile.
    public object UserInfo(long uid, P p)
    {
        var u = users[uid];
        var profile = new
        {
            username = u.Nickname, phone = u.Phone, total_space = totalSpace, used_space = UsedSpace(uid), id = u.Id,
            default_folder = u.DefaultFolder, email = u.Email, nickname = u.Nickname,
        };
        return new { code = 0, msg = "ok", profile };
    }

    // ---- third-party sign-in

    private static string? SignProblem(P p, string signed)
    {
        if (!long.TryParse(p["timestamp"], out var ts) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - ts) > 900)
            return "请求时间无效，请检查系统时间";
        return p["sign"] == Md5Hex(Encoding.UTF8.GetBytes(signed + SignSalt)) ? null : "签名错误";
    }

    // POST /ubc/thirdlogin: bid, thirdtype, timestamp, sign = md5(bid thirdtype timestamp salt).
    // Code 1 when the third-party id isn't bound yet; otherwise a login like /login.
    public object ThirdLogin(P p)
    {
        if (p["bid"] == null || p["thirdtype"] == null) return Fail(400, "参数错误");
        if (SignProblem(p, p["bid"] + p["thirdtype"] + p["timestamp"]) is { } bad) return Fail(403, bad);
        if (!bindings.TryGetValue(p["thirdtype"] + ":" + p["bid"], out var b)) return Fail(1, "该账号尚未绑定手机号，请先绑定");
        return NewSession(users[b.UserId]);
    }

    // POST /ubc/thirdbind: name, access_token (the third party's), bid, refresh_token, phone, vcode,
    // thirdtype, timestamp, sign over them in that order. Creates the phone's account if it has none.
    public object ThirdBind(P p)
    {
        var signed = p["access_token"] + p["bid"] + p["thirdtype"] + p["name"] + p["phone"] + p["refresh_token"] + p["timestamp"] + p["vcode"];
        if (SignProblem(p, signed) is { } bad) return Fail(403, bad);
        var key = p["thirdtype"] + ":" + p["bid"];
        var phone = p["phone"]?.Trim() ?? "";
        if (p["bid"] == null || p["thirdtype"] == null) return Fail(400, "参数错误");
        if (!PhoneRx.IsMatch(phone)) return Fail(400, "手机号不正确");
        if (bindings.ContainsKey(key)) return Fail(409, "该第三方账号已绑定");
        if (UseCode(phone, p["vcode"]) is { } wrong) return Fail(400, wrong);
        var u = FindAccount(phone) ?? NewUser(phone, "", p["name"]?.Trim() ?? "");
        bindings[key] = new Binding(u.Id, p["name"], p["access_token"], p["refresh_token"]);
        return Ok("绑定成功");
    }

    // ---- folders

    private Folder? OwnFolder(long uid, long? id) => id is { } i && folders.TryGetValue(i, out var f) && f.UserId == uid ? f : null;

    // Parents before children.
    private List<Folder> Subtree(Folder root)
    {
        var result = new List<Folder> { root };
        for (var i = 0; i < result.Count; i++)
        {
            result.AddRange(folders.Values.Where(f => f.ParentId == result[i].Id));
        }
        return result;
    }

    // GET /api/folders: folder_id (missing or 0 = top level) → folders under it.
    public object Folders(long uid, P p)
    {
        var parent = p.Long("folder_id") ?? 0;
        if (parent != 0 && OwnFolder(uid, parent) == null) return Fail(404, "笔记本不存在");
        var list = folders.Values.Where(f => f.UserId == uid && f.ParentId == parent).OrderBy(f => f.Id).Select(f => new
        {
            count = (uint)notes.Values.Count(n => n.FolderId == f.Id && !n.Trash), name = f.Name,
            is_deault = f.Id == users[uid].DefaultFolder, folder_count = (uint)folders.Values.Count(c => c.ParentId == f.Id),
            id = f.Id, create_at = D(f.CreateAt), update_at = D(f.UpdateAt),
        });
        return new { code = 0, msg = "ok", folders = list.ToList() };
    }

    // GET GetAllFolderListRoute → every folder, flat, with parent_id (0 = top) and deep (top = 0).
    public object AllFolders(long uid, P p)
    {
        var list = folders.Values.Where(f => f.UserId == uid).OrderBy(f => f.Deep).ThenBy(f => f.Id).Select(f => new
        {
            id = f.Id, parent_id = f.ParentId, deep = f.Deep, name = f.Name, create_at = D(f.CreateAt), update_at = D(f.UpdateAt),
        });
        return new { code = 0, msg = "ok", folders = list.ToList() };
    }

    // POST /notes/folder: name, pid (optional) → folder {id, name, create_at (Unix seconds)}.
    public object CreateFolder(long uid, P p)
    {
        var name = p["name"]?.Trim();
        var pid = p.Long("pid") ?? 0;
        var parent = OwnFolder(uid, pid);
        if (string.IsNullOrEmpty(name)) return Fail(400, "笔记本名称不能为空");
        if (pid != 0 && parent == null) return Fail(404, "上级笔记本不存在");
        var f = new Folder
        {
            Id = NewId(), UserId = uid, ParentId = pid, Deep = parent == null ? 0 : parent.Deep + 1, Name = name,
            CreateAt = Now(), UpdateAt = Now(),
        };
        folders[f.Id] = f;
        return new { code = 0, msg = "ok", folder = new { id = f.Id, name = f.Name, create_at = Unix(f.CreateAt) } };
    }

    // PUT /notes/folder: folder_id, name.
    public object RenameFolder(long uid, P p)
    {
        var f = OwnFolder(uid, p.Long("folder_id"));
        var name = p["name"]?.Trim();
        if (f == null) return Fail(404, "笔记本不存在");
        if (string.IsNullOrEmpty(name)) return Fail(400, "笔记本名称不能为空");
        f.Name = name;
        f.UpdateAt = Now();
        return Ok();
    }

    // POST /move: folder_id, parent_id (0 or missing = top level); depths follow.
    public object MoveFolder(long uid, P p)
    {
        var f = OwnFolder(uid, p.Long("folder_id"));
        var pid = p.Long("parent_id") ?? 0;
        var parent = OwnFolder(uid, pid);
        if (f == null || (pid != 0 && parent == null)) return Fail(404, "笔记本不存在");
        var subtree = Subtree(f);
        if (parent != null && subtree.Contains(parent)) return Fail(400, "不能移动到自身或其下级笔记本中");
        f.ParentId = pid;
        foreach (var s in subtree)
        {
            s.Deep = s.ParentId == 0 ? 0 : folders[s.ParentId].Deep + 1;
            s.UpdateAt = Now();
        }
        return Ok();
    }

    // DELETE DeleteFolderRoute, DeleteFolderFolderIdKey: the folder and its sub-folders; their notes
    // go to the recycle bin.
    public object DeleteFolder(long uid, P p)
    {
        var f = OwnFolder(uid, p.Long(Hidden.DeleteFolderFolderIdKey));
        if (f == null) return Fail(404, "笔记本不存在");
        var subtree = Subtree(f);
        if (subtree.Any(s => s.Id == users[uid].DefaultFolder)) return Fail(403, "默认笔记本不能删除");
        foreach (var n in notes.Values.Where(n => !n.Trash && subtree.Any(s => s.Id == n.FolderId)))
        {
            n.Trash = true;
            n.UpdateAt = Now();
        }
        subtree.ForEach(s => folders.Remove(s.Id));
        return Ok();
    }

    // ---- notes

    private Note? OwnNote(long uid, long? id) => id is { } i && notes.TryGetValue(i, out var n) && n.UserId == uid ? n : null;

    // Missing or 0 is the default folder; null if unknown.
    private long? NoteFolder(long uid, string? text) =>
        text == null || text == "0" ? users[uid].DefaultFolder : OwnFolder(uid, long.TryParse(text, out var id) ? id : null)?.Id;

    // Summary: 50 characters of text. Attachments: the user's files shown as attachment://{md5}.
    private void SetContent(Note n, string content)
    {
        var text = SpaceRx.Replace(WebUtility.HtmlDecode(TagRx.Replace(HeadRx.Replace(content, " "), " ")), " ").Trim();
        n.Content = content;
        n.Summary = text.Length <= 50 ? text : text[..50];
        n.Digest = Md5Hex(Encoding.UTF8.GetBytes(content));
        n.AttachIds = files.Values.Where(f => f.UserId == n.UserId && content.Contains("attachment://" + f.Md5))
            .OrderByDescending(f => n.AttachIds.Contains(f.Id)).ThenByDescending(f => f.Id)
            .DistinctBy(f => f.Md5).Select(f => f.Id).ToList();
    }

    // Tag names joined with a comma (taken for the client's R.TagSeparator, not yet defined).
    private void SetTags(Note n, string text)
    {
        n.TagIds.Clear();
        foreach (var name in text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Distinct())
        {
            var t = tags.Values.FirstOrDefault(t => t.UserId == n.UserId && t.Name == name);
            if (t == null)
            {
                t = new Tag { Id = NewId(), UserId = n.UserId, Name = name };
                tags[t.Id] = t;
            }
            n.TagIds.Add(t.Id);
        }
    }

    private long Size(Note n) => Encoding.UTF8.GetByteCount(n.Content) + n.AttachIds.Sum(i => files[i].Bytes.LongLength);

    private List<object> TagsOf(Note n) => n.TagIds.Select(i => (object)new { id = i, name = tags[i].Name }).ToList();

    private object ListItem(Note n) => new
    {
        id = n.Id, folder_id = n.FolderId, size = Size(n), title = n.Title, summary = n.Summary, content_digest = n.Digest,
        create_at = D(n.CreateAt), update_at = D(n.UpdateAt), is_attachment = n.AttachIds.Count > 0, tags = TagsOf(n),
    };

    private static IEnumerable<Note> Sorted(IEnumerable<Note> list, P p) => p["sortord"] == "asc"
        ? list.OrderBy(n => n.UpdateAt).ThenBy(n => n.Id)
        : list.OrderByDescending(n => n.UpdateAt).ThenByDescending(n => n.Id);

    // pagesize: default 50, at most 500; pagenum from 1.
    private static List<T> Page<T>(IEnumerable<T> items, P p, out long pageNum)
    {
        var size = (int)Math.Clamp(p.Long("pagesize") ?? 50, 1, 500);
        pageNum = Math.Clamp(p.Long("pagenum") ?? 1, 1, int.MaxValue / 500);
        return items.Skip((int)(pageNum - 1) * size).Take(size).ToList();
    }

    private object NoteList(IEnumerable<Note> list, P p)
    {
        var all = Sorted(list, p).ToList();
        var page = Page(all, p, out var pageNum).Select(ListItem).ToList();
        return new { code = 0, msg = "ok", count = (long)all.Count, pagenum = pageNum, notes = page };
    }

    // POST CreateNoteRoute with the CreateNote*Key keys → id.
    public object CreateNote(long uid, P p)
    {
        var folderId = NoteFolder(uid, p[Hidden.CreateNoteFolderIdKey]);
        if (folderId == null) return Fail(404, "笔记本不存在");
        var n = new Note
        {
            Id = NewId(), UserId = uid, FolderId = folderId.Value, Title = p[Hidden.CreateNoteTitleKey] ?? "",
            CreateAt = Now(), UpdateAt = Now(), AcceptAt = Now(),
        };
        foreach (var key in new[] { Hidden.CreateNoteLongitudeKey, Hidden.CreateNoteLatitudeKey, Hidden.CreateNoteAddressKey, Hidden.CreateNoteRadiusKey })
        {
            if (p[key] is { } value) n.Place[key] = value;
        }
        SetContent(n, p[Hidden.CreateNoteContentKey] ?? "");
        SetTags(n, p[Hidden.CreateNoteTagsKey] ?? "");
        notes[n.Id] = n;
        return new { code = 0, msg = "ok", id = n.Id };
    }

    // GET /api/note: note_id → note with content, tags and attachments (always an array).
    public object NoteDetail(long uid, P p)
    {
        var n = OwnNote(uid, p.Long("note_id"));
        if (n == null) return Fail(404, "笔记不存在");
        n.AccessTimes++;
        n.AcceptAt = Now();
        var attachments = n.AttachIds.Select(i => files[i]).Select(f => new
        {
            id = f.Id, size = f.Bytes.LongLength, type = Categories.GetValueOrDefault(Path.GetExtension(f.Name), 50000),
            digest = f.Md5, name = f.Name,
        });
        var note = new
        {
            id = n.Id, folder_id = n.FolderId, size = Size(n), create_at = D(n.CreateAt), update_at = D(n.UpdateAt),
            accept_at = D(n.AcceptAt), title = n.Title, content = n.Content, summary = n.Summary, content_digest = n.Digest,
            access_times = n.AccessTimes, trash = n.Trash ? 1 : 0, is_markdown = false, tags = TagsOf(n),
            attachments = attachments.ToList(),
        };
        return new { code = 0, msg = "ok", note };
    }

    // PUT /notes/change_note: note_id and any of folder_id (0 = default folder), title, content,
    // tags, create_time. Notes in the recycle bin are read-only.
    public object ChangeNote(long uid, P p)
    {
        var n = OwnNote(uid, p.Long("note_id"));
        var folderId = p["folder_id"] == null ? n?.FolderId : NoteFolder(uid, p["folder_id"]);
        var created = n?.CreateAt ?? default;
        if (n == null) return Fail(404, "笔记不存在");
        if (n.Trash) return Fail(403, "回收站中的笔记不能修改");
        if (new[] { "folder_id", "title", "content", "tags", "create_time" }.All(k => p[k] == null)) return Fail(400, "没有要修改的内容");
        if (folderId == null) return Fail(404, "笔记本不存在");
        if (p["create_time"] is { } text && !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out created))
            return Fail(400, "创建时间格式不正确");
        n.FolderId = folderId.Value;
        n.CreateAt = Second(created);
        n.Title = p["title"] ?? n.Title;
        if (p["content"] is { } content) SetContent(n, content);
        if (p["tags"] is { } names) SetTags(n, names);
        n.UpdateAt = Now();
        return Ok();
    }

    // DELETE DeleteNoteRoute, DeleteNoteNoteIdKey: into the recycle bin.
    public object DeleteNote(long uid, P p)
    {
        var n = OwnNote(uid, p.Long(Hidden.DeleteNoteNoteIdKey));
        if (n == null || n.Trash) return Fail(404, "笔记不存在或已在回收站中");
        n.Trash = true;
        n.UpdateAt = Now();
        return Ok();
    }

    // DELETE DeleteTrashRoute, DeleteTrashNoteIdKey: removes a note in the bin for good.
    public object PurgeNote(long uid, P p)
    {
        var n = OwnNote(uid, p.Long(Hidden.DeleteTrashNoteIdKey));
        if (n == null || !n.Trash) return Fail(404, "回收站中没有这篇笔记");
        notes.Remove(n.Id);
        return Ok();
    }

    // DELETE /v7.notes.trash/clear: empties the bin → count removed. Its caller reads code 200
    // as success and the text as message.
    public object ClearTrash(long uid, P p)
    {
        var gone = notes.Values.Where(n => n.UserId == uid && n.Trash).Select(n => n.Id).ToList();
        gone.ForEach(id => notes.Remove(id));
        return new { code = 200, message = "回收站已清空", count = gone.Count };
    }

    // GET /api/notes: folder_id (missing = all), pagesize, pagenum, sortord.
    public object Notes(long uid, P p)
    {
        var folderId = p.Long("folder_id");
        return NoteList(notes.Values.Where(n => n.UserId == uid && !n.Trash && (folderId == null || n.FolderId == folderId)), p);
    }

    // GET /v7.notes.trash: pagesize, pagenum → the notes in the bin.
    public object Trash(long uid, P p) => NoteList(notes.Values.Where(n => n.UserId == uid && n.Trash), p);

    // GET GetAllNoteIdListRoute → note_ids [{id, update_at}] outside the bin.
    public object NoteIds(long uid, P p)
    {
        var list = notes.Values.Where(n => n.UserId == uid && !n.Trash).OrderBy(n => n.Id).Select(n => new { id = n.Id, update_at = D(n.UpdateAt) });
        return new { code = 0, msg = "ok", note_ids = list.ToList() };
    }

    // ---- tags

    private Tag? OwnTag(long uid, long? id) => id is { } i && tags.TryGetValue(i, out var t) && t.UserId == uid ? t : null;

    private string? TagNameProblem(long uid, string? name, Tag? self) =>
        string.IsNullOrEmpty(name) || name.Contains(',') ? "标签名称不能为空，也不能含逗号"
        : tags.Values.Any(t => t.UserId == uid && t.Name == name && t != self) ? "标签已存在" : null;

    // The notes showing a tag change with it, so that a sync fetches them again.
    private void Touch(Tag t) => notes.Values.Where(n => n.TagIds.Contains(t.Id)).ToList().ForEach(n => n.UpdateAt = Now());

    // GET /v8.notes.getTagList: sortord, pagesize, pagenum, tag_id → tags [{id, name, count}] and,
    // with tag_id, the page of that tag's notes [{id, folder_id}] (without, the page is of tags).
    public object TagList(long uid, P p)
    {
        var mine = tags.Values.Where(t => t.UserId == uid);
        var list = (p["sortord"] == "asc" ? mine.OrderBy(t => t.Id) : mine.OrderByDescending(t => t.Id)).Select(t => new
        {
            id = t.Id, name = t.Name, count = (uint)notes.Values.Count(n => !n.Trash && n.TagIds.Contains(t.Id)),
        }).ToList();
        if (p["tag_id"] == null) return new { code = 0, msg = "ok", tags = Page(list, p, out _), notes = new List<object>() };
        var tag = OwnTag(uid, p.Long("tag_id"));
        if (tag == null) return Fail(404, "标签不存在");
        var tagged = Sorted(notes.Values.Where(n => !n.Trash && n.TagIds.Contains(tag.Id)), p);
        return new { code = 0, msg = "ok", tags = list, notes = Page(tagged, p, out _).Select(n => new { id = n.Id, folder_id = n.FolderId }).ToList() };
    }

    // POST CreateTagRoute, CreateTagNameKey → also id.
    public object CreateTag(long uid, P p)
    {
        var name = p[Hidden.CreateTagNameKey]?.Trim();
        if (TagNameProblem(uid, name, null) is { } bad) return Fail(400, bad);
        var tag = new Tag { Id = NewId(), UserId = uid, Name = name! };
        tags[tag.Id] = tag;
        return new { code = 0, msg = "ok", id = tag.Id };
    }

    // PUT CreateTagRoute: ChangeTagTagIdKey, CreateTagNameKey.
    public object RenameTag(long uid, P p)
    {
        var tag = OwnTag(uid, p.Long(Hidden.ChangeTagTagIdKey));
        var name = p[Hidden.CreateTagNameKey]?.Trim();
        if (tag == null) return Fail(404, "标签不存在");
        if (TagNameProblem(uid, name, tag) is { } bad) return Fail(400, bad);
        tag.Name = name!;
        Touch(tag);
        return Ok();
    }

    // DELETE CreateTagRoute: ChangeTagTagIdKey; its notes lose it.
    public object DeleteTag(long uid, P p)
    {
        var tag = OwnTag(uid, p.Long(Hidden.ChangeTagTagIdKey));
        if (tag == null) return Fail(404, "标签不存在");
        Touch(tag);
        notes.Values.ToList().ForEach(n => n.TagIds.Remove(tag.Id));
        tags.Remove(tag.Id);
        return Ok();
    }

    // ---- files and feedback

    private StoredFile? FindFile(long uid, long? id) => id is { } i && files.TryGetValue(i, out var f) && f.UserId == uid ? f : null;

    // POST /api/files?access_token=…, multipart part "file" → id, md5, name, size. UploadAttachItem
    // and GetAttachItem only see HTTP errors, so their refusals carry an HTTP status too.
    public object Upload(P p)
    {
        if (Authorize(p["access_token"], out var uid) is { } refusal) return Results.Json(refusal, statusCode: 401);
        if (p.File is not { } file) return Results.Json(Fail(400, "没有收到文件"), statusCode: 400);
        var f = new StoredFile { Id = NewId(), UserId = uid, Name = file.Name, ContentType = file.Type, Md5 = Md5Hex(file.Bytes), Bytes = file.Bytes };
        files[f.Id] = f;
        return new { code = 0, msg = "ok", id = f.Id, md5 = f.Md5, name = f.Name, size = f.Bytes.LongLength };
    }

    // GET /api/files/{id}?type=view&accessToken=… → the bytes.
    public object Download(P p)
    {
        if (Authorize(p["accessToken"], out var uid) is { } refusal) return Results.Json(refusal, statusCode: 401);
        if (FindFile(uid, p.Long("id")) is not { } f) return Results.Json(Fail(404, "附件不存在"), statusCode: 404);
        return Results.File(f.Bytes, f.ContentType, p["type"] == "view" ? null : f.Name);
    }

    // POST FeedbackRoute: the Feedback*Key keys (pic_id from an upload); kept in memory.
    public object AddFeedback(long uid, P p)
    {
        var content = p[Hidden.FeedbackContentKey]?.Trim();
        var email = p[Hidden.FeedbackEmailKey]?.Trim();
        var pic = p.Long(Hidden.FeedbackPicIdKey);
        if (string.IsNullOrEmpty(content)) return Fail(400, "反馈内容不能为空");
        if (email != null && !EmailRx.IsMatch(email)) return Fail(400, "邮箱地址不正确");
        if (p[Hidden.FeedbackPicIdKey] != null && FindFile(uid, pic) == null) return Fail(404, "图片不存在");
        feedback.Add(new Feedback(uid, content, p[Hidden.FeedbackScoreKey], email, pic, Now()));
        Console.WriteLine($"[feedback] #{feedback.Count} from user {uid}: {content}");
        return Ok("感谢您的反馈");
    }
}
