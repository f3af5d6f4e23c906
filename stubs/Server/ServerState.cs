// Stand-in for the backend server: its state, the master data of seed.json and what the app posted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Evribex.Server
{
    public static class Body
    {
        public static async Task<string> ReadText(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            return await reader.ReadToEndAsync();
        }

        public static async Task<JsonNode> Read(HttpRequest request)
        {
            var text = await ReadText(request);
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
        }

        /// <summary>A posted JSON string, as the token endpoints receive it.</summary>
        public static async Task<string> ReadString(HttpRequest request) => (await Read(request)) is JsonValue value ? (string)value : null;

        public static IResult Json(JsonNode node) => Results.Content(node?.ToJsonString() ?? "null", "application/json");

        public static IResult Error(int status, string errorCode) =>
            Results.Content(new JsonObject { ["ErrorCode"] = errorCode, ["Message"] = errorCode }.ToJsonString(), "application/json", null, status);
    }

    public class ServerState
    {
        private readonly object sync = new object();
        private readonly JsonObject seed;
        private readonly int tokenLifetimeSeconds;
        private readonly int pageSize;
        private readonly Dictionary<string, DateTimeOffset> accessTokens = new Dictionary<string, DateTimeOffset>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();
        private readonly Dictionary<string, JsonArray> stored = new Dictionary<string, JsonArray>();
        private readonly Dictionary<Guid, (int PartSize, int PartCount, MemoryStream Data)> dumps = new Dictionary<Guid, (int, int, MemoryStream)>();
        private long nextSscc;
        private long nextSerial = 1;

        public ServerState(JsonObject seed, int tokenLifetimeSeconds, int pageSize)
        {
            this.seed = seed;
            this.tokenLifetimeSeconds = tokenLifetimeSeconds;
            this.pageSize = pageSize;
            nextSscc = (long)seed["Sscc"]["First"];
        }

        // ---- tokens ----

        public JsonObject Enroll(string activationCode)
        {
            lock (sync)
            {
                var codes = seed["ActivationCodes"].AsArray();
                var code = codes.FirstOrDefault(c => (string)c == activationCode);
                if (code == null) return null;
                codes.Remove(code);
                return NewTokens();
            }
        }

        public JsonObject Refresh(string refreshToken)
        {
            lock (sync)
            {
                return refreshToken != null && refreshTokens.Remove(refreshToken) ? NewTokens() : null;
            }
        }

        public void Deactivate(HttpRequest request)
        {
            lock (sync)
            {
                accessTokens.Clear();
                refreshTokens.Clear();
            }
        }

        private JsonObject NewTokens()
        {
            var access = Guid.NewGuid().ToString("N");
            var refresh = Guid.NewGuid().ToString("N");
            accessTokens[access] = DateTimeOffset.UtcNow.AddSeconds(tokenLifetimeSeconds);
            refreshTokens.Add(refresh);
            return new JsonObject
            {
                ["access_token"] = access,
                ["refresh_token"] = refresh,
                ["expires_in"] = tokenLifetimeSeconds,
                ["token_type"] = "Bearer"
            };
        }

        public bool IsAuthorized(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7) : request.Query["access_token"].ToString();
            lock (sync)
            {
                return accessTokens.TryGetValue(token, out var expiry) && expiry > DateTimeOffset.UtcNow;
            }
        }

        public IResult Authorized(HttpRequest request, Func<IResult> answer) => IsAuthorized(request) ? answer() : Results.StatusCode(401);

        // ---- master data ----

        public JsonNode Copy(string section)
        {
            lock (sync) return seed[section]?.DeepClone();
        }

        public JsonObject DeviceConfiguration()
        {
            var device = Copy("Device").AsObject();
            device["CurrentServerDateTime"] = DateTimeOffset.UtcNow.ToString("o");
            return device;
        }

        /// <summary>The items of a section updated after the date; all of them without a date.</summary>
        public JsonArray Since(string section, string since)
        {
            var from = ParseDate(since);
            var items = Copy(section)?.AsArray() ?? new JsonArray();
            return new JsonArray(items.Where(i => from == null || LastUpdate(i) > from).Select(i => i.DeepClone()).ToArray());
        }

        public JsonObject Products(Func<JsonNode, bool> match) => new JsonObject
        {
            ["Products"] = new JsonArray((Copy("Products")?.AsArray() ?? new JsonArray()).Where(match).Select(p => p.DeepClone()).ToArray()),
            ["Mappings"] = new JsonArray()
        };

        /// <summary>A page of the section's items updated after the date, in date order, the rest announced by More.</summary>
        public JsonObject Page(string section, string listName, string since, string skipText)
        {
            var from = ParseDate(since);
            var skip = int.TryParse(skipText, out var s) ? s : 0;
            var items = (Copy(section)?.AsArray() ?? new JsonArray()).Where(i => from == null || LastUpdate(i) >= from).OrderBy(LastUpdate).ToList();
            var page = items.Skip(skip).Take(pageSize).ToList();
            var hasMore = items.Count > skip + page.Count;
            return new JsonObject
            {
                [listName] = new JsonArray(page.Select(i => i.DeepClone()).ToArray()),
                ["More"] = new JsonObject
                {
                    ["Since"] = (from ?? DateTimeOffset.MinValue).ToString("o"),
                    ["Skip"] = skip + page.Count,
                    ["HasMore"] = hasMore
                }
            };
        }

        public JsonObject AggregationPage(string since, string lastEventIdText)
        {
            var from = ParseDate(since);
            var lastEventId = long.TryParse(lastEventIdText, out var id) ? id : 0;
            var events = AllAggregations().Where(e => (long?)e["Id"] > lastEventId && (from == null || LastUpdate(e, "EventDateTimeUtc") >= from))
                .OrderBy(e => (long?)e["Id"]).ToList();
            var page = events.Take(pageSize).ToList();
            return new JsonObject
            {
                ["Events"] = new JsonArray(page.Select(e => e.DeepClone()).ToArray()),
                ["More"] = new JsonObject
                {
                    ["Since"] = (from ?? DateTimeOffset.MinValue).ToString("o"),
                    ["FirstSync"] = from == null,
                    ["LastEventId"] = page.Count > 0 ? (long)page[^1]["Id"] : lastEventId,
                    ["HasMore"] = events.Count > page.Count
                }
            };
        }

        public JsonObject AggregationContent(string itemCode)
        {
            var aggregation = AllAggregations().LastOrDefault(e => (string)e["Parent"]?["ItemCode"] == itemCode);
            return new JsonObject
            {
                ["Found"] = aggregation != null,
                ["Source"] = "Server",
                ["ItemCode"] = itemCode,
                ["AggEvent"] = aggregation?.DeepClone()
            };
        }

        private List<JsonNode> AllAggregations()
        {
            lock (sync)
            {
                return (seed["Aggregations"]?.AsArray() ?? new JsonArray()).ToList();
            }
        }

        /// <summary>
        /// New SSCC codes from the range: extension digit, company prefix, serial and check digit.
        /// </summary>
        public JsonObject SsccCodes(int count)
        {
            lock (sync)
            {
                var enabled = seed["Device"]["DeviceSettings"].AsArray().Any(s => (string)s["Name"] == "SsccManagementEnable" && (string)s["Value"] == "True");
                if (!enabled) return new JsonObject { ["IsSuccess"] = false, ["ErrorCode"] = "SsccManagementDisabled" };
                if (count <= 0) return new JsonObject { ["IsSuccess"] = false, ["ErrorCode"] = "InvalidNumberOfCodes" };
                var range = seed["Sscc"];
                if (nextSscc + count - 1 > (long)range["Last"]) return new JsonObject { ["IsSuccess"] = false, ["ErrorCode"] = "NoMoreRangeAvailable" };

                var prefix = (string)range["ExtensionDigit"] + (string)range["CompanyPrefix"];
                var codes = new JsonArray();
                for (var i = 0; i < count; i++)
                {
                    var body = prefix + (nextSscc++).ToString().PadLeft(17 - prefix.Length, '0');
                    var sscc = body + CheckDigit(body);
                    codes.Add(new JsonObject { ["Code"] = sscc, ["HumanCode"] = "(00)" + sscc });
                }

                return new JsonObject { ["IsSuccess"] = true, ["Codes"] = codes };
            }
        }

        private static int CheckDigit(string digits)
        {
            var sum = digits.Reverse().Select((c, i) => (c - '0') * (i % 2 == 0 ? 3 : 1)).Sum();
            return (10 - sum % 10) % 10;
        }

        public string NewSerial()
        {
            lock (sync) return (nextSerial++).ToString("D12");
        }

        public string LatestStockMovementDate()
        {
            var movements = Copy("StockMovements")?.AsArray() ?? new JsonArray();
            return movements.Count == 0 ? null : movements.Max(m => LastUpdate(m)).ToString("o");
        }

        // ---- what the app posts ----

        public IResult Store(string kind, JsonNode body)
        {
            if (body == null) return Results.BadRequest();
            lock (sync)
            {
                if (!stored.TryGetValue(kind, out var list)) stored[kind] = list = new JsonArray();
                list.Add(new JsonObject { ["ReceivedAt"] = DateTimeOffset.UtcNow.ToString("o"), ["Body"] = body.DeepClone() });
            }

            return Body.Json(new JsonObject { ["Status"] = "Successful", ["TransmissionUid"] = Guid.NewGuid().ToString("N"), ["Messages"] = new JsonArray() });
        }

        /// <summary>A generic event, checked as the contract's validator checks it.</summary>
        public IResult StoreGeneric(string trackingLocationCode, string body)
        {
            var request = Newtonsoft.Json.JsonConvert.DeserializeObject<Evribex.Tracking.Contract.Event.StoreGenericEventRequest>(body, new ItemByFields());
            var result = new Evribex.Tracking.Contract.Event.StoreGenericEventRequest.StoreGenericEventRequestValidator().Validate(request);
            if (!result.IsValid)
            {
                var messages = new JsonArray(result.Errors.Select(e => (JsonNode)new JsonObject { ["MessageCode"] = 400, ["Message"] = e.ErrorMessage }).ToArray());
                return Results.Content(new JsonObject { ["Status"] = "Failed", ["Messages"] = messages }.ToJsonString(), "application/json", null, 422);
            }

            return Store("GenericEvent:" + trackingLocationCode, JsonNode.Parse(body));
        }

        /// <summary>
        /// A generic event's items carry no kind: a code with a product is a commissioning item, a code alone a
        /// serialized item, a product with a quantity a quantity item (the contract's three item classes).
        /// </summary>
        private sealed class ItemByFields : Newtonsoft.Json.JsonConverter<Evribex.Tracking.Contract.ComplexType.Item>
        {
            public override bool CanWrite => false;

            public override Evribex.Tracking.Contract.ComplexType.Item ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType,
                Evribex.Tracking.Contract.ComplexType.Item existingValue, bool hasExistingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                var fields = Newtonsoft.Json.Linq.JObject.Load(reader);
                Evribex.Tracking.Contract.ComplexType.Item item = fields["machineReadableCode"] == null ? new Evribex.Tracking.Contract.ComplexType.QuantityItem()
                    : fields["productCode"] == null ? new Evribex.Tracking.Contract.ComplexType.SerializedItem() : new Evribex.Tracking.Contract.ComplexType.CommissioningItem();
                serializer.Populate(fields.CreateReader(), item);
                return item;
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, Evribex.Tracking.Contract.ComplexType.Item value, Newtonsoft.Json.JsonSerializer serializer) =>
                throw new NotSupportedException();
        }

        /// <summary>The events received: an event message's event uid, or a generic event's key.</summary>
        private List<(string EventUid, JsonNode Received)> ReceivedEvents() =>
            stored.Values.SelectMany(list => list).Where(e => e["Body"] is JsonObject).Select(e => ((string)e["Body"]["event"]?["eventUid"] ?? (string)e["Body"]["key"], e))
                .Where(e => e.Item1 != null).ToList();

        /// <summary>The status of each asked event that was received.</summary>
        public JsonArray TransmissionStatus(JsonNode request)
        {
            var asked = (request?["events"]?.AsArray() ?? new JsonArray()).Select(e => (string)e["eventUid"]).Where(u => u != null).ToHashSet();
            lock (sync)
            {
                return new JsonArray(ReceivedEvents()
                    .Where(e => asked.Contains(e.EventUid))
                    .Select(e => (JsonNode)new JsonObject
                    {
                        ["EventUid"] = e.EventUid,
                        ["TransmissionId"] = Guid.NewGuid(),
                        ["TransmissionTargetId"] = new Guid((int?)request["TargetType"] ?? 0, 0, 0, new byte[8]),
                        ["RecordDate"] = (string)e.Received["ReceivedAt"],
                        ["LastUpdateDate"] = (string)e.Received["ReceivedAt"],
                        ["Status"] = 4,
                        ["ResponseStatus"] = 200
                    }).ToArray());
            }
        }

        public JsonObject TransmissionDetail(string eventUid)
        {
            JsonNode received;
            lock (sync) received = ReceivedEvents().LastOrDefault(e => e.EventUid == eventUid).Received;
            return new JsonObject
            {
                ["ResponseMessage"] = received != null ? $"Received {(string)received["ReceivedAt"]}" : "Not received",
                ["AcknowledgmentStatus"] = received != null ? "Successful" : "Unknown",
                ["AcknowledgmentTransmissionStatus"] = received != null ? 4 : 0
            };
        }

        public JsonObject StartDump(JsonNode request)
        {
            const int partSize = 64 * 1024;
            var size = (long?)request?["SizeInBytes"] ?? 0;
            var id = Guid.NewGuid();
            var parts = (int)Math.Max(1, (size + partSize - 1) / partSize);
            lock (sync) dumps[id] = (partSize, parts, new MemoryStream());
            return new JsonObject { ["DumpId"] = id, ["PartSize"] = partSize, ["PartCount"] = parts };
        }

        public IResult DumpPart(Guid dumpId, int part, byte[] data)
        {
            lock (sync)
            {
                if (!dumps.TryGetValue(dumpId, out var dump) || part < 0 || part >= dump.PartCount) return Results.NotFound();
                dump.Data.Position = (long)part * dump.PartSize;
                dump.Data.Write(data);
            }

            return Results.Ok();
        }

        public JsonObject StoredView()
        {
            lock (sync)
            {
                var view = new JsonObject();
                foreach (var kind in stored) view[kind.Key] = kind.Value.DeepClone();
                view["CrashDumps"] = new JsonArray(dumps.Select(d => (JsonNode)new JsonObject { ["DumpId"] = d.Key, ["Bytes"] = d.Value.Data.Length }).ToArray());
                return view;
            }
        }

        /// <summary>
        /// The app sends dates unescaped ("2026-06-01 10:00:00.000 +00:00"), so the offset's "+" arrives as a space.
        /// </summary>
        private static DateTimeOffset? ParseDate(string text) =>
            DateTimeOffset.TryParse(text?.Replace("  ", " +"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date) ? date : null;

        private static DateTimeOffset LastUpdate(JsonNode item) => LastUpdate(item, "LastUpdateDate");

        private static DateTimeOffset LastUpdate(JsonNode item, string name) => ParseDate((string)item?[name]) ?? DateTimeOffset.MinValue;
    }
}
