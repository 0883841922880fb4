// Stand-in for the web services the app reaches by placeholder hosts (*.example). All of them answer on
// one address, so the app's server setting can point every base address here:
//  - hub (server/rest/...): push registration, clients (online machines), machine status, hub messages (posted
//    to a client, read from its message box once each), machine events, file area, and the project reader's
//    device/projectStatus and device/machineMessages;
//  - login (api/Account/Register, api/Account/Login, api/User/CurrentUser, api/account/RenewToken) and
//    account deletion (DELETE api/v2/users): session tokens are issued, renewed and checked
//    (Authorization: Bearer or Session-Token header);
//  - DRM key service (v1.0/keys/...): always refuses with 403;
//  - vault (api/v1/files..., api/v1/views), fabric stash (api/v1/fabrics..., fabric-types,
//    fabric-materials), design and font library (api/v1/categories, [designs/|fonts/]search, designs/{sku}, fonts/{sku};
//    a design file is refused with 403), support requests (api/v2/accounts/email/support, recorded);
//  - update checks ([qa/]updatecheck/{product}/): the newest file DIR/updatecheck/{product}/<version>.<ext>
//    (versions compared by their numbers) is offered when it is newer than the version asked about (SVER or
//    version), otherwise 204; DIR/updatecheck/{product}/languages.json ({"en": {"order": 1, "english_name":
//    "English"}, ...}) is answered as its "languages", each with that file's url, newer or not;
//  - download hosts: any other GET is answered with the file of that path under the folder given with
//    --files (image zip, manuals, .jos and icon tar, firmware, font packs, ProductList.json, plan details);
//    DIR/library.json, if present, replaces the built-in library catalogue.
// Subscriptions and purchases answer unpaid: a user has no subscription or access, purchase paths give 402.
// Its own endpoints under /standin/ set machines, their statuses and project statuses, and list the
// messages, support requests and file-area files recorded. State is kept in memory.
// Start: dotnet run --project stubs/ServerStandIn -- --urls http://127.0.0.1:PORT [--files DIR] [--tokenSeconds N]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var files = app.Configuration["files"] is { Length: > 0 } dir ? Path.GetFullPath(dir) : null;
var tokenSeconds = long.TryParse(app.Configuration["tokenSeconds"], out var ts) ? ts : 30L * 24 * 3600;
const int VaultPageSize = 20;
var gate = new object();
var caseless = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
var tokens = new Dictionary<string, (string Email, DateTimeOffset Expires)>();
var machines = new Dictionary<string, JsonObject>();
var statuses = new Dictionary<string, JsonNode>();
var projects = new Dictionary<string, JsonObject>();
var messages = new Dictionary<string, List<JsonNode>>();
var vault = new Dictionary<string, VaultFile>();
var fabrics = new Dictionary<string, (string Owner, JsonObject Fabric)>();
var folders = new List<(string Owner, string Id, string Name)>();
var areaFiles = new List<(string Owner, string Folder, string Name, byte[] Bytes)>();
var support = new List<JsonNode>();
var libraryFile = files is null ? null : Path.Combine(files, "library.json");
var library = JsonNode.Parse(libraryFile is not null && File.Exists(libraryFile) ? File.ReadAllText(libraryFile) : Seed.Library)!;
long nextAccountId = 1;

if (files is not null)
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(files), ServeUnknownFileTypes = true, DefaultContentType = "application/octet-stream" });

