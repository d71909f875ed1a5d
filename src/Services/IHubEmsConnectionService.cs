/*
 * Contract for a service that connects to a SignalR hub and sends messages. ConnectToSignalR takes
 * a flag for dismissing the current connection, false by default.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EmsMobileApp.Services
{
    public interface IHubEmsConnectionService
    {
        Task ConnectToSignalR(bool dismissCurrentConnection = false);
        Task Send(string message);
    }
}
