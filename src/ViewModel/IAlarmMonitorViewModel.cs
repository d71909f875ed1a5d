/*
 * Contract for the alarm monitor view model: a Get call plus an async fetch that returns
 * AlarmMonitor items.
 */
using EmsMobileApp.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EmsMobileApp.ViewModel
{
    public interface IAlarmMonitorViewModel
    {
        void Get();
        Task<List<AlarmMonitor>> FetchAlarmList();
    }
}