// JSON is written inside the lock, so the stored nodes never change while they are written.
IResult J(object o) => Results.Content(JsonSerializer.Serialize(o, web), "application/json");
async Task<JsonNode> Body(HttpRequest r) { try { return await JsonNode.ParseAsync(r.Body, caseless); } catch (JsonException) { return null; } }
async Task<IFormCollection> Form(HttpRequest r) => r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;
string TokenOf(HttpRequest r)
{
    var auth = r.Headers.Authorization.ToString();
    return r.Headers["Session-Token"].FirstOrDefault() is { Length: > 0 } t ? t
        : auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : null;
}
string UserOf(HttpRequest r)
{
    var t = TokenOf(r);
    lock (gate)
        return t is not null && tokens.TryGetValue(t, out var s) && s.Expires > DateTimeOffset.UtcNow && accounts.ContainsKey(s.Email) ? s.Email : null;
}
Dictionary<string, string> Issue(string email)
{
    var t = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    tokens[t] = (email, DateTimeOffset.UtcNow.AddSeconds(tokenSeconds));
    return new() { ["session_token"] = t, ["expires_after_in_seconds"] = tokenSeconds.ToString() };
}
RouteGroupBuilder Authed(string prefix) => app.MapGroup(prefix).AddEndpointFilter(async (ctx, next) =>
{
    if (UserOf(ctx.HttpContext.Request) is not { } user) return Results.Unauthorized();
    ctx.HttpContext.Items["user"] = user;
    return await next(ctx);
});
string U(HttpContext c) => (string)c.Items["user"];
static string Str(JsonNode n) => n?.ToString();

// Login service.
app.MapPost("/api/Account/Register", async (HttpRequest r) =>
{
    var f = await Form(r);
    string email = f["Email"], password = f["Password"];
    var errors = new List<string>();
    if (string.IsNullOrWhiteSpace(email) || !email.Contains('@')) errors.Add("IAM_invalid_email");
    if (string.IsNullOrEmpty(password)) errors.Add("IAM_password_required");
    else if (password != f["ConfirmPassword"].ToString()) errors.Add("IAM_passwords_do_not_match");
    lock (gate)
    {
        if (errors.Count == 0 && accounts.ContainsKey(email)) errors.Add("IAM_email_already_registered");
        if (errors.Count > 0) return Results.Json(new { Errors = errors }, statusCode: 400);
        accounts[email] = new Account(email, password, f["FirstName"], f["LastName"], nextAccountId++, Guid.NewGuid());
        return Results.Ok();
    }
});
app.MapPost("/api/Account/Login", async (HttpRequest r) =>
{
    var f = await Form(r);
    lock (gate)
        return accounts.TryGetValue(f["Email"].ToString(), out var a) && a.Password == f["Password"].ToString()
            ? J(Issue(a.Email)) : Results.Json(new { Errors = new[] { "IAM_wrong_email_or_password" } }, statusCode: 401);
});
var api = Authed("/api");
api.MapGet("/User/CurrentUser", (HttpContext c) =>
{
    lock (gate)
    {
        var a = accounts[U(c)];
        return J(new
        {
            a.Id, a.SewnetId, a.Email, a.FirstName, a.LastName, Country = "US", PreferredCulture = "en-US",
            PurchasedSubscriptions = Array.Empty<object>(), Access = Array.Empty<string>(), QuasaBexActiveDevices = Array.Empty<object>()
        });
    }
});
// A renewed token does not revoke the old one; it stays valid until its own expiry.
api.MapGet("/account/RenewToken", (HttpContext c) => { lock (gate) return J(Issue(U(c))); });
api.MapDelete("/v2/users", (HttpContext c) =>
{
    lock (gate)
    {
        var email = U(c);
        accounts.Remove(email);
        foreach (var t in tokens.Where(t => t.Value.Email == email).Select(t => t.Key).ToList()) tokens.Remove(t);
        foreach (var id in vault.Where(v => v.Value.Owner == email).Select(v => v.Key).ToList()) vault.Remove(id);
        foreach (var id in fabrics.Where(v => v.Value.Owner == email).Select(v => v.Key).ToList()) fabrics.Remove(id);
        return Results.NoContent();
    }
});

