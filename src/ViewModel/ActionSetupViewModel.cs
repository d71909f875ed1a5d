/*
 * Backs the action setup list: it loads the stored action buttons, and ModifyActionCommand opens
 * an ActionUpdatePage for the chosen button on the current main page's navigation.
 */
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using EmsMobileApp.Views;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel
{
    public class ActionSetupViewModel
    {
        public ModifyActionCommand ModifyActionCommand { get; set; }

        public ActionSetupViewModel()
        {
            ModifyActionCommand = new ModifyActionCommand(this);
        }

        public async Task<List<ActionButton>> UpdateActionButtons()
        {
            return await ActionButton.List();
        }

        public async void ModifyAction(ActionButton action)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new ActionUpdatePage(action));
        }
    }
}
