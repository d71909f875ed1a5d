using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel.Converters
{
    /// <summary>
    /// Alternates the row colour by the item's place in the ListView given as parameter.
    /// </summary>
    public class ListViewBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var listView = parameter as ListView;
            var index = listView?.ItemsSource?.Cast<object>().ToList().IndexOf(value) ?? 0;

            return index % 2 == 0 ? Color.White : Color.FromHex("#EEEEEE");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