// Hub.
var hub = Authed("/server/rest");
hub.MapPost("/device/registerPushid", () => Results.NoContent());
hub.MapPost("/device/unregisterPushid", () => Results.NoContent());
hub.MapPost("/machine/event", () => Results.NoContent());
hub.MapGet("/clients", (HttpRequest r) =>
{
    var onlineOnly = r.Query["online"] == "true";
    lock (gate) return J(machines.Values.Where(m => !onlineOnly || string.Equals(Str(m["online"]), "true", StringComparison.OrdinalIgnoreCase)).ToList());
});
hub.MapGet("/device/machines", () => { lock (gate) return J(machines.Values.ToList()); });
hub.MapGet("/device/machineStatus/{id}", (string id) => { lock (gate) return statuses.TryGetValue(id, out var s) ? J(s) : Results.NotFound(); });
IResult Record(string id, JsonNode body)
{
    if (body is null) return Results.BadRequest();
    lock (gate)
    {
        if (!machines.ContainsKey(id)) return Results.NotFound();
        (messages.TryGetValue(id, out var list) ? list : messages[id] = new()).Add(body);
        return Results.Ok();
    }
}
hub.MapPost("/messages/{id}", async (string id, HttpRequest r) => Record(id, await Body(r)));
// A client's message box: the messages recorded for its id since its last read, each handed out once.
var read = new Dictionary<string, int>();
hub.MapGet("/messages/{id}", (string id) =>
{
    lock (gate)
    {
        var list = messages.GetValueOrDefault(id) ?? new();
        var from = read.GetValueOrDefault(id);
        read[id] = list.Count;
        return J(list.Skip(from).ToList());
    }
});
hub.MapGet("/device/projectStatus/{id}/{time?}", (string id) => { lock (gate) return projects.TryGetValue(id, out var p) ? J(p) : Results.NotFound(); });
// The machine takes up what the message names: project, sewable, step and fabric show in its project status.
var projectKeys = new Dictionary<string, string> { ["project-id"] = "loadedProject", ["sewable-id"] = "loadedStitch", ["step-number"] = "currentStep", ["fabric"] = "currentFabric" };
hub.MapPost("/device/machineMessages/{id}", async (string id, HttpRequest r) =>
{
    var body = await Body(r);
    lock (gate)
    {
        var result = Record(id, body);
        if (result is not Microsoft.AspNetCore.Http.HttpResults.Ok) return result;
        var p = projects.TryGetValue(id, out var old) ? old : projects[id] = new JsonObject { ["machineId"] = id };
        foreach (var kv in body["parameters"] as JsonArray ?? new JsonArray())
            if (projectKeys.TryGetValue(Str(kv?["key"]) ?? "", out var field)) p[field] = kv["value"]?.DeepClone();
        p["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        return result;
    }
});
hub.MapPost("/filearea/getMetaData", (HttpContext c) =>
{
    lock (gate)
        return J(new Dictionary<string, object>
        {
            ["file-area"] = new { content = new { folders = new { folder = folders.Where(f => f.Owner == U(c)).Select(f => new { id = f.Id, name = f.Name }).ToList() } } }
        });
});
hub.MapPost("/filearea/addFolder", async (HttpContext c) =>
{
    var name = Str((await Body(c.Request))?["folder"]?["name"]);
    if (string.IsNullOrEmpty(name)) return Results.BadRequest();
    var id = Guid.NewGuid().ToString("N");
    lock (gate) folders.Add((U(c), id, name));
    return J(new { folder = new { id, name } });
});
async Task<IResult> PutAreaFile(HttpContext c)
{
    var file = (await Body(c.Request))?["file"];
    byte[] bytes;
    try { bytes = Convert.FromBase64String(Str(file?["file-content"]?["value"]) ?? ""); }
    catch (FormatException) { bytes = null; }
    var name = Str(file?["name"]);
    if (bytes is null || string.IsNullOrEmpty(name))
        return Results.Json(new Dictionary<string, object> { ["error-message"] = "invalid file", ["operation-status"] = 1 }, statusCode: 400);
    var folder = Str(file["parent-folder"]?["id"]) ?? "";
    lock (gate)
    {
        areaFiles.RemoveAll(f => f.Owner == U(c) && f.Folder == folder && f.Name == name);
        areaFiles.Add((U(c), folder, name, bytes));
    }
    return Results.Ok();
}
hub.MapPost("/filearea/addFile", (Func<HttpContext, Task<IResult>>)PutAreaFile);
hub.MapPost("/filearea/modifyFile", (Func<HttpContext, Task<IResult>>)PutAreaFile);

// DRM key service: every request is refused.
app.Map("/v1.0/keys/{**rest}", () => Results.Json(new { error = "key request refused" }, statusCode: 403));

// Vault.
object Details(VaultFile v) => new
{
    id = v.Id, name = v.Name, fileName = v.Name, type = v.Type, size = v.Bytes.Length, lastModified = v.LastModified,
    fileThumbnail = (string)null, techniques = Array.Empty<string>(), heightInMm = 0.0, widthInMm = 0.0
};
VaultFile Own(HttpContext c, string id) => vault.TryGetValue(id, out var v) && v.Owner == U(c) ? v : null;
static async Task<(string Name, string Type, byte[] Bytes)?> Upload(IFormCollection form)
{
    if (form.Files["file"] is not { } f) return null;
    using var ms = new MemoryStream();
    await f.CopyToAsync(ms);
    return (Path.GetFileNameWithoutExtension(f.FileName), Path.GetExtension(f.FileName).TrimStart('.').ToLowerInvariant(), ms.ToArray());
}
api.MapPost("/v1/files/search", async (HttpContext c) =>
{
    var q = await Body(c.Request) ?? new JsonObject();
    // Pages count from 1 (the app asks page 1 first); without PageIndex the first page is meant.
    var page = Math.Max(1, (int?)q["PageIndex"] ?? 1);
    var keyword = (string)q["SearchKeyword"];
    var types = (q["FileTypes"] as JsonArray)?.Select(Str).ToList();
    Func<VaultFile, object> key = (string)q["SortBy"] switch { "Name" => v => v.Name, "Size" => v => v.Bytes.Length, "Type" => v => v.Type, _ => v => v.LastModified };
    lock (gate)
    {
        var found = vault.Values.Where(v => v.Owner == U(c)
            // No file is starred or put in an album here, so those filters find nothing.
            && (bool?)q["Starred"] != true && !((q["SelectedAlbums"] as JsonArray)?.Count > 0)
            && (string.IsNullOrEmpty(keyword) || v.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase))
            && (types is not { Count: > 0 } || types.Contains(v.Type, StringComparer.OrdinalIgnoreCase)));
        var all = ((string)q["SortOrder"] == "asc" ? found.OrderBy(key) : found.OrderByDescending(key)).ToList();
        return J(new { results = all.Skip((page - 1) * VaultPageSize).Take(VaultPageSize).Select(Details).ToList(), totalCount = all.Count, pageIndex = page, pageSize = VaultPageSize });
    }
});
api.MapGet("/v1/views", () => J(new { views = Array.Empty<object>() }));
api.MapPost("/v1/files", async (HttpContext c) =>
{
    if (await Upload(await Form(c.Request)) is not { } u) return Results.BadRequest();
    var v = new VaultFile { Id = Guid.NewGuid().ToString("N"), Owner = U(c), Name = u.Name, Type = u.Type, Bytes = u.Bytes, LastModified = DateTime.UtcNow };
    lock (gate) { vault[v.Id] = v; return J(Details(v)); }
});
api.MapPut("/v1/files/{id}", async (string id, HttpContext c) =>
{
    if (await Upload(await Form(c.Request)) is not { } u) return Results.BadRequest();
    lock (gate)
    {
        if (Own(c, id) is not { } v) return Results.NotFound();
        (v.Name, v.Type, v.Bytes, v.LastModified) = (u.Name, u.Type, u.Bytes, DateTime.UtcNow);
        return J(Details(v));
    }
});
api.MapPut("/v1/files/{id}/rename", async (string id, HttpContext c) =>
{
    var name = (await Body(c.Request)) is JsonValue n && n.TryGetValue<string>(out var s) ? s : null;
    if (string.IsNullOrWhiteSpace(name)) return Results.BadRequest();
    lock (gate)
    {
        if (Own(c, id) is not { } v) return Results.NotFound();
        (v.Name, v.LastModified) = (name, DateTime.UtcNow);
        return J(new { id, name });
    }
});
api.MapDelete("/v1/files/{id}", (string id, HttpContext c) => { lock (gate) return Own(c, id) is null ? Results.NotFound() : vault.Remove(id) ? Results.NoContent() : Results.NotFound(); });
api.MapGet("/v1/files/download/{id}", (string id, HttpContext c) =>
{
    lock (gate) return Own(c, id) is { } v ? Results.File(v.Bytes, "application/octet-stream", $"{v.Name}.{v.Type}") : Results.NotFound();
});

