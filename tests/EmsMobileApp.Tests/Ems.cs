using System;
using System.IO;
using System.Linq;
using EmsServer;

namespace EmsMobileApp.Tests
{
    /// <summary>
    /// The EMS server stand-in on a loopback port and a phone whose user has set the app up
    /// through its own pages, as far as a test needs.
    /// </summary>
    public sealed class Ems : IDisposable
    {
        public const string AuthCode = "EMS-1234";

        public static string Seed => Path.Combine(AppContext.BaseDirectory, "seed.json");

        public Server Server { get; private set; }
        public Phone Phone { get; private set; }

        public Ems(bool server = true)
        {
            if (server) Server = Server.Start("http://127.0.0.1:0", Seed);
            Phone = new Phone();
            Phone.ExpectScreen("uuidEntry");
        }

        public string DeviceId => Phone.Screen.Split('\n').First(l => l.Contains("uuidEntry")).Split(' ')[2];

        /// <summary>
        /// On the EMS settings page shown at the first start: the auth code and a hub URL, saved.
        /// </summary>
        public Ems SaveEmsSettings(string hubUrl)
        {
            Phone.Do($"type authCodeEntry {AuthCode}").Do($"type urlHubEntry {hubUrl}").Do("tap saveButton").Expect("ALERT [Success]");
            return this;
        }

        /// <summary>
        /// From the main page: "..." then Settings, logged in with the password.
        /// </summary>
        public Ems Login(string password = "123456")
        {
            Phone.Do("tab 3").Do("tap settingsButton").Do($"type passwordEntry {password}").Do("tap loginButton");
            Phone.ExpectScreen("UserHomePage");
            return this;
        }

        /// <summary>
        /// The whole setup a user does on a new phone: EMS settings, provisioning from the server,
        /// register client; ends on the main page with the device on monitor 1.
        /// </summary>
        public Ems Provision(bool register = true)
        {
            SaveEmsSettings(Server.BaseUrl + "/signalr");
            Phone.Do("back").ExpectScreen("tabs:");
            Login();
            Phone.Do("tap provisionButton").ExpectScreen("urlEntry");
            Phone.Do($"type urlEntry {Server.BaseUrl}").Do("tap provisionButton").Expect("ALERT [Success] Provisioning complete");
            if (register)
            {
                Phone.Do("back").Do("tap emsButton").ExpectScreen("RegisterButton");
                Phone.Do("tap RegisterButton").Expect("ALERT [Success]");
            }
            Phone.Do("back").Do("back").Do("back").ExpectScreen("tabs:");
            return this;
        }

        /// <summary>
        /// From the main page: a new staff card id generated, saved and registered with the server.
        /// </summary>
        public Ems RegisterCard()
        {
            Login().Phone.Do("tap cardButton").Do("tap generateButton").Do("tap saveButton").Expect("ALERT [Success] Staff card saved");
            Phone.Do("tap registerButton").Expect("ALERT [Success]");
            Phone.Do("back").Do("back").Do("back").ExpectScreen("tabs:");
            return this;
        }

        public void Dispose()
        {
            Phone.Dispose();
            Server?.Stop();
        }
    }
}
