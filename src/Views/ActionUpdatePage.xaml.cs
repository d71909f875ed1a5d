/*
 * Displays an update screen for one ActionButton: the constructor keeps the button and binds a new
 * ActionUpdateViewModel, and each appearance passes that button to the view model's UpdateAction.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EmsMobileApp.ViewModel;
using EmsMobileApp.ViewModel.Converters;
using EmsMobileApp.Model;
namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionUpdatePage : ContentPage
    {
        ActionButton Action;
        ActionUpdateViewModel ViewModel;
        public ActionUpdatePage(ActionButton action)
        {
            InitializeComponent();
            Action = action;
            ViewModel = new ActionUpdateViewModel();
            BindingContext = ViewModel;
        }
         protected override void OnAppearing()
        {
            base.OnAppearing();
            // Placed here rather than in the constructor, so coming back to this page runs the
            // update again.
            ViewModel.UpdateAction(Action);
        }
    }
}