// Fabric stash. Times are UTC.
api.MapGet("/v1/fabrics", (HttpContext c) => { lock (gate) return J(new { fabrics = fabrics.Values.Where(f => f.Owner == U(c) && f.Fabric["DeletedAt"] is null).Select(f => f.Fabric).ToList() }); });
api.MapGet("/v1/fabrics/trash", (HttpContext c) => { lock (gate) return J(fabrics.Values.Where(f => f.Owner == U(c) && f.Fabric["DeletedAt"] is not null).Select(f => f.Fabric).ToList()); });
api.MapGet("/v1/fabric-types", () => J(Seed.FabricTypes));
api.MapGet("/v1/fabric-materials", () => J(Seed.FabricMaterials));
api.MapPost("/v1/fabrics", async (HttpContext c) =>
{
    if (await Body(c.Request) is not JsonObject f) return Results.BadRequest();
    var id = Guid.NewGuid().ToString();
    (f["ID"], f["CreatedAt"], f["LastModified"], f["DeletedAt"]) = (id, DateTime.UtcNow, DateTime.UtcNow, null);
    lock (gate) { fabrics[id] = (U(c), f); return J(f); }
});
api.MapPut("/v1/fabrics/{id}", async (string id, HttpContext c) =>
{
    if (await Body(c.Request) is not JsonObject f) return Results.BadRequest();
    lock (gate)
    {
        if (!fabrics.TryGetValue(id, out var old) || old.Owner != U(c)) return Results.NotFound();
        (f["ID"], f["CreatedAt"], f["LastModified"], f["DeletedAt"]) = (id, old.Fabric["CreatedAt"]?.DeepClone(), DateTime.UtcNow, old.Fabric["DeletedAt"]?.DeepClone());
        fabrics[id] = (old.Owner, f);
        return J(f);
    }
});
IResult MarkDeleted(string id, HttpContext c, DateTime? when)
{
    lock (gate)
    {
        if (!fabrics.TryGetValue(id, out var f) || f.Owner != U(c)) return Results.NotFound();
        f.Fabric["DeletedAt"] = when;
        return Results.NoContent();
    }
}
api.MapDelete("/v1/fabrics/{id}", (string id, HttpContext c) => MarkDeleted(id, c, DateTime.UtcNow));
api.MapPut("/v1/fabrics/{id}/restore", (string id, HttpContext c) => MarkDeleted(id, c, null));

