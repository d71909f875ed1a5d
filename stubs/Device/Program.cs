// Stands in for the phone (an Android head) and the Xamarin.Forms platform: starts the real App as a
// phone head would, then reads touches from standard input (a command a line) and prints the screen.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EmsMobileApp;
using Plugin.LocalNotification;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    static class Program
    {
        static readonly UiThread Ui = new UiThread();
        static Application _app;

        static int Main(string[] args)
        {
            string data = Path.GetFullPath(args.Length > 0 ? args[0] : DefaultDataFolder());
            Directory.CreateDirectory(data);
            Out.Line($"DEVICE data folder {data}");

            Xamarin.Forms.Device.PlatformServices = new PlatformServices(Ui);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            PropertiesStore.FilePath = Path.Combine(data, "properties.json");
            Xamarin.Essentials.Preferences.FilePath = Path.Combine(data, "preferences.json");
            App.DatabaseLocation = Path.Combine(data, "ems.db3");

            MessagingCenter.Subscribe<Page, AlertArguments>(Ui, Page.AlertSignalName, (_, alert) => OnAlert(alert));

            try
            {
                Ui.Run(() =>
                {
                    App.ServiceProvider = Startup.BuildServiceProvider();
                    _app = new App();
                    Screen.Attach(_app);
                    _app.SendStart();
                    _app.MainPage.SendAppearing();
                }).Wait();
            }
            catch (Exception e)
            {
                Out.Error("start", e); Console.Error.WriteLine(e);
                return 1;
            }
            Ui.Settle(200, 3000);
            PrintScreen();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit") break;
                if (line.Length > 0) Command(line);
                Ui.Settle();
                PrintScreen();
            }
            Quit();
            return 0;
        }

        static string DefaultDataFolder()
        {
            var parent = Directory.GetParent(Directory.GetCurrentDirectory());
            return Path.Combine(parent?.FullName ?? Directory.GetCurrentDirectory(), "device-data");
        }

        static void OnAlert(AlertArguments alert)
        {
            string buttons = alert.Accept == null ? alert.Cancel : $"{alert.Accept}/{alert.Cancel}";
            Out.Line($"ALERT [{Out.OneLine(alert.Title)}] {Out.OneLine(alert.Message)} [{buttons}]");
            // Every alert is answered at once, with Accept when it has one and Cancel otherwise.
            // On a phone, the dialog stays open until the user taps a button.
            Ui.Post(() => alert.SetResult(alert.Accept != null));
        }

        static void PrintScreen()
        {
            try { Out.Write(Ui.Run(Screen.Draw).Result); }
            catch (Exception e) { Out.Error("screen", e); Out.Line("=== end"); }
        }

        static void Quit()
        {
            while (PropertiesStore.Saved.Wait(0)) { } // forget earlier sleeps
            // The app gets Sleep only here, on quit, and never gets Resume. A phone sends Sleep
            // each time the app leaves the foreground and Resume when it comes back.
            Ui.Run(() => _app.SendSleep()).Wait();
            if (!PropertiesStore.Saved.Wait(TimeSpan.FromSeconds(5))) Out.Line("ERROR properties not saved");
            Out.Line("DEVICE off");
        }

        static void Command(string line)
        {
            var parts = line.Split(' ', 2);
            string verb = parts[0], rest = parts.Length > 1 ? parts[1] : "";
            string arg = rest.Split(' ')[0], text = rest.Contains(' ') ? rest.Substring(rest.IndexOf(' ') + 1) : "";
            try
            {
                Task task = verb switch
                {
                    "tap" => Ui.Run(() => { if (arg.Contains('#')) TapRow(arg); else Tap(arg); }),
                    "type" => Ui.Run(() => Control<Entry>(arg).Text = text),
                    "toggle" => Ui.Run(() => { var s = Control<Switch>(arg); s.IsToggled = !s.IsToggled; }),
                    "pick" => Ui.Run(() => Control<Picker>(arg).SelectedIndex = Number(text)),
                    "menu" => Ui.Run(() => Menu(arg, text)),
                    "tab" => Ui.Run(() => SelectTab(Number(arg))),
                    "back" => Ui.Run(() =>
                    {
                        if (!Screen.Root.SendBackButtonPressed()) Out.Line("BACK not handled: the phone would leave the app");
                    }),
                    "scan" => Ui.Run(() => App.DisplayAlertAsync(rest)).Unwrap(),
                    "notifications" => Ui.Run(ListNotifications),
                    "open" => Ui.Run(() => NotificationCenter.Current.Tap(NotificationCenter.Current.Shown[Number(arg)])),
                    _ => throw new ArgumentException($"unknown command '{verb}' (tap type toggle pick menu tab back scan notifications open quit)"),
                };
                if (!task.Wait(TimeSpan.FromSeconds(15))) Out.Line($"WAITING {verb}: still running after 15 s");
            }
            catch (Exception e)
            {
                Out.Error(verb, e);
            }
        }

        static int Number(string s) =>
            int.TryParse(s, out int n) ? n : throw new ArgumentException($"not a number: '{s}'");

        static T Control<T>(string name) where T : Element => Screen.Find(name) switch
        {
            T control => control,
            null => throw new ArgumentException($"no control '{name}' on the screen"),
            var other => throw new ArgumentException($"'{name}' is a {other.GetType().Name}, not a {typeof(T).Name}"),
        };

        static void Tap(string name) => Press(Control<Button>(name), name);

        static void TapRow(string spec)
        {
            var cell = Screen.Row(spec);
            var button = cell is ViewCell vc && vc.View != null ? FirstButton(vc.View) : null;
            Press(button ?? throw new ArgumentException($"row {spec} has no button"), spec);
        }

        static Button FirstButton(Element el) =>
            el is Button b ? b : ((IElementController)el).LogicalChildren.Select(FirstButton).FirstOrDefault(x => x != null);

        static void Press(Button button, string name)
        {
            if (!button.IsEnabled) { Out.Line($"TAP {name}: the button is disabled"); return; }
            button.SendClicked();
        }

        static void Menu(string spec, string text)
        {
            var item = Screen.Row(spec).ContextActions.FirstOrDefault(m => m.Text == text)
                ?? throw new ArgumentException($"row {spec} has no menu item '{text}'");
            ((IMenuItemController)item).Activate();
        }

        static void SelectTab(int n)
        {
            if (Screen.Current is not TabbedPage tabs) throw new ArgumentException("the screen has no tabs");
            if (n < 0 || n >= tabs.Children.Count) throw new ArgumentException($"no tab {n} ({tabs.Children.Count} tabs)");
            tabs.CurrentPage = tabs.Children[n];
        }

        static void ListNotifications()
        {
            var shown = NotificationCenter.Current.Shown;
            Out.Line($"NOTIFICATIONS {shown.Count}");
            for (int i = 0; i < shown.Count; i++)
                Out.Line($"  #{i} id {shown[i].NotificationId} [{Out.OneLine(shown[i].Title)}] {Out.OneLine(shown[i].Description)}");
        }
    }
}
