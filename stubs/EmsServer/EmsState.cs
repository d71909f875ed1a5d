// Stand-in for the EMS server (test double, not the real product): seed data and live state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace EmsServer
{
    /// <summary>
    /// Seed holds the server's starting data, read from a JSON file that must name at least one
    /// monitor. EmsState keeps devices, known cards and alarms only in memory, so a restart starts
    /// again from the seed. An alarm reaches each monitor whose tag list names the alarm's tag,
    /// compared without regard to case. Ending alarms closes every active alarm raised with that
    /// same tag object, and ToJson shapes an alarm as the lists the app reads.
    /// </summary>
    public class Seed
    {
        public string AuthCode { get; set; }
        public int RepeatAlertInterval { get; set; } = 15;
        public List<MonitorSeed> Monitors { get; set; } = new List<MonitorSeed>();
        public List<TagSeed> Tags { get; set; } = new List<TagSeed>();
    }

    public class MonitorSeed
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
    }

    public class TagSeed
    {
        public string Id { get; set; }
        public int FacilityId { get; set; }
        public string Facility { get; set; }
        public string Department { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public string Bed { get; set; }
        public string DeviceName { get; set; }
        public string DeviceImage { get; set; }
        public string ImageUrl { get; set; }
        public string Patient { get; set; }
        public string PatientImageUrl { get; set; }
        public string Equipment { get; set; }
        public string EquipmentImageUrl { get; set; }
    }

    public class Alarm
    {
        public int Id { get; set; }
        public TagSeed Tag { get; set; }
        public string ControlName { get; set; }
        public DateTime On { get; set; }
        public DateTime? Off { get; set; }
        public string StaffCardId { get; set; }
    }

    /// <summary>All mutable server state; every member locks on the instance.</summary>
    public class EmsState
    {
        public readonly Seed Seed;
        readonly Dictionary<string, int?> devices = new Dictionary<string, int?>();
        readonly HashSet<string> cards = new HashSet<string>();
        readonly List<Alarm> alarms = new List<Alarm>();
        int nextAlarmId = 1;

        public EmsState(Seed seed) { Seed = seed; }

        public static EmsState Load(string path)
        {
            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), opts);
            if (seed == null || seed.Monitors.Count == 0) throw new InvalidDataException("Seed needs at least one monitor: " + path);
            return new EmsState(seed);
        }

        public bool AuthOk(string code) => !string.IsNullOrEmpty(code) && code == Seed.AuthCode;

        public TagSeed FindTag(string id) =>
            Seed.Tags.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));

        public bool MonitorExists(int id) => Seed.Monitors.Any(m => m.Id == id);

        public List<int> MonitorsWatching(TagSeed tag) =>
            Seed.Monitors.Where(m => m.Tags.Any(t => string.Equals(t, tag.Id, StringComparison.OrdinalIgnoreCase)))
                .Select(m => m.Id).ToList();

        bool Watches(int monitorId, Alarm a) => MonitorsWatching(a.Tag).Contains(monitorId);

        /// <summary>Registers a device; a new one goes to the first monitor, a known one keeps its monitor.</summary>
        public int? RegisterDevice(string uuid)
        {
            lock (this)
            {
                if (!devices.TryGetValue(uuid, out var m) || m == null)
                    devices[uuid] = m = Seed.Monitors[0].Id;
                return m;
            }
        }

        /// <summary>Null when the device is unknown or unassigned.</summary>
        public int? MonitorOf(string uuid)
        {
            lock (this) return uuid != null && devices.TryGetValue(uuid, out var m) ? m : null;
        }

        public void Assign(string uuid, int monitorId)
        {
            lock (this)
            {
                if (uuid == null || !devices.ContainsKey(uuid)) throw new ArgumentException("Unknown device " + uuid);
                if (!MonitorExists(monitorId)) throw new ArgumentException("Unknown monitor " + monitorId);
                devices[uuid] = monitorId;
            }
        }

        public void RegisterCard(string cardId)
        {
            lock (this) cards.Add(cardId);
        }

        public bool CardKnown(string cardId)
        {
            lock (this) return !string.IsNullOrEmpty(cardId) && cards.Contains(cardId);
        }

        public Alarm StartAlarm(TagSeed tag, string control)
        {
            lock (this)
            {
                var a = new Alarm { Id = nextAlarmId++, Tag = tag, ControlName = control, On = DateTime.Now };
                alarms.Add(a);
                return a;
            }
        }

        /// <summary>Ends every active alarm at the tag's location; returns the alarms ended.</summary>
        public List<Alarm> EndAlarms(TagSeed tag, string staffCardId)
        {
            lock (this)
            {
                var ended = alarms.Where(a => a.Off == null && a.Tag == tag).ToList();
                var now = DateTime.Now;
                foreach (var a in ended) { a.Off = now; a.StaffCardId = staffCardId; }
                return ended;
            }
        }

        public List<Alarm> Active(int monitorId)
        {
            lock (this) return alarms.Where(a => a.Off == null && Watches(monitorId, a)).OrderBy(a => a.On).ThenBy(a => a.Id).ToList();
        }

        public List<Alarm> History(int monitorId)
        {
            lock (this) return alarms.Where(a => a.Off != null && Watches(monitorId, a)).OrderByDescending(a => a.Off).ThenByDescending(a => a.Id).ToList();
        }

        /// <summary>"Control yyyy-MM-dd HH:mm:ss" of the latest alarm at the tag, or "" when none.</summary>
        public string LastAlarm(TagSeed tag)
        {
            lock (this)
            {
                var a = alarms.Where(x => x.Tag == tag).OrderByDescending(x => x.On).ThenByDescending(x => x.Id).FirstOrDefault();
                if (a == null) return "";
                return $"{a.ControlName} {a.On:yyyy-MM-dd HH:mm:ss}" + (a.Off == null ? " (active)" : $" (ended {a.Off:HH:mm:ss})");
            }
        }

        public string Describe()
        {
            lock (this)
            {
                var sb = new StringBuilder();
                sb.AppendLine("Devices:");
                foreach (var d in devices) sb.AppendLine($"  {d.Key} -> monitor {(d.Value?.ToString() ?? "none")}");
                sb.AppendLine("Cards:");
                foreach (var c in cards) sb.AppendLine("  " + c);
                sb.AppendLine("Active alarms:");
                foreach (var a in alarms.Where(x => x.Off == null))
                    sb.AppendLine($"  #{a.Id} {a.ControlName} at {a.Tag.Id} (room {a.Tag.Room}) since {a.On:HH:mm:ss}");
                sb.AppendLine("Ended alarms:");
                foreach (var a in alarms.Where(x => x.Off != null))
                    sb.AppendLine($"  #{a.Id} {a.ControlName} at {a.Tag.Id} {a.On:HH:mm:ss}-{a.Off:HH:mm:ss} card {a.StaffCardId}");
                return sb.ToString();
            }
        }

        static string Span(TimeSpan t) => $"{(int)t.TotalHours:00}:{t.Minutes:00}:{t.Seconds:00}";

        /// <summary>The AlarmMonitor / HistoryList JSON shape the app reads.</summary>
        public static Dictionary<string, object> ToJson(Alarm a)
        {
            var end = a.Off ?? DateTime.Now;
            var t = a.Tag;
            var d = new Dictionary<string, object>
            {
                ["Id"] = a.Id,
                ["DepartmentName"] = t.Department,
                ["Floor"] = t.Floor,
                ["Room"] = t.Room,
                ["Bed"] = t.Bed,
                ["DeviceName"] = t.DeviceName,
                ["BeaconName"] = t.Id,
                ["PatientName"] = t.Patient,
                ["ControlName"] = a.ControlName,
                ["ControlImageFile"] = "",
                ["ControlBackgroundColor"] = a.Off == null ? "#FF0000" : "#808080",
                ["DeviceImage"] = t.DeviceImage ?? "",
                ["DateOn"] = a.On.ToString("yyyy-MM-ddTHH:mm:ss"),
                ["DateOnShortFormat"] = a.On.ToString("HH:mm:ss"),
                ["DateDif"] = (int)(end - a.On).TotalSeconds,
                ["FacilityId"] = t.FacilityId,
                ["BedString"] = string.IsNullOrEmpty(t.Bed) ? "" : "BED " + t.Bed,
                ["ResponseTime"] = a.Off == null ? "" : Span(end - a.On),
                ["ElapsedTime"] = Span(end - a.On),
            };
            if (a.Off != null)
            {
                d["DateOff"] = a.Off.Value.ToString("yyyy-MM-ddTHH:mm:ss");
                d["DateOffShortFormat"] = a.Off.Value.ToString("HH:mm:ss");
            }
            return d;
        }
    }
}
