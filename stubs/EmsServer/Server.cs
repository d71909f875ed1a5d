// Stand-in for the EMS server (test double, not the real product): HTTP API the mobile app calls,
// operator actions (StartAlarm, Assign) and the hub pushes they cause.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace EmsServer
{
    public class Server : IDisposable
    {
        /// <summary>PascalCase property names, as the app's Newtonsoft models expect.</summary>
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = null };

        readonly EmsState state;
        readonly Hub hub = new Hub();
        WebApplication app;

        public string BaseUrl { get; private set; }

        Server(EmsState state) { this.state = state; }

        /// <summary>Loads the seed, starts Kestrel on 127.0.0.1 at the url's port and returns once listening.</summary>
        public static Server Start(string url, string seedPath)
        {
            var server = new Server(EmsState.Load(seedPath));
            var port = new Uri(url).Port;
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            // Replaces the host's default console lifetime, which would stop the application on a
            // signal by itself; both NoSignals calls return at once, so the host ends only when
            // Stop is called.
            builder.Services.AddSingleton<IHostLifetime, NoSignals>();
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(3));
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            server.app = builder.Build();
            server.Map(server.app);
            server.app.StartAsync().GetAwaiter().GetResult();
            server.BaseUrl = server.app.Urls.First().TrimEnd('/');
            return server;
        }

        public void Stop()
        {
            if (app == null) return;
            hub.Stop();
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            app = null;
        }

        public void Dispose() => Stop();

        /// <summary>Keeps the host from taking over Ctrl+C/SIGTERM; the caller decides when to Stop.</summary>
        class NoSignals : IHostLifetime
        {
            public Task WaitForStartAsync(System.Threading.CancellationToken t) => Task.CompletedTask;
            public Task StopAsync(System.Threading.CancellationToken t) => Task.CompletedTask;
        }

        /// <summary>Operator: a new active alarm at the tag's location, pushed to the monitors watching it.</summary>
        public void StartAlarm(string tag, string controlName)
        {
            var t = state.FindTag(tag) ?? throw new ArgumentException("Unknown NFC tag " + tag);
            if (string.IsNullOrWhiteSpace(controlName)) throw new ArgumentException("Missing control name");
            var alarm = state.StartAlarm(t, controlName);
            var message = $"{alarm.ControlName} - Room {t.Room}";
            foreach (var m in state.MonitorsWatching(t)) hub.Push("SendMobileMonitorAlarm", message, m);
        }

        /// <summary>Operator: moves a registered device to another monitor.</summary>
        public void Assign(string uuid, int monitorId)
        {
            state.Assign(uuid, monitorId);
            hub.Push("SendMobileInformationUpdate");
        }

        public string State() =>
            state.Describe() + "Hub streams:" + Environment.NewLine + hub.Describe() + (hub.Count > 0 ? Environment.NewLine : "");

        static string Q(HttpContext ctx, string name) => ctx.Request.Query[name].ToString();

        static IResult Ok(object o) => Results.Json(o, Json);

        /// <summary>A failure status with a reason phrase (the app shows ReasonPhrase).</summary>
        static async Task Fail(HttpContext ctx, int status, string reason)
        {
            ctx.Response.StatusCode = status;
            var f = ctx.Features.Get<IHttpResponseFeature>();
            if (f != null) f.ReasonPhrase = reason;
            await ctx.Response.WriteAsync(reason);
        }

        object Status(bool error, string code, string message) => new { Code = code, Message = message, IsError = error };

        void Map(WebApplication app)
        {
            hub.Map(app, "/signalr");

            app.MapGet("/api/provision", (HttpContext ctx) =>
            {
                if (!state.AuthOk(Q(ctx, "authCode")))
                    return Ok(new { EmsSetting = (object)null, Code = "401", IsError = true, Message = "Unknown authorization code" });
                var b = $"{ctx.Request.Scheme}://{ctx.Request.Host}";
                var setting = new
                {
                    UrlHub = b + "/signalr",
                    UrlRegisterClient = b + "/api/registerclient",
                    UrlScan = b + "/api/scan",
                    UrlRegister = b + "/api/registercard",
                    UrlCancelAlarm = b + "/api/cancelalarm",
                    UrlMonitorAlarm = b + "/api/monitoralarm",
                    UrlMonitorHistory = b + "/api/monitorhistory",
                    state.Seed.RepeatAlertInterval
                };
                return Ok(new { EmsSetting = setting, Code = "200", IsError = false, Message = "" });
            });

            app.MapGet("/api/mobileclientinfo", (HttpContext ctx) =>
            {
                if (!state.AuthOk(Q(ctx, "authCode")))
                    return Ok(new { Code = "401", Message = "Unknown authorization code", IsError = true, MonitorId = (int?)null });
                var m = state.MonitorOf(Q(ctx, "uuid"));
                return Ok(new { Code = "200", Message = m == null ? "Device is not assigned to a monitor" : "", IsError = false, MonitorId = m });
            });

            app.MapGet("/api/registerclient", (HttpContext ctx) =>
            {
                var uuid = Q(ctx, "uuid");
                if (string.IsNullOrEmpty(uuid)) return Ok(new[] { Status(true, "400", "Missing device id") });
                var m = state.RegisterDevice(uuid);
                hub.Push("SendMobileInformationUpdate");
                return Ok(new[] { Status(false, "200", $"Device registered to monitor {m}") });
            });

            app.MapGet("/api/registercard", (HttpContext ctx) =>
            {
                var card = Q(ctx, "cardId");
                if (!state.AuthOk(Q(ctx, "authCode"))) return Ok(new[] { Status(true, "401", "Unknown authorization code") });
                if (string.IsNullOrWhiteSpace(card)) return Ok(new[] { Status(true, "400", "Missing card id") });
                state.RegisterCard(card);
                return Ok(new[] { Status(false, "200", $"Card {card} registered") });
            });

            app.MapGet("/api/monitoralarm", async ctx =>
            {
                var m = state.MonitorOf(Q(ctx, "uuid"));
                if (m == null) { await Fail(ctx, 404, "Device is not registered to a monitor"); return; }
                await ctx.Response.WriteAsJsonAsync(state.Active(m.Value).Select(EmsState.ToJson), Json);
            });

            app.MapGet("/api/monitorhistory", async ctx =>
            {
                var m = state.MonitorOf(Q(ctx, "uuid"));
                if (m == null) { await Fail(ctx, 404, "Device is not registered to a monitor"); return; }
                await ctx.Response.WriteAsJsonAsync(state.History(m.Value).Select(EmsState.ToJson), Json);
            });

            app.MapGet("/api/scan", (HttpContext ctx) =>
            {
                if (!state.AuthOk(Q(ctx, "authCode")))
                    return Ok(new { IsError = true, Code = "401", Message = "Unknown authorization code" });
                var t = state.FindTag(Q(ctx, "nfcTag"));
                if (t == null) return Ok(new { IsError = true, Code = "404", Message = "Unknown NFC tag" });
                return Ok(new
                {
                    IsError = false, Code = "200", Message = (string)null,
                    t.Facility, t.Floor, t.Department, t.Room, t.Bed, t.Patient, t.Equipment,
                    LastAlarm = state.LastAlarm(t), ImageUrl = t.ImageUrl ?? ""
                });
            });

            app.MapGet("/api/cancelalarm", (HttpContext ctx) =>
            {
                if (!state.AuthOk(Q(ctx, "authCode")))
                    return Ok(new { Code = "401", Message = "Unknown authorization code", IsError = true, IsAlarmDropped = false });
                var t = state.FindTag(Q(ctx, "nfcTag"));
                if (t == null) return Ok(new { Code = "404", Message = "Unknown NFC tag", IsError = true, IsAlarmDropped = false });
                var card = Q(ctx, "staffCardId");
                string code = "200", error = null;
                var ended = new List<Alarm>();
                if (Q(ctx, "cmd") != "disalarm") (code, error) = ("400", "Unknown command");
                else if (!state.CardKnown(card)) (code, error) = ("403", "Staff card is not registered");
                else if ((ended = state.EndAlarms(t, card)).Count == 0) (code, error) = ("409", "No active alarm at this location");
                foreach (var m in ended.Count > 0 ? state.MonitorsWatching(t) : new List<int>())
                    hub.Push("SendMobileHistoryAlarm", m);
                return Ok(new
                {
                    Code = code, Message = error, IsError = error != null, IsAlarmDropped = ended.Count > 0,
                    t.Facility, t.Floor, t.Department, t.Room, t.Bed,
                    LastAlarm = state.LastAlarm(t), ImageUrl = t.ImageUrl ?? "",
                    Patients = string.IsNullOrEmpty(t.Patient) ? new object[0] : new object[] { new { t.Patient, ImageUrl = t.PatientImageUrl ?? "" } },
                    Equipment = string.IsNullOrEmpty(t.Equipment) ? new object[0] : new object[] { new { t.Equipment, ImageUrl = t.EquipmentImageUrl ?? "" } }
                });
            });
        }
    }
}
