/*
 * Drives the app's quick-action and log pages with text commands to the Ems fixture's Phone,
 * checking alerts and screen text after each step. Most tests first save EMS settings and log in.
 * The last test skips the Phone and works UserLogViewModel directly against a temporary database
 * file.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EmsMobileApp.ViewModel;
using Xunit;

namespace EmsMobileApp.Tests
{
    /// <summary>
    /// The quick action buttons and the log page.
    /// </summary>
    public class ActionTests
    {
        /// <summary>
        /// Opens the Edit menu of a row in the actions list, which the caller must already show,
        /// then saves and waits for the list to show the new name. Rows count from 0, so row 1 is
        /// the second button.
        /// </summary>
        static void EditAction(Ems ems, int row, string name, string url)
        {
            ems.Phone.Do($"menu actionsListView#{row} Edit").ExpectScreen("nameEntry");
            ems.Phone.Do($"type nameEntry {name}").Do($"type urlEntry {url}").Do("tap saveButton").Expect("ALERT [Success] Action saved");
            ems.Phone.ExpectScreen("Label: " + name);
        }

        [Fact]
        public void ActionSetup_ListsTheFourButtons_AndEditSavesNameAndUrl()
        {
            using var ems = new Ems(server: false);
            ems.SaveEmsSettings("http://ems.test/signalr").Phone.Do("back");
            // The list is complete once its last row, Button 4, is on screen.
            ems.Login().Phone.Do("tap actionSetupButton").ExpectScreen("Label: Button 4");
            EditAction(ems, 1, "Front desk", "http://ems.test/desk");
            // Leaving and reopening the page shows the name was stored, not only held by the page.
            ems.Phone.Do("back").Do("tap actionSetupButton").ExpectScreen("Label: Front desk");
            ems.Phone.Do("menu actionsListView#1 Edit").ExpectScreen("urlEntry: http://ems.test/desk");
        }

        [Fact]
        public void Actions_CallTheirUrl_AndAlertTheAnswerOrTheError_AButtonWithoutUrlIsDisabled()
        {
            using var ems = new Ems();
            ems.SaveEmsSettings("http://ems.test/signalr").Phone.Do("back");
            ems.Login().Phone.Do("tap actionSetupButton").ExpectScreen("Label: Button 4");
            EditAction(ems, 0, "Provision", $"{ems.Server.BaseUrl}/api/provision/?authCode={Ems.AuthCode}");
            // This url has no scheme and points at a port the test expects to refuse, so the alert
            // must report status 500 and the refusal.
            EditAction(ems, 1, "Nowhere", "127.0.0.1:9");
            // Row 2 was never given a url, so its button is listed disabled.
            ems.Phone.Do("back").Do("back").Do("back").Do("tap actionsButton").ExpectScreen("#2 Button (disabled): Button 3");
            ems.Phone.Do("tap actionsListView#0").Expect("ALERT [Success] OK {");
            ems.Phone.Do("tap actionsListView#1").Expect("ALERT [Attention] 500 Connection refused");
        }

        [Fact]
        public void Logs_HoldHubErrorsWhileSwitchedOn_AndAreListedFilteredAndCleared()
        {
            using var ems = new Ems(server: false);
            // The hub url points at a port the test expects to refuse, so hub starts fail and,
            // once logging is on, leave error rows.
            ems.SaveEmsSettings("http://127.0.0.1:9/signalr").Phone.Do("back");
            ems.Login().Phone.Do("tap logButton").ExpectScreen("logEnableSwitch: off");
            ems.Phone.Do("toggle logEnableSwitch");
            // Six seconds is longer than the 5-second reconnect interval relied on in AlarmTests,
            // so at least one failed start falls while the switch is on.
            Thread.Sleep(6000);
            ems.Phone.Do("tap refreshButton").ExpectScreen("Exception occurred on hubConnection Start");
            // Picker index 2 hides the hub error rows and index 0 lists them again.
            ems.Phone.Do("pick filterPicker 2").Do("tap filterButton").ExpectScreen("logListView: 0 rows");
            ems.Phone.Do("pick filterPicker 0").Do("tap filterButton").ExpectScreen("Exception occurred on hubConnection Start");
            ems.Phone.Do("tap clearButton").Expect("ALERT [Success] Log cleaned");
            ems.Phone.ExpectScreen("logListView: 0 rows");
        }

        [Fact]
        public async Task LogSwitch_WhoseSaveFails_FlipsBackOnce()
        {
            // Uses an empty database in a new temporary folder, so no row matches the view model.
            App.DatabaseLocation = Path.Combine(Directory.CreateTempSubdirectory("ems-log-").FullName, "ems.db3");
            var viewModel = new UserLogViewModel(); // Id 0 is no row's, so the save changes nothing
            int changes = 0;
            viewModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(UserLogViewModel.IsLogEnabled)) changes++; };
            viewModel.IsLogEnabled = true;
            await Task.Delay(2000);
            Assert.False(viewModel.IsLogEnabled);
            // Exactly two change events: one for true and one for the flip back.
            Assert.Equal(2, changes);
        }
    }
}
