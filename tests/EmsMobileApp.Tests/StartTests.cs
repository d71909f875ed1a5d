/*
 * Starts the phone twice on one data folder: the first run shows the welcome alert and the
 * settings page, and the second must skip both and show the same device id.
 */
using Xunit;

namespace EmsMobileApp.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartWelcomesAndAsksForTheEmsSettings_SecondKeepsTheDeviceId()
        {
            string id, folder;
            // Disposing here quits the first process before the second one opens the same folder.
            using (var ems = new Ems(server: false))
            {
                Assert.Contains("ALERT [Welcome to EMS Mobile!]", ems.Phone.Printed);
                id = ems.DeviceId;
                folder = ems.Phone.DataFolder;
                ems.SaveEmsSettings("http://127.0.0.1:9/signalr");
                ems.Phone.Do("back").ExpectScreen("tabs: [Alarms] History Device ...");
            }
            // A bare Phone, because Ems waits for the first-start uuidEntry screen, which the
            // second start does not show.
            using (var phone = new Phone(folder))
            {
                phone.ExpectScreen("tabs: [Alarms]");
                Assert.DoesNotContain("Welcome", phone.Printed);
                phone.Do("tab 3").Do("tap settingsButton").Do("type passwordEntry 123456").Do("tap loginButton").Do("tap emsButton");
                phone.ExpectScreen("uuidEntry: " + id);
            }
        }
    }
}
