/*
 * Holds the details returned for a scanned NFC tag and runs a countdown that ends on the alarm
 * tab. UpdateSettings looks the tag up through InfoScan.Scan and, on success, copies nine values
 * into string properties, each of which rebuilds the InfoScan object from all nine. On failure it
 * shows an alert and calls StartTimer, which clears the page and ticks MillisecondsElapsed up past
 * MAX_MILLISECONDS_ELAPSED. IsProgressbarVisible is the shared switch: setting it to false stops a
 * running countdown at its next tick.
 */
using EmsMobileApp.Helpers;
using EmsMobileApp.Model;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel
{
    public class InfoScanViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Countdown limit in milliseconds; MillisecondsElapsed is compared against it and divided
        /// by it to get the progress fraction.
        /// </summary>
        private static int MAX_MILLISECONDS_ELAPSED = 7000;

        /// <summary>
        /// Fraction shown by the progress bar, from 0 up to about 1.003; this class writes it only
        /// through the MillisecondsElapsed setter.
        /// </summary>
        private float millisecondsElapsedPercent;

        private int millisecondsElapsed;

        /// <summary>
        /// Also acts as the countdown's run flag, because the timer callback stops as soon as it
        /// finds this false.
        /// </summary>
        private bool isProgressbarVisible;

        private InfoScan infoScan;

        private string facility;

        private string floor;

        private string department;

        private string room;

        private string bed;

        private string patient;

        private string equipment;

        private string lastAlarm;

        private string imageUrl;

        /// <summary>
        /// InfoScan is non-null from construction, so UpdateSettings can call Scan on it before any
        /// property has been set.
        /// </summary>
        public InfoScanViewModel()

        {
            InfoScan = new InfoScan();
        }

        /// <summary>
        /// update the progress bar percentage
        /// </summary>
        public float MillisecondsElapsedPercent
        {
            get => millisecondsElapsedPercent;
            set
            {
                millisecondsElapsedPercent = value;
                OnPropertyChanged(nameof(MillisecondsElapsedPercent));
            }
        }

        /// <summary>
        /// progress bar value
        /// </summary>
        public int MillisecondsElapsed
        {
            get => millisecondsElapsed;
            set
            {
                millisecondsElapsed = value;

                // This is recomputed on every write, before this property's own notification; for
                // example, 3500 gives 3500 / 7000 = 0.5. The float cast avoids integer division,
                // which would give 0 below 7000.
                MillisecondsElapsedPercent = (float)MillisecondsElapsed / MAX_MILLISECONDS_ELAPSED;

                OnPropertyChanged(nameof(MillisecondsElapsed));
            }
        }

        /// <summary>
        /// progress bar visibility
        /// </summary>
        public bool IsProgressbarVisible
        {
            get => isProgressbarVisible;
            set
            {
                isProgressbarVisible = value;
                OnPropertyChanged(nameof(IsProgressbarVisible));
            }
        }

        public InfoScan InfoScan
        {
            get => infoScan;
            set
            {
                infoScan = value;
                OnPropertyChanged(nameof(InfoScan));
            }
        }

        public string Facility
        {
            get => facility;
            set
            {
                // The field is assigned before the rebuild, so the new InfoScan already carries
                // this value; the eight setters below follow the same pattern, each raising
                // InfoScan's notification and then its own.
                facility = value;
                InfoScan = new InfoScan
                {
                    Facility = Facility,
                    Department = Department,
                    Floor = Floor,
                    Room = Room,
                    Bed = Bed,
                    Patient = Patient,
                    Equipment = Equipment,
                    LastAlarm = LastAlarm,
                    ImageUrl = ImageUrl
                };
                OnPropertyChanged(nameof(Facility));
            }
        }

        public string Floor
        {
            get => floor;
            set
            {
                floor = value;
                InfoScan = new InfoScan
                {
                    Facility = Facility,
                    Department = Department,
                    Floor = Floor,
                    Room = Room,
                    Bed = Bed,
                    Patient = Patient,
                    Equipment = Equipment,
                    LastAlarm = LastAlarm,
                    ImageUrl = ImageUrl
                };
                OnPropertyChanged(nameof(Floor));
            }
        }

        public string Department
        {
            get => department;
            set
            {
                department = value;
                InfoScan = new InfoScan
                {
                    Facility = Facility,
                    Department = Department,
                    Floor = Floor,
                    Room = Room,
                    Bed = Bed,
                    Patient = Patient,
                    Equipment = Equipment,
                    LastAlarm = LastAlarm,
                    ImageUrl = ImageUrl
                };
                OnPropertyChanged(nameof(Department));
            }
        }

        public string Room
        {
            get => room;
            set
            {
                room = value;
                InfoScan = new InfoScan
                {
                    Facility = Facility,
                    Department = Department,
                    Floor = Floor,
                    Room = Room,
                    Bed = Bed,
                    Patient = Patient,
                    Equipment = Equipment,
                    LastAlarm = LastAlarm,
                    ImageUrl = ImageUrl
                };
                OnPropertyChanged(nameof(Room));
            }
        }

        public string Bed
        {
            get => bed;
            set
            {
                bed = value;
                InfoScan = new InfoScan
                {
                    Facility = Facility,
                    Department = Department,
                    Floor = Floor,
                    Room = Room,
                    Bed = Bed,
                    Patient = Patient,
                    Equipment = Equipment,
                    LastAlarm = LastAlarm,
                    ImageUrl = ImageUrl
                };
                OnPropertyChanged(nameof(Bed));
            }
        }

        public string Patient
        {
            get => patient;
            set
            {
                patient = value;
                InfoScan = new InfoScan
                {
                    Facility = Facility,
                    Department = Department,
                    Floor = Floor,
                    Room = Room,
                    Bed = Bed,
                    Patient = Patient,
                    Equipment = Equipment,
                    LastAlarm = LastAlarm,
                    ImageUrl = ImageUrl
                };
                OnPropertyChanged(nameof(Patient));
            }
        }

        public string Equipment
        {
            get => equipment;
            set
            {
                equipment = value;
                InfoScan = new InfoScan
                {
                    Facility = Facility,
                    Department = Department,
                    Floor = Floor,
                    Room = Room,
                    Bed = Bed,
                    Patient = Patient,
                    Equipment = Equipment,
                    LastAlarm = LastAlarm,
                    ImageUrl = ImageUrl
                };
                OnPropertyChanged(nameof(Equipment));
            }
        }

        public string LastAlarm
        {
            get => lastAlarm;
            set
            {
                lastAlarm = value;
                InfoScan = new InfoScan
                {
                    Facility = Facility,
                    Department = Department,
                    Floor = Floor,
                    Room = Room,
                    Bed = Bed,
                    Patient = Patient,
                    Equipment = Equipment,
                    LastAlarm = LastAlarm,
                    ImageUrl = ImageUrl
                };
                OnPropertyChanged(nameof(LastAlarm));
            }
        }

        public string ImageUrl
        {
            get => imageUrl;
            set
            {
                imageUrl = value;
                InfoScan = new InfoScan
                {
                    Facility = Facility,
                    Department = Department,
                    Floor = Floor,
                    Room = Room,
                    Bed = Bed,
                    Patient = Patient,
                    Equipment = Equipment,
                    LastAlarm = LastAlarm,
                    ImageUrl = ImageUrl
                };
                OnPropertyChanged(nameof(ImageUrl));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// update InfoScan model from the scanned tag
        /// </summary>
        public async void UpdateSettings(string nfcTagId)
        {
            // Callers of this async void method cannot await it or observe failures. Exceptions
            // end in the catch below, which alerts them and starts the countdown like the other
            // failure paths.
            try
            {
                // Hiding the bar first stops any countdown left from an earlier failed scan,
                // because that timer's callback ends once it sees false.
                IsProgressbarVisible = false;

                // Scan is called on the current InfoScan object, which the lines below replace
                // several times on success.
                var scanValue = await InfoScan.Scan(nfcTagId);

                // Two outcomes count as failure: no result at all, or a result with a non-empty
                // Message, which becomes the alert text.
                if (scanValue == null)
                {
                    // The alert is shown on the main thread, and because the call is awaited,
                    // StartTimer runs only after the user closes it.
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await App.Current.MainPage.DisplayAlert("Attention", "Cannot retrieve the result", "Ok");
                    });
                    StartTimer();
                    return;
                }
                else if (!string.IsNullOrEmpty(scanValue.Message))
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await App.Current.MainPage.DisplayAlert("Attention", scanValue.Message, "Ok");
                    });
                    StartTimer();
                    return;
                }

                // On success the values are copied one by one, so InfoScan is rebuilt nine times
                // and is complete only after ImageUrl; this path starts no countdown, and the bar
                // stays hidden.
                Facility = scanValue.Facility;
                Floor = scanValue.Floor;
                Department = scanValue.Department;
                Room = scanValue.Room;
                Bed = scanValue.Bed;
                Patient = scanValue.Patient;
                Equipment = scanValue.Equipment;
                LastAlarm = scanValue.LastAlarm;
                ImageUrl = scanValue.ImageUrl;
            }
            catch (Exception ex)
            {
                // Any exception from Scan or from the property setters ends here, and its Message
                // becomes the alert text.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await App.Current.MainPage.DisplayAlert("Attention", ex.Message, "Ok");
                });
                StartTimer();
            }
        }

        /// <summary>
        /// starts the timer for the scan screen
        /// </summary>
        public void StartTimer()
        {
            // Clearing first leaves the page blank while the countdown runs; ResetPage triggers
            // nine InfoScan rebuilds.
            ResetPage();
            MillisecondsElapsed = 0;
            // If StartTimer is called again while a countdown runs, the first timer also keeps
            // ticking, because the flag stays true; both then add 60 per tick to the same count.
            IsProgressbarVisible = true;
            // The empty catch covers only the scheduling of the timer; the callback runs later on
            // each tick, outside this try block.
            try
            {
                // Device.StartTimer repeats the callback every 50 ms while it returns true. Each
                // tick adds 60, giving 0, 60, … 6960, 7020, which is 117 increments. The 118th
                // tick finds 7020 not below 7000 and navigates, roughly 5.9 s in all.
                Device.StartTimer(new TimeSpan(0, 0, 0, 0, 50), () =>
                {
                    // Any code that sets IsProgressbarVisible to false, such as UpdateSettings,
                    // cancels the countdown here without navigating.
                    if (!IsProgressbarVisible)
                    {
                        return false;
                    }

                    if (MillisecondsElapsed < MAX_MILLISECONDS_ELAPSED)
                    {
                        MillisecondsElapsed += 60;
                        return true;
                    }

                    // Navigation happens only when the main page is a NavigationPage currently
                    // showing Views.MainPage; in any other state the countdown simply ends.
                    var navigationPage = Application.Current.MainPage as NavigationPage;

                    if (navigationPage != null)
                    {
                        if (navigationPage.CurrentPage is Views.MainPage mainPage)
                        {
                            // Selects the tab at index App.MAIN_PAGE_TAB_ALARM, then calls
                            // Utilities.UpdateCurrentAlarmList.
                            mainPage.CurrentPage = mainPage.Children[App.MAIN_PAGE_TAB_ALARM];
                            Utilities.UpdateCurrentAlarmList();
                        }
                    }
                    // Ending the timer does not hide the progress bar; IsProgressbarVisible stays
                    // true until something else sets it.
                    return false;
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Nulls all nine values through their setters, so each one clears its field, rebuilds
        /// InfoScan and raises notifications, ending with an all-null InfoScan.
        /// </summary>
        private void ResetPage()
        {
            Facility = null;
            Department = null;
            Floor = null;
            Room = null;
            Bed = null;
            Patient = null;
            Equipment = null;
            LastAlarm = null;
            ImageUrl = null;
    }
    }
}
