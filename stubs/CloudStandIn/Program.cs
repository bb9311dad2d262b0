// Stand-in for the cloud that the Media Bridge talks to (none of it can be had here): the OAuth token service
// (client credentials), the media API (medias kept in memory per patient), blob storage (each PUT body kept in a
// folder), and the bridges' SignalR 2 hub. Started with --ClientId and --ClientSecret; --BlobFolder is optional.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var clientId = app.Configuration["ClientId"];
var clientSecret = app.Configuration["ClientSecret"];
var blobFolder = app.Configuration["BlobFolder"] ?? Path.Combine(Path.GetTempPath(), "cloud-stand-in-blobs");
Directory.CreateDirectory(blobFolder);
var medias = new ConcurrentDictionary<string, MediaRecord>();

// A token is its expiry signed with the client secret, so that it stays valid when the stand-in restarts.
string Sign(string expires) => Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(clientSecret ?? ""), Encoding.UTF8.GetBytes(expires)));

bool Authorized(HttpContext context)
{
    var token = context.Request.Headers.Authorization.ToString().Split(' ', '.');
    return token.Length == 3 && token[0] == "Bearer" && token[2] == Sign(token[1])
        && long.TryParse(token[1], out var expires) && DateTime.UtcNow.Ticks < expires;
}

app.MapPost("/token", async (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    if (form["grant_type"] != "client_credentials" || form["client_id"] != clientId || form["client_secret"] != clientSecret)
        return Results.Json(new { error = "invalid_client" }, statusCode: 401);
    var issued = DateTime.UtcNow;
    var expires = issued.AddHours(1).Ticks.ToString();
    return Results.Json(new JsonObject
    {
        ["access_token"] = expires + "." + Sign(expires), ["token_type"] = "bearer", ["client_id"] = clientId, ["scope"] = "media",
        [".issued"] = issued.ToString("o"), [".expires"] = issued.AddHours(1).ToString("o")
    });
});

app.MapGet("/api/medias", (HttpContext context) =>
    Authorized(context) ? Results.Json(medias.Values.OrderBy(m => m.Created)) : Results.Unauthorized());

app.MapPost("/api/patients/{patientId}/medias", async (HttpContext context, string patientId) =>
{
    if (!Authorized(context)) return Results.Unauthorized();
    var request = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
    var id = Guid.NewGuid().ToString("N");
    var signature = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    var media = new MediaRecord(id, patientId, (string)request?["FileName"], (string)request?["ImageMeta"]?["ContentType"],
        $"{context.Request.Scheme}://{context.Request.Host}/blobs/{id}?sig={signature}", DateTime.UtcNow);
    medias[id] = media;
    return Results.Json(media);
});

app.MapPost("/api/patients/{patientId}/medias/{id}/validate", (HttpContext context, string patientId, string id) =>
{
    if (!Authorized(context)) return Results.Unauthorized();
    if (!medias.TryGetValue(id, out var media) || media.PatientIdentifier != patientId) return Results.NotFound();
    var blob = Path.Combine(blobFolder, id);
    if (!File.Exists(blob)) return Results.Conflict(new { error = "blob not uploaded" });
    medias[id] = media = media with { Size = new FileInfo(blob).Length, Validated = true };
    return Results.Json(media);
});

app.MapPut("/blobs/{id}", async (HttpContext context, string id, string sig) =>
{
    // The sig is a random string stored with the media and compared as it is, so it never expires.
    // An Azure Storage SAS, by contrast, is signed with the account key and carries an expiry and
    // permissions.
    if (!medias.TryGetValue(id, out var media) || !media.AccessKeyUri.EndsWith("?sig=" + sig)) return Results.StatusCode(403);
    if (context.Request.Headers["x-ms-blob-type"] != "BlockBlob") return Results.BadRequest();
    using (var file = File.Create(Path.Combine(blobFolder, id)))
        await context.Request.Body.CopyToAsync(file);
    return Results.StatusCode(201);
});

app.MapGet("/blobs/{id}", (string id, string sig) =>
    medias.TryGetValue(id, out var media) && media.AccessKeyUri.EndsWith("?sig=" + sig) && File.Exists(Path.Combine(blobFolder, id))
        ? Results.File(Path.Combine(blobFolder, id), media.ContentType ?? "application/octet-stream") : Results.NotFound());

BridgeHub.Map(app, Authorized);

app.Run();

record MediaRecord(string Identifier, string PatientIdentifier, string FileName, string ContentType, string AccessKeyUri, DateTime Created)
{
    public long Size { get; init; }
    public bool Validated { get; init; }
}
