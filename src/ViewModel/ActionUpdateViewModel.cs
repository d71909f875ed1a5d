/*
 * Holds the fields of one action button being edited and rebuilds ActionButton from them on every
 * change; the Save command binds to ActionButton. UpdateAction loads a button through the setters,
 * and UpdateActionCommand hands ActionButton to SaveAction, which stores it and pops the page on
 * success.
 */
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using System.ComponentModel;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel
{
    public class ActionUpdateViewModel : INotifyPropertyChanged
    {
        private ActionButton actionButton;

        private int id;

        private string name;

        private string url;

        private string color;

        public UpdateActionCommand UpdateActionCommand { get; set; }

        public ActionUpdateViewModel()
        {
            UpdateActionCommand = new UpdateActionCommand(this);
            // Starting with an empty button gives the Save binding a non-null parameter before any
            // field is set, since UpdateActionCommand disables itself on null.
            ActionButton = new ActionButton();
        }

        public ActionButton ActionButton
        {
            get => actionButton;
            set
            {
                actionButton = value;
                OnPropertyChanged(nameof(ActionButton));
            }
        }

        public int Id
        {
            get => id;
            set
            {
                id = value;
                RebuildActionButton();
                OnPropertyChanged(nameof(Id));
            }
        }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                RebuildActionButton();
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Url
        {
            get => url;
            set
            {
                url = value;
                RebuildActionButton();
                OnPropertyChanged(nameof(Url));
            }
        }

        public string Color
        {
            get => color;
            set
            {
                color = value;
                RebuildActionButton();
                OnPropertyChanged(nameof(Color));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void RebuildActionButton()
        {
            // A new object is built rather than the old one changed, so each edit gives bindings a
            // fresh ActionButton. Setting Id to 3 while Name is still null yields a button with Id
            // 3 and a null Name.
            ActionButton = new ActionButton
            {
                Id = Id,
                Name = Name,
                Url = Url,
                Color = Color
            };
        }

        /// <summary>
        /// Each assignment runs its setter, so ActionButton is rebuilt four times; it carries all
        /// four values only after Color is set.
        /// </summary>
        public void UpdateAction(ActionButton action)
        {
            Id = action.Id;
            Name = action.Name;
            Url = action.Url;
            Color = action.Color;
        }

        public async void SaveAction(ActionButton action)
        {
            // Update's count above zero counts as saved; otherwise the page stays open with an
            // alert.
            if (await ActionButton.Update(action) > 0)
            {
                await Application.Current.MainPage.DisplayAlert("Success", "Action saved", "Close");
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Attention", "Action was not saved", "Ok");
            }
        }
    }
}
