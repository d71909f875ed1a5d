/*
 * Sends a cancel-alarm command for a scanned NFC tag to a server and shows the outcome to the user
 * in an alert instead of returning it. Scan reads the server URL and auth code from the local
 * EmsSetting row and the staff card id from the EmployeeSetting row. It sends one GET request and
 * deserializes the JSON reply into this same class, whose flat fields and nested patient and
 * equipment lists mirror the reply. A success, a refusal and an exception each end in an alert
 * shown on the main thread.
 */
using EmsMobileApp.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using Xamarin.Forms;

namespace EmsMobileApp.Model
{
    public class CancelAlarmScan
    {
        /// <summary>
        /// Starts both lists empty so a locally built instance has no null lists; a deserialized
        /// reply sets them from whatever the JSON holds.
        /// </summary>
        public CancelAlarmScan()
        {
            Patients = new List<AlarmScanPatient>();
            Equipment = new List<AlarmScanEquipment>();
        }

        public string Code { get; set; }
        public string Message { get; set; }
        public bool IsError { get; set; }
        public bool IsAlarmDropped { get; set; }
        public string Facility { get; set; }
        public string Floor { get; set; }
        public string Department { get; set; }
        public string Room { get; set; }
        public string Bed { get; set; }
        public string LastAlarm { get; set; }
        public string ImageUrl { get; set; }

        public IList<AlarmScanPatient> Patients{ get; set; }
        public IList<AlarmScanEquipment> Equipment { get; set; }
      

        /// <summary>
        /// Shapes of the entries in the reply's Patients and Equipment arrays, each a display name
        /// with an image URL.
        /// </summary>
        public class AlarmScanPatient
        {
            public string Patient { get; set; }
            public string ImageUrl { get; set; }
        }

        public class AlarmScanEquipment
        {
            public string Equipment { get; set; }
            public string ImageUrl { get; set; }
        }


        /// <summary>
        /// Being async void, callers cannot await this or observe its failures, and the result
        /// object is never returned; a failure is alerted from the catch.
        /// </summary>
        public static async void Scan(string nfcTagId)
        {
            // Declared outside the try so the catch can write error fields onto it.
            var result = new CancelAlarmScan();
            using (var conn = new SQLiteConnection(App.DatabaseLocation, true))
            {
                try
                {
                    // Only the EmsSetting table is created here; EmployeeSetting is read without
                    // being created, so a missing table ends up in the catch below and is alerted.
                    conn.CreateTable<EmsSetting>();

                    // If either settings row is absent, FirstOrDefault yields null and the next
                    // line throws, which lands in the catch and is alerted.
                    var emsSetting = conn.Table<EmsSetting>().FirstOrDefault();
                    var empSetting = conn.Table<EmployeeSetting>().FirstOrDefault();

                    // The query is appended as raw text to the configured cancel URL, with
                    // cmd=disalarm selecting the action; tag T1 and card C9 give
                    // "?authCode=...&nfcTag=T1&staffCardId=C9&uuid=...&cmd=disalarm".
                    var url = Utilities.UrlCombine(emsSetting.UrlCancelAlarm,
                        "?authCode=" + emsSetting.AuthCode +
                        "&nfcTag=" + nfcTagId +
                        "&staffCardId=" + empSetting.CardId +
                        "&uuid=" + App.MyId + "&cmd=disalarm"
                        );

                    using (HttpClient client = new HttpClient())
                    {
                        var response = await client.GetAsync(url);
                        // A non-success status becomes an exception carrying the reason phrase, so
                        // a 404 surfaces as the alert text "Alarm was not dropped, Not Found".
                        if (!response.IsSuccessStatusCode) { throw new Exception(response.ReasonPhrase); }

                        var contentString = await response.Content.ReadAsStringAsync();
                        if (contentString == null) { throw new Exception(); }

                        result = JsonConvert.DeserializeObject<CancelAlarmScan>(contentString);

                        string notificationMessage = "";
                        string notificationTitle = "";

                        // A null reply and a refusal without a message both read "Alarm was not
                        // dropped" under Warning. A refusal such as
                        // {"IsAlarmDropped":false,"Message":"Tag unknown"} shows "Tag unknown".
                        // Only IsAlarmDropped true gives Success.
                        if (result == null)
                        {
                            notificationMessage = "Alarm was not dropped";
                            notificationTitle = "Warning";
                        }
                        else if (result.IsAlarmDropped)
                        {
                            notificationMessage = "Alarm dropped successfully";
                            notificationTitle = "Success";
                        }
                        else if (!result.IsAlarmDropped)
                        {
                            if (!string.IsNullOrEmpty(result.Message))
                            {
                                notificationMessage = result.Message;
                                notificationTitle = "Warning";
                            }
                            else
                            {
                                notificationMessage = "Alarm was not dropped";
                                notificationTitle = "Warning";
                            }
                        }

                        if (!string.IsNullOrEmpty(notificationMessage))
                            await Device.InvokeOnMainThreadAsync(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert(notificationTitle, notificationMessage, "Ok");
                            });

                    }
                }
                catch (Exception e)
                {
                    result.Code = "500";
                    result.Message = e.Message;
                    result.IsError = true;
                    // Any exception in the try, such as a missing settings row or malformed JSON,
                    // shows its message after a fixed prefix.
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("Attention", $"Alarm was not dropped, {e.Message}", "Ok");
                    });
                }

            }
        }

    }
}
