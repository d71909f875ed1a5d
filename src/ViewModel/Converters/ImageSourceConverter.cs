using System;
using System.Globalization;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel.Converters
{
    /// <summary>
    /// Turns a ControlImageFile name or address into an ImageSource; an empty one shows no image.
    /// </summary>
    public class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var file = value as string;

            return string.IsNullOrEmpty(file) ? null : (ImageSource)file;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
