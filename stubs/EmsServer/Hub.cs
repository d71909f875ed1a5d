// Stand-in for the EMS server (test double, not the real product): a hand-written SignalR 2
// (protocol 1.4) endpoint for hub EMSHistoryHub, serverSentEvents transport only.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;

namespace EmsServer
{
    /// <summary>
    /// Serves the SignalR 2 connection routes for one hub and keeps each open event stream in a
    /// shared set that Push writes to. Unlike an ASP.NET SignalR 2 server, it offers only the
    /// serverSentEvents transport and accepts any connectionToken without checking it. It also
    /// keeps no message buffer: a push reaches only the streams open at that moment, and one sent
    /// between a drop and a reconnect is not replayed.
    /// </summary>
    public class Hub
    {
        public const string HubName = "EMSHistoryHub";

        class Link
        {
            public string Token, DeviceId, DeviceType;
            public readonly Channel<string> Outbox = Channel.CreateUnbounded<string>();
            public CancellationTokenSource Cts;
        }

        readonly ConcurrentDictionary<Link, byte> links = new ConcurrentDictionary<Link, byte>();
        readonly CancellationTokenSource stopping = new CancellationTokenSource();
        long messageId;

        public int Count => links.Count;

        public string Describe() => string.Join(Environment.NewLine,
            links.Keys.Select(l => $"  {l.DeviceType} {l.DeviceId} (token {l.Token})"));

        public void Map(IEndpointRouteBuilder app, string prefix)
        {
            // KeepAliveTimeout is null, so no keep-alive frames are announced or sent, whereas a
            // SignalR 2 server with default settings sends them.
            app.MapGet(prefix + "/negotiate", () => Results.Json(new
            {
                Url = prefix,
                ConnectionToken = Guid.NewGuid().ToString("N"),
                ConnectionId = Guid.NewGuid().ToString(),
                KeepAliveTimeout = (double?)null,
                DisconnectTimeout = 30.0,
                ConnectionTimeout = 110.0,
                TryWebSockets = false,
                ProtocolVersion = "1.4",
                TransportConnectTimeout = 5.0,
                LongPollDelay = 0.0
            }, Server.Json));
            app.MapGet(prefix + "/connect", ctx => Stream(ctx, true));
            app.MapGet(prefix + "/reconnect", ctx => Stream(ctx, false));
            app.MapGet(prefix + "/start", () => Results.Json(new { Response = "started" }, Server.Json));
            app.MapMethods(prefix + "/ping", new[] { "GET", "POST" }, () => Results.Json(new { Response = "pong" }, Server.Json));
            app.MapPost(prefix + "/send", (Delegate)Send);
            app.MapPost(prefix + "/abort", (HttpContext ctx) =>
            {
                var token = ctx.Request.Query["connectionToken"].ToString();
                foreach (var l in links.Keys.Where(l => l.Token == token)) l.Cts.Cancel();
                return Results.Ok();
            });
        }

        /// <summary>Holds a text/event-stream open and writes queued pushes until the client or the server goes.</summary>
        async Task Stream(HttpContext ctx, bool initial)
        {
            var q = ctx.Request.Query;
            var link = new Link
            {
                Token = q["connectionToken"].ToString(),
                DeviceId = q["Device-Id"].ToString(),
                DeviceType = q["Device-Type"].ToString(),
                Cts = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, stopping.Token)
            };
            // One live stream per connection token: a reconnect replaces the old stream.
            foreach (var old in links.Keys.Where(l => l.Token == link.Token)) old.Cts.Cancel();
            ctx.Features.Get<IHttpResponseBodyFeature>()?.DisableBuffering();
            ctx.Response.ContentType = "text/event-stream";
            ctx.Response.Headers.CacheControl = "no-cache";
            links[link] = 0;
            Console.WriteLine($"hub: {(initial ? "connect" : "reconnect")} {link.DeviceType} {link.DeviceId}");
            try
            {
                await Write(ctx, "initialized");
                await Write(ctx, initial ? "{\"C\":\"s-0\",\"S\":1,\"M\":[]}" : "{\"C\":\"s-0\",\"M\":[]}");
                await foreach (var msg in link.Outbox.Reader.ReadAllAsync(link.Cts.Token))
                    await Write(ctx, msg);
            }
            catch (OperationCanceledException) { }
            catch (IOException) { }
            finally
            {
                links.TryRemove(link, out _);
                Console.WriteLine($"hub: stream closed {link.DeviceId}");
            }
        }

        static async Task Write(HttpContext ctx, string data)
        {
            await ctx.Response.WriteAsync("data: " + data + "\n\n", Encoding.UTF8);
            await ctx.Response.Body.FlushAsync();
        }

        /// <summary>Client invocation: body data=&lt;url-encoded {"I","H","M","A"}&gt;; only Send(message) exists.</summary>
        async Task<IResult> Send(HttpContext ctx)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                body = await reader.ReadToEndAsync();
            var pair = body.Split('&').FirstOrDefault(p => p.StartsWith("data=", StringComparison.Ordinal));
            if (pair == null) return Results.BadRequest();
            try
            {
                using var doc = JsonDocument.Parse(WebUtility.UrlDecode(pair.Substring(5)));
                var root = doc.RootElement;
                var id = root.TryGetProperty("I", out var i) ? i.ToString() : "0";
                var method = root.TryGetProperty("M", out var m) ? m.GetString() : "";
                if (!string.Equals(method, "Send", StringComparison.OrdinalIgnoreCase))
                    return Results.Json(new { I = id, E = $"'{method}' method could not be resolved." }, Server.Json);
                var args = root.TryGetProperty("A", out var a) && a.ValueKind == JsonValueKind.Array
                    ? string.Join(", ", a.EnumerateArray().Select(x => x.ToString())) : "";
                Console.WriteLine($"hub: Send from {ctx.Request.Query["Device-Id"]}: {args}");
                return Results.Json(new { I = id }, Server.Json);
            }
            catch (JsonException)
            {
                return Results.BadRequest();
            }
        }

        /// <summary>Queues a hub-method call on every open stream.</summary>
        public void Push(string method, params object[] args)
        {
            var id = Interlocked.Increment(ref messageId);
            var msg = JsonSerializer.Serialize(new
            {
                C = "d-" + id,
                M = new[] { new { H = HubName, M = method, A = args } }
            });
            Console.WriteLine($"hub: push {method}({string.Join(", ", args)}) to {links.Count} stream(s)");
            foreach (var l in links.Keys) l.Outbox.Writer.TryWrite(msg);
        }

        /// <summary>Ends every open stream so clients see the link drop.</summary>
        public void Stop() => stopping.Cancel();
    }
}
