/*
 * Fetches this device's history list from the server by App.MyId. It returns that list, or it
 * shows the first error entry in an alert and returns an empty list.
 */
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel
{
    public class HistoryListViewModel : IHistoryListViewModel
    {
        public HistoryListCommand HistoryListCommand { get; set; }

        public HistoryListViewModel()
        {
            HistoryListCommand = new HistoryListCommand(this);
        }

        /// <summary>
        /// The form the command calls; the list it fetches is discarded.
        /// </summary>
        public async void Get()
        {
            await FetchHistoryList();
        }

        public async Task<List<HistoryList>> FetchHistoryList()
        {
            var history = await HistoryList.Get(App.MyId);

            // If any entry is an error, the whole result is dropped, even when other entries are
            // valid.
            var error = history.Find(r => r.IsError);
            if (error != null)
            {
                await Application.Current.MainPage.DisplayAlert("Attention", error.Message, "Ok");
                return new List<HistoryList>();
            }

            return history;
        }
    }
}
