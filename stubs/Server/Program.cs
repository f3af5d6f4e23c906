// Stand-in for the backend server the app talks to: the endpoints the app calls, answered from the master data loaded
// from seed.json and from what the app posts. Bound to 127.0.0.1 on the port of its settings (appsettings.json).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Evribex.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration.GetSection("Server");
builder.WebHost.UseUrls($"http://127.0.0.1:{settings.GetValue("Port", 5080)}");
builder.Services.AddRequestDecompression();
var app = builder.Build();
app.UseRequestDecompression();

var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, settings["SeedFile"] ?? "seed.json"))).AsObject();
var state = new ServerState(seed, settings.GetValue("TokenLifetimeSeconds", 3600), settings.GetValue("PageSize", 100));

// Enrollment and tokens
app.MapPost("/AccessToken/v1/Enroll", async (HttpRequest request) =>
    state.Enroll(await Body.ReadString(request)) is { } tokens ? Body.Json(tokens) : Body.Error(400, "InvalidActivationCode"));
app.MapPost("/AccessToken/v1/Refresh", async (HttpRequest request) =>
    state.Refresh(await Body.ReadString(request)) is { } tokens ? Body.Json(tokens) : Results.StatusCode(401));
app.MapPost("/Device/DeactivateDevice", (HttpRequest request) => state.Authorized(request, () =>
{
    state.Deactivate(request);
    return Results.Ok();
}));

// Master data
app.MapGet("/Device/GetConfig", (HttpRequest r) => state.Authorized(r, () => Body.Json(state.DeviceConfiguration())));
app.MapGet("/Device/GetCodeFormats", (HttpRequest r) => state.Authorized(r, () => Body.Json(state.Since("CodeFormats", r.Query["lastSyncDate"]))));
app.MapGet("/Device/GetDeviceProductsV2", (HttpRequest r) => state.Authorized(r, () => Body.Json(new JsonObject
{
    ["Products"] = state.Since("Products", r.Query["lastSyncDate"]),
    ["Mappings"] = state.Since("ProductMappings", r.Query["lastSyncDate"])
})));
app.MapGet("/Device/GetBusinessEntitiesWithTags", (HttpRequest r) => state.Authorized(r, () => Body.Json(new JsonObject
{
    ["BusinessEntities"] = state.Since("BusinessEntities", r.Query["lastSyncDate"]),
    ["LastSynchronizationTags"] = r.Query["lastTagList"].ToString()
})));
app.MapGet("/Device/GetBusinessEntityLinks", (HttpRequest r) => state.Authorized(r, () => Body.Json(state.Copy("BusinessEntityLinks"))));
app.MapGet("/Device/GetDeviceTypeDescriptorsV2", (HttpRequest r) => state.Authorized(r, () => Body.Json(new JsonObject
{
    ["ItemTypes"] = state.Since("ItemTypes", r.Query["lastItemTypeSyncDate"]),
    ["EventTypes"] = state.Since("EventTypes", r.Query["lastEventTypeSyncDate"])
})));
app.MapGet("/Device/GetTrackingLocationUsers", (HttpRequest r) => state.Authorized(r, () => Body.Json(state.Since("Users", r.Query["lastSyncDate"]))));
app.MapGet("/Device/GetTrackingLocationRevokedUsers", (HttpRequest r) => state.Authorized(r, () =>
    state.Since("RevokedUsers", r.Query["lastSyncDate"]) is { Count: > 0 } revoked ? Body.Json(revoked) : Results.NotFound()));
app.MapGet("/Device/GetSomeAggregations", (HttpRequest r) => state.Authorized(r, () => Body.Json(state.AggregationPage(r.Query["since"], r.Query["lastEventId"]))));
app.MapGet("/Device/GetSomePreparationEvents2", (HttpRequest r) => state.Authorized(r, () => Body.Json(state.Page("PreparationEvents", "Events", r.Query["since"], r.Query["skip"]))));
app.MapGet("/BasicStockControl/v1/Movements", (HttpRequest r) => state.Authorized(r, () => Body.Json(state.Page("StockMovements", "Movements", r.Query["since"], r.Query["skip"]))));
app.MapGet("/Device/GetSsccCodesV2", (HttpRequest r) => state.Authorized(r, () => Body.Json(state.SsccCodes(int.TryParse(r.Query["numberCodes"], out var n) ? n : 0))));

