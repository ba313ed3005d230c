// Stand-in for the company's dispatch server: the calls the app makes, answered from the seed
// data in seed.json and what the app sends, kept in memory. Each request prints one line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public class DispatchServer
{
    readonly object gate = new object();
    readonly JsonObject seed;
    readonly Dictionary<int, string> tokens = new Dictionary<int, string>();

    public List<JsonNode> CommLogs { get; } = new List<JsonNode>();
    public List<JsonNode> LocationTracks { get; } = new List<JsonNode>();
    public List<JsonNode> LiveLocations { get; } = new List<JsonNode>();
    public Dictionary<int, string> TokensFCM { get; } = new Dictionary<int, string>();
    public Dictionary<int, bool> ReadyForOrders { get; } = new Dictionary<int, bool>();
    public Dictionary<string, byte[]> PODs { get; } = new Dictionary<string, byte[]>();

    public DispatchServer(string seedPath)
    {
        seed = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
    }

    public static void Main(string[] args)
    {
        Build(args, out _).Run();
    }

    public static WebApplication Build(string[] args, out DispatchServer server)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var store = server = new DispatchServer(Path.Combine(AppContext.BaseDirectory, "seed.json"));
        store.Map(app);
        return app;
    }

    JsonArray Array(string name) => seed[name].AsArray();

    public JsonNode Shipment(string awb) => Array("Shipments").FirstOrDefault(s => Str(s, "AWB") == awb);
    static int Int(JsonNode node, string name) => node?[name]?.GetValue<int>() ?? 0;
    static string Str(JsonNode node, string name) => node?[name]?.GetValue<string>();
    static void Log(HttpContext http, string what) => Console.WriteLine($"[server] {http.Request.Method} {http.Request.Path}: {what}");

    JsonNode Company(HttpContext http)
    {
        int.TryParse(http.Request.Headers["CompanyID"], out int id);
        return Array("Companies").FirstOrDefault(c => Int(c, "ClientID") == id);
    }

    /// <summary>The runner whose current token the request carries, if it is runner {id}.</summary>
    JsonNode Runner(HttpContext http, int id)
    {
        string token = http.Request.Headers["AccessToken"];
        return tokens.TryGetValue(id, out string current) && current == token && !string.IsNullOrEmpty(token)
            ? Array("Runners").First(r => Int(r, "RunnerID") == id)
            : null;
    }

    IResult Refused(HttpContext http, string why)
    {
        Log(http, "refused: " + why);
        return Results.StatusCode(StatusCodes.Status401Unauthorized);
    }

    static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

    IEnumerable<JsonNode> OpenShipments(int runnerID) => Array("Shipments").Where(s => Int(s, "RunnerID") == runnerID && Int(s, "StatusID") == 4);
    IEnumerable<JsonNode> OpenPickups(int runnerID) => Array("Pickups").Where(p => Int(p, "AssignedTo") == runnerID && !(p["Updated"]?.GetValue<bool>() ?? false));

    /// <summary>The runner's info with what was delivered counted again.</summary>
    JsonNode RunnerInfo(JsonNode runner)
    {
        var info = runner["Info"].DeepClone();
        var delivered = Array("Shipments").Where(s => Int(s, "RunnerID") == Int(runner, "RunnerID") && Int(s, "StatusID") == 5).ToList();
        info["DeliveredCount"] = delivered.Count;
        info["CollectdValue"] = delivered.Sum(s => s["CollectedValue"].GetValue<double>());
        return info;
    }

    void Map(WebApplication app)
    {
        app.MapGet("/clients.json", (HttpContext http) =>
        {
            string host = $"{http.Request.Scheme}://{http.Request.Host}/";
            var list = new JsonArray(Array("Companies").Select(c => (JsonNode)new JsonObject
            {
                ["ClientID"] = Int(c, "ClientID"),
                ["CompanyName"] = Str(c, "CompanyName"),
                ["APIHost"] = host,
                ["APIPath"] = Str(c, "APIPath"),
                ["ApiVersion"] = Int(c, "ApiVersion"),
                ["ShowLogo"] = c["ShowLogo"].GetValue<bool>(),
            }).ToArray());
            Log(http, $"{list.Count} companies");
            return Json(new JsonObject { ["ClientsList"] = list });
        });

        app.MapGet("/api/Free/v4/GetFreeInfo", (HttpContext http) =>
        {
            var company = Company(http);
            if (company == null)
                return Refused(http, "unknown company");
            Log(http, "free info of " + Str(company, "CompanyName"));
            return Json(company["FreeInfo"].DeepClone());
        });

        foreach (string version in new[] { "V6", "V7" })
        {
            string api = "/api/RunnerUsers/" + version;

            app.MapPost(api + "/Login", (HttpContext http, JsonObject body) =>
            {
                lock (gate)
                {
                    var company = Company(http);
                    string username = Str(body, "username") ?? Str(body, "Username");
                    string password = Str(body, "password") ?? Str(body, "Password");
                    var runner = Array("Runners").FirstOrDefault(r => Int(r, "ClientID") == Int(company, "ClientID") && Str(r, "Username") == username);
                    if (company == null || runner == null || Str(runner, "Password") != password)
                        return Refused(http, $"wrong user or password for {username}");
                    int id = Int(runner, "RunnerID");
                    tokens[id] = Guid.NewGuid().ToString("N");
                    Log(http, $"runner {id} signed in");
                    return Json(new JsonObject
                    {
                        ["SessionID"] = Environment.TickCount & 0x7fffffff,
                        ["UserID"] = id,
                        ["RunnerID"] = id,
                        ["LoginTime"] = DateTime.Now,
                        ["LastActionTime"] = DateTime.Now,
                        ["IsActive"] = true,
                        ["AccessToken"] = tokens[id],
                        ["Username"] = username,
                        ["RunnerName"] = runner["Info"]["RunnerName"].DeepClone(),
                    });
                }
            });

            app.MapGet(api + "/GetRunnerData/{id:int}", (HttpContext http, int id) =>
            {
                lock (gate)
                {
                    var runner = Runner(http, id);
                    if (runner == null)
                        return Refused(http, $"no valid token for runner {id}");
                    var company = Array("Companies").First(c => Int(c, "ClientID") == Int(runner, "ClientID"));
                    var data = new JsonObject();
                    foreach (string lookup in new[] { "DeliveryStatuses", "Reasons", "Links", "Recipients", "PickupStatuses", "SMSTemplates" })
                        data[lookup] = Array(lookup).DeepClone();
                    data["Settings"] = company["Settings"].DeepClone();
                    data["Shipments"] = new JsonArray(OpenShipments(id).Select(s => s.DeepClone()).ToArray());
                    data["Pickups"] = new JsonArray(OpenPickups(id).Select(p => p.DeepClone()).ToArray());
                    data["RunnerInfo"] = RunnerInfo(runner);
                    Log(http, $"runner {id}: {data["Shipments"].AsArray().Count} shipments, {data["Pickups"].AsArray().Count} pickups");
                    return Json(data);
                }
            });

            app.MapPost(api + "/UpdateRunnerData/{id:int}", (HttpContext http, int id, JsonObject body) =>
            {
                lock (gate)
                {
                    var runner = Runner(http, id);
                    if (runner == null)
                        return Refused(http, $"no valid token for runner {id}");
                    var shipmentUpdts = new JsonArray();
                    foreach (var upd in body["ShipmentUpds"]?.AsArray() ?? new JsonArray())
                    {
                        var shipment = Array("Shipments").FirstOrDefault(s => Str(s, "AWB") == Str(upd, "AWB") && Int(s, "RunnerID") == id);
                        if (shipment != null)
                            foreach (string field in new[] { "StatusID", "ReasonID", "RecipientID", "RecipientName", "IDNO", "IsPassport", "Delivered", "NotDelivered", "DeliveryDate", "Lat", "Lon", "JsonData", "UpdateNotes", "CollectedValue", "IsSuppliedOTP", "IsSuppliedPOD" })
                                shipment[field] = upd[field]?.DeepClone();
                        shipmentUpdts.Add(new JsonObject { ["AWB"] = Str(upd, "AWB"), ["Updated"] = shipment != null });
                    }
                    var pickupUpdts = new JsonArray();
                    foreach (var upd in body["PickupUpds"]?.AsArray() ?? new JsonArray())
                    {
                        var pickup = Array("Pickups").FirstOrDefault(p => Int(p, "PickupID") == Int(upd, "PickupID") && Int(p, "AssignedTo") == id);
                        if (pickup != null)
                        {
                            foreach (string field in new[] { "StatusID", "ActualAWBs", "VisitTime", "Lat", "Lon", "JsonData", "UpdateNotes" })
                                pickup[field] = upd[field]?.DeepClone();
                            pickup["Updated"] = true;
                        }
                        pickupUpdts.Add(new JsonObject { ["PickupID"] = Int(upd, "PickupID"), ["Updated"] = pickup != null });
                    }
                    var commLogUpdts = new JsonArray();
                    foreach (var log in body["CommLogs"]?.AsArray() ?? new JsonArray())
                    {
                        CommLogs.Add(log.DeepClone());
                        commLogUpdts.Add(new JsonObject { ["Serial"] = Int(log, "Serial"), ["Updated"] = true });
                    }
                    var trackUpdts = new JsonArray();
                    foreach (var track in body["LocationTracks"]?.AsArray() ?? new JsonArray())
                    {
                        LocationTracks.Add(track.DeepClone());
                        trackUpdts.Add(new JsonObject { ["Serial"] = Int(track, "Serial"), ["Updated"] = true });
                    }
                    string Count(JsonArray updts) => $"{updts.Count(u => u["Updated"].GetValue<bool>())}/{updts.Count}";
                    Log(http, $"runner {id}: stored shipments {Count(shipmentUpdts)}, pickups {Count(pickupUpdts)}, call logs {Count(commLogUpdts)}, tracks {Count(trackUpdts)}");
                    return Json(new JsonObject
                    {
                        ["ShipmentUpdts"] = shipmentUpdts,
                        ["PickupUpdts"] = pickupUpdts,
                        ["CommLogUpdts"] = commLogUpdts,
                        ["LocationTrackUpdts"] = trackUpdts,
                        ["RunnerInfo"] = RunnerInfo(runner),
                    });
                }
            });

            app.MapPost(api + "/UpdateLiveLocation/{id:int}", (HttpContext http, int id, JsonObject body) =>
            {
                lock (gate)
                {
                    if (Runner(http, id) == null)
                        return Refused(http, $"no valid token for runner {id}");
                    LiveLocations.Add(body);
                    Log(http, $"runner {id} at {body["Latitude"]},{body["Longitude"]}");
                    return Json(new JsonObject { ["Success"] = true });
                }
            });

            app.MapPost(api + "/UpdateTokenFCM/{id:int}", (HttpContext http, int id, JsonObject body) =>
            {
                lock (gate)
                {
                    if (Runner(http, id) == null)
                        return Refused(http, $"no valid token for runner {id}");
                    TokensFCM[id] = Str(body, "TokenFCM");
                    Log(http, $"runner {id} push token {TokensFCM[id]}");
                    return Json(new JsonObject { ["Success"] = true });
                }
            });

            app.MapPost(api + "/Logout/{id:int}", (HttpContext http, int id) =>
            {
                lock (gate)
                {
                    if (Runner(http, id) == null)
                        return Refused(http, $"no valid token for runner {id}");
                    tokens.Remove(id);
                    Log(http, $"runner {id} signed out");
                    return Json(new JsonObject { ["Success"] = true });
                }
            });
        }

        foreach (bool ready in new[] { true, false })
        {
            app.MapPost($"/api/RunnerUsers/V7/{(ready ? "Start" : "Stop")}ReadyForOrders/{{id:int}}", (HttpContext http, int id) =>
            {
                lock (gate)
                {
                    if (Runner(http, id) == null)
                        return Refused(http, $"no valid token for runner {id}");
                    ReadyForOrders[id] = ready;
                    Log(http, $"runner {id} {(ready ? "ready" : "not ready")} for orders");
                    return Json(new JsonObject { ["Success"] = true });
                }
            });
        }

        app.MapPost("/api/RunnerUsers/V7/UploadPOD", async (HttpContext http) =>
        {
            var form = await http.Request.ReadFormAsync();
            string awb = form["AWB"];
            var file = form.Files["file"];
            lock (gate)
            {
                var shipment = Array("Shipments").FirstOrDefault(s => Str(s, "AWB") == awb);
                int runnerID = Int(shipment, "RunnerID");
                if (shipment != null && Runner(http, runnerID) == null)
                    return Refused(http, $"no valid token for the runner of {awb}");
                bool stored = shipment != null && file != null;
                if (stored)
                {
                    using var copy = new MemoryStream();
                    file.CopyTo(copy);
                    PODs[awb] = copy.ToArray();
                }
                Log(http, stored ? $"picture of {awb} stored, {PODs[awb].Length} bytes" : $"refused: no shipment {awb}");
                return Json(new JsonObject { ["Success"] = stored, ["ID"] = 0, ["Message"] = stored ? "" : "Unknown AWB" });
            }
        });
    }
}