// Design and font library (public catalogue; no purchases, so a design file is refused).
app.MapGet("/api/v1/categories", () => J(new { categories = library["categories"] }));
IResult Search(HttpRequest r)
{
    var kind = r.Query["type"] == "font" || r.Path.StartsWithSegments("/api/v1/fonts") ? "fonts" : "designs";
    IEnumerable<JsonNode> items = library[kind]!.AsArray();
    var q = r.Query["q"].ToString();
    var categories = r.Query["categories"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
    items = items.Where(i => (q.Length == 0 || (Str(i["name"]) ?? "").Contains(q, StringComparison.OrdinalIgnoreCase))
        && (categories.Length == 0 || (i["categories"] as JsonArray)?.Any(x => categories.Contains(Str(x))) == true)
        && (r.Query["myPurchases"] != "true" && r.Query["purchases"] != "true" || (bool?)i["isPurchased"] == true)
        && (r.Query["myFavorites"] != "true" || (bool?)i["isFavorite"] == true));
    Func<JsonNode, string> key = r.Query["orderKey"] == "name" ? i => Str(i["name"]) : i => Str(i["publishedDate"]);
    var all = (r.Query["order"] == "desc" ? items.OrderByDescending(key, StringComparer.Ordinal) : items.OrderBy(key, StringComparer.Ordinal)).ToList();
    var offset = int.TryParse(r.Query["offset"], out var o) ? o : 0;
    var limit = int.TryParse(r.Query["limit"], out var l) && l > 0 ? l : all.Count;
    return J(new Dictionary<string, object> { [kind] = all.Skip(offset).Take(limit).ToList(), ["limit"] = limit, ["offset"] = offset, ["total"] = all.Count });
}
// The app asks designs/search and fonts/search.
foreach (var path in new[] { "search", "designs/search", "fonts/search" })
    app.MapGet("/api/v1/" + path, Search);
IResult Item(string kind, string sku) => library[kind]!.AsArray().FirstOrDefault(i => Str(i["sku"]) == sku) is { } i ? J(i) : Results.NotFound();
app.MapGet("/api/v1/designs/{sku}", (string sku) => Item("designs", sku));
app.MapGet("/api/v1/fonts/{sku}", (string sku) => Item("fonts", sku));
app.MapGet("/api/v1/designs/{sku}/file", () => Results.Json(new { error = "not purchased" }, statusCode: 403));

// Sewing support requests.
app.MapPost("/api/v2/accounts/email/support", async (HttpRequest r) =>
{
    if (await Body(r) is not JsonObject b) return Results.BadRequest();
    lock (gate) support.Add(b);
    return Results.Ok();
});

// Update checks: app (uwp), font packs (cfonts) and firmware (any other product).
static int CompareVersions(string a, string b)
{
    // The numbers in each, in turn: "2.500" is newer than "V2.400".
    var x = Regex.Matches(a, @"\d+").Select(m => m.Value).ToArray();
    var y = Regex.Matches(b, @"\d+").Select(m => m.Value).ToArray();
    for (var i = 0; i < Math.Max(x.Length, y.Length); i++)
    {
        string p = i < x.Length ? x[i] : "0", q = i < y.Length ? y[i] : "0";
        var c = long.TryParse(p, out var m) && long.TryParse(q, out var n) ? m.CompareTo(n) : string.CompareOrdinal(p, q);
        if (c != 0) return c;
    }
    return 0;
}
IResult UpdateCheck(string product, HttpRequest r)
{
    var folder = files is null ? null : Path.Combine(files, "updatecheck", product);
    var latest = folder is not null && Directory.Exists(folder)
        ? Directory.GetFiles(folder).Select(Path.GetFileName).Where(f => f != "languages.json").Order(Comparer<string>.Create((a, b) => CompareVersions(Path.GetFileNameWithoutExtension(a), Path.GetFileNameWithoutExtension(b)))).LastOrDefault()
        : null;
    if (latest is null) return Results.NoContent();
    var version = Path.GetFileNameWithoutExtension(latest);
    var asked = r.Query["SVER"].FirstOrDefault() ?? r.Query["version"].FirstOrDefault();
    var url = $"{r.Scheme}://{r.Host}/updatecheck/{product}/{Uri.EscapeDataString(latest)}";
    // The served firmware's languages, from languages.json beside it, each with that firmware's url; told also
    // when the version asked about is the newest.
    var languagesFile = Path.Combine(folder, "languages.json");
    var languages = File.Exists(languagesFile) ? JsonNode.Parse(File.ReadAllText(languagesFile))!.AsObject() : null;
    foreach (var language in languages ?? new JsonObject()) language.Value!["url"] = url;
    if (!string.IsNullOrEmpty(asked) && CompareVersions(asked, version) >= 0)
        return languages is null ? Results.NoContent() : J(new Dictionary<string, object> { ["languages"] = languages });
    var answer = product is "uwp" or "cfonts"
        ? new Dictionary<string, object> { ["download-url"] = url, ["version-number"] = version }
        : new Dictionary<string, object> { ["version-numbers"] = new[] { version }, ["download-urls"] = new[] { url } };
    if (languages is not null) answer["languages"] = languages;
    return J(answer);
}
app.MapGet("/updatecheck/{product}", UpdateCheck);
app.MapGet("/qa/updatecheck/{product}", UpdateCheck);

// The stand-in's own endpoints.
var own = app.MapGroup("/standin");
own.MapPut("/machines/{id}", async (string id, HttpRequest r) =>
{
    if (await Body(r) is not JsonObject m) return Results.BadRequest();
    m["clientId"] = id;
    m["online"] ??= "true";
    lock (gate) machines[id] = m;
    return Results.NoContent();
});
own.MapDelete("/machines/{id}", (string id) => { lock (gate) { statuses.Remove(id); projects.Remove(id); return machines.Remove(id) ? Results.NoContent() : Results.NotFound(); } });
own.MapPut("/machines/{id}/status", async (string id, HttpRequest r) =>
{
    if (await Body(r) is not JsonObject s) return Results.BadRequest();
    lock (gate) statuses[id] = s;
    return Results.NoContent();
});
own.MapPut("/machines/{id}/project", async (string id, HttpRequest r) =>
{
    if (await Body(r) is not JsonObject p) return Results.BadRequest();
    p["machineId"] = id;
    p["time"] ??= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    lock (gate) projects[id] = p;
    return Results.NoContent();
});
own.MapGet("/machines/{id}/messages", (string id) => { lock (gate) return J(messages.TryGetValue(id, out var l) ? l : new List<JsonNode>()); });
own.MapGet("/support", () => { lock (gate) return J(support); });
own.MapGet("/filearea", () => { lock (gate) return J(areaFiles.Select(f => new { owner = f.Owner, folder = f.Folder, name = f.Name, size = f.Bytes.Length }).ToList()); });

// Purchases and subscriptions are never paid.
app.MapFallback((HttpRequest r) => r.Path.Value is { } p && (p.Contains("purchase", StringComparison.OrdinalIgnoreCase) || p.Contains("subscription", StringComparison.OrdinalIgnoreCase))
    ? Results.Json(new { status = "unpaid", paid = false }, statusCode: 402) : Results.NotFound());

app.Run();

record Account(string Email, string Password, string FirstName, string LastName, long Id, Guid SewnetId);

class VaultFile
{
    public string Id, Owner, Name, Type;
    public byte[] Bytes;
    public DateTime LastModified;
}

static class Seed
{
    public static readonly object[] FabricTypes = new[] { "Cotton", "Linen", "Silk", "Wool", "Denim", "Fleece", "Jersey" }.Select((n, i) => new { id = $"{i + 1}", name = n }).ToArray();
    public static readonly object[] FabricMaterials = new[] { "Cotton", "Polyester", "Linen", "Silk", "Wool", "Viscose", "Elastane" }.Select((n, i) => new { id = $"{i + 1}", name = n }).ToArray();
    public const string Library = """
    {
      "categories": [
        { "id": 1, "name": "Animals", "categories": [ { "id": 2, "name": "Birds", "categories": [] }, { "id": 3, "name": "Cats", "categories": [] } ] },
        { "id": 4, "name": "Flowers", "categories": [] }
      ],
      "designs": [
        { "sku": "D1001", "name": "Bear Face", "categories": [1], "publishedDate": "2024-03-01", "price": "2.99", "allowedCountry": true, "designtype": "crafting",
          "isAvailableAsSinglePurchase": true, "isIncludedInSubscription": true, "isFavorite": false, "isPurchased": false, "heightInMm": 120.0, "widthInMm": 110.0,
          "colorBlockCount": 3, "stitchCount": 0, "image": null, "thumbnail": null, "designFileUrl": null, "designPageUrl": null },
        { "sku": "D1002", "name": "Songbird", "categories": [1, 2], "publishedDate": "2024-05-12", "price": "1.99", "allowedCountry": true, "designtype": "crafting",
          "isAvailableAsSinglePurchase": true, "isIncludedInSubscription": true, "isFavorite": false, "isPurchased": false, "heightInMm": 80.0, "widthInMm": 95.0,
          "colorBlockCount": 2, "stitchCount": 0, "image": null, "thumbnail": null, "designFileUrl": null, "designPageUrl": null },
        { "sku": "D1003", "name": "Rose Border", "categories": [4], "publishedDate": "2023-11-20", "price": "3.49", "allowedCountry": true, "designtype": "crafting",
          "isAvailableAsSinglePurchase": true, "isIncludedInSubscription": true, "isFavorite": false, "isPurchased": false, "heightInMm": 60.0, "widthInMm": 250.0,
          "colorBlockCount": 4, "stitchCount": 0, "image": null, "thumbnail": null, "designFileUrl": null, "designPageUrl": null }
      ],
      "fonts": [
        { "sku": "F2001", "name": "Script Sans", "publishedDate": "2024-01-10", "price": "4.99", "isPurchased": false, "isIncludedInSubscription": true, "thumbnail": null },
        { "sku": "F2002", "name": "Block Serif", "publishedDate": "2023-09-02", "price": "4.99", "isPurchased": false, "isIncludedInSubscription": true, "thumbnail": null }
      ]
    }
    """;
}
