/*
 * Contract for the history list view model: a Get call plus an async fetch that returns
 * HistoryList items.
 */
using EmsMobileApp.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EmsMobileApp.ViewModel
{
    public interface IHistoryListViewModel
    {
        void Get();
        Task<List<HistoryList>> FetchHistoryList();
    }
}
