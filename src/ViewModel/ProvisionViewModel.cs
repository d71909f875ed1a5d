/*
 * Backs the provisioning screen. Id and Url rebuild a Provision that ProvisionCommand checks, and
 * ProvisionServerRequest fetches settings from that Url. A successful response updates the stored
 * EMS settings, then saves the Provision and reconnects SignalR, while each failure stage shows
 * its own alert. UpdateSetting loads the stored Provision back into Id and Url.
 */
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using System.ComponentModel;

namespace EmsMobileApp.ViewModel
{
    public class ProvisionViewModel : INotifyPropertyChanged
    {
        private Provision provision;

        private int id;

        private string url;

        public ProvisionCommand ProvisionCommand { get; set; }

        public ProvisionViewModel()
        {
            ProvisionCommand = new ProvisionCommand(this);
            Provision = new Provision();
        }

        public Provision Provision
        {
            get => provision;
            set
            {
                provision = value;
                OnPropertyChanged(nameof(Provision));
            }
        }

        public int Id
        {
            get => id;
            set
            {
                id = value;
                // Id and Url are both copied into each rebuilt Provision, so changing one keeps
                // the other.
                Provision = new Provision
                {
                    Id = Id,
                    Url = Url
                };
                OnPropertyChanged(nameof(Id));
            }
        }

        public string Url
        {
            get => url;
            set
            {
                url = value;
                Provision = new Provision
                {
                    Id = Id,
                    Url = Url
                };
                OnPropertyChanged(nameof(Url));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public async void ProvisionServerRequest(Provision provision)
        {
            // Model.Provision names the type here, because inside this class the bare name
            // Provision means the property.
            var response = await Model.Provision.ProvisionServer(provision.Url);

            if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Cannot retrieve the provisioning information", "Ok");
            }
            else if (response.IsError)
            {
                // An error response with no Message falls back to the same generic text used when
                // no response arrives.
                if (!string.IsNullOrEmpty(response.Message))
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", response.Message, "Ok");
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Cannot retrieve the provisioning information", "Ok");
                }
            }
            else
            {
                var result = await EmsSetting.UpdateFromProvisioning(response.EmsSetting);

                // A result above zero counts as success; at zero or less the Provision is not
                // saved and SignalR is not reconnected.
                if (result > 0)
                {
                    // Because the alert is awaited, saving the Provision and reconnecting SignalR
                    // happen only after the user closes it.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Success", "Provisioning complete", "Close");
                    await Model.Provision.Update(provision);
                    App.ReConnectSignalR();
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Cannot update the EMS Setting from the Provision Profile", "Ok");
                }
            }
        }

        public async void UpdateSetting()
        {
            var provisioning = await Model.Provision.Get();

            // Setting Id and then Url rebuilds Provision twice, and only after the second
            // assignment does it hold both stored values.
            Id = provisioning.Id;
            Url = provisioning.Url;
        }
    }
}
