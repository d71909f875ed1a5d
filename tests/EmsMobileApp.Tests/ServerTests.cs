using Xunit;

namespace EmsMobileApp.Tests
{
    /// <summary>
    /// Provisioning and registration against the EMS server stand-in.
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public void Provision_AppliesTheServersSettings_KeepsTheUrl_AndConnectsTheHub()
        {
            using var ems = new Ems();
            var id = ems.DeviceId;
            ems.Provision(register: false);
            Assert.Contains("Mobile-Client " + id, ems.Server.State());
            // Reopening the provisioning page must show the base URL that was typed during
            // Provision.
            ems.Login().Phone.Do("tap provisionButton").ExpectScreen("urlEntry: " + ems.Server.BaseUrl);
            // This monitor-alarm URL is never typed, so seeing it shows that the server's settings
            // were applied.
            ems.Phone.Do("back").Do("tap emsButton").ExpectScreen($"urlMonitorAlarmEntry: {ems.Server.BaseUrl}/api/monitoralarm");
        }

        [Fact]
        public void Provision_AlertsAnUnknownAuthCodeAndAnUnreachableServer_AndNeedsAUrl()
        {
            using var ems = new Ems();
            // Saving accepts any auth code; the server rejects it later, during provisioning.
            ems.Phone.Do("type authCodeEntry WRONG").Do("type urlHubEntry http://ems.test/signalr").Do("tap saveButton").Expect("ALERT [Success]");
            ems.Phone.Do("back");
            // A type command with no text empties the field, and that must disable the button.
            ems.Login().Phone.Do("tap provisionButton").Do("type urlEntry").ExpectScreen("provisionButton (disabled)");
            ems.Phone.Do($"type urlEntry {ems.Server.BaseUrl}").Do("tap provisionButton").Expect("ALERT [Attention] Unknown authorization code");
            ems.Phone.Do("type urlEntry http://127.0.0.1:9").Do("tap provisionButton").Expect("ALERT [Attention] Connection refused");
        }

        [Fact]
        public void RegisterClient_RegistersThisDevice_AndAlertsTheAnswerOrTheError()
        {
            using var ems = new Ems();
            var id = ems.DeviceId;
            // Before provisioning, registering must fail with an Attention alert.
            ems.Phone.Do("tap RegisterButton").Expect("ALERT [Attention]");
            ems.Provision();
            Assert.Contains($"{id} -> monitor 1", ems.Server.State());
        }
    }
}
