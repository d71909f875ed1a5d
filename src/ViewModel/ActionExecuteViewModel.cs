/*
 * Backs the action page: it loads the stored action buttons, and its command checks a chosen
 * button's URL, calls it, and shows the outcome in an alert.
 */
using EmsMobileApp.Helpers;
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel
{
    public class ActionExecuteViewModel
    {
        public ExecuteActionCommand ExecuteActionCommand { get; set; }

        public ActionExecuteViewModel()
        {
            ExecuteActionCommand = new ExecuteActionCommand(this);
        }

        public async Task<List<ActionButton>> UpdateActionButtons()
        {
            return await ActionButton.List();
        }

        public async void ExecuteAction(ActionButton action)
        {
            // An invalid URL only produces an alert, and ActionButton.ExecuteAction is not called
            // for it.
            if (Utilities.ValidHttpURL(action.Url, out Uri uri) is false)
            {
                await Application.Current.MainPage.DisplayAlert("Attention", $"Invalid URL {action.Url}", "Ok");
                return;
            }

            var result = await ActionButton.ExecuteAction(uri);

            // The alert shows the result's code and message on two lines, titled by whether it is
            // an error.
            await Application.Current.MainPage.DisplayAlert(result.IsError ? "Attention" : "Success", $"{result.Code}\n{result.Message}", "Ok");
        }
    }
}
