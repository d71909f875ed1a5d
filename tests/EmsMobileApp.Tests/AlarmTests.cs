using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace EmsMobileApp.Tests
{
    /// <summary>
    /// Alarms and history of this device's monitor, the hub's pushes, notifications and NFC tags.
    /// </summary>
    public class AlarmTests
    {
        [Fact]
        public void AlarmsTab_ListsTheMonitorsAlarms_AndNotifiesANewOne_AgainAfterTheRepeatInterval()
        {
            using var ems = new Ems().Provision();
            // A 10-second repeat interval lets a still-active alarm be notified again within the
            // test's wait.
            ems.Login().Phone.Do("tap emsButton").Do("type repeatAlertIntervalEntry 10").Do("tap saveButton").Expect("ALERT [Success]");
            ems.Phone.Do("back").Do("back").Do("back").ExpectScreen("tabs:");
            ems.Server.StartAlarm("TAG-A", "Nurse Call");
            ems.Phone.ExpectScreen("Nurse Call - WARD 2 LEVEL 2 ROOM 201 BED 1 PATIENT John Smith");
            ems.Phone.Do("notifications").Expect("[Nurse Call - WARD 2 LEVEL 2 ROOM 201 BED 1 PATIENT John Smith]  Floor 2 Room 201 Bed BED 1 Patient John Smith");
            // Opening notification 0 removes it, so the count is 0 before the repeat.
            ems.Phone.Do("open 0").Do("notifications").Expect("NOTIFICATIONS 0");
            // Waits out the 10-second interval; switching tabs then starts a refresh that should
            // notify the alarm again.
            Thread.Sleep(10000);
            ems.Phone.Do("tab 1").Do("tab 0");
            // The refresh that tab 0 starts may still be running, so the count is asked again.
            for (var tries = 0; !ems.Phone.Do("notifications").Expect("NOTIFICATIONS ").Contains("NOTIFICATIONS 1"); tries++)
            {
                // Up to 20 tries half a second apart, about 10 seconds, before the test fails.
                Assert.True(tries < 20, "no repeated notification");
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void AlarmsAndHistoryTabs_AlertTheServersError()
        {
            using var ems = new Ems().Provision(register: false);
            // register: false leaves the device without a monitor, so the alarm and history routes
            // answer 404 and the app alerts the reason phrase.
            ems.Phone.Do("tab 1").Expect("ALERT [Attention] Device is not registered to a monitor");
            ems.Phone.Do("tab 0").Expect("ALERT [Attention] Device is not registered to a monitor");
        }

        [Fact]
        public void HubAlarmPush_ForThisMonitor_ReturnsToTheAlarmsTab_OthersAreIgnored()
        {
            using var ems = new Ems().Provision();
            ems.Phone.Do("tab 1").ExpectScreen("tabs: Alarms [History]");
            // TAG-C is watched only by monitor 2, so this push names a monitor other than the
            // device's and must leave the History tab showing.
            ems.Server.StartAlarm("TAG-C", "Bath Call");
            Thread.Sleep(1500);
            Assert.Contains("tabs: Alarms [History]", ems.Phone.Do("").ExpectScreen("tabs:"));
            // TAG-B is watched by the device's monitor, so the app returns to Alarms and lists
            // room 202.
            ems.Server.StartAlarm("TAG-B", "Nurse Call");
            ems.Phone.ExpectScreen("tabs: [Alarms] History");
            ems.Phone.ExpectScreen("ROOM 202");
            Assert.DoesNotContain("ROOM 301", ems.Phone.Screen);
        }

        [Fact]
        public void MonitorId_IsFetchedAgainWhenTheServerMovesTheDevice()
        {
            using var ems = new Ems().Provision();
            // Reads the device UUID from the EMS settings page and moves the device to monitor 2,
            // which pushes an information update.
            ems.Server.Assign(ems.Phone.Do("tab 3").Do("tap settingsButton").Do("type passwordEntry 123456").Do("tap loginButton").Do("tap emsButton").ExpectScreen("uuidEntry").Split("uuidEntry: ")[1].Split(' ')[0], 2);
            ems.Phone.Do("back").Do("back").Do("back").Do("tab 1").ExpectScreen("tabs: Alarms [History]");
            ems.Server.StartAlarm("TAG-C", "Bath Call");
            // Room 301 shows only if the app fetched its new monitor id after that push.
            ems.Phone.ExpectScreen("ROOM 301");
        }

        [Fact]
        public async Task LostHub_IsConnectedAgainEvery5Seconds()
        {
            var ems = new Ems();
            var id = ems.DeviceId;
            var url = ems.Provision().Server.BaseUrl;
            // The device id and url are taken first; the new Phone then opens the same data
            // folder, so it starts already provisioned.
            ems.Dispose();
            using var phone = new Phone(ems.Phone.DataFolder);
            phone.Do("tab 1").ExpectScreen("tabs: Alarms [History]");
            using var server = EmsServer.Server.Start(url, Ems.Seed);
            await new HttpClient().GetStringAsync($"{url}/api/registerclient?uuid={id}");
            for (int i = 0; i < 100 && !server.State().Contains(id + " (token"); i++) Thread.Sleep(100);
            server.StartAlarm("TAG-A", "Nurse Call");
            phone.ExpectScreen("ROOM 201");
        }

        [Fact]
        public void HistoryTab_ShowsAnEndedAlarm_WhenTheHubSaysSo()
        {
            using var ems = new Ems().Provision().RegisterCard();
            ems.Server.StartAlarm("TAG-A", "Nurse Call");
            ems.Phone.ExpectScreen("ROOM 201");
            ems.Phone.Do("tab 1").Do("scan TAG-A").Expect("ALERT [Success] Alarm dropped successfully");
            ems.Phone.ExpectScreen("Response: ");
        }

        [Fact]
        public void NfcTagOnTheDeviceTab_ShowsWhatIsThere_AnUnknownOneAlertsAndReturnsToAlarms()
        {
            using var ems = new Ems().Provision();
            ems.Phone.Do("tab 2").Do("scan TAG-C").ExpectScreen("Patient: Peter Brown");
            var screen = ems.Phone.Screen;
            Assert.Contains("Facility: General Hospital", screen);
            Assert.Contains("Floor: 3", screen);
            Assert.Contains("Room: 301", screen);
            Assert.Contains("Bed: 1", screen);
            Assert.Contains("Equipment: Ventilator", screen);
            // TAG-X is not in the seed, so the scan answers 404 and the app alerts it, then
            // returns to Alarms.
            ems.Phone.Do("scan TAG-X").Expect("ALERT [Attention] Unknown NFC tag");
            ems.Phone.ExpectScreen("tabs: [Alarms]", 15);
        }

        [Fact]
        public void NfcTagElsewhere_CancelsTheAlarmThereOnlyWithARegisteredCard()
        {
            using var ems = new Ems().Provision();
            ems.Server.StartAlarm("TAG-B", "Nurse Call");
            ems.Phone.ExpectScreen("ROOM 202");
            // Before a card is registered, cancelalarm answers 403, which the app shows as a
            // warning.
            ems.Phone.Do("scan TAG-B").Expect("ALERT [Warning] Staff card is not registered");
            ems.RegisterCard().Phone.Do("tab 0").Do("scan TAG-B").Expect("ALERT [Success] Alarm dropped successfully");
            ems.Phone.ExpectScreen("alarmListView: 0 rows");
            ems.Server.Stop();
            ems.Phone.Do("tab 3").Do("scan TAG-B").Expect("ALERT [Attention] Alarm was not dropped, Connection refused");
        }

        [Fact]
        public void StaffCard_NeedsAnId_IsGeneratedSavedAndRegistered()
        {
            using var ems = new Ems().Provision();
            // An empty card id keeps saving disabled.
            ems.Login().Phone.Do("tap cardButton").Do("type cardIdEntry").ExpectScreen("saveButton (disabled)");
            ems.Phone.Do("tap generateButton").Do("tap saveButton").Expect("ALERT [Success] Staff card saved");
            // The six characters after the label are the generated id, which must be all digits.
            var card = ems.Phone.Screen.Split("cardIdEntry: ")[1].Substring(0, 6);
            Assert.Matches("^[0-9]{6}$", card);
            ems.Phone.Do("tap registerButton").Expect("ALERT [Success]");
            Assert.Contains(card, ems.Server.State());
            ems.Phone.Do("back").Do("tap cardButton").ExpectScreen("cardIdEntry: " + card);
        }

        [Fact]
        public void NotificationTap_OpensTheAlarmsTab()
        {
            using var ems = new Ems().Provision();
            ems.Server.StartAlarm("TAG-A", "Nurse Call");
            ems.Phone.ExpectScreen("ROOM 201");
            ems.Phone.Do("tab 1").ExpectScreen("tabs: Alarms [History]");
            // Tapping the notification while History is showing brings the app back to Alarms.
            ems.Phone.Do("open 0").ExpectScreen("tabs: [Alarms]");
            ems.Phone.ExpectScreen("ROOM 201");
        }
    }
}
