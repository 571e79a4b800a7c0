// A stand-in for the access control terminal, not a terminal: it answers just the ISAPI requests that the
// gateway sends, for the account and password it was started with (HTTP Basic), keeps cards and faces in
// memory, and prints one line for each change it makes or refuses.
using System.Text;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();
var login = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(app.Configuration["account"] + ":" + app.Configuration["password"]));
var cards = new HashSet<string>();
var faces = new HashSet<string>();
var ok = new { statusCode = 1, statusString = "OK" };

IResult Answer(bool done, string line)
{
    Console.WriteLine(done ? line : "refused: " + line);
    return done ? Results.Ok(ok) : Results.BadRequest(new { statusCode = 4, statusString = "Invalid Content" });
}

app.Use(async (context, next) =>
{
    if (context.Request.Headers.Authorization != login)
    {
        context.Response.StatusCode = 401;
        context.Response.Headers.WWWAuthenticate = "Basic";
        return;
    }
    await next();
});
app.MapGet("/ISAPI/System/deviceInfo", () => Results.Ok(ok));
app.MapPost("/ISAPI/AccessControl/CardInfo/Record", (JsonObject body) =>
{
    var card = body["CardInfo"];
    var cardNo = (string)card["cardNo"];
    return Answer(!string.IsNullOrEmpty(cardNo) && cards.Add(cardNo), "card added " + card.ToJsonString());
});
app.MapPut("/ISAPI/AccessControl/CardInfo/Delete", (JsonObject body) =>
{
    var cardNo = (string)body["CardInfoDelCond"]["CardNoList"][0]["cardNo"];
    return Answer(cards.Remove(cardNo), "card removed " + cardNo);
});
app.MapPost("/ISAPI/Intelligent/FDLib/FaceDataRecord", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var cardNo = (string)JsonNode.Parse(form["FaceDataRecord"].ToString())["FPID"];
    var picture = form.Files["img"];
    return Answer(picture != null && cards.Contains(cardNo) && faces.Add(cardNo), $"face added {cardNo} {picture?.Length ?? 0} bytes");
});
app.MapPut("/ISAPI/Intelligent/FDLib/FDSearch/Delete", (JsonObject body) =>
{
    var cardNo = (string)body["FPID"][0]["value"];
    return Answer(faces.Remove(cardNo), "face removed " + cardNo);
});
app.Run();
