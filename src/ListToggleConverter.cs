using System;
using System.Globalization;
using System.Windows.Data;

namespace PersonalMailer
{
    /// <summary>
    /// For toggle buttons that each stand for one value: checked when the bound value equals the
    /// ConverterParameter; checking a button hands its parameter back as the new value.
    /// </summary>
    public class ListToggleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, true) ? parameter : Binding.DoNothing;
        }
    }
}