// Lookups
app.MapGet("/Device/ResolveProductV2", (HttpRequest r) => state.Authorized(r, () => Body.Json(state.Products(p => (string)p["ProductCode"] == r.Query["productCode"]))));
app.MapPost("/Device/ResolveProductBySkuV2", async (HttpRequest r) =>
{
    var skus = (await Body.Read(r))?.AsArray().Select(s => (string)s).ToHashSet();
    return state.Authorized(r, () => Body.Json(state.Products(p => skus?.Contains((string)p["ProductCode"]) == true)));
});
app.MapGet("/Device/GenerateSerialNumbers", (HttpRequest r) => state.Authorized(r, () =>
    Body.Json(new JsonArray(Enumerable.Range(0, int.TryParse(r.Query["nbCodes"], out var n) ? n : 0).Select(_ => (JsonNode)state.NewSerial()).ToArray()))));
app.MapPost("/Aggregation/v1/Content", async (HttpRequest r) =>
{
    var itemCode = (string)(await Body.Read(r))?["ItemCode"];
    return state.Authorized(r, () => Body.Json(state.AggregationContent(itemCode)));
});
app.MapGet("/Device/GetDispatchInformation", (HttpRequest r) => state.Authorized(r, () => Results.NotFound()));

// What the app sends
foreach (var kind in new[] { "StoreEvent", "StoreAggregation", "StoreNotification", "RecallEvent" })
{
    app.MapPost("/DeviceTransmission/v1/" + kind, async (HttpRequest r) =>
    {
        var body = await Body.Read(r);
        return state.Authorized(r, () => state.Store(kind, body));
    });
}

foreach (var kind in new[] { "StoreDeliveryNote", "StoreInvoice", "StorePaymentReceipt" })
{
    app.MapPost("/Transactional/v1/" + kind, async (HttpRequest r) =>
    {
        var body = await Body.Read(r);
        return state.Authorized(r, () => state.Store(kind, body));
    });
}

app.MapPost("/Tracking/v1/tl/{code}/event/generic", async (HttpRequest r, string code) =>
{
    var body = await Body.ReadText(r);
    return state.Authorized(r, () => state.StoreGeneric(code, body));
});
app.MapPost("/Device/StoreDeviceProperties", async (HttpRequest r) =>
{
    var body = await Body.Read(r);
    return state.Authorized(r, () => state.Store("StoreDeviceProperties", body));
});
app.MapPost("/DeviceTransmission/v1/GetMessagesTransmissionsStatus", async (HttpRequest r) =>
{
    var request = await Body.Read(r);
    return state.Authorized(r, () => Body.Json(state.TransmissionStatus(request)));
});
app.MapGet("/DeviceTransmission/v1/GetEventTransmissionDetails", (HttpRequest r) => state.Authorized(r, () => Body.Json(state.TransmissionDetail(r.Query["eventUid"]))));

// Crash dumps
app.MapPost("/Audit/devicedump/upload", async (HttpRequest r) =>
{
    var request = await Body.Read(r);
    return state.Authorized(r, () => Body.Json(state.StartDump(request)));
});
app.MapPut("/Audit/devicedump/upload/{dumpId}/{part}", async (HttpRequest r, Guid dumpId, int part) =>
{
    using var bytes = new MemoryStream();
    await r.Body.CopyToAsync(bytes);
    return state.Authorized(r, () => state.DumpPart(dumpId, part, bytes.ToArray()));
});

// Live notifications: a server-sent event stream of the latest stock movement date.
app.MapGet("/Live/events", async (HttpContext context) =>
{
    if (!state.IsAuthorized(context.Request))
    {
        context.Response.StatusCode = 401;
        return;
    }

    context.Response.ContentType = "text/event-stream";
    var sent = (string)null;
    while (!context.RequestAborted.IsCancellationRequested)
    {
        var latest = state.LatestStockMovementDate();
        if (latest != null && latest != sent)
        {
            await context.Response.WriteAsync($"data: {latest}\n\n");
            sent = latest;
        }

        await context.Response.Body.FlushAsync();
        await Task.Delay(1000);
    }
});

// For a person: what the app sent.
app.MapGet("/stored", () => Body.Json(state.StoredView()));

app.Run();
