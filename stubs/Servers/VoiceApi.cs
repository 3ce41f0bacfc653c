// Stand-in for the voice API: registers a callsign on the UDP voice relay with fresh channel keys,
// stores the transceivers and cross-couple groups a client posts, and serves the station aliases
// from data/stations.json. Every route needs a token that the sign-in stand-in issued to that user.
using System.Text.Json.Nodes;

namespace Servers;

public static class VoiceApi
{
    public static void Map(WebApplication app, SignIn signIn, VoiceRelay relay, string stationsFile)
    {
        var callsigns = app.MapGroup("/api/v1/users/{user}/callsigns/{callsign}")
            .AddEndpointFilter(async (context, next) =>
                signIn.Validate(context.HttpContext.Request) == (string?)context.HttpContext.GetRouteValue("user")
                    ? await next(context)
                    : Results.Unauthorized());

        callsigns.MapPost("", (string user, string callsign) =>
        {
            var session = relay.Register(callsign.ToUpperInvariant());
            return Results.Json(new JsonObject
            {
                ["voiceServer"] = new JsonObject
                {
                    ["addressIpV4"] = $"127.0.0.1:{relay.Port}",
                    ["channelConfig"] = new JsonObject
                    {
                        ["channelTag"] = session.ChannelTag,
                        ["aeadReceiveKey"] = Convert.ToBase64String(session.ClientReceiveKey),
                        ["aeadTransmitKey"] = Convert.ToBase64String(session.ClientTransmitKey)
                    }
                }
            });
        });

        callsigns.MapPost("/transceivers", async (string callsign, HttpRequest request) =>
        {
            var list = (await JsonNode.ParseAsync(request.Body))!.AsArray().Select(t => new VoiceRelay.Transceiver(
                t!["ID"]!.GetValue<uint>(), t["Frequency"]!.GetValue<uint>(), t["LatDeg"]!.GetValue<double>(),
                t["LonDeg"]!.GetValue<double>(), t["HeightMslM"]!.GetValue<double>()));
            return relay.SetTransceivers(callsign.ToUpperInvariant(), [.. list]) ? Results.Ok() : Results.NotFound();
        });

        callsigns.MapPost("/crossCoupleGroups", async (string callsign, HttpRequest request) =>
            relay.SetCrossCoupleGroups(callsign.ToUpperInvariant(), (await JsonNode.ParseAsync(request.Body))!.ToJsonString())
                ? Results.Ok()
                : Results.NotFound());

        callsigns.MapDelete("", (string callsign) =>
        {
            relay.Remove(callsign.ToUpperInvariant());
            return Results.Ok();
        });

        app.MapGet("/api/v1/stations/aliases", (HttpRequest request) =>
            signIn.Validate(request) is null
                ? Results.Unauthorized()
                : Results.Text(File.ReadAllText(stationsFile), "application/json"));
    }
}
