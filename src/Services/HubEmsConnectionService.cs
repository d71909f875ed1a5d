/*
 * Keeps a SignalR connection to the "EMSHistoryHub" hub and turns the messages it pushes into list
 * refreshes and navigation in the app. ConnectToSignalR builds the connection, registers the state
 * handler and three client methods, then starts it. When the state handler sees Disconnected, it
 * schedules a call to ConnectToSignalR(true) after five seconds. That call tears down the old
 * connection and builds a new one, so reconnecting repeats until the URL is empty or the static
 * cancellation token is cancelled. Each push handler catches its own errors and logs them through
 * ILogService.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EmsMobileApp.Helpers;
using EmsMobileApp.Model;
using EmsMobileApp.Views;
using Microsoft.AspNet.SignalR.Client;
using Xamarin.Forms;

namespace EmsMobileApp.Services
{
    public class HubEmsConnectionService : IHubEmsConnectionService
    {
        // Constant strings
        private static readonly int RECONNECT_PERIOD_SECONDS = 5;
        /// <summary>
        /// Static, so every instance shares it. Its token is passed to both the delay and the task
        /// of each scheduled reconnect.
        /// </summary>
        private static CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        private static CancellationToken token = cancelTokenSource.Token;
        private static readonly string LOG_MODULE = "HubEmsConnectionService";

        // Private variables
        private IHubProxy _proxy;
        private HubConnection _hubConnection;
        private ILogService _logService;
        /// <summary>
        /// Last state reported by StateChanged; it is only written, in
        /// OnConnectionStateChangedHandler.
        /// </summary>
        private ConnectionState ConnectionState;

        public HubEmsConnectionService(ILogService logService)
        {
            _logService = logService;
        }

        /// <summary>
        /// Without dismissCurrentConnection the call does nothing while a connection exists, so
        /// repeated calls are harmless. With it, the existing connection is replaced.
        /// </summary>
        public async Task ConnectToSignalR(bool dismissCurrentConnection = false)
        {
            try
            {
                if (Utilities.IsEmptyUrl(App.SignalRUrl))
                {
                    return;
                }

                if (_hubConnection != null)
                {
                    // Check if user asks for discarding any current connection
                    if (dismissCurrentConnection is false)
                    {
                        return;
                    }
                    // Unsubscribe from currently subscribed event handlers
                    _hubConnection.StateChanged -= OnConnectionStateChangedHandler;
                    _hubConnection.Reconnected -= OnReconnectedHandler;

                    // The old connection is stopped, so it no longer receives pushes, then released.
                    _hubConnection.Stop();
                    // The handlers were removed before Stop, so the Disconnected state that Stop
                    // produces cannot schedule yet another reconnect through this instance.
                    _hubConnection = null;
                    _proxy = null;
                }

                // The dictionary pairs are sent as query-string values identifying this device by
                // App.MyId and a fixed client type.
                _hubConnection = new HubConnection(App.SignalRUrl, new Dictionary<string, string>
                {
                    { "Device-Id", App.MyId },
                    { "Device-Type", "Mobile-Client" }
                }, false)
                {
                    TraceLevel = TraceLevels.All,
                    TransportConnectTimeout = TimeSpan.FromMilliseconds(5000),
                    DeadlockErrorTimeout = TimeSpan.FromMilliseconds(5000)
                };

                _hubConnection.StateChanged += OnConnectionStateChangedHandler;
                _hubConnection.Reconnected += OnReconnectedHandler;

                // The proxy and its handlers must exist before Start, since hub proxies cannot be
                // added to a started connection.
                _proxy = _hubConnection.CreateHubProxy("EMSHistoryHub");

                // The server pushes a monitor number, and the handler acts only if
                // MonitorInfo.VerifyMonitor accepts it.
                _proxy.On<int>("SendMobileHistoryAlarm", (monitor) =>
                {
                    ProcessMobileHistoryAlarm(monitor);
                });

                _proxy.On<string, int>("SendMobileMonitorAlarm", (message, monitor) =>
                {
                    ProcessMobileMonitorAlarm(message, monitor);
                });

                _proxy.On("SendMobileInformationUpdate", () =>
                {
                    ProcessMobileInformationUpdate();
                });

                if (_hubConnection.State == ConnectionState.Disconnected)
                {
                    try
                    {
                        // A failed start is logged and not rethrown, so callers never see it.
                        await _hubConnection.Start();
                    }
                    catch (Exception ex)
                    {
                        _logService.WriteLog(LOG_MODULE, LogType.Error, "Exception", "Exception occurred on hubConnection Start", ex.Message);
                    }
                }
            }
            catch (Exception x)
            {
                _logService.WriteLog(LOG_MODULE, LogType.Error, "Exception", "Exception occurred", x.Message);
            }
        }

        /// <summary>
        /// Needs an earlier ConnectToSignalR that built the proxy. The returned task completes when
        /// the hub call "Send" finishes.
        /// </summary>
        public Task Send(string message)
        {
            return _proxy.Invoke("Send", message);
        }

        /* PRIVATE METHODS */

        private void OnReconnectedHandler()
        {
            // Place holder
        }

        /// <summary>
        /// Only Disconnected falls through to the reconnect code below; every other state returns
        /// once it has been recorded.
        /// </summary>
        private void OnConnectionStateChangedHandler(StateChange change)
        {
            // Keep track of the connection state
            ConnectionState = change.NewState;

            switch (change.NewState)
            {
                case ConnectionState.Connected:
                    return;
                case ConnectionState.Connecting:
                    return;
                case ConnectionState.Disconnected:
                    break;
                case ConnectionState.Reconnecting:
                    return;
                default:
                    return;
            };

            // The handler returns at once while the started task waits RECONNECT_PERIOD_SECONDS
            // (5) before rebuilding. Example: a drop at second 0 leads to a fresh
            // ConnectToSignalR(true) at about second 5.
            Task.Factory.StartNew( // intentionally not using await - this is running in thread due to CancellationToken here
                async () =>
                {
                    await Task.Delay(TimeSpan.FromSeconds(RECONNECT_PERIOD_SECONDS), token);
                    await ConnectToSignalR(true);
                }, token);
        }

        private void ProcessMobileInformationUpdate()
        {
            try
            {
                MonitorInfo.GetMonitorMobileClientInfo();
            }
            catch (Exception ex)
            {
                _logService.WriteLog(LOG_MODULE, LogType.Error, "Exception", "Exception occurred in update mobile client monitor", ex.Message);
            }
        }

        /// <summary>
        /// Runs as async void from the hub callback, so every error has to be caught here. If the
        /// alarm page is showing, its list is refreshed in place. Otherwise, on the main thread,
        /// navigation pops to the root, the MainPage tab switches to the alarm tab and the list is
        /// refreshed.
        /// </summary>
        private async void ProcessMobileMonitorAlarm(string message, int monitor)
        {
            try
            {
                bool isMonitor = await MonitorInfo.VerifyMonitor(monitor);
                if (isMonitor)
                {
                    if (Utilities.IsCurrentPage("AlarmMonitorPage"))
                    {
                        Utilities.UpdateCurrentAlarmList();
                    }
                    else
                    {
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            await Application.Current.MainPage.Navigation.PopToRootAsync();
                            var mainPage = (Application.Current.MainPage as NavigationPage).CurrentPage as MainPage;
                            mainPage.CurrentPage = mainPage.Children[App.MAIN_PAGE_TAB_ALARM];
                            Utilities.UpdateCurrentAlarmList();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.WriteLog(LOG_MODULE, LogType.Error, "Exception", "Exception occurred in process monitor alarm", ex.Message);
            }
        }

        /// <summary>
        /// Unlike the monitor alarm, this never navigates. It refreshes the history or alarm list
        /// only when one of those pages is showing and does nothing elsewhere.
        /// </summary>
        private async void ProcessMobileHistoryAlarm(int monitor)
        {
            try
            {
                bool isMonitor = await MonitorInfo.VerifyMonitor(monitor);
                if (isMonitor)
                {
                    if (Utilities.IsCurrentPage("HistoryListPage"))
                    {
                        Utilities.UpdateCurrentHistoryList();
                    }
                    else if (Utilities.IsCurrentPage("AlarmMonitorPage"))
                    {
                        Utilities.UpdateCurrentAlarmList();
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.WriteLog(LOG_MODULE, LogType.Error, "Exception", "Exception occurred in process mobile history", ex.Message);
            }
        }
    }
}
