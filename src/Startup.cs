/*
 * Registers the log, hub connection, local notification, alarm monitor and history list services
 * and builds one provider from them.
 */
using System;
using EmsMobileApp.Services;
using Microsoft.Extensions.DependencyInjection;
using EmsMobileApp.ViewModel;

namespace EmsMobileApp
{
    /// <summary>
    /// Builds App.ServiceProvider; the platform start sets it before App is constructed.
    /// </summary>
    public static class Startup
    {
        public static IServiceProvider BuildServiceProvider()
        {
            // AddSingleton maps each interface to its class, so every request for that interface
            // from this provider gets the same instance.
            return new ServiceCollection()
                .AddSingleton<ILogService, LogService>()
                .AddSingleton<IHubEmsConnectionService, HubEmsConnectionService>()
                .AddSingleton<ILocalNotificationService, LocalNotificationService>()
                .AddSingleton<IAlarmMonitorViewModel, AlarmMonitorViewModel>()
                .AddSingleton<IHistoryListViewModel, HistoryListViewModel>()
                .BuildServiceProvider();
        }
    }
}
