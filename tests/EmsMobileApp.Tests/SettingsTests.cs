/*
 * Covers the settings pages behind the password on a phone with no server: saving and reloading
 * the EMS settings, login, changing the password, the exit prompt, and the alert for an HTTPS hub
 * whose probe fails.
 */
using Xunit;

namespace EmsMobileApp.Tests
{
    /// <summary>
    /// The pages behind the password, with no server.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void EmsSettings_AreSaved_AndAnIntervalOfZeroIsStoredAs15()
        {
            using var ems = new Ems(server: false);
            var id = ems.DeviceId;
            // Typed as 0 before saving; the check further down expects 15 to be read back, not 0.
            ems.Phone.Do("type repeatAlertIntervalEntry 0");
            foreach (var url in new[] { "RegisterClient", "Scan", "Register", "CancelAlarm", "MonitorAlarm", "MonitorHistory" })
            {
                // Entry ids follow url{Name}Entry, for example urlScanEntry, and each is filled
                // with a URL that ends in its own name.
                ems.Phone.Do($"type url{url}Entry http://ems.test/{url}");
            }
            ems.SaveEmsSettings("http://ems.test/signalr");
            ems.Phone.Do("back").ExpectScreen("tabs:");
            // Waiting for the MonitorHistory URL makes sure the reloaded page shows the saved
            // values before Screen is read.
            ems.Login().Phone.Do("tap emsButton").ExpectScreen("urlMonitorHistoryEntry: http://ems.test/MonitorHistory");
            var screen = ems.Phone.Screen;
            // The device id from the first page must survive the save.
            Assert.Contains("uuidEntry: " + id, screen);
            Assert.Contains("authCodeEntry: " + Ems.AuthCode, screen);
            Assert.Contains("repeatAlertIntervalEntry: 15", screen);
            Assert.Contains("urlHubEntry: http://ems.test/signalr", screen);
            Assert.Contains("urlRegisterClientEntry: http://ems.test/RegisterClient", screen);
            Assert.Contains("urlCancelAlarmEntry: http://ems.test/CancelAlarm", screen);
        }

        [Fact]
        public void Login_OpensTheSettingsHomeOnlyWithTheStoredPassword()
        {
            using var ems = new Ems(server: false);
            ems.SaveEmsSettings("http://ems.test/signalr");
            // 654321 differs from 123456, the password Login uses, so this login must fail.
            ems.Phone.Do("back").Do("tab 3").Do("tap settingsButton").Do("type passwordEntry 654321").Do("tap loginButton");
            ems.Phone.Expect("ALERT [Attention] Password is incorrect");
            ems.Phone.Do("type passwordEntry 123456").Do("tap loginButton").ExpectScreen("UserHomePage");
        }

        [Fact]
        public void PasswordChange_NeedsTwoEqualPasswords_AndTheNewOneLogsIn()
        {
            using var ems = new Ems(server: false);
            ems.SaveEmsSettings("http://ems.test/signalr");
            ems.Phone.Do("back");
            ems.Login().Phone.Do("tap profileButton").Do("type passwordEntry abc123").Do("type passwordConfirmEntry abc124");
            // abc123 and abc124 differ, so saving stays disabled until the confirmation matches.
            ems.Phone.ExpectScreen("saveButton (disabled)");
            ems.Phone.Do("type passwordConfirmEntry abc123").Do("tap saveButton").Expect("ALERT [Success] Password changed");
            ems.Phone.Do("back").Do("back").Do("back").ExpectScreen("tabs:");
            // The old password, 123456, must now be refused.
            ems.Phone.Do("tap settingsButton").Do("type passwordEntry 123456").Do("tap loginButton").Expect("Password is incorrect");
            ems.Phone.Do("type passwordEntry abc123").Do("tap loginButton").ExpectScreen("UserHomePage");
        }

        [Fact]
        public void BackOnTheMainPage_AsksToExit_AndYesSendsTheAppToSleep()
        {
            using var ems = new Ems(server: false);
            ems.SaveEmsSettings("http://ems.test/signalr");
            ems.Phone.Do("back").ExpectScreen("tabs:");
            // Back pressed on the main page itself, not on a sub-page, brings up the exit
            // question.
            ems.Phone.Do("back").Expect("ALERT [Exit] Do you want to exit the App? [Yes/No]");
            // These lines only need to appear somewhere in the output since the back command;
            // their order is not checked.
            ems.Phone.Expect("APP SLEEP");
            ems.Phone.Expect("APP QUIT requested");
        }

        [Fact]
        public void AnHttpsHubWhoseProbeFails_Alerts()
        {
            using var ems = new Ems(server: false);
            ems.SaveEmsSettings("https://127.0.0.1:9/signalr");
            // The alert is expected after leaving the settings page, on the way back to the main
            // page.
            ems.Phone.Do("back").Expect("ALERT [Attention!] Invalid SSL Certificate detected.");
        }
    }
}
