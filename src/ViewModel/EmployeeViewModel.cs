/*
 * Backs the staff card page. Id and CardId are edited fields, and each setter replaces
 * EmployeeSetting with a new object holding both values. UpdateSettings loads the stored setting,
 * and GenerateCard fills in a random card id. SaveCard stores the setting passed in, RegisterCard
 * sends the current CardId to the server, and each reports by alert.
 */
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel
{
    public class EmployeeViewModel : INotifyPropertyChanged
    {
        private EmployeeSetting employeeSetting;

        private int id;

        private string cardId;

        public CardCommand CardCommand { get; set; }

        public GenerateCardCommand GenerateCardCommand { get; set; }

        public RegisterCardCommand RegisterCardCommand { get; set; }

        public EmployeeViewModel()
        {
            CardCommand = new CardCommand(this);
            GenerateCardCommand = new GenerateCardCommand(this);
            RegisterCardCommand = new RegisterCardCommand(this);
            // An empty setting gives bindings to EmployeeSetting an object before the stored
            // values load.
            EmployeeSetting = new EmployeeSetting();
        }

        public EmployeeSetting EmployeeSetting
        {
            get => employeeSetting;
            set
            {
                employeeSetting = value;
                OnPropertyChanged(nameof(EmployeeSetting));
            }
        }

        public int Id
        {
            get => id;
            set
            {
                id = value;
                // The new setting takes the new Id and the current CardId. Since UpdateSettings
                // sets Id first, it briefly pairs the loaded Id with the old CardId.
                EmployeeSetting = new EmployeeSetting
                {
                    Id = Id,
                    CardId = CardId
                };
                OnPropertyChanged(nameof(Id));
            }
        }

        public string CardId
        {
            get => cardId;
            set
            {
                cardId = value;
                EmployeeSetting = new EmployeeSetting
                {
                    Id = Id,
                    CardId = CardId
                };
                OnPropertyChanged(nameof(CardId));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public async void UpdateSettings()
        {
            // The Model prefix selects the EmployeeSetting type rather than this class's property
            // of the same name.
            var setting = await Model.EmployeeSetting.Get();

            // Id is set first and CardId last; only after the second setter does EmployeeSetting
            // hold both stored values.
            Id = setting.Id;
            CardId = setting.CardId;
        }

        public async void SaveCard(EmployeeSetting setting)
        {
            // Update's count above zero counts as saved; zero or less gives the failure alert.
            if (await Model.EmployeeSetting.Update(setting) > 0)
            {
                await Application.Current.MainPage.DisplayAlert("Success", "Staff card saved", "Close");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Attention", "Staff card was not saved", "Ok");
            }
        }

        /// <summary>
        /// Only fills the entry; the new id is stored when Save is tapped.
        /// </summary>
        public void GenerateCard()
        {
            // Random.Next excludes its upper bound, so the id is a six-digit number from 100000 to
            // 999999, as text.
            CardId = new Random().Next(100000, 1000000).ToString();
        }

        public async void RegisterCard(EmployeeSetting setting)
        {
            // Sends the CardId field as it stands, which may be a generated id that has not been
            // saved yet.
            var result = await Model.EmployeeSetting.RegisterEmployeeCard(CardId);

            await Application.Current.MainPage.DisplayAlert(result.IsError ? "Attention" : "Success", result.Message, "Ok");
        }
    }
}
