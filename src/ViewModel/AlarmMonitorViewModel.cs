using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using Plugin.LocalNotification;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel
{
    public class AlarmMonitorViewModel : IAlarmMonitorViewModel
    {
        /// <summary>
        /// Refreshes may overlap (a hub push while the page appears); one at a time keeps one
        /// stored row per alarm.
        /// </summary>
        private readonly SemaphoreSlim fetching = new SemaphoreSlim(1, 1);

        public AlarmMonitorCommand AlarmMonitorCommand { get; set; }

        public AlarmMonitorViewModel()
        {
            AlarmMonitorCommand = new AlarmMonitorCommand(this);
        }

        public async void Get()
        {
            await FetchAlarmList();
        }

        /// <summary>
        /// The local AlarmMonitor table follows the server's list: a new alarm is stored and
        /// notified, a stored one is notified again once RepeatAlertInterval seconds have passed
        /// since its last notice, and one the server no longer returns is deleted.
        /// </summary>
        public async Task<List<AlarmMonitor>> FetchAlarmList()
        {
            await fetching.WaitAsync();
            try
            {
                return await SyncAlarmList();
            }
            finally
            {
                fetching.Release();
            }
        }

        private async Task<List<AlarmMonitor>> SyncAlarmList()
        {
            var alarms = await AlarmMonitor.Get(App.MyId);

            var error = alarms.Find(r => r.IsError);
            if (error != null)
            {
                await Application.Current.MainPage.DisplayAlert("Attention", error.Message, "Ok");
                return new List<AlarmMonitor>();
            }

            var setting = await EmsSetting.Get();
            var current = new List<int>();
            foreach (var alarm in alarms)
            {
                if (await AlarmMonitor.Exists(alarm) is false)
                {
                    current.Add(await AlarmMonitor.Insert(alarm));
                    Notify(alarm);
                    continue;
                }

                var stored = await AlarmMonitor.Get(alarm);
                current.Add(stored.Id);
                if (stored.DateUpdated.AddSeconds(setting.RepeatAlertInterval) <= DateTime.UtcNow)
                {
                    Notify(stored);
                    await AlarmMonitor.Update(stored);
                }
            }

            foreach (var stored in await AlarmMonitor.List())
            {
                if (current.Contains(stored.Id) is false)
                {
                    await AlarmMonitor.Delete(stored);
                }
            }

            return alarms;
        }

        private void Notify(AlarmMonitor alarm)
        {
            NotificationCenter.Current.Show(new NotificationRequest
            {
                NotificationId = App.NOTIFICATION_ALARM,
                Title = alarm.Title,
                Description = AlarmMonitor.BuildAlarmMessage(alarm),
                ReturningData = "AlarmMonitorPage"
            });
        }
    }
}
