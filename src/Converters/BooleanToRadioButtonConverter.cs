/*
 * Binds one boolean to a pair of radio buttons: each button's converter parameter is "True" or
 * "False", and the button is checked when the bound value equals its parameter.
 */
namespace SetACL_Studio.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    internal class BooleanToRadioButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var thisRadioButtonValue = bool.Parse(parameter.ToString());
            if (value == null)
            {
                return false;
            }

            // Negated XOR means equality. For example, a value of false with the parameter "False"
            // gives true, and a null value always leaves the button unchecked.
            return !((bool)value ^ thisRadioButtonValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var thisRadioButtonValue = bool.Parse(parameter.ToString());
            return !((bool)value ^ thisRadioButtonValue);
        }
    }
}
